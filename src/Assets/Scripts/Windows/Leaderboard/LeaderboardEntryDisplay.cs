/*
 * Shows one leaderboard row (rank, name, score, flag or country code, rank-change arrow,
 * tournament crowns and statistic icon) and opens the player's profile window when clicked. The
 * entry overload turns a PlayFab leaderboard entry, or null, into plain values and passes them to
 * the value overload. The value overload does all the drawing and stores the id, name and country
 * that the click handler sends.
 */
using Assets.ExternalAssets.DorlaVia.View.Window;
using DorlaVia.Utils;
using Assets.Scripts.UI;
using DorlaVia.Server.Playfab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

namespace Assets.Scripts.Windows.Leaderboard
{
    public class LeaderboardEntryDisplay : MonoBehaviour {
        public Image PositionBg;
        public TextMeshProUGUI PositionNumber;
        public TextMeshProUGUI NameText;
        public Image Background;
        public TextMeshProUGUI CrownsNumber;
        public Image CrownsImage;
        public Image Country;
        public TextMeshProUGUI CountryText;
        public Button ClickButton;
        public ValueDisplay UpdateUp;
        public ValueDisplay UpdateDown;
        public GameObject CrownsDaily;
        public GameObject CrownsWeekly;
        public GameObject CrownsMonthly;

        private string _playerName;
        private string _playfabID;
        private string _playerCountry;

        public void Initialize(PlayerLeaderboardEntry entry, Color? backgroundColor = null, Sprite positionBg = null, int overridePosition = 0)
        {
            // A null entry (no entry for the player on this board) builds the "---" row.
            if (entry == null)
            {
                // Position -1 and statValue -1 make the value overload show --- in place of rank
                // and score, next to the local player's own name and id.
                Initialize(-1, PlayfabManager.Instance.PlayerName, -1, PlayfabManager.Instance.PlayfabId, "---", backgroundColor, positionBg, overridePosition, null);
                return;
            }
            string country = string.Empty;
            string name;

            // Without a profile for this user, hide the position updates and the click button
            if (entry.Profile == null)
            {
                if (UpdateUp)
                {
                    UpdateUp.gameObject.SetActive(false);
                }
                if (UpdateDown)
                {
                    UpdateDown.gameObject.SetActive(false);
                }
                // OnEnable adds the listener back the next time the row is enabled.
                ClickButton.onClick.RemoveListener(OnClicked);
                country = string.Empty;
                name = entry.DisplayName;

            }
            else
            {
                // Reads only the first location's country code, formatted through ToString.
                country = entry.Profile.Locations[0].CountryCode.Value.ToString();
                name = entry.DisplayName;

            }

            if (entry != null)
            {
                List<TagModel> tags = null;
                if (entry.Profile != null)
                {
                    tags = entry.Profile.Tags;
                }
                // Converts the zero-based Position to the displayed rank.
                Initialize(entry.Position + 1, name, entry.StatValue, entry.PlayFabId, country, backgroundColor, positionBg, overridePosition, tags);
            } else {
                Initialize(-1, PlayfabManager.Instance.PlayerName, -1, PlayfabManager.Instance.PlayfabId, "---", backgroundColor, positionBg, overridePosition, null);
            }
        }

        /// <summary>
        /// A position of 0 or less, or a statValue of -1, is shown as ---.
        /// </summary>
        public void Initialize(int position, string playerName, int statValue, string playfabID, string country, Color? backgroundColor = null, Sprite positionBg = null, int overridePosition = 0, List<TagModel> PlayerTags = null)
        {
            PositionNumber.text = position > 0 ? position.ToString() : "---";
            NameText.text = playerName;
            CrownsNumber.text = statValue != -1 ? statValue.ToString() : "---";

            if (Country != null)
            {
                // Flags are looked up in Resources as Flags/Flag_ followed by the country string.
                // When none is found, the country text is shown instead and the image keeps its
                // current sprite.
                Sprite flagSprite = Resources.Load<Sprite>("Flags/Flag_" + country);

                if (flagSprite != null)
                {
                    Country.sprite = flagSprite;
                }
                else
                {
                    CountryText.text = country;
                }
            }

            // Kept for OnClicked, which passes them to the profile window.
            _playfabID = playfabID;
            _playerName = playerName;
            _playerCountry = country;

            if (backgroundColor != null)
            {
                Background.color = backgroundColor.Value;
            }

            // PositionBg holds the medal sprite and is hidden on rows without one.
            if (PositionBg)
            {
                if (positionBg != null)
                {
                    PositionBg.gameObject.SetActive(true);
                    PositionBg.sprite = positionBg;

                }
                else {
                    PositionBg.gameObject.SetActive(false);
                }
            }

            // Both arrows are hidden first so that only the one chosen below stays visible.
            if (UpdateUp != null)
            {
                UpdateUp.gameObject.SetActive(false);
            }

            if (UpdateDown != null)
            {
                UpdateDown.gameObject.SetActive(false);
            }
            // A positive value (the rank number grew) shows UpdateDown with that value. A negative
            // one shows UpdateUp with its magnitude, so -3 shows 3 on UpdateUp.
            if (overridePosition != 0)
            {
                if (overridePosition > 0)
                {
                    if (UpdateDown != null)
                    {
                        UpdateDown.UpdateValue(overridePosition);
                        UpdateDown.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (UpdateUp != null)
                    {
                        UpdateUp.UpdateValue(Mathf.Abs(overridePosition));
                        UpdateUp.gameObject.SetActive(true);
                    }
                }
            }

            if (PlayerTags != null && PlayerTags.Count > 0)
            {
                foreach (TagModel tag in PlayerTags)
                {
                    // Only the text after the last dot is compared, so a tag value
                    // a.b.TournamentWinnerWeekly matches TournamentWinnerWeekly. Crowns are only
                    // switched on here, never off.
                    string[] tagParts = tag.TagValue.Split('.');
                    string tagName = tagParts[tagParts.Length - 1];
                    if (tagName == "TournamentWinnerDaily" && CrownsDaily != null)
                    {
                        CrownsDaily.SetActive(true);
                    } else if (tagName == "TournamentWinnerWeekly" && CrownsWeekly != null)
                    {
                        CrownsWeekly.SetActive(true);
                    } else if (tagName == "TournamentWinnerMonthly" && CrownsMonthly != null)
                    {
                        CrownsMonthly.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Paired with OnDisable so the click listener is attached only while the row is enabled.
        /// </summary>
        void OnEnable()
        {
            if (ClickButton != null)
            {
                ClickButton.onClick.AddListener(OnClicked);
            }
        }


        void OnDisable()
        {
            if (ClickButton != null)
            {
                ClickButton.onClick.RemoveListener(OnClicked);
            }
        }

        void OnClicked()
        {
            WindowManager.Instance.OpenWindow(WindowID.PlayerProfileWindow, null, new Dictionary<string, string> { { "ID", _playfabID }, { "Name", _playerName }, { "Country", _playerCountry } });
        }

        /// <summary>
        /// The crowns image is shown only for a non-null icon, and rows without a CrownsImage
        /// ignore the call.
        /// </summary>
        public void SetIcon(Sprite icon)
        {
            if (CrownsImage == null)
            {
                return;
            }

            CrownsImage.gameObject.SetActive(icon != null);
            CrownsImage.sprite = icon;
        }
    }
}
