// Stand-in for the PlayFab client SDK models: the request and result classes the game sends and reads.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// Only Live here; the SDK's enum also has Latest and Specific.
    /// </summary>
    public enum CloudScriptRevisionOption { Live }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerProfile;
        public bool GetUserVirtualCurrency;
        public bool GetPlayerStatistics;
        public bool GetUserData;
        public bool GetTitleData;
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowDisplayName;
        public bool ShowLocations;
        public bool ShowTags;
    }

    public class LoginWithCustomIDRequest
    {
        public string CustomId;
        public bool? CreateAccount;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    /// <summary>
    /// The SDK's LoginResult also carries SessionTicket and NewlyCreated, which this stub omits.
    /// </summary>
    public class LoginResult
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public PlayerProfileModel PlayerProfile;
        public Dictionary<string, int> UserVirtualCurrency;
        public List<StatisticValue> PlayerStatistics;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, string> TitleData;
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
    }

    public class UserDataRecord
    {
        public string Value;
    }

    public class PlayerProfileModel
    {
        public string DisplayName;
        public List<LocationModel> Locations;
        public List<TagModel> Tags;
    }

    public class LocationModel
    {
        public CountryCode? CountryCode;
    }

    public class TagModel
    {
        public string TagValue;
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
        public CloudScriptRevisionOption? RevisionSelection;
    }

    /// <summary>
    /// Unlike the SDK's result, this one has no FunctionResult, so a script's return value cannot
    /// be read from it.
    /// </summary>
    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        public List<LogStatement> Logs;
        public ScriptExecutionError Error;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
    }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
        public int Position;
        public PlayerProfileModel Profile;
    }

    public class GetUserDataRequest
    {
        public string PlayFabId;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class SubtractUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    /// <summary>
    /// Only Balance here; the SDK's result also reports BalanceChange and VirtualCurrency.
    /// </summary>
    public class ModifyUserVirtualCurrencyResult
    {
        public int Balance;
    }
}
