// Stand-in for I2 Localization: terms looked up in the language data Resources/I2Languages.json; Localize shows them in its text.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, Dictionary<string, string>> _languages;

        public static string CurrentLanguage { get; set; } = "English";

        /// <summary>The translation of the term in the current language, or null when the term is null or missing.</summary>
        public static string GetTranslation(string Term)
        {
            if (_languages == null)
            {
                var path = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "I2Languages.json");
                _languages = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                    : new Dictionary<string, Dictionary<string, string>>();
            }
            return Term != null && _languages.TryGetValue(CurrentLanguage, out var terms) && terms.TryGetValue(Term, out var text) ? text : null;
        }
    }

    public class Localize : MonoBehaviour
    {
        public string mTerm;

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        /// <summary>Stores the term and shows its translation (the term itself when missing) in the text on this object.</summary>
        public void SetTerm(string primary)
        {
            mTerm = primary;
            var text = LocalizationManager.GetTranslation(primary) ?? primary;
            var tmp = GetComponent<TMP_Text>();
            if (tmp != null)
                tmp.text = text;
            var uiText = GetComponent<Text>();
            if (uiText != null)
                uiText.text = text;
        }
    }
}
