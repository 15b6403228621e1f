// Stand-in for the PlayFab title (server side): player accounts, title data and cloud-script control for hosts and tests.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab
{
    /// <summary>A player account of the title (CountryCode is an ISO alpha-2 code).</summary>
    public class PlayerAccount
    {
        public string PlayFabId;
        /// <summary>The custom id linked to the account (LoginWithCustomID finds the account by it).</summary>
        public string CustomId;
        public string DisplayName;
        public string CountryCode;
        /// <summary>Leaderboard entries of this account carry no Profile.</summary>
        public bool NoProfile;
        public List<string> Tags = new List<string>();
        public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public Dictionary<string, string> UserData = new Dictionary<string, string>();
    }

    public static class PlayFabStandIn
    {
        private static int _nextId;

        /// <summary>Every account, in the order added (leaderboard ties keep this order).</summary>
        public static readonly List<PlayerAccount> Players = new List<PlayerAccount>();

        /// <summary>The account the last LoginWithCustomID logged into; calls without a PlayFabId act for it.</summary>
        internal static string LoggedInId;

        public static readonly Dictionary<string, string> TitleData = new Dictionary<string, string>();

        /// <summary>When set, cloud-script calls answer through their error callback.</summary>
        public static bool RefuseCloudScript;

        /// <summary>Optional answer to cloud-script calls; by default they succeed with an empty result.</summary>
        public static Func<ExecuteCloudScriptRequest, ExecuteCloudScriptResult> CloudScriptResult;

        public static readonly List<ExecuteCloudScriptRequest> CloudScriptCalls = new List<ExecuteCloudScriptRequest>();

        public static void Reset()
        {
            Players.Clear();
            LoggedInId = null;
            TitleData.Clear();
            RefuseCloudScript = false;
            CloudScriptResult = null;
            CloudScriptCalls.Clear();
        }

        public static PlayerAccount AddPlayer(string playFabId, string displayName, string countryCode = null, string customId = null)
        {
            var account = new PlayerAccount { PlayFabId = playFabId, CustomId = customId, DisplayName = displayName, CountryCode = countryCode };
            Players.Add(account);
            return account;
        }

        public static PlayerAccount Find(string playFabId) => Players.Find(a => a.PlayFabId == playFabId);

        internal static string NewId() => (++_nextId).ToString("X16");
    }
}
