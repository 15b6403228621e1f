/*
 * Runs one two-player matchmaking attempt as a temporary component. It joins a random room whose
 * lobby crown value C0 lies in a band around the player's crowns, widens the band one step at a
 * time, and creates its own room once the band reaches the full range. Photon callbacks drive the
 * rest: the room creator waits a limited time for a second player, both sides publish their state,
 * name and level as room properties, and changes to those properties fire the Context callbacks.
 * Reporting no match or all players playing, or a call to Cancel, destroys the component, so each
 * search needs a fresh instance.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using JetBrains.Annotations;
using DorlaVia.Utils;
using UnityEngine;
using Object = UnityEngine.Object;

public class PhotonFindMatchOperation : Photon.PunBehaviour
{
    [PublicAPI]
    public class Context
    {
        public Action CallbackOnAllPlayersLoaded;
        public Action<int> CallbackOnAllPlayersPlaying;
        public Action CallbackOnNoMatchFound;
    }

    private PhotonFindMatchOperation.Context _context;
    private float _timeToWaitForClient;
    private PhotonManager.SearchRange _maxSearchRange;
    /// <summary>
    /// Starts as the range 1..1, whose size is zero, so the first ExpandSearchRange in TryFindMatch
    /// yields the narrowest real band.
    /// </summary>
    private PhotonManager.SearchRange _currentSearchRange = new PhotonManager.SearchRange {Low = 1f, High = 1f};

    private Coroutine _waitForClientCoroutine;
    /// <summary>
    /// -1 means not started; TryFindMatch sets it to the unscaled start time and uses it only to
    /// reject a second call on the same instance.
    /// </summary>
    private float _startTime = -1f;

    private ExitGames.Client.Photon.Hashtable RoomProperties => PhotonNetwork.room.CustomProperties;

    public void TryFindMatch(PhotonManager.SearchRange maxSearchRange, float timeToWaitForClient,
        PhotonFindMatchOperation.Context context)
    {
        if (_startTime > 0f)
        {
            Debug.LogError("TryToConnect() called even though we're already connecting! Ignoring...");
            return;
        }
        
        _context = context;
        _maxSearchRange = maxSearchRange;

        // Expands before the first join so the first filter already spans one step; this needs
        // _maxSearchRange to be assigned first.
        ExpandSearchRange();

        _timeToWaitForClient = timeToWaitForClient;
        _startTime = Time.unscaledTime;
        TryJoinRandomRoom();
    }

    public void Cancel()
    {
        if (_waitForClientCoroutine != null)
        {
            StopCoroutine(_waitForClientCoroutine);
        }

        FinishOperation();
    }

    private void TryJoinRandomRoom()
    {
        var sqlFilter = GetSearchString(_currentSearchRange);
        // Looks only at rooms with an expected maximum of 2 players in the typed SQL lobby; false
        // means the request could not be sent, while a search that finds no room is reported later
        // through OnPhotonRandomJoinFailed.
        var success = PhotonNetwork.JoinRandomRoom(
            null,
            (byte) 2,
            MatchmakingMode.FillRoom,
            PhotonManager.typedLobby,
            sqlFilter,
            null);

        if (!success)
        {
            Debug.LogError($"Failed to send request to join random room. Will fall back to AI.");
            OnNoMatchFound();
        }
    }

    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        // Compares sizes through SearchRange's operator: with max 0.5..1.5 (size 1.0) the joins
        // use sizes 0.25, 0.5, 0.75 and 1.0, and after the fourth failure 1.0 is not below 1.0, so
        // a room is created.
        if (_currentSearchRange < _maxSearchRange)
        {
            ExpandSearchRange();
            TryJoinRandomRoom();
            return;
        }

        CreateRoom();
    }

    private void CreateRoom()
    {
        // C0 holds the creator's crowns and is listed as a lobby property so other searchers' SQL
        // filters can match it; the room is named by the creator's PlayfabId.
        var customRoomProperties = new ExitGames.Client.Photon.Hashtable() { { "C0", Singleton<DorlaVia.Server.Playfab.PlayfabManager>.Instance.Crowns } };
        var lobbyFilter = new[] { "C0" };

        var success = PhotonNetwork.CreateRoom(
            Singleton<DorlaVia.Server.Playfab.PlayfabManager>.Instance.PlayfabId,
            new RoomOptions
            {
                MaxPlayers = 2,
                CustomRoomProperties = customRoomProperties,
                CustomRoomPropertiesForLobby = lobbyFilter
            },
            PhotonManager.typedLobby
        );

        if (!success)
        {
            Debug.LogError("Failed to send request to create room. Will fall back to AI.");
            OnNoMatchFound();
        }
    }

    public override void OnJoinedRoom()
    {
        Assets.Scripts.Core.Game.PhotonMM.SignalOnDeactivateCloseBtn.Dispatch();

        var hash = new ExitGames.Client.Photon.Hashtable();
        // A count of 1 means this client created the room, so it writes the M* keys and owns the
        // timeout; the joiner writes the C* keys and ST, and its CP write is what stops the
        // creator's wait.
        if (PhotonNetwork.room.PlayerCount == 1)
        {
            // first player to join
            hash.Add("GS", GameStateEnum.Preloading.ToString());
            hash.Add("MS", GameStateEnum.Preloading.ToString());
            hash.Add("MP", Singleton<DorlaVia.Server.Playfab.PlayfabManager>.Instance.PlayfabId);
            PhotonNetwork.room.SetCustomProperties(hash);

            this._waitForClientCoroutine = StartCoroutine(WaitForClient());
        }
        else
        {
            // second player to join
            hash.Add("CS", GameStateEnum.Preloading.ToString());
            hash.Add("CP", Singleton<DorlaVia.Server.Playfab.PlayfabManager>.Instance.PlayfabId);
            hash.Add("ST", PhotonNetwork.time);
            PhotonNetwork.room.SetCustomProperties(hash);
        }

        SetupBaseInfo();
    }

    private IEnumerator WaitForClient()
    {
        // Uses unscaled time, so pausing or slowing the game does not lengthen the wait; unless
        // OnClientFound or Cancel stops it first, it ends the operation as no match.
        var endTime = Time.unscaledTime + _timeToWaitForClient;
        while (Time.unscaledTime < endTime)
        {
            yield return null;
        }

        OnNoMatchFound();
    }
    
    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        base.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);

        // MS and CS are read from the merged room properties, not from this change set.
        if (propertiesThatChanged.ContainsKey("GS"))
        {
            GameStateEnum gameState = GameState.Parse(propertiesThatChanged["GS"]);
            OnGameStateChanged(gameState);
        }

        if (propertiesThatChanged.ContainsKey("CP"))
        {
            if (RoomProperties.ContainsKey("MP"))
            {
                // The master loads the joiner's heroes from CP; the other client loads the
                // creator's heroes from MP.
                if (PhotonNetwork.isMasterClient)
                {
                    Assets.Scripts.Photon.PhotonPlayfab.Instance.LoadOpponentHeroes((string) PhotonNetwork.room.CustomProperties["CP"]);
                }
                else
                {
                    Assets.Scripts.Photon.PhotonPlayfab.Instance.LoadOpponentHeroes((string) PhotonNetwork.room.CustomProperties["MP"]);
                }
            }

            // Runs even when MP is absent, so the timeout stops as soon as CP arrives.
            OnClientFound();
        }
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonCreateRoomFailed(codeAndMsg);
        OnNoMatchFound();
    }

    private void OnClientFound()
    {
        if (_waitForClientCoroutine != null)
        {
            StopCoroutine(_waitForClientCoroutine);
        }
    }

    private void OnGameStateChanged(GameStateEnum gameState)
    {
        // Nothing fires until both players have written a state; GS must equal both MS and CS, so
        // Loaded or Playing fires only when all three agree.
        if (!RoomProperties.ContainsKey("MS")
            || !RoomProperties.ContainsKey("CS"))
        {
            return;
        }

        var matchStateMaster = GameState.Parse(RoomProperties["MS"]);
        var matchStateClient = GameState.Parse(RoomProperties["CS"]);

        if (gameState == GameStateEnum.Loaded
            && matchStateMaster == GameStateEnum.Loaded
            && matchStateClient == GameStateEnum.Loaded)
        {
            OnAllPlayersLoaded();
            // Don't finish operation here as there is no guarantee that a message hasn't already been queued.
            return;
        }

        if (gameState == GameStateEnum.Playing
            && matchStateMaster == GameStateEnum.Playing
            && matchStateClient == GameStateEnum.Playing)
        {
            OnAllPlayersPlaying();
        }
    }

    private void OnAllPlayersLoaded()
    {
        if (_context?.CallbackOnAllPlayersLoaded != null)
        {
            _context.CallbackOnAllPlayersLoaded.Invoke();
        }
    }

    private void OnAllPlayersPlaying()
    {
        if (_context?.CallbackOnAllPlayersPlaying != null)
        {
            // TS is unboxed directly to int, so it must be stored as an int; it is read only when
            // a playing callback exists.
            var gameStartTimestamp = (int) RoomProperties["TS"];
            _context.CallbackOnAllPlayersPlaying.Invoke(gameStartTimestamp);
        }

        FinishOperation();
    }

    private void OnNoMatchFound()
    {
        if (_context?.CallbackOnNoMatchFound != null)
        {
            _context.CallbackOnNoMatchFound.Invoke();
        }

        FinishOperation();
    }

    private void FinishOperation()
    {
        // Removes only this component, which also stops its coroutines; the manager's reference
        // then compares equal to null, allowing a new search.
        Destroy(this);
    }

    private void SetupBaseInfo()
    {
        string playerName = Singleton<DorlaVia.Server.Playfab.PlayfabManager>.Instance.PlayerName;
        string level = Singleton<DorlaVia.Server.Playfab.PlayfabManager>.Instance.Player.Level.ToString();

        var hash = new ExitGames.Client.Photon.Hashtable();
        // Separate keys for master and client keep the two SetCustomProperties calls from
        // overwriting each other's name and level.
        if (PhotonNetwork.isMasterClient)
        {
            hash.Add("MN", playerName);
            hash.Add("ML", level);
        }
        else
        {
            hash.Add("CN", playerName);
            hash.Add("CL", level);
        }

        PhotonNetwork.room.SetCustomProperties(hash);
    }

    private void ExpandSearchRange()
    {
        // Each bound moves a quarter of its distance from 1 per call: with max 0.5..1.5 both steps
        // are 0.125, so 1..1 becomes 0.875..1.125 and then 0.75..1.25, and MoveTowards never
        // passes the max.
        float lowStepSize = Mathf.Abs(1f - _maxSearchRange.Low) / 4f;
        float highStepSize = Mathf.Abs(1f - _maxSearchRange.High) / 4f;
        _currentSearchRange.Low = Mathf.MoveTowards(_currentSearchRange.Low, _maxSearchRange.Low, lowStepSize);
        _currentSearchRange.High = Mathf.MoveTowards(_currentSearchRange.High, _maxSearchRange.High, highStepSize);
    }

    private static string GetSearchString(PhotonManager.SearchRange searchRange)
    {
        int playerCrowns = Singleton<DorlaVia.Server.Playfab.PlayfabManager>.Instance.Crowns;
        // The filter bounds are exclusive, hence +1 and -1: 200 crowns with 0.75..1.25 gives 251
        // and 149, matching C0 from 150 to 250, and the upper bound is at least 50, so 20 crowns
        // still matches rooms up to 49.
        int upperCrowns = (int) (playerCrowns * searchRange.High) + 1;
               var maxCrowns = Mathf.Clamp(upperCrowns, 50, int.MaxValue);
               var minCrowns = (int) (playerCrowns * searchRange.Low) - 1;

        // sqlLobbyFilter allows matching against the lobby properties we set when creating the room.
        // Any property we want to filter on needs to be set as custom property for lobby.
        return $"{maxCrowns} > C0 AND C0 > {minCrowns}";
    }
}
