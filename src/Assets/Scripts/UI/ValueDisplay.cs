using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Shows a number in its text.
    /// </summary>
    public class ValueDisplay : MonoBehaviour
    {
        public TextMeshProUGUI ValueText;

        public void UpdateValue(int value)
        {
            ValueText.text = value.ToString();
        }
    }
}
