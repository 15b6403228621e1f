/*
 * Start sends one login request, and OnLogin copies the payload into the properties, the Currency
 * balances, the card collection and the formations. IsLoading is true until that login ends in
 * success or failure, so readers should wait for it to turn false. Crowns, the positions and
 * LastMatchResults can also be set from outside: leaderboards write PlayerPosition, and the match
 * manager reads LastMatchResults for its after-level window.
 */
using System;
using Assets.Scripts.Core.Dough;
using Assets.Scripts.Data.Cards;
using DorlaVia.Utils;
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using strange.extensions.signal.impl;
using UnityEngine;

namespace DorlaVia.Server.Playfab
{
    /// <summary>
    /// Logs in with the device's id when it starts and keeps what the account holds. Account
    /// convention: statistics "Level" and "Crowns"; virtual currencies "CO" (coins) and "DI"
    /// (diamonds); user data "Cards" (the card collection JSON, see CardData), "Position" and
    /// "LastPosition" (leaderboard places, -1 when absent); title data "Formations"
    /// (FormationsDefinition JSON).
    /// </summary>
    public class PlayfabManager : Singleton<PlayfabManager>
    {
        public CloudScriptRevisionOption CloudScriptRevision = CloudScriptRevisionOption.Live;

        /// <summary>
        /// Turns false after a failed login as well, so IsLoading being false does not mean the
        /// player is logged in. A null PlayfabId does show that login did not complete.
        /// </summary>
        public bool IsLoading { get; private set; } = true;
        public string PlayfabId { get; private set; }
        public string PlayerName { get; private set; }
        public PlayerData Player { get; private set; } = new PlayerData();
        public int Crowns { get; set; }
        public int PlayerPosition { get; set; } = -1;
        public int LastPlayerPosition { get; set; } = -1;
        public MatchResults LastMatchResults { get; set; }

        /// <summary>
        /// Fires when a server-side currency subtraction succeeded.
        /// </summary>
        public Signal SignalOnCurrencySubtract { get; } = new Signal();

        void Start()
        {
            // With CreateAccount set, the first launch on a device creates an account, and later
            // launches with the same device id log into it.
            var request = new LoginWithCustomIDRequest
            {
                CustomId = SystemInfo.deviceUniqueIdentifier,
                CreateAccount = true,
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
                {
                    GetPlayerProfile = true,
                    GetUserVirtualCurrency = true,
                    GetPlayerStatistics = true,
                    GetUserData = true,
                    GetTitleData = true,
                },
            };
            PlayFabClientAPI.LoginWithCustomID(request, OnLogin, error =>
            {
                IsLoading = false;
                Debug.LogError("PlayFab login failed: " + error.GenerateErrorReport());
            });
        }

        void OnLogin(LoginResult result)
        {
            var info = result.InfoResultPayload;
            PlayfabId = result.PlayFabId;
            // A payload without a profile leaves PlayerName null.
            PlayerName = info.PlayerProfile != null ? info.PlayerProfile.DisplayName : null;

            // Statistics with other names are ignored. A missing statistic keeps its default:
            // Level 1 and Crowns 0.
            foreach (var stat in info.PlayerStatistics)
            {
                if (stat.StatisticName == "Level")
                    Player.Level = stat.Value;
                else if (stat.StatisticName == "Crowns")
                    Crowns = stat.Value;
            }

            // Balances are applied only when a Currency instance exists. Otherwise the login
            // balances are not stored anywhere.
            if (Currency.Instance)
            {
                foreach (CurrencyID id in Enum.GetValues(typeof(CurrencyID)))
                {
                    int balance;
                    // A currency with no server balance keeps whatever Currency already held.
                    if (info.UserVirtualCurrency.TryGetValue(Currency.ServerCode(id), out balance))
                        Currency.Instance.SetBalance(id, balance);
                }
            }

            UserDataRecord record;
            // Without a "Cards" record, LoadCollection receives null.
            CardData.LoadCollection(info.UserData.TryGetValue("Cards", out record) ? record.Value : null);
            // A missing record gives -1, the same value the property starts with.
            PlayerPosition = info.UserData.TryGetValue("Position", out record) ? int.Parse(record.Value) : -1;
            LastPlayerPosition = info.UserData.TryGetValue("LastPosition", out record) ? int.Parse(record.Value) : -1;

            string formations;
            // The formations are applied only when the title data has them and a FormationManager
            // exists.
            if (info.TitleData.TryGetValue("Formations", out formations) && FormationManager.Instance)
                JsonConvert.DeserializeObject<FormationsDefinition>(formations).SetFormations();

            // Cleared last, so code waiting on IsLoading sees the whole account at once.
            IsLoading = false;
        }

        /// <summary>
        /// Asks the server (cloud script "AppUpdateReward") for the reward for updating the app.
        /// </summary>
        public void RequestAppUpdateReward()
        {
            // Sends the running app version. The answer is only logged and nothing on the client
            // changes.
            var request = new ExecuteCloudScriptRequest
            {
                FunctionName = "AppUpdateReward",
                FunctionParameter = new { version = Application.version },
                RevisionSelection = CloudScriptRevision,
                GeneratePlayStreamEvent = true,
            };
            PlayFabClientAPI.ExecuteCloudScript(request,
                result => Debug.Log("App update reward requested"),
                error => Debug.LogError("App update reward failed: " + error.GenerateErrorReport()));
        }
    }
}
