/*
 * Keeps a scene-persistent Photon client that connects with the application version, joins a typed
 * SQL lobby and then starts one PhotonFindMatchOperation on its own GameObject. That operation's
 * Context callbacks become the public signals: all loaded goes to phase 1, all playing goes to
 * phase 2 with the start timestamp, and no match goes to AI initialization. It also watches room
 * properties for the MU/CU ready flags, the post-match record AM and the start time ST, and
 * updates Playfab data and ends the game as they arrive. The crown band used for matchmaking comes
 * from the player's league.
 */
using System;
using System.Collections;
using Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem;
using Assets.Scripts.Core;
using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Photon;
using Assets.Scripts.Photon.CustomPhotonTypes;
using ExitGames.Client.Photon;
using DorlaVia.Server.Playfab;
using DorlaVia.Utils;
using strange.extensions.signal.impl;
using UnityEngine;
using Object = UnityEngine.Object;

public class PhotonManager : Photon.PunBehaviour
{
    /// <summary>
    /// When set, reading typedLobby returns the debug lobby and resets TimeToPlayerSearch.
    /// </summary>
    public static bool isDeveloper;
    
    private bool isConnecting;
    private bool rejoin;

    public bool playerDisconnected;

    /// <summary>
    /// Seconds the room creator waits for a second player before falling back to AI; each new
    /// search receives this value.
    /// </summary>
    public static float TimeToPlayerSearch = 10f;

    private static int _league;

    public double MatchStartTime { get; private set; }
    
    [Serializable]
    public class HeroesInfoType
    {
        public HeroInfoType[] Heroes;
    }

    [Serializable]
    public class SearchRange
    {
        public float Low { get; set; }
        public float High { get; set; }

        public float Size => High - Low;

        public static bool operator <(SearchRange lhs, SearchRange rhs)
        {
            return lhs.Size < rhs.Size;
        }

        public static bool operator >(SearchRange lhs, SearchRange rhs)
        {
            return lhs.Size > rhs.Size;
        }
    }
    
    private string GameVersion => Application.version;

    /// <summary>
    /// Holds the running search; once that component destroys itself, Unity's null comparison lets
    /// SearchAndJoinOpenedRoom start another.
    /// </summary>
    private PhotonFindMatchOperation _findMatchOperation;
    
    private readonly Signal _signalOnPlayersLoaded = new Signal();
    private readonly Signal _signalReadyToPlayPhase1 = new Signal();
    private readonly Signal<int> _signalReadyToPlayPhase2 = new Signal<int>();
    private readonly Signal _signalInitializeAI = new Signal();
    private readonly Signal _signalOnDeactivateCloseBtn = new Signal();

    private void Awake()
    {
        DontDestroyOnLoad(this);
        Singleton<Game>.Instance.RegisterMatchMaker(this);
        // Auto-join is off because OnConnectedToMaster joins typedLobby itself instead of the
        // default lobby.
        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.automaticallySyncScene = true;
    }

    private void Start()
    {
    }

    /// <summary>
    /// Listeners subscribe through these read-only properties; the three matchmaking outcomes are
    /// dispatched by the private callbacks near the end of the class.
    /// </summary>
    public Signal SignalOnPlayersLoaded
    {
        get { return _signalOnPlayersLoaded; }
    }

    public Signal SignalReadyToPlayPhase1
    {
        get { return _signalReadyToPlayPhase1; }
    }

    public Signal<int> SignalReadyToPlayPhase2
    {
        get { return _signalReadyToPlayPhase2; }
    }

    public Signal SignalInitializeAI
    {
        get { return _signalInitializeAI; }
    }

    public Signal SignalOnDeactivateCloseBtn
    {
        get { return _signalOnDeactivateCloseBtn; }
    }

    public static TypedLobby typedLobby
    {
        // A new lobby is built on every read, so it follows the current isDeveloper and
        // DamageOnPlayers values; the lobby join and each room search or creation must use the
        // same lobby for players to meet.
        get
        {
            if (!isDeveloper)
            {
                return Assets.Scripts.Data.GlobalData.ApplicationData.DamageOnPlayers
                    ? new TypedLobby("FFFOnlineDamage", LobbyType.SqlLobby)
                    : new TypedLobby("FFFOnline", LobbyType.SqlLobby);
            }
            else
            {
                // Reading the lobby in developer mode also overwrites TimeToPlayerSearch.
                TimeToPlayerSearch = 10;
                return new TypedLobby("FFFDebug", LobbyType.SqlLobby);
            }
        }
    }

    public bool Connect()
    {
        return PhotonNetwork.ConnectUsingSettings(GameVersion);
    }

    public override void OnConnectedToMaster()
    {
        PhotonNetwork.JoinLobby(typedLobby);
    }

    public IEnumerator ConnectionReconnect()
    {
        // Waits half a second of real time, ignoring time scale, before connecting again through
        // Game.PhotonMM.
        yield return new WaitForSecondsRealtime(0.5f);
        Game.PhotonMM.Connect();
    }

    public override void OnCustomAuthenticationFailed(string debugMessage)
    {
        base.OnCustomAuthenticationFailed(debugMessage);
        StartCoroutine(ConnectionReconnect());
    }

    public override void OnJoinedLobby()
    {
        StartGame();
    }

    public static int League
    {
        set { _league = value; }
    }

    public void StartGame()
    {
        playerDisconnected = false;
        isConnecting = true;

        Game.WindowExt.SetLoadingPopUpActive(false);

        // The search starts only while connected; otherwise this call only resets the flags and
        // hides the loading popup.
        if (PhotonNetwork.connected)
        {
            SearchAndJoinOpenedRoom();
        }
    }

    public void CancelMatchmaking()
    {
        if (_findMatchOperation != null)
        {
            _findMatchOperation.Cancel();
        }
    }
    
    public void SearchAndJoinOpenedRoom()
    {
        if (_findMatchOperation != null)
        {
            Debug.LogError("Attempted to start a new FindMatchOperation while one is already running!");
            return;
        }
        
        // As a component on this same GameObject, the operation receives Photon callbacks
        // alongside this manager.
        _findMatchOperation = gameObject.AddComponent<PhotonFindMatchOperation>();
        _findMatchOperation.TryFindMatch(GetSearchRange(), TimeToPlayerSearch, new PhotonFindMatchOperation.Context
        {
            CallbackOnAllPlayersLoaded = OnAllPlayersLoaded,
            CallbackOnAllPlayersPlaying = OnAllPlayersPlaying,
            CallbackOnNoMatchFound = OnNoMatchFound,
        });
    }

    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        base.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);

        // Each client writes its own ready flag, so the check fires on the change that completes
        // the pair, comparing the new value against the flag already stored.
        bool masterFlagSetLast = propertiesThatChanged.ContainsKey("MU") &&
                                 PhotonNetwork.room.CustomProperties.ContainsKey("CU") &&
                                 (string) propertiesThatChanged["MU"] == "true" &&
                                 (string) PhotonNetwork.room.CustomProperties["CU"] == "true";
        bool clientFlagSetLast = propertiesThatChanged.ContainsKey("CU") &&
                                 PhotonNetwork.room.CustomProperties.ContainsKey("MU") &&
                                 (string) propertiesThatChanged["CU"] == "true" &&
                                 (string) PhotonNetwork.room.CustomProperties["MU"] == "true";

        if (masterFlagSetLast)
        {
            PhotonPlayfab.Instance.CallValidator(
                (string) PhotonNetwork.room.CustomProperties["MP"],
                (string) PhotonNetwork.room.CustomProperties["CP"]);
        }

        if (clientFlagSetLast)
        {
            PhotonPlayfab.Instance.CallValidator(
                (string) PhotonNetwork.room.CustomProperties["MP"],
                (string) PhotonNetwork.room.CustomProperties["CP"]);
        }

        if (propertiesThatChanged.ContainsKey("AM"))
        {
            // AM is cast to PostMatchTmpData, so it must be stored as that type; Won is kept on
            // the master client and inverted on the other, and crowns become the new OwnPts before
            // the end-of-game window opens.
            var postMatchData =
                (PostMatchTmpData) PhotonNetwork.room.CustomProperties["AM"];
            Singleton<PlayfabManager>.Instance.LastMatchResults = new MatchResults(
                postMatchData.OrigLoserPts,
                postMatchData.OrigWinnerPts,
                postMatchData.LoserPts,
                postMatchData.WinnerPts,
                PhotonNetwork.isMasterClient ? postMatchData.Won : !postMatchData.Won);

            Singleton<PlayfabManager>.Instance.Crowns = Singleton<PlayfabManager>.Instance.LastMatchResults.OwnPts;
            GlobalGameManager.Instance.EndGameAndShowAfterLevelWindow();
        }

        if (propertiesThatChanged.ContainsKey("ST"))
        {
            // ST is the joiner's PhotonNetwork.time at the moment of joining, stored as a double.
            Game.PhotonMM.MatchStartTime = (double) PhotonNetwork.room.CustomProperties["ST"];
        }
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        // Only failures on the game server are handled; both timeout causes return to the
        // multiplayer screen on either client.
        if (PhotonNetwork.Server == ServerConnection.GameServer)
        {
            switch (cause)
            {
                case DisconnectCause.DisconnectByClientTimeout:
                    if (PhotonNetwork.isMasterClient)
                    {
                        Game.ScreenMgr.ChangeScreen(ScreenIDs.MULTIPLAYER_SCREEN);
                    }
                    else
                    {
                        Game.ScreenMgr.ChangeScreen(ScreenIDs.MULTIPLAYER_SCREEN);
                    }

                    break;
                case DisconnectCause.DisconnectByServerTimeout:
                    if (!PhotonNetwork.isMasterClient)
                    {
                        Game.ScreenMgr.ChangeScreen(ScreenIDs.MULTIPLAYER_SCREEN);
                    }
                    else
                    {
                        Game.ScreenMgr.ChangeScreen(ScreenIDs.MULTIPLAYER_SCREEN);
                    }

                    break;
                default:
                    rejoin = false;
                    break;
            }
        }
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        // Marks this client as out of the room; StartGame clears it again.
        playerDisconnected = true;
    }

    private void OnAllPlayersLoaded()
    {
        SignalReadyToPlayPhase1.Dispatch();
    }

    private void OnAllPlayersPlaying(int gameStartTimestamp)
    {
        SignalReadyToPlayPhase2.Dispatch(gameStartTimestamp);
    }

    private void OnNoMatchFound()
    {
        SignalInitializeAI.Dispatch();
    }

    public static SearchRange GetSearchRange()
    {
        MultiplayerLeague league;
        // When a previous match is recorded, the league comes from OrigOwnPts of that result
        // rather than from the current crowns.
        if (Singleton<PlayfabManager>.Instance.LastMatchResults != null)
        {
            league = MultiplayerLeaguesManager.Instance.GetLeagueByCrowns(Singleton<PlayfabManager>.Instance.LastMatchResults.OrigOwnPts);
        }
        else
        {
            league = MultiplayerLeaguesManager.Instance.GetLeagueByCrowns(Singleton<PlayfabManager>.Instance.Crowns);
        }

        return league.LobbyThresholdRange;
    }
}
