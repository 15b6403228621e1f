/*
 * Holds the formation layouts and the server's formation list. It turns a formation ID and slot
 * into a position for either team and sends formation choice and purchase requests to PlayFab
 * cloud script. SignalDeselectItem lets one formation entry tell the others which ID is no longer
 * in use.
 */
using Assets.Scripts.Objects.Formations;

using DorlaVia.Server.Playfab;
using DorlaVia.Utils;

using PlayFab;
using PlayFab.ClientModels;

using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;

using Assets.Scripts.Data;
using UnityEngine;

public class FormationManager : Singleton<FormationManager>
{
    public List<Formation> Formations;
    public List<FormationDef> PlayfabFormationsData;
    public static float fixedZ = -0.5f;

    private readonly Signal<int> _signalDeselectItem = new Signal<int>();
    public Signal<int> SignalDeselectItem {
        get {
            return _signalDeselectItem;
        }
    }

    /// <summary>
    /// Finds the formation by ID, falling back to the first one, then picks the position array for
    /// a team size of 1 to 4; any other size leaves a zero vector. z is fixed to fixedZ, and x and
    /// y are negated for the opponent: (2, -3) becomes (-2, 3, -0.5). unitIndex must lie within the
    /// chosen array.
    /// </summary>
    public Vector3 GetPositionInFormation(int formationID, int unitIndex, bool player, int numOfPlayers)
    {
        float direction;
        if (player) direction = 1f;
        else direction = -1f;

        Formation formationForPlayer = Formations.Find(f => f.ID == formationID);
        if (formationForPlayer == null) formationForPlayer = Formations[0];

        Vector3 result = new Vector3();
        switch (numOfPlayers)
        {
            case 4:
                result = formationForPlayer.Player4Positions[unitIndex];
                break;
            case 3:
                result = formationForPlayer.Player3Positions[unitIndex];
                break;
            case 2:
                result = formationForPlayer.Player2Positions[unitIndex];
                break;
            case 1:
                result = formationForPlayer.Player1Positions[unitIndex];
                break;
            default:
                break;
        }
        result.z = fixedZ;
        result.y *= direction;
        result.x *= direction;
        return result;
    }

    /// <summary>
    /// Sends the formation ID stored in GlobalData rather than a parameter, so that value must be
    /// set before the call.
    /// </summary>
    public void UpdateFormation(Action<ExecuteCloudScriptResult> callbackFine, Action<PlayFabError> callbackError)
    {
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "UpdateFormationInfo",
            FunctionParameter = new { formationID = GlobalData.ApplicationData.FormationID },
            RevisionSelection = PlayfabManager.Instance.CloudScriptRevision,
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request, callbackFine, callbackError);
    }

    /// <summary>
    /// The id is sent as the string it is stored as.
    /// </summary>
    public void BuyFormationOnServer(string id, Action<ExecuteCloudScriptResult> callbackFine, Action<PlayFabError> callbackError)
    {
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "BuyFormation",
            FunctionParameter = new { formationID = id },
            RevisionSelection = PlayfabManager.Instance.CloudScriptRevision,
            GeneratePlayStreamEvent = true,
        };
        PlayFabClientAPI.ExecuteCloudScript(request, callbackFine, callbackError);
    }
}
