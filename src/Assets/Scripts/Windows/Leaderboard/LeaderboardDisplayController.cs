/*
 * Drives the leaderboard list: it tracks which board is selected, mirrors that choice on the tab
 * buttons, and fills a scrolling list with one row per entry of that board. A board is selected
 * through ShownLeaderboard, which moves the load and own-position listeners from the old board to
 * the new one and then calls UpdateShownLeaderBoard. UpdateShownLeaderBoard calls
 * InitializeFromLeaderboard. If the board is out of date, that method asks it to refresh from the
 * server and shows the loading pop-up until OnLeaderboardLoaded rebuilds; otherwise it spawns the
 * rows over several frames in the setData coroutine. PosInScroll turns the player's row index into
 * a normalized scroll position, and setScrollPosition applies it a frame or more later.
 */
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Assets.Scripts.Playfab;
using DorlaVia.Server.Playfab;
using DorlaVia.Utils;
using DorlaVia.View.Window;
using DorlaVia.View.Window.Behaviour;
using DorlaVia.View.Behaviour;
using Assets.Scripts.Utils.I2Utils;
using System;
using Assets.Scripts.Utils.Analytics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Windows.Leaderboard
{
    public class LeaderboardDisplayController : AWindowBehaviour
    {
        public Localize LeaderboardTitle;
        public ScrollRect scroll;

        /// <summary>
        /// Row backgrounds alternate by list index: indices 0, 2, 4 get ColorOdd (ranks 1, 3, 5 in
        /// a full list) and the others get ColorEven, while the player's own row uses ColorOwn
        /// instead.
        /// </summary>
        public Color ColorOdd;
        public Color ColorEven;
        public Color ColorOwn;
        /// <summary>
        /// Medals go on the rows whose Position + 1 is 1, 2 or 3.
        /// </summary>
        public Sprite MedalGold;
        public Sprite MedalSilver;
        public Sprite MedalBronze;

        public GameObject EntryPrefab;
        public GameObject LoadingPopUp;
        [Header("Main Leaderboard")]
        public Button GlobalButton;
        public GameObject GlobalActive;
        public GameObject GlobalNonActive;
        public Button YourPosButton;
        public GameObject YourPosActive;
        public GameObject YourPosNonActive;
        public Button CountryButton;
        public GameObject CountryActive;
        public GameObject CountryNonActive;

        [Header("Tournament Leaderboard")]
        public Button DailyButton;
        public GameObject DailyInactiveShadow;
        public Button WeeklyButton;
        public GameObject WeeklyInactiveShadow;
        public Button MonthlyButton;
        public GameObject MonthlyInactiveShadow;
        /// <summary>
        /// Handle to the row-spawning setData coroutine started by InitializeFromLeaderboard.
        /// </summary>
        public Coroutine handler;
        /// <summary>
        /// Title and icon chosen for the last loaded board. It is updated only when a title or a
        /// crowns image exists, and RefreshPlayerEntry reads it for the pinned row's icon.
        /// </summary>
        LeaderboardCustomAssignment CurrentCustomization;

        [SerializeField]
        private List<LeaderboardCustomAssignment> LeaderboardCustomization = new List<LeaderboardCustomAssignment>();


        /// <summary>
        /// Optional pinned row for the player; when it is set, the own-position signal is also
        /// subscribed and RefreshPlayerEntry runs on each rebuild.
        /// </summary>
        public LeaderboardEntryDisplay PlayerEntryDisplay;

        /// <summary>
        /// Rows currently spawned, in list order.
        /// </summary>
        public List<LeaderboardEntryDisplay> _displayedEntries;
        /// <summary>
        /// Set on each show so that the first scroll positioning waits longer than later ones.
        /// </summary>
        private bool _firstTime;
        int _numInLeaderBoard;
        
        [Space(15)]
        [SerializeField]
        LeaderboardType _shownLeaderboard = LeaderboardType.YourPos;
        /// <summary>
        /// True while the load listeners count as attached to the board of _shownLeaderboard. It is
        /// set even when that board is missing, so register and unregister calls stay paired.
        /// </summary>
        bool _leaderboardListenersRegistered;
        /// <summary>
        /// Normalized vertical scroll position for the player's row, where 1 is the top and 0 the
        /// bottom; it stays -1 until PosInScroll has run for a loaded board.
        /// </summary>
        float _posInScrollInLeaderboard = -1;
        
        public LeaderboardType ShownLeaderboard
        {
            get { return _shownLeaderboard; }

            // Order matters here: listeners are removed while _shownLeaderboard still names the
            // old board, because the unregister call looks the board up by that field. They are
            // added only after the new value is stored.
            set
            {
                UnregisterLeaderboardListeners();
                _shownLeaderboard = value;
                UpdateShownLeaderBoard();
                RegisterLeaderboardListeners();
            }
        }

        /// <summary>
        /// The flag guards this method, so Awake and OnShowView can both call it without attaching
        /// the same handlers twice.
        /// </summary>
        void RegisterLeaderboardListeners()
        {
            if (!_leaderboardListenersRegistered)
            {
                Leaderboard leaderboard = Leaderboards.Instance.GetLeaderboard(_shownLeaderboard);
                if (leaderboard != null)
                {
                    leaderboard.SignalOnLoaded.AddListener(OnLeaderboardLoaded);

                    if (PlayerEntryDisplay != null)
                    {
                        leaderboard.SignalOnOwnPositionRefreshed.AddListener(RefreshPlayerEntry);
                    }
                }

                _leaderboardListenersRegistered = true;
            }
        }

        void UnregisterLeaderboardListeners()
        {
            if (_leaderboardListenersRegistered)
            {
                Leaderboard leaderboard = Leaderboards.Instance.GetLeaderboard(_shownLeaderboard);
                if (leaderboard != null)
                {
                    leaderboard.SignalOnLoaded.RemoveListener(OnLeaderboardLoaded);

                    if (PlayerEntryDisplay != null)
                    {
                        leaderboard.SignalOnOwnPositionRefreshed.RemoveListener(RefreshPlayerEntry);
                    }
                }

                _leaderboardListenersRegistered = false;
            }
        }

        void Awake()
        {
            RegisterLeaderboardListeners();
        }

        /// <summary>
        /// Tab listeners are added on every show and removed in OnHideView; if the two get out of
        /// step, a click would fire its handler more than once.
        /// </summary>
        protected internal override void OnShowView(BaseParentViewBehaviour parentView)
        {
            base.OnShowView(parentView);

            if (GlobalButton)
            {
                GlobalButton.onClick.AddListener(switchGlobal);
            }
            if (YourPosButton)
            {
                YourPosButton.onClick.AddListener(switchYourPos);
            }
            if (CountryButton)
            {
                CountryButton.onClick.AddListener(switchCountry);
            }
            if (DailyButton)
            {
                DailyButton.onClick.AddListener(switchTournamentDaily);
            }
            if (WeeklyButton)
            {
                WeeklyButton.onClick.AddListener(switchTournamentWeekly);
            }
            if (MonthlyButton)
            {
                MonthlyButton.onClick.AddListener(switchTournamentMonthly);
            }

            // Makes the next setScrollPosition use the longer delay after the view appears.
            _firstTime = true;

            RegisterLeaderboardListeners();
        }

        protected internal override void OnHideView(BaseParentViewBehaviour parentView)
        {
            base.OnHideView(parentView);

            if (GlobalButton)
            {
                GlobalButton.onClick.RemoveListener(switchGlobal);
            }
            if (YourPosButton)
            {
                YourPosButton.onClick.RemoveListener(switchYourPos);
            }
            if (CountryButton)
            {
                CountryButton.onClick.RemoveListener(switchCountry);
            }
            if (DailyButton)
            {
                DailyButton.onClick.RemoveListener(switchTournamentDaily);
            }
            if (WeeklyButton)
            {
                WeeklyButton.onClick.RemoveListener(switchTournamentWeekly);
            }
            if (MonthlyButton)
            {
                MonthlyButton.onClick.RemoveListener(switchTournamentMonthly);
            }

            UnregisterLeaderboardListeners();
        }

        void switchYourPos()
        {
            ShownLeaderboard = LeaderboardType.YourPos;
        }

        void switchCountry()
        {
            ShownLeaderboard = LeaderboardType.Country;
        }

        void switchGlobal()
        {
            ShownLeaderboard = LeaderboardType.Global;
        }

        void switchTournamentDaily()
        {
            ShownLeaderboard = LeaderboardType.TournamentDaily;
        }

        void switchTournamentWeekly()
        {
            ShownLeaderboard = LeaderboardType.TournamentWeekly;
        }

        void switchTournamentMonthly()
        {
            ShownLeaderboard = LeaderboardType.TournamentMonthly;
        }

        /// <summary>
        /// Refreshes the tab visuals, rebuilds the rows, then schedules the scroll position and the
        /// pinned-row refresh. The load callback also calls this, so a board that finishes loading
        /// passes through here a second time with IsLoadedAndRecent true.
        /// </summary>
        public void UpdateShownLeaderBoard()
        {
            if (GlobalButton)
            {
                // The selected tab is made non-interactable and shows its active graphic; every
                // other tab present shows its non-active one.
                var active = ShownLeaderboard == LeaderboardType.Global;
                GlobalButton.interactable = !active;
                GlobalActive.SetActive(active);
                GlobalNonActive.SetActive(!active);
            }
            if (YourPosButton)
            {
                var active = ShownLeaderboard == LeaderboardType.YourPos;
                YourPosButton.interactable = !active;
                YourPosActive.SetActive(active);
                YourPosNonActive.SetActive(!active);
            }
            if (CountryButton)
            {
                var active = ShownLeaderboard == LeaderboardType.Country;
                CountryButton.interactable = !active;
                CountryActive.SetActive(active);
                CountryNonActive.SetActive(!active);
            }
            if (DailyButton)
            {
                // Tournament tabs only toggle a shadow, which shows on every tab except the
                // selected one.
                DailyButton.interactable = !(ShownLeaderboard == LeaderboardType.TournamentDaily);
                DailyInactiveShadow.SetActive(!(ShownLeaderboard == LeaderboardType.TournamentDaily));
            }
            if (WeeklyButton)
            {
                WeeklyButton.interactable = !(ShownLeaderboard == LeaderboardType.TournamentWeekly);
                WeeklyInactiveShadow.SetActive(!(ShownLeaderboard == LeaderboardType.TournamentWeekly));
            }
            if (MonthlyButton)
            {
                MonthlyButton.interactable = !(ShownLeaderboard == LeaderboardType.TournamentMonthly);
                MonthlyInactiveShadow.SetActive(!(ShownLeaderboard == LeaderboardType.TournamentMonthly));
            }
            InitializeFromLeaderboard(Leaderboards.Instance.GetLeaderboard(_shownLeaderboard));
            // Uses the player's place that InitializeFromLeaderboard stored for a loaded board.
            if (ShownLeaderboard == LeaderboardType.YourPos)
            {
                StartCoroutine(setScrollPosition(_posInScrollInLeaderboard));
            } else
            {
                // Other boards open at the top, since a verticalNormalizedPosition of 1 is the top
                // of a ScrollRect.
                StartCoroutine(setScrollPosition(1));
            }

            if (PlayerEntryDisplay != null)
            {
                RefreshPlayerEntry();
            }
        }

        /// <summary>
        /// Applies the position later rather than at once: after 0.2 seconds of real, unscaled time
        /// on the first call after a show, otherwise on the next frame.
        /// </summary>
        IEnumerator setScrollPosition(float pos)
        {
            if (_firstTime)
            {
                _firstTime = false;
                yield return new WaitForSecondsRealtime(0.2f);
            } else
            {
                yield return null;
            }
            scroll.verticalNormalizedPosition = pos;
        }

        /// <summary>
        /// Registered on the shown board's SignalOnLoaded; it rebuilds from the now-loaded data and
        /// hides the loading pop-up.
        /// </summary>
        void OnLeaderboardLoaded()
        {
            UpdateShownLeaderBoard();
            LoadingPopUp.SetActive(false);
        }

        /// <summary>
        /// Fills the pinned player row from the shown board's OwnEntry, or with the placeholder row
        /// when the board is missing.
        /// </summary>
        void RefreshPlayerEntry()
        {
            Leaderboard leaderboard = Leaderboards.Instance.GetLeaderboard(_shownLeaderboard);
            if (leaderboard != null)
            {
                int overridePosition = 0;
                // The pinned player row gets the rank-change arrow on Global and YourPos, as in setData.
                if (_shownLeaderboard == LeaderboardType.Global || _shownLeaderboard == LeaderboardType.YourPos)
                {
                    if (PlayfabManager.Instance.LastPlayerPosition != -1)
                    {
                        // Current minus last position. For example, last 10 and now 7 gives -3,
                        // which LeaderboardEntryDisplay shows as an up arrow of 3; a
                        // LastPlayerPosition of -1 leaves 0, so no arrow appears.
                        overridePosition = PlayfabManager.Instance.PlayerPosition - PlayfabManager.Instance.LastPlayerPosition;
                    }
                }
                PlayerEntryDisplay.Initialize(leaderboard.OwnEntry, null, null, overridePosition);
            }
            else
            {
                PlayerEntryDisplay.Initialize(null);
            }
            // Uses the customization from the last InitializeFromLeaderboard call that picked one.
            PlayerEntryDisplay.SetIcon((CurrentCustomization != null) ? CurrentCustomization.Icon : null);
        }

        /// <summary>
        /// Moves the player's row to the index given by OwnEntry.Position when the row's own
        /// Position differs, swapping it with the row at that index and rewriting both Position
        /// fields to their new indices. For example, with OwnEntry.Position 4 and the player's row
        /// at index 6 with Position 6, the player ends at index 4 (Position 4) and the former
        /// index-4 row ends at index 6 (Position 6).
        /// </summary>
        void ReorderTiedEntries(Leaderboard leaderboard)
        {
            // Requires an own entry whose Position is a valid index into Entries; otherwise the
            // list is left as it is.
            if (leaderboard.OwnEntry == null || leaderboard.OwnEntry.Position < 0 || leaderboard.OwnEntry.Position >= leaderboard.Entries.Count)
            {
                return;
            }

            // Search for the entry in the positon of the current player
            for (int i = 0; i < leaderboard.Entries.Count; i++)
            {
                var entry = leaderboard.Entries[i];
                if (entry.PlayFabId == PlayfabManager.Instance.PlayfabId)
                {
                    int playerPosition = leaderboard.OwnEntry.Position;
                    if (leaderboard.OwnEntry != null)
                    {
                        if (entry.Position != playerPosition)
                        {
                            var newPlayerEntry = leaderboard.Entries[i];

                            // Swap positions
                            leaderboard.Entries[i] = leaderboard.Entries[playerPosition];
                            leaderboard.Entries[i].Position = i;

                            newPlayerEntry.Position = playerPosition;
                            leaderboard.Entries[playerPosition] = newPlayerEntry;
                            break;
                        }
                    }
                }
            }
        }

        void InitializeFromLeaderboard(Leaderboard leaderboard)
        {
            // A null board leaves the current rows and any running coroutine untouched.
            if (leaderboard == null)
            {
                return;
            }

            ClearDisplayedEntries();
            // Stops any population pass still running, also when the new board is not loaded yet.
            // Otherwise two passes would append rows to the list just cleared.
            if (handler != null)
            {
                StopCoroutine(handler);
            }
            // The pop-up stays up until OnLeaderboardLoaded hides it.
            if (LoadingPopUp != null)
            {
                LoadingPopUp.SetActive(!leaderboard.IsLoadedAndRecent);
            }
            if (!leaderboard.IsLoadedAndRecent) // Trigger update if necessary
            {
                // The rows stay empty until the board signals that it has loaded;
                // OnLeaderboardLoaded then calls back into this method.
                leaderboard.UpdateFromServer();
            }
            else
            {
                ReorderTiedEntries(leaderboard);
                // FindIndex gives -1 when the player is absent, and PosInScroll then yields 0 for
                // lists of up to 5 rows and 1 (the top) for longer ones.
                PosInScroll(leaderboard.Entries.FindIndex(e => e.PlayFabId == PlayfabManager.Instance.PlayfabId), leaderboard.Entries.Count, 5);

                Sprite statisticIcon = null;

                // The customization is looked up only when a title or crowns image can show it;
                // otherwise CurrentCustomization keeps the previous board's value.
                if ((LeaderboardTitle != null) || (PlayerEntryDisplay != null && PlayerEntryDisplay.CrownsImage != null))
                {
                    CurrentCustomization = LeaderboardCustomization.Find(a => a.Leaderboard == _shownLeaderboard);
                    statisticIcon = (CurrentCustomization != null) ? CurrentCustomization.Icon : null;
                    if (LeaderboardTitle != null)
                    {
                        // With no customization or no title, the title term is left empty.
                        LeaderboardTitle.Term = (CurrentCustomization != null && CurrentCustomization.Title != null) ? CurrentCustomization.Title.Term : string.Empty;
                    }
                }

                handler = StartCoroutine(setData(leaderboard, statisticIcon));
            }
        }

        /// <summary>
        /// Spawns one row per entry under this object and yields after each even index, so about
        /// two rows are built per frame; 100 entries take 50 frames. If it is stopped midway, the
        /// rows built so far stay in _displayedEntries.
        /// </summary>
        IEnumerator setData(Leaderboard leaderboard, Sprite statisticIcon) {
            for (int i = 0; i < leaderboard.Entries.Count; ++i)
            {
                PlayerLeaderboardEntry entry = leaderboard.Entries[i];
                // The rank shown to the user is Position + 1, and medals follow that rank rather
                // than the list index.
                int position = leaderboard.Entries[i].Position + 1;

                var overridePosition = 0;
                // Instantiate leaderboard entry and grab reference
                GameObject go = Instantiate(EntryPrefab, gameObject.transform, false);
                LeaderboardEntryDisplay entryDisplay = go.GetComponent<LeaderboardEntryDisplay>();
                _displayedEntries.Add(entryDisplay);

                // Colorearla
                Color bgColor = i % 2 == 0 ? ColorOdd : ColorEven;

                // And special entry for own player
                if(entry.PlayFabId == PlayfabManager.Instance.PlayfabId)
                {
                    bgColor = ColorOwn;

                    // The rank-change arrow appears only on Global and YourPos and is computed as
                    // in RefreshPlayerEntry.
                    if (_shownLeaderboard == LeaderboardType.Global || _shownLeaderboard == LeaderboardType.YourPos)
                    {
                        if (PlayfabManager.Instance.LastPlayerPosition != -1)
                        {
                            overridePosition = PlayfabManager.Instance.PlayerPosition - PlayfabManager.Instance.LastPlayerPosition;
                        }
                    }
                    // Recomputes the player's scroll target from the row's actual index in the
                    // list.
                    PosInScroll(i, leaderboard.Entries.Count, 5);
                }

                // Insert medal icons depending on position
                Sprite medalIcon = null;
                if (position == 1)
                {
                    medalIcon = MedalGold;
                } else if (position == 2)
                {
                    medalIcon = MedalSilver;
                } else if (position == 3)
                {
                    medalIcon = MedalBronze;
                }

                if (entryDisplay != null)
                {
                    entryDisplay.Initialize(entry, bgColor, medalIcon, overridePosition);
                    if (statisticIcon)
                    {
                        entryDisplay.SetIcon(statisticIcon);
                    }
                }

                if (i % 2 == 0)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Destroys every spawned row that is not null and empties the list, creating the list
        /// first if the serialized field is null.
        /// </summary>
        void ClearDisplayedEntries()
        {
            if (_displayedEntries == null)
            {
                _displayedEntries = new List<LeaderboardEntryDisplay>();
            }
            for (int i = 0; i < _displayedEntries.Count; i++)
            {
                if (_displayedEntries[i] != null)
                {
                    Debug.LogError("removing entry");
                    Destroy(_displayedEntries[i].gameObject);
                }
            }
            _displayedEntries.Clear();
        }

        /// <summary>
        /// Maps row index pos of max rows to a normalized scroll value. It snaps to the bottom (0)
        /// within offset rows of the end and to the top (1) within offset rows of the start, and
        /// the end test runs first. With offset 5: pos 20 of 100 gives 1 - 20/100 = 0.8, pos 96 of
        /// 100 gives 0, pos 3 of 100 gives 1, and pos 2 of 8 gives 0 because 2 + 5 &gt;= 7.
        /// </summary>
        void PosInScroll(int pos, int max, int offset)
        {
            if (pos + offset >= max - 1)
            {
                _posInScrollInLeaderboard = 0;
                return;
            }

            if (pos - offset <= 0)
            {
                _posInScrollInLeaderboard = 1;
                return;
            }
            _posInScrollInLeaderboard = Mathf.Clamp(1 - ((float)pos / (float)max), 0, 1);
        }

        /// <summary>
        /// Context-menu helper that replaces any rows with 100 inactive prefab instances named by a
        /// four-digit index, Entry0000 to Entry0099. Instances without a LeaderboardEntryDisplay
        /// are destroyed at once.
        /// </summary>
        [ContextMenu("Generate")]
        public void GenerateEntrys()
        {
            if (_displayedEntries == null)
            {
                _displayedEntries = new List<LeaderboardEntryDisplay>();
            } else if (_displayedEntries.Count > 0)
            {
                for (int i = 0; i < _displayedEntries.Count; i++)
                {
                    UnityEngine.Object.Destroy(_displayedEntries[i].gameObject);
                }
                _displayedEntries.Clear();
            }

            for (int i = 0; i < 100; i++)
            {
                GameObject go = UnityEngine.Object.Instantiate(EntryPrefab, this.transform, false);
                LeaderboardEntryDisplay entryDisplay = go.GetComponent<LeaderboardEntryDisplay>();
                if (entryDisplay)
                {
                    entryDisplay.gameObject.SetActive(false);
                    string istr = i.ToString();
                    // Zero-pads to four digits: 7 gives Entry0007 and 42 gives Entry0042.
                    entryDisplay.gameObject.name = "Entry" + (i < 10 ? "000" + istr : i < 100 ? "00" + istr : i < 1000 ? "0" + istr : istr);
                    _displayedEntries.Add(entryDisplay);
                }
                else
                {
                    UnityEngine.Object.Destroy(go);
                }
            }
        }

        /// <summary>
        /// Serializable so the list can be filled in the inspector; pairs a board with its title
        /// term and statistic icon.
        /// </summary>
        [Serializable]
        private class LeaderboardCustomAssignment
        {
            public LeaderboardType Leaderboard;
            public I2ColoredTermSelector Title;
            public Sprite Icon;
        }
    }
}
