/*
 * Checks PhotonManager matchmaking against a rival peer and PlayFab accounts. It covers joining
 * the lobby, widening the SQL crowns filter before creating a room and falling back to AI, and
 * joining a rival's room. It also covers the room-property handshake through preloading, loaded
 * and playing, post-match validation and results, and the failure paths. The constructor prepares
 * a 300-crown player, a rival whose user data give 40 DMPoints and formation 2, two leagues and
 * the window manager, then adds PhotonManager on the Game object. Counters ai and phase1 and the
 * value phase2 record the three signals; phase2 starts at -1 so a phase-2 signal that never came
 * stays visible.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Core.View.Screen;
using Assets.Scripts.Data;
using Assets.Scripts.Match;
using Assets.Scripts.Objects.Formations;
using Assets.Scripts.Photon;
using Assets.Scripts.Photon.CustomPhotonTypes;
using DorlaVia.Server.Playfab;
using ExitGames.Client.Photon;
using PlayFab;
using TMPro;
using UnityEngine;
using Xunit;

public class MatchmakingTests : EngineTest
{
    PhotonManager mm;
    int ai, phase1, phase2 = -1;
    readonly PhotonRemotePeer rival = new PhotonRemotePeer();

    // 300 crowns (2nd league: range .5..1.5), the rival, windows, the Game object with PhotonManager.
    public MatchmakingTests()
    {
        // The device id equals the customId given to the "me" account, tying this device to that
        // account.
        Host.DeviceId = "D";
        PlayFabStandIn.AddPlayer("me", "Me", customId: "D").Statistics["Crowns"] = 300;
        PlayerAccount r = PlayFabStandIn.AddPlayer("rival", "Rival");
        r.UserData["DMPoints"] = "40";
        r.UserData["FormationID"] = "2";
        new GameObject("P").AddComponent<PlayfabManager>();
        new GameObject("L").AddComponent<MultiplayerLeaguesManager>().Leagues = new List<MultiplayerLeague> { League(0, .8f), League(200, .5f) };
        Host.Step();
        WindowManager wm = new GameObject("W").AddComponent<WindowManager>();
        wm.LoadingPopUp = new GameObject("Loading");
        Host.RegisterPrefab("Windows/A", Host.CreatePrefab("A", null, typeof(RectTransform)));
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.AfterLevelWindow, PathToPrefab = "A" });
        PhotonManager.isDeveloper = false;
        // Ten seconds of searching before the AI fallback, which the create-room test times
        // against.
        PhotonManager.TimeToPlayerSearch = 10f;
        GlobalData.ApplicationData.DamageOnPlayers = false;
        MultiplayerData.CurrentOpponent = new OpponentData();
        mm = new GameObject("Game", typeof(Game), typeof(PhotonPlayfab)).AddComponent<PhotonManager>();
        mm.SignalInitializeAI.AddListener(() => ai++);
        mm.SignalReadyToPlayPhase1.AddListener(() => phase1++);
        mm.SignalReadyToPlayPhase2.AddListener(ts => phase2 = ts);
        Host.Step();
    }

    /// <summary>
    /// High is 2 minus Low, so each range is symmetric around 1: League(0, .8f) gives .8..1.2 and
    /// League(200, .5f) gives .5..1.5.
    /// </summary>
    static MultiplayerLeague League(int min, float low) => new MultiplayerLeague { MinCrowns = min, LobbyThresholdRange = new PhotonManager.SearchRange { Low = low, High = 2 - low } };

    object Prop(string key) => PhotonNetwork.room.CustomProperties[key];
    /// <summary>
    /// The find-match operation lives as a component while a search runs, so its presence means
    /// searching.
    /// </summary>
    bool Searching => mm.GetComponent<PhotonFindMatchOperation>() != null;

    void Search(int frames = 8)
    {
        mm.Connect();
        Host.Steps(frames);
    }

    // A PvP match manager.
    static GlobalGameManager StartMatch()
    {
        MultiplayerData.PvP = true;
        new GameObject("F").AddComponent<FormationManager>().Formations = new List<Formation> { new Formation { Player4Positions = Enumerable.Repeat(Vector3.zero, 4).ToList() } };
        Host.RegisterPrefab("DeathPlayerUnit-c#", Host.CreatePrefab("H", null, typeof(Rigidbody), typeof(PhotonSimulationController), typeof(BaseHeroController)));
        GameObject go = new GameObject("M");
        // Inactive while the bar fields are set, so the manager starts with them in place once
        // activated and stepped twice.
        go.SetActive(false);
        var m = go.AddComponent<DeathmatchGlobalGameManager>();
        m.OpponentCardsBar = new GameObject("Bar").AddComponent<OpponentCardsBarView>();
        m.OpponentCardsBar.CrownsText = new GameObject("T").AddComponent<TextMeshProUGUI>();
        go.SetActive(true);
        Host.Steps(2);
        return m;
    }

    [Fact]
    public void ConnectJoinsTheLobbyAndSearches()
    {
        Assert.Same(mm, Game.PhotonMM);
        // Joining the lobby is left to Connect rather than done automatically.
        Assert.False(PhotonNetwork.autoJoinLobby);
        Search(2);
        Assert.Equal(Application.version, PhotonNetwork.gameVersion);
        Assert.Equal(("FFFOnline", LobbyType.SqlLobby), (PhotonStandIn.Lobby.Name, PhotonStandIn.Lobby.Type));
        Assert.False(WindowManager.Instance.LoadingPopUp.activeSelf);
        Assert.Single(PhotonStandIn.SqlFilters);
        // The lobby name follows DamageOnPlayers and then isDeveloper; assigning 3 s while
        // isDeveloper is on still reads back 10.
        GlobalData.ApplicationData.DamageOnPlayers = true;
        Assert.Equal("FFFOnlineDamage", PhotonManager.typedLobby.Name);
        PhotonManager.isDeveloper = true;
        PhotonManager.TimeToPlayerSearch = 3f;
        Assert.Equal("FFFDebug", PhotonManager.typedLobby.Name);
        Assert.Equal(10f, PhotonManager.TimeToPlayerSearch);
    }

    [Fact]
    public void NoFittingRoom_FilterWidensThenCreatesRoomThenAI()
    {
        // The rival's room at 149 crowns lies outside even the widest filter, whose bound is
        // strictly greater than 149.
        rival.OpenRoom("far", 149);
        Search();
        // Four filters widen around 300 in steps of about 37.5. The last is the league's .5..1.5
        // range, 150 to 450, pushed out by one crown on each side.
        Assert.Equal(new[] { "338 > C0 AND C0 > 261", "376 > C0 AND C0 > 224", "413 > C0 AND C0 > 186", "451 > C0 AND C0 > 149" }, PhotonStandIn.SqlFilters);
        // With no room found, the player creates a two-seat room named after its PlayFab id and
        // becomes master.
        Assert.Equal(("me", 2, true), (PhotonNetwork.room.Name, PhotonNetwork.room.MaxPlayers, PhotonNetwork.isMasterClient));
        Assert.Equal(new object[] { 300, "Preloading", "Preloading", "me", "Me", "1" }, new[] { "C0", "GS", "MS", "MP", "MN", "ML" }.Select(Prop));
        // AI starts only once the 10 s search time has run out: not at 9.8 s, but by 10.1 s, and
        // the search operation is then gone.
        Host.RunFor(9.8f);
        Assert.Equal(0, ai);
        Host.RunFor(.3f);
        Assert.Equal(1, ai);
        Assert.False(Searching);
    }

    [Fact]
    public void SearchRangeIsLeagueOfLastOriginalPoints()
    {
        Assert.Equal(.5f, PhotonManager.GetSearchRange().Low);
        // Once LastMatchResults is set, the range comes from the league of its original points
        // rather than the current 300 crowns, here the first league with Low .8.
        PlayfabManager.Instance.LastMatchResults = new MatchResults(100, 400, 90, 410, false);
        Assert.Equal(.8f, PhotonManager.GetSearchRange().Low);
    }

    [Fact]
    public void JoinerPublishesItselfAndLoadsCreator()
    {
        // 280 crowns fall inside the first filter, 261..338, so the player joins as client.
        rival.OpenRoom("r", 280, new Hashtable { { "MP", "rival" } });
        Search(6);
        Assert.Equal(("r", false), (PhotonNetwork.room.Name, PhotonNetwork.isMasterClient));
        // The joiner writes its own client entries: state, PlayFab id, name and the same "1" the
        // creator writes under ML.
        Assert.Equal(new object[] { "Preloading", "me", "Me", "1" }, new[] { "CS", "CP", "CN", "CL" }.Select(Prop));
        Assert.Equal((double)Prop("ST"), mm.MatchStartTime);
        // Opponent data come from the creator's user data: 40 DMPoints and formation 2.
        Assert.Equal((40, 2), (MultiplayerData.CurrentOpponent.DMPoints, MultiplayerData.OpponentFormationID));
        // A joiner never falls back to AI, even after the 10 s search time.
        Host.RunFor(11f);
        Assert.Equal(0, ai);
    }

    void CreatorMeetsRival()
    {
        // No room exists, so the player creates one; the rival then joins and publishes its client
        // entries.
        Search();
        rival.JoinLocalRoom();
        rival.SetRoomProperties(new Hashtable { { "CS", "Preloading" }, { "CP", "rival" }, { "CN", "Rival" }, { "CL", "7" } });
        Host.Steps(2);
    }

    [Fact]
    public void CreatorLoadsJoinerAndStopsWaiting()
    {
        CreatorMeetsRival();
        // Once the rival's entries arrive, the creator has its 40 DMPoints and keeps the search
        // open past 10 s without starting AI.
        Assert.Equal(40, MultiplayerData.CurrentOpponent.DMPoints);
        Host.RunFor(11f);
        Assert.Equal(0, ai);
        Assert.True(Searching);
    }

    [Fact]
    public void HandshakeSignalsLoadedThenPlaying()
    {
        CreatorMeetsRival();
        StartMatch();
        // Starting the match marks the creator Loaded while the game state stays Preloading.
        Assert.Equal(("Loaded", "Preloading", 0), (Prop("MS"), Prop("GS"), phase1));
        rival.SetRoomProperties(new Hashtable { { "CS", "Loaded" } });
        // When the rival also reports Loaded, phase 1 fires once and the creator moves to Playing;
        // phase 2 still waits.
        Host.Steps(3);
        Assert.Equal((1, "Playing", -1), (phase1, Prop("MS"), phase2));
        rival.SetRoomProperties(new Hashtable { { "CS", "Playing" } });
        Host.Steps(2);
        // Phase 2 fires once both sides play, carrying the room's TS value, and the search has
        // ended.
        Assert.Equal(("Playing", (int)Prop("TS")), (Prop("GS"), phase2));
        Assert.False(Searching);
    }

    [Fact]
    public void UploadsCallValidatorAndAMEndsMatchForClient()
    {
        rival.OpenRoom("r", 280, new Hashtable { { "MP", "rival" } });
        Search(6);
        GlobalGameManager m = StartMatch();
        // The master's upload flag alone triggers no CloudScript call; validation runs once this
        // client's CU flag is also set, naming the rival as master.
        rival.SetRoomProperties(new Hashtable { { "MU", "true" } });
        Host.Step();
        Assert.Empty(PlayFabStandIn.CloudScriptCalls);
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { "CU", "true" } });
        Host.Step();
        Assert.Equal("ValidateMatch { master = rival, client = me }", string.Join(";", PlayFabStandIn.CloudScriptCalls.Select(c => c.FunctionName + " " + c.FunctionParameter)));
        // AM is written from the master's side with Won true, so this client takes the loser's
        // points, 300 before and 284 after, and its crowns become 284.
        rival.SetRoomProperties(new Hashtable { { "AM", new PostMatchTmpData { Won = true, OrigLoserPts = 300, OrigWinnerPts = 280, LoserPts = 284, WinnerPts = 296 } } });
        Host.Steps(2);
        MatchResults r = PlayfabManager.Instance.LastMatchResults;
        Assert.Equal((false, 300, 284, 284), (r.Won, r.OrigOwnPts, r.OwnPts, PlayfabManager.Instance.Crowns));
        Assert.True(m.MatchEnded);
        Assert.True(WindowManager.Instance.IsWindowOpened(WindowID.AfterLevelWindow));
    }

    [Fact]
    public void AIWhenRequestNotSentOrCreateFails()
    {
        // Searching before Connect has sent no request, so the AI starts at once.
        mm.SearchAndJoinOpenedRoom();
        Assert.Equal(1, ai);
        Host.Step();
        // The rival holds a room named "me" at 9000 crowns, outside every filter; creating this
        // player's room under that same name fails and the AI starts a second time.
        rival.OpenRoom("me", 9000);
        Search();
        Assert.Equal(2, ai);
    }

    [Fact]
    public void SecondSearchRefusedAndCancelEndsSearch()
    {
        Search();
        // A second search while one runs logs an error; cancelling then removes the search, and no
        // more filters or AI follow.
        mm.SearchAndJoinOpenedRoom();
        Assert.Equal(LogType.Error, Host.Logs.Last().type);
        mm.CancelMatchmaking();
        Host.Step();
        Assert.False(Searching);
        Host.RunFor(11f);
        Assert.Equal((0, 4), (ai, PhotonStandIn.SqlFilters.Count));
    }

    [Theory]
    [InlineData(DisconnectCause.DisconnectByClientTimeout, ScreenIDs.MULTIPLAYER_SCREEN)]
    [InlineData(DisconnectCause.DisconnectByServerTimeout, ScreenIDs.MULTIPLAYER_SCREEN)]
    [InlineData(DisconnectCause.Exception, null)]
    public void GameServerTimeoutGoesToMultiplayerScreen(DisconnectCause cause, string screen)
    {
        // A failure before any search leaves the screen alone; after a search, client and server
        // timeouts go to the multiplayer screen and other causes do not.
        PhotonStandIn.FailConnection(cause);
        Assert.Null(Game.ScreenMgr.CurrentScreenID);
        Search();
        PhotonStandIn.FailConnection(cause);
        Assert.Equal(screen, Game.ScreenMgr.CurrentScreenID);
    }

    [Fact]
    public void AuthFailReconnectsAfterHalfSecondAndLeaveMarks()
    {
        mm.Connect();
        PhotonStandIn.FailCustomAuthentication("expired");
        // Reconnection waits half a second: still disconnected at 0.45 s, connected by 0.55 s.
        Host.RunFor(.45f);
        Assert.False(PhotonNetwork.connected);
        Host.RunFor(.1f);
        Assert.True(PhotonNetwork.connected);
        Host.Steps(8);
        // Leaving the room after the search marks the player as disconnected.
        PhotonNetwork.LeaveRoom();
        Host.Step();
        Assert.True(mm.playerDisconnected);
    }
}
