/*
 * Builds the shared world that each match scene starts from. Services logs the player's server
 * account in and waits for PlayfabManager to finish loading. It then places formations, leagues,
 * sounds and AI settings, and registers a hero prefab and the ball prefab. JoinAsClient puts this
 * device into a room that a remote peer opened. Manager and Football assemble an inactive match
 * manager whose fields must be filled before it is switched on, and PvpClientFootball runs these
 * steps in that order on a reset host. V, C, Team and Triggers turn positions, colours and
 * animator triggers into text for scene output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem;
using Assets.Scripts.AI;
using Assets.Scripts.Core;
using Assets.Scripts.Data;
using Assets.Scripts.Match;
using Assets.Scripts.Match.Football;
using Assets.Scripts.Objects.Formations;
using Assets.Scripts.Photon;
using DorlaVia.Server.Playfab;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What the match scenes share: the services, the hero and ball prefabs and the manager of a match scene.</summary>
public static class MatchWorld
{
    /// <summary>The server account (crowns) logged in, the services a match reads, the hero prefab at heroPath and the "BallMP" prefab.</summary>
    public static GameObject Services(string heroPath, int crowns = 120)
    {
        // The account created below is keyed by the same custom id as this device id.
        Host.DeviceId = "my-phone";
        PlayFabStandIn.AddPlayer("me", "Me", customId: "my-phone").Statistics["Crowns"] = crowns;
        new GameObject("PlayfabManager").AddComponent<PlayfabManager>();
        // Frames are stepped until the manager reports that loading is done, so everything below
        // runs with the account loaded; the loop has no other exit.
        while (PlayfabManager.Instance.IsLoading)
            Host.Step();

        // IDs 0 and 2 are the ones PvpClientFootball picks for the two sides. Formation(2, 3f)
        // places its three-player line at x -3, 0 and 3.
        new GameObject("FormationManager").AddComponent<FormationManager>().Formations = new List<Formation> { Formation(0, 2f), Formation(2, 3f) };
        // With the default 120 crowns, the account is at or above both MinCrowns values, 0 and
        // 100.
        new GameObject("Leagues").AddComponent<MultiplayerLeaguesManager>().Leagues = new List<MultiplayerLeague>
        {
            new MultiplayerLeague { Name = "Bronze", MinCrowns = 0, ArenaSettings = { Arena = Host.CreatePrefab("BronzeArena") } },
            new MultiplayerLeague { Name = "Silver", MinCrowns = 100, ArenaSettings = { Arena = Host.CreatePrefab("SilverArena") } },
        };
        SoundModel sounds = new GameObject("SoundModel").AddComponent<SoundModel>();
        sounds.MatchStart = new AudioClip { name = "MatchStart" };
        sounds.GoalsHappened = new[] { new AudioClip { name = "GoalCheer" } };
        AIManager ai = new GameObject("AIManager").AddComponent<AIManager>();
        ai.ListOfChatbots = new List<ChatBotSettings> { Bot("Rex", "Lucky shot!", "Ha, mine!") };
        ai.CampaignChatbot = Bot("Coach", "Well played.", "Try again.");
        ai.Easy = Difficulty("Easy");
        ai.Medium = Difficulty("Medium");
        ai.Hard = Difficulty("Hard");

        // The prefab object is named without the "-c#" suffix but is registered under the full
        // path, so "playerUnit-c#" yields an object named "playerUnit" that is loaded by
        // "playerUnit-c#".
        GameObject hero = Host.CreatePrefab(heroPath.Replace("-c#", ""));
        hero.AddComponent<Rigidbody>().drag = 2f;
        hero.AddComponent<PhotonView>();
        hero.AddComponent<PhotonSimulationController>();
        BaseHeroController heroController = hero.AddComponent<BaseHeroController>();
        heroController.Damage = 5f;
        // The damage bar is a hidden child of the hero, and the controller holds its text
        // component.
        GameObject bar = Host.CreatePrefab("DamageBar", hero.transform, typeof(TextMeshProUGUI));
        bar.SetActive(false);
        heroController.DamageBar = bar.GetComponent<TextMeshProUGUI>();
        Host.RegisterPrefab(heroPath, hero);

        // The ball gets the same network pair as the hero, PhotonView and
        // PhotonSimulationController. It also gets a spawn animator and marker and effects
        // children, and it is returned so that callers can hand it to Football.
        GameObject ball = Host.CreatePrefab("Ball");
        ball.AddComponent<Rigidbody>().drag = 1f;
        ball.AddComponent<PhotonView>();
        ball.AddComponent<PhotonSimulationController>();
        BallController ballController = ball.AddComponent<BallController>();
        ballController.SpawnAnim = ball.AddComponent<Animator>();
        ballController.Marker = Host.CreatePrefab("Marker", ball.transform);
        ballController.Effects = Host.CreatePrefab("Effects", ball.transform);
        Host.RegisterPrefab("BallMP", ball);
        return ball;
    }

    /// <summary>The local client joins the remote peer's room as its second player; the game's Photon manager is in place.</summary>
    public static PhotonRemotePeer JoinAsClient()
    {
        // The remote peer opens the room before this device connects, so the random join below
        // finds it and this device arrives as the second player.
        PhotonRemotePeer remote = new PhotonRemotePeer();
        remote.OpenRoom("match", 50);
        PhotonNetwork.ConnectUsingSettings("1");
        Host.Step();
        // Each network call is followed by one step, so the connect and then the join complete
        // before the next call.
        PhotonNetwork.JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, null, null);
        Host.Step();
        // Game and PhotonManager are added only after the join has been stepped.
        GameObject game = new GameObject("Game");
        game.AddComponent<Game>();
        game.AddComponent<PhotonManager>();
        return remote;
    }

    /// <summary>The match manager object of the scene, inactive until its fields are set (Activate runs its start-up).</summary>
    public static T Manager<T>(RoundTurnManager turns = null) where T : GlobalGameManager
    {
        // The object is deactivated before the component is added, so its start-up waits until the
        // caller has set the fields below and calls SetActive(true).
        GameObject go = new GameObject("GameManager");
        go.SetActive(false);
        T m = go.AddComponent<T>();
        m.ArenaParent = new GameObject("ArenaParent").transform;
        // Stands is placed as the only child of ArenaParent.
        new GameObject("Stands").transform.SetParent(m.ArenaParent);
        m.Camera = new GameObject("Camera").AddComponent<Animator>();
        m.HammerDown = new GameObject("HammerDown").AddComponent<Animator>();
        m.HammerUp = new GameObject("HammerUp").AddComponent<Animator>();
        m.InfoAnim = new GameObject("InfoAnim").AddComponent<Animator>();
        m.PlayerColor = Color.green;
        m.OpponentColor = Color.red;
        // This stays null unless a turn manager is passed; Football passes its football turn
        // manager.
        m.RoundTurnManager = turns;
        GameObject chat = new GameObject("ChatBot");
        chat.transform.SetParent(go.transform);
        // The chat bot is a child of the manager object, so it is switched on together with it.
        chat.AddComponent<ChatBot>().Bubble = new GameObject("Bubble").AddComponent<TextMeshProUGUI>();
        return m;
    }

    /// <summary>The football manager: turn manager with both palisades, the goal notification, the ball prefab.</summary>
    public static FootballGlobalGameManager Football(GameObject ballPrefab)
    {
        FootballRoundTurnManager turns = new GameObject("RoundTurnManager").AddComponent<FootballRoundTurnManager>();
        // The palisades sit at y -9 on the player side and y 9 on the opponent side, and each
        // starts inactive.
        turns.PalisadePlayer = Palisade("PalisadePlayer", -9f);
        turns.PalisadeOpponent = Palisade("PalisadeOpponent", 9f);
        FootballGlobalGameManager m = Manager<FootballGlobalGameManager>(turns);
        m.BallPrefab = ballPrefab;
        m.GoalText = new GameObject("GoalText").AddComponent<TextMeshProUGUI>();
        m.GoalStripe1 = new GameObject("GoalStripe1").AddComponent<Image>();
        m.GoalStripe2 = new GameObject("GoalStripe2").AddComponent<Image>();
        return m;
    }

    /// <summary>A fresh world in which this device is the PvP client of the remote peer's football match, started.</summary>
    public static FootballGlobalGameManager PvpClientFootball(out PhotonRemotePeer remote)
    {
        // Reset comes first so that no objects from an earlier scene remain in the world Services
        // builds.
        Host.Reset();
        Services("playerUnit-c#");
        remote = JoinAsClient();
        // PvP mode and both formation IDs are set before the manager is switched on, so its
        // start-up reads these values.
        MultiplayerData.PvP = true;
        GlobalData.ApplicationData.FormationID = 2;
        MultiplayerData.OpponentFormationID = 0;
        // No ball prefab is passed on this path, so BallPrefab stays null.
        FootballGlobalGameManager m = Football(null);
        m.gameObject.SetActive(true);
        // One step runs the manager's start-up.
        Host.Step();
        return m;
    }

    public static GameObject Goal(string tag)
    {
        // The tag string serves as both the object's name and its tag.
        GameObject goal = new GameObject(tag);
        goal.AddComponent<GoalController>();
        goal.tag = tag;
        return goal;
    }

    /// <summary>
    /// Only x and y are shown, with up to two decimals and invariant formatting; for example, (1.5,
    /// -2.25, 0) prints "(1.5, -2.25)".
    /// </summary>
    public static string V(Vector3 v) => FormattableString.Invariant($"({v.x:0.##}, {v.y:0.##})");

    /// <summary>
    /// Pure green and pure red print as names, and any other colour prints its raw r, g and b
    /// components.
    /// </summary>
    public static string C(Color c) => c == Color.green ? "green" : c == Color.red ? "red" : FormattableString.Invariant($"({c.r},{c.g},{c.b})");

    /// <summary>
    /// The heroes' positions are printed in enumeration order, separated by spaces.
    /// </summary>
    public static string Team(IEnumerable<BaseHeroController> heroes) => string.Join(" ", heroes.Select(h => V(h.transform.position)));

    /// <summary>Triggers set on the manager's animators since the last call.</summary>
    public static string Triggers(GlobalGameManager m)
    {
        // Each animator's triggers are listed as name.trigger and then cleared, so the next call
        // reports only triggers set after this one.
        var parts = new List<string>();
        foreach (Animator a in new[] { m.Camera, m.HammerDown, m.HammerUp, m.InfoAnim })
        {
            parts.AddRange(a.TriggersSet.Select(t => a.name + "." + t));
            a.TriggersSet.Clear();
        }
        return string.Join(", ", parts);
    }

    private static Palisade Palisade(string name, float y)
    {
        GameObject go = new GameObject(name);
        // The position is set first, and the object is deactivated after its Palisade component is
        // added.
        go.transform.localPosition = new Vector3(0f, y, 0f);
        Palisade p = go.AddComponent<Palisade>();
        go.SetActive(false);
        return p;
    }

    private static AIDifficulty Difficulty(string name)
    {
        // Each difficulty is a plain instance named after its level, with no fields set.
        AIDifficulty d = ScriptableObject.CreateInstance<AIDifficulty>();
        d.name = name;
        return d;
    }

    private static ChatBotSettings Bot(string name, string playerGoal, string opponentGoal)
    {
        // Each bot gets a single line for a player goal and a single line for an opponent goal.
        ChatBotSettings s = ScriptableObject.CreateInstance<ChatBotSettings>();
        s.name = name;
        s.PlayerGoalLines = new[] { playerGoal };
        s.OpponentGoalLines = new[] { opponentGoal };
        return s;
    }

    private static Formation Formation(int id, float spread)
    {
        // Position i of an n-player line sits at x = spread*(i-(n-1)/2), which centres the line on
        // x 0. Its y is -2, dropped by a further spread on odd i. With spread 2 and n 2, the
        // positions are (-1, -2) and (1, -4).
        List<Vector3> Line(int n) => Enumerable.Range(0, n).Select(i => new Vector3(spread * (i - (n - 1) / 2f), -2f - i % 2 * spread, 0f)).ToList();
        return new Formation { ID = id, Player1Positions = Line(1), Player2Positions = Line(2), Player3Positions = Line(3), Player4Positions = Line(4) };
    }
}
