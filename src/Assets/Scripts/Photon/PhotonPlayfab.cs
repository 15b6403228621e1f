using Assets.Scripts.Data;
using DorlaVia.Server.Playfab;
using DorlaVia.Utils;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace Assets.Scripts.Photon
{
    /// <summary>
    /// The server calls of a Photon match: the match validator and the opponent's data.
    /// </summary>
    public class PhotonPlayfab : Singleton<PhotonPlayfab>
    {
        /// <summary>
        /// Asks the server (cloud script "ValidateMatch") to validate the match of these two players.
        /// </summary>
        public void CallValidator(string master, string client)
        {
            var request = new ExecuteCloudScriptRequest
            {
                FunctionName = "ValidateMatch",
                FunctionParameter = new { master, client },
                RevisionSelection = PlayfabManager.Instance.CloudScriptRevision,
                GeneratePlayStreamEvent = true,
            };
            PlayFabClientAPI.ExecuteCloudScript(request,
                result => Debug.Log("Match validation requested"),
                error => Debug.LogError("Match validation failed: " + error.GenerateErrorReport()));
        }

        /// <summary>
        /// Fills MultiplayerData's opponent from that player's user data ("FormationID", "DMPoints").
        /// </summary>
        public void LoadOpponentHeroes(string id)
        {
            PlayFabClientAPI.GetUserData(new GetUserDataRequest { PlayFabId = id }, result =>
            {
                UserDataRecord record;
                if (result.Data.TryGetValue("FormationID", out record))
                {
                    MultiplayerData.OpponentFormationID = int.Parse(record.Value);
                }
                if (result.Data.TryGetValue("DMPoints", out record))
                {
                    MultiplayerData.CurrentOpponent.DMPoints = int.Parse(record.Value);
                }
            }, error => Debug.LogError("Loading the opponent failed: " + error.GenerateErrorReport()));
        }
    }
}
