/*
 * Runs PhotonManager through four sessions, each starting from a reset world and printing
 * timestamped results. The first searches with no open rooms and ends up creating a room. The
 * second joins a rival's room, drives the room-property handshake with a football manager and
 * takes the room's result. The third cancels a search, and the fourth fails custom authentication,
 * leaves a room and drops the connection. Session builds each world and hooks the manager's
 * signals to console output, while Running, Props and Say read and print state.
 */
using System;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Core;
using Assets.Scripts.Data;
using Assets.Scripts.Photon;
using Assets.Scripts.Photon.CustomPhotonTypes;
using DorlaVia.Server.Playfab;
using ExitGames.Client.Photon;
using PlayFab;
using UnityEngine;

/// <summary>Scene matchmaking: PhotonManager connects, searches by crowns and creates a room or joins one, falls back to the AI,
/// runs the ready handshake with the match manager, takes the room's results; then cancel and connection failures.</summary>
public static class MatchmakingScene
{
    public static void Run()
    {
        Console.WriteLine("-- 300 crowns (Silver league, LobbyThresholdRange 0.5..1.5), no open rooms");
        PhotonManager mm = Session();
        Console.WriteLine($"Awake: Game.PhotonMM is this manager {Game.PhotonMM == mm}, autoJoinLobby {PhotonNetwork.autoJoinLobby}, automaticallySyncScene {PhotonNetwork.automaticallySyncScene}");
        Console.WriteLine($"Connect() -> {mm.Connect()}");
        // Two steps cover connecting and joining the lobby, and the next five cover the search
        // attempts up to the room's creation.
        Host.Steps(2);
        Say($"connected with version {PhotonNetwork.gameVersion}, joined lobby {PhotonStandIn.Lobby.Name} ({PhotonStandIn.Lobby.Type}); loading popup active {WindowManager.Instance.LoadingPopUp.activeSelf}");
        Host.Steps(5);
        // Lists every SQL lobby filter the search sent, in order.
        Console.WriteLine("  filters tried: " + string.Join(" | ", PhotonStandIn.SqlFilters));
        Room room = PhotonNetwork.room;
        Say($"created room \"{room.Name}\": master {PhotonNetwork.isMasterClient}, max {room.MaxPlayers} players, {Props("C0", "GS", "MS", "MP", "MN", "ML")}");
        // Waits ten seconds in the created room; the next line shows whether the search component
        // is still attached.
        Host.RunFor(10f);
        Console.WriteLine($"  search running: {Running(mm)}");

        Console.WriteLine();
        Console.WriteLine("-- a remote player (Rival, PlayFab id rival) has an open room with C0 280");
        mm = Session();
        PhotonRemotePeer remote = new PhotonRemotePeer();
        // The rival's room already carries GS, MS, MP, MN and ML, and its C0 of 280 belongs to the
        // room joined below.
        remote.OpenRoom("rival-room", 280, new Hashtable { { "GS", "Preloading" }, { "MS", "Preloading" }, { "MP", "rival" }, { "MN", "Rival" }, { "ML", "7" } });
        mm.Connect();
        // Three steps connect, join the lobby and join the rival's room. Two more pass before the
        // opponent's loaded data is printed.
        Host.Steps(3);
        Say($"joined \"{PhotonNetwork.room.Name}\" with filter {PhotonStandIn.SqlFilters.Last()}: master {PhotonNetwork.isMasterClient}, {Props("CS", "CP", "CN", "CL")}");
        Host.Steps(2);
        Say($"opponent in the room {Props("MN", "ML")}, loaded: formation {MultiplayerData.OpponentFormationID}, DMPoints {MultiplayerData.CurrentOpponent.DMPoints}; MatchStartTime {mm.MatchStartTime:0.00}");

        // PvP mode and our formation are set before the manager is switched on, as in
        // PvpClientFootball.
        MultiplayerData.PvP = true;
        GlobalData.ApplicationData.FormationID = 0;
        FootballGlobalGameManager m = MatchWorld.Football(null);
        m.gameObject.SetActive(true);
        Host.Step();
        Say($"match manager started: {Props("CS")}");
        Say("Rival's device (master) marks MS=Loaded and, both being Loaded, GS=Loaded");
        // MS and GS go in separate calls because the master marks GS=Loaded only once both sides
        // are Loaded. The same two-step order repeats for Playing, with TS sent alongside GS.
        remote.SetRoomProperties(new Hashtable { { "MS", "Loaded" } });
        remote.SetRoomProperties(new Hashtable { { "GS", "Loaded" } });
        Host.Steps(2);
        Say($"our match manager marked {Props("CS")}; Rival marks MS=Playing, then GS=Playing TS=4242");
        remote.SetRoomProperties(new Hashtable { { "MS", "Playing" } });
        remote.SetRoomProperties(new Hashtable { { "GS", "Playing" }, { "TS", 4242 } });
        Host.Steps(2);
        Console.WriteLine($"  search running: {Running(mm)}, my turn {m.RoundTurnManager.IsMyTurn}");

        // MU is set alone and CU is set separately afterwards, so the cloud script count printed
        // after each step shows which flag the call follows.
        remote.SetRoomProperties(new Hashtable { { "MU", "true" } });
        Host.Step();
        Say($"MU=true from Rival: cloud scripts {PlayFabStandIn.CloudScriptCalls.Count}; the client's upload flag CU=true (no script sets it)");
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { "CU", "true" } });
        Host.Step();
        Say("cloud scripts " + string.Join(", ", PlayFabStandIn.CloudScriptCalls.Select(c => c.FunctionName + " " + c.FunctionParameter)));
        // The result arrives as a PostMatchTmpData in AM: the master won and went from 280 to 296,
        // and this device lost and went from 300 to 284.
        remote.SetRoomProperties(new Hashtable { { "AM", new PostMatchTmpData { Won = true, OrigWinnerPts = 280, OrigLoserPts = 300, WinnerPts = 296, LoserPts = 284 } } });
        Host.Steps(2);
        MatchResults r = PlayfabManager.Instance.LastMatchResults;
        Say($"AM (master won 280->296, loser 300->284): LastMatchResults won {r.Won}, {r.OrigOwnPts} -> {r.OwnPts}; Crowns {PlayfabManager.Instance.Crowns}; match ended {m.MatchEnded}, after-level window open {WindowManager.Instance.IsWindowOpened(WindowID.AfterLevelWindow)}");

        Console.WriteLine();
        Console.WriteLine("-- cancel a search");
        mm = Session();
        mm.Connect();
        // Seven steps bring the new session into a waiting room. Calling the search again there
        // writes a log line, which is read back from Host.Logs.
        Host.Steps(7);
        mm.SearchAndJoinOpenedRoom();
        Say($"waiting in room \"{PhotonNetwork.room.Name}\"; a second search logs: {Host.Logs.Last().message}");
        mm.CancelMatchmaking();
        Host.Step();
        Say($"CancelMatchmaking: search running {Running(mm)}");
        // Eleven seconds pass after the cancel; aiSignals counts how often the AI fallback fired
        // in the meantime.
        Host.RunFor(11f);
        Say($"11 s later: SignalInitializeAI {aiSignals} times");

        Console.WriteLine();
        Console.WriteLine("-- failures");
        mm = Session();
        mm.Connect();
        // Authentication fails right after Connect. The loop then steps frames until the manager
        // is connected again, with no limit on the count.
        PhotonStandIn.FailCustomAuthentication("ticket expired");
        Say($"Connect(): custom authentication failed, connected {PhotonNetwork.connected}");
        while (!PhotonNetwork.connected)
            Host.Step();
        Say("reconnected");
        Host.Steps(6);
        Say($"searched and created room \"{PhotonNetwork.room?.Name}\"; LeaveRoom()");
        // The effect of leaving the room is read back through the manager's playerDisconnected
        // flag.
        PhotonNetwork.LeaveRoom();
        Host.Step();
        Say($"left: playerDisconnected {mm.playerDisconnected}");
        mm = Session();
        mm.Connect();
        Host.Steps(7);
        Say($"a new session waits in room \"{PhotonNetwork.room.Name}\" on the {PhotonNetwork.Server}; the connection drops");
        // The timeout hits while the session waits in its room, and the screen and connection
        // state after it are printed.
        PhotonStandIn.FailConnection(DisconnectCause.DisconnectByClientTimeout);
        Say($"client timeout in the room: screen {Game.ScreenMgr.CurrentScreenID}, connected {PhotonNetwork.connected}");
    }

    /// <summary>A fresh world: the player's account (300 crowns) and the rival's, leagues, windows, and the Game object with its PhotonManager.</summary>
    private static PhotonManager Session()
    {
        // Every session resets the host and rebuilds the services with 300 crowns.
        Host.Reset();
        MatchWorld.Services("playerUnit-c#", 300);
        PhotonManager.isDeveloper = false;
        GlobalData.ApplicationData.DamageOnPlayers = false;
        MultiplayerData.CurrentOpponent = new OpponentData();
        // Index 1 is the Silver league from MatchWorld.Services, and its search range is set to
        // 0.5..1.5.
        MultiplayerLeaguesManager.Instance.Leagues[1].LobbyThresholdRange = new PhotonManager.SearchRange { Low = 0.5f, High = 1.5f };
        // The rival's account holds formation 2 and 40 DMPoints as strings; the second section
        // prints them as the opponent's data.
        PlayerAccount rival = PlayFabStandIn.AddPlayer("rival", "Rival");
        rival.UserData["FormationID"] = "2";
        rival.UserData["DMPoints"] = "40";

        WindowManager wm = new GameObject("WindowManager").AddComponent<WindowManager>();
        wm.LoadingPopUp = new GameObject("LoadingPopUp");
        // The window prefab is registered under Windows/ plus the link's PathToPrefab.
        Host.RegisterPrefab("Windows/AfterLevelWindow", Host.CreatePrefab("AfterLevelWindow", null, typeof(RectTransform)));
        wm.WindowPrefabLinks.Add(new WindowPrefabLink { Type = WindowID.AfterLevelWindow, PathToPrefab = "AfterLevelWindow", Preload = WindowPreloadSetting.LoadAndDestroy });
        GameObject game = new GameObject("Game");
        game.AddComponent<Game>();
        game.AddComponent<PhotonPlayfab>();
        PhotonManager mm = game.AddComponent<PhotonManager>();
        // The counter is reset here, so each section counts only its own AI signals.
        aiSignals = 0;
        mm.SignalInitializeAI.AddListener(() => { aiSignals++; Say("SignalInitializeAI: play against the AI"); });
        mm.SignalOnDeactivateCloseBtn.AddListener(() => Say("SignalOnDeactivateCloseBtn"));
        mm.SignalReadyToPlayPhase1.AddListener(() => Say("SignalReadyToPlayPhase1"));
        mm.SignalReadyToPlayPhase2.AddListener(ts => Say("SignalReadyToPlayPhase2 TS " + ts));
        // One step lets the new components start before Connect is called.
        Host.Step();
        return mm;
    }

    private static int aiSignals;

    /// <summary>
    /// A search counts as running while a PhotonFindMatchOperation sits on the manager's object.
    /// </summary>
    private static bool Running(PhotonManager mm) => mm.GetComponent<PhotonFindMatchOperation>() != null;

    /// <summary>
    /// This needs a joined room, because the lookup throws when PhotonNetwork.room is null.
    /// </summary>
    private static string Props(params string[] keys) => string.Join(" ", keys.Select(k => k + "=" + PhotonNetwork.room.CustomProperties[k]));

    /// <summary>
    /// Each line is stamped with unscaled time to two decimals, using invariant culture.
    /// </summary>
    private static void Say(string s) => Console.WriteLine(FormattableString.Invariant($"  t={Time.unscaledTime:0.00} {s}"));
}
