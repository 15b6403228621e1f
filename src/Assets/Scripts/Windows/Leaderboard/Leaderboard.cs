/*
 * Keeps one board's own entry and list in step with the server through two chained requests.
 * UpdateFromServer sets the _loading guard and asks for the player's own entry. OnOwnEntryLoaded
 * stores that entry, passes its position to PlayfabManager for two of the types, and then asks for
 * the list. OnEntriesLoaded filters the list for Country, replaces Entries and stamps the load
 * time. _loading is cleared only when the list has arrived or a request has failed, so a board can
 * start a new load only after the last one has finished.
 */
using System.Collections.Generic;
using Assets.Scripts.Playfab;
using DorlaVia.Server.Playfab;
using PlayFab;
using PlayFab.ClientModels;
using strange.extensions.signal.impl;
using UnityEngine;

namespace Assets.Scripts.Windows.Leaderboard
{
    /// <summary>
    /// One board read from the server: the player's own entry first (SignalOnOwnPositionRefreshed),
    /// then the list (SignalOnLoaded). Global and Country list the top MaxResults of the crowns
    /// statistic (Country keeps the player's country, renumbered), YourPos lists the entries around
    /// the player, the other types the top of the statistic named like the type.
    /// </summary>
    public class Leaderboard
    {
        public const string CrownsStatistic = "Crowns";
        public const int MaxResults = 100;
        /// <summary>Seconds a loaded board counts as recent.</summary>
        public const float RecentSeconds = 60f;

        public readonly LeaderboardType Type;
        public List<PlayerLeaderboardEntry> Entries = new List<PlayerLeaderboardEntry>();
        public PlayerLeaderboardEntry OwnEntry;
        public Signal SignalOnLoaded = new Signal();
        public Signal SignalOnOwnPositionRefreshed = new Signal();

        /// <summary>
        /// Starting at negative infinity keeps IsLoadedAndRecent false until the first list
        /// arrives: realtimeSinceStartup minus negative infinity is positive infinity, which is
        /// never under RecentSeconds.
        /// </summary>
        private float _loadedAt = float.NegativeInfinity;
        /// <summary>
        /// Cleared in OnEntriesLoaded and in OnError, so a failure in either request lets a later
        /// UpdateFromServer run again.
        /// </summary>
        private bool _loading;

        public Leaderboard(LeaderboardType type)
        {
            Type = type;
        }

        public bool IsLoadedAndRecent
        {
            // Example: a list loaded at 100 s counts as recent at 159.9 s and stops counting at
            // 160 s.
            get { return Time.realtimeSinceStartup - _loadedAt < RecentSeconds; }
        }

        private bool IsCrownsBoard
        {
            get { return Type == LeaderboardType.Global || Type == LeaderboardType.YourPos || Type == LeaderboardType.Country; }
        }

        private string StatisticName
        {
            // The other types read the statistic whose name is the enum member's text.
            get { return IsCrownsBoard ? CrownsStatistic : Type.ToString(); }
        }

        private static PlayerProfileViewConstraints ProfileConstraints
        {
            get { return new PlayerProfileViewConstraints { ShowDisplayName = true, ShowLocations = true, ShowTags = true }; }
        }

        /// <summary>
        /// Asks the server for the own entry, then for the list. A call while one runs is ignored.
        /// </summary>
        public void UpdateFromServer()
        {
            if (_loading)
            {
                return;
            }
            _loading = true;
            PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest
            {
                StatisticName = StatisticName,
                MaxResultsCount = 1,
                ProfileConstraints = ProfileConstraints
            }, OnOwnEntryLoaded, OnError);
        }

        private void OnOwnEntryLoaded(GetLeaderboardAroundPlayerResult result)
        {
            // An empty answer leaves OwnEntry null, but the signal below still fires and the list
            // is still requested.
            OwnEntry = result.Leaderboard.Count > 0 ? result.Leaderboard[0] : null;
            // Only Global and YourPos write the shared position. Country's own position is
            // renumbered later within the country.
            if (OwnEntry != null && (Type == LeaderboardType.Global || Type == LeaderboardType.YourPos))
            {
                PlayfabManager.Instance.PlayerPosition = OwnEntry.Position;
            }
            SignalOnOwnPositionRefreshed.Dispatch();

            if (Type == LeaderboardType.YourPos)
            {
                // For YourPos the list is the slice around the player, up to MaxResults entries,
                // and not the top of the board.
                PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest
                {
                    StatisticName = StatisticName,
                    MaxResultsCount = MaxResults,
                    ProfileConstraints = ProfileConstraints
                }, r => OnEntriesLoaded(r.Leaderboard), OnError);
            }
            else
            {
                PlayFabClientAPI.GetLeaderboard(new GetLeaderboardRequest
                {
                    StatisticName = StatisticName,
                    StartPosition = 0,
                    MaxResultsCount = MaxResults,
                    ProfileConstraints = ProfileConstraints
                }, r => OnEntriesLoaded(r.Leaderboard), OnError);
            }
        }

        private void OnEntriesLoaded(List<PlayerLeaderboardEntry> entries)
        {
            if (Type == LeaderboardType.Country)
            {
                string country = CountryOf(OwnEntry);
                // When the player has no country, country is null and the filter keeps no entries.
                // A null OwnEntry therefore never reaches the loop below.
                entries = entries.FindAll(e => country != null && CountryOf(e) == country);
                // Positions are renumbered from 0 within the country. Example: A(DE) at 0, B(FR)
                // at 1, C(DE) at 2, with the player in DE, gives A at 0 and C at 1.
                for (int i = 0; i < entries.Count; i++)
                {
                    entries[i].Position = i;
                    if (entries[i].PlayFabId == OwnEntry.PlayFabId)
                    {
                        OwnEntry.Position = i;
                    }
                }
            }

            Entries = entries;
            // Stamped only on success, so a failed load leaves the previous Entries and the
            // previous recent window unchanged.
            _loadedAt = Time.realtimeSinceStartup;
            _loading = false;
            SignalOnLoaded.Dispatch();
        }

        private static string CountryOf(PlayerLeaderboardEntry entry)
        {
            if (entry == null || entry.Profile == null || entry.Profile.Locations == null || entry.Profile.Locations.Count == 0)
            {
                return null;
            }
            // Only the first location of the profile decides the country.
            return entry.Profile.Locations[0].CountryCode.ToString();
        }

        private void OnError(PlayFabError error)
        {
            // SignalOnLoaded is not dispatched on failure. Listeners learn of a failure only from
            // the log.
            _loading = false;
            Debug.LogError(error.GenerateErrorReport());
        }
    }
}
