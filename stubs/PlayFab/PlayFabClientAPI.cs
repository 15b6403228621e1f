// Stand-in for the PlayFab client API: calls served by the in-memory title of PlayFabStandIn, answered on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    /// <summary>
    /// Only two codes, numbered from 0 here; in the SDK they have fixed values (AccountNotFound is
    /// 1001), so compare them by name.
    /// </summary>
    public enum PlayFabErrorCode { AccountNotFound, CloudScriptAPIRequestError }

    public class PlayFabError
    {
        /// <summary>
        /// The SDK's error also has HttpCode, HttpStatus and ErrorDetails, which this stub leaves
        /// out.
        /// </summary>
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public string GenerateErrorReport() => Error + ": " + ErrorMessage;

        public override string ToString() => GenerateErrorReport();
    }

    public static class PlayFabClientAPI
    {
        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, () =>
            {
                var account = PlayFabStandIn.Players.Find(a => a.CustomId == request.CustomId);
                if (account == null && request.CreateAccount != true)
                    throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                account ??= PlayFabStandIn.AddPlayer(PlayFabStandIn.NewId(), null, customId: request.CustomId);
                PlayFabStandIn.LoggedInId = account.PlayFabId;
                var p = request.InfoRequestParameters;
                return new LoginResult
                {
                    PlayFabId = account.PlayFabId,
                    InfoResultPayload = p == null ? null : new GetPlayerCombinedInfoResultPayload
                    {
                        PlayerProfile = p.GetPlayerProfile ? Profile(account, new PlayerProfileViewConstraints { ShowDisplayName = true }) : null,
                        UserVirtualCurrency = p.GetUserVirtualCurrency ? new Dictionary<string, int>(account.VirtualCurrency) : null,
                        PlayerStatistics = p.GetPlayerStatistics ? account.Statistics.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList() : null,
                        UserData = p.GetUserData ? Records(account.UserData) : null,
                        TitleData = p.GetTitleData ? new Dictionary<string, string>(PlayFabStandIn.TitleData) : null,
                    },
                };
            });
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStandIn.CloudScriptCalls.Add(request);
            Answer(resultCallback, errorCallback, () =>
            {
                if (PlayFabStandIn.RefuseCloudScript)
                    throw Fail(PlayFabErrorCode.CloudScriptAPIRequestError, "Cloud script call refused");
                return PlayFabStandIn.CloudScriptResult?.Invoke(request)
                       ?? new ExecuteCloudScriptResult { FunctionName = request.FunctionName, Logs = new List<LogStatement>() };
            });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The SDK caps MaxResultsCount at 100; this stub takes any count, though its default
            // of 10 matches the SDK.
            Answer(resultCallback, errorCallback, () => new GetLeaderboardResult
            {
                Leaderboard = Ranking(request.StatisticName, null, request.ProfileConstraints)
                    .Skip(request.StartPosition).Take(request.MaxResultsCount ?? 10).ToList(),
            });
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, () =>
            {
                var player = Account(null);
                var ranking = Ranking(request.StatisticName, player, request.ProfileConstraints);
                // As in GetLeaderboard, there is no cap of 100 here, unlike the SDK.
                var max = request.MaxResultsCount ?? 10;
                var index = ranking.FindIndex(e => e.PlayFabId == player.PlayFabId);
                var start = Math.Max(0, Math.Min(index - max / 2, ranking.Count - max));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = ranking.Skip(start).Take(max).ToList() };
            });
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, () => new GetUserDataResult { Data = Records(Account(request.PlayFabId).UserData) });
        }

        /// <summary>Like PlayFab, the balance may go negative.</summary>
        public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Answer(resultCallback, errorCallback, () =>
            {
                var wallet = Account(null).VirtualCurrency;
                wallet.TryGetValue(request.VirtualCurrency, out var balance);
                wallet[request.VirtualCurrency] = balance -= request.Amount;
                return new ModifyUserVirtualCurrencyResult { Balance = balance };
            });
        }

        private sealed class CallFailed : Exception
        {
            public readonly PlayFabError Error;

            public CallFailed(PlayFabError error) => Error = error;
        }

        private static CallFailed Fail(PlayFabErrorCode code, string message) => new CallFailed(new PlayFabError { Error = code, ErrorMessage = message });

        /// <summary>Serves the call on the next frame and answers through exactly one of the callbacks.</summary>
        private static void Answer<T>(Action<T> resultCallback, Action<PlayFabError> errorCallback, Func<T> serve)
        {
            // The SDK answers after an HTTP round trip; here serve runs on the next frame against
            // the in-memory accounts, and only CallFailed reaches errorCallback, while other
            // exceptions propagate out of the frame's action.
            Host.NextFrame(() =>
            {
                T result;
                try
                {
                    result = serve();
                }
                catch (CallFailed failed)
                {
                    errorCallback?.Invoke(failed.Error);
                    return;
                }
                resultCallback?.Invoke(result);
            });
        }

        /// <summary>The account of that id; null: the logged-in player's.</summary>
        private static PlayerAccount Account(string playFabId)
        {
            // The SDK throws its not-logged-in exception at the moment of the call; here it is
            // thrown a frame later inside serve, where Answer does not catch it.
            var id = playFabId ?? PlayFabStandIn.LoggedInId ?? throw new InvalidOperationException("Must be logged in to call this method");
            return PlayFabStandIn.Find(id) ?? throw Fail(PlayFabErrorCode.AccountNotFound, "User not found: " + id);
        }

        private static Dictionary<string, UserDataRecord> Records(Dictionary<string, string> data)
        {
            return data.ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value });
        }

        /// <summary>Accounts holding the statistic, best first (ties keep the order they were added, except that the player asked
        /// about leads its ties); a player without it comes last with 0.</summary>
        private static List<PlayerLeaderboardEntry> Ranking(string statistic, PlayerAccount player, PlayerProfileViewConstraints constraints)
        {
            var ranked = PlayFabStandIn.Players.Where(a => a.Statistics.ContainsKey(statistic)).OrderByDescending(a => a.Statistics[statistic])
                .ThenBy(a => a == player ? 0 : 1).ToList();
            if (player != null && !ranked.Contains(player))
                ranked.Add(player);
            return ranked.Select((a, i) => new PlayerLeaderboardEntry
            {
                PlayFabId = a.PlayFabId,
                DisplayName = a.DisplayName,
                StatValue = a.Statistics.TryGetValue(statistic, out var value) ? value : 0,
                Position = i,
                Profile = constraints == null || a.NoProfile ? null : Profile(a, constraints),
            }).ToList();
        }

        private static PlayerProfileModel Profile(PlayerAccount account, PlayerProfileViewConstraints constraints)
        {
            return new PlayerProfileModel
            {
                DisplayName = constraints.ShowDisplayName ? account.DisplayName : null,
                Locations = constraints.ShowLocations && account.CountryCode != null
                    ? new List<LocationModel> { new LocationModel { CountryCode = Enum.Parse<CountryCode>(account.CountryCode) } }
                    : null,
                Tags = constraints.ShowTags ? account.Tags.Select(t => new TagModel { TagValue = t }).ToList() : null,
            };
        }
    }
}
