/*
 * Plays football twice, first as a match against the AI and then as the PvP client whose remote
 * peer is the master. The first part builds the manager with Football, activates it, respawns the
 * ball and scores three goals through StartPostGoalCoroutine, running time after each to show the
 * formation reset. The second part rebuilds with PvpClientFootball, feeds Photon events through
 * the remote peer with Receive, plays its own shot into the opponent's goal and ends with the
 * crushed-ball trail RPC under both master flags. Sounds() and the Photon outbox are cleared
 * between steps, so each printout shows only what happened since the one before.
 */
using System;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Match;
using Assets.Scripts.Match.Events;
using Assets.Scripts.Match.Football;
using Assets.Scripts.Objects.LeveledCards.Presets;
using UnityEngine;
using static MatchWorld;

/// <summary>Scene football: a match against the AI (set-up, goals, formation reset), then the PvP client's Photon events,
/// its own PvP goal and the crushed-ball trail RPC.</summary>
public static class FootballScene
{
    public static void Run()
    {
        // The prefab Services returns is handed to Football as the ball prefab.
        GameObject ballPrefab = Services("playerUnit-c#");
        MultiplayerData.PvP = false;
        MultiplayerData.MatchType = MatchType.Multiplayer;
        MultiplayerData.OpponentFormationID = 2;
        GlobalData.ApplicationData.FormationID = 0;
        FootballGlobalGameManager m = Football(ballPrefab);
        m.gameObject.SetActive(true);
        Console.WriteLine($"Awake: Instance is this manager {GlobalGameManager.Instance == m}, FootballSettings UseFixedTurnOrder {PrototypeSettings.Instance.UseFixedTurnOrder}, NumOfPlayers {PrototypeSettings.Instance.NumOfPlayers}");
        Host.Step();
        SetUp(m);
        Console.WriteLine($"AI: Easy/Medium/Hard/\"Expert\"/null -> {string.Join("/", new[] { "Easy", "Medium", "Hard", "Expert", null }.Select(n => AIManager.Instance.GetDifficulty(n).name))}; "
            + $"Easy modules: predetermined hero {AIManager.Instance.Easy.UsePredeterminedHero}, clear-path detection {AIManager.Instance.Easy.ClearPathDetectionModule}");

        // Kept so that, after the respawn and a frame, Unity's == on a destroyed object reports
        // null and shows the old ball is gone.
        BallController oldBall = m.ball;
        m.SpawnBall();
        Host.Step();
        Console.WriteLine($"SpawnBall: old ball destroyed {oldBall == null}, new ball is the manager's {m.ball == m.ballObj.GetComponent<BallController>()}, AI target {m.AITeamController.target == m.ballObj}, spawn animation {string.Join(",", m.ball.SpawnAnim.TriggersSet)}");

        m.SignalLocalPlayerScored.AddListener(() => Console.WriteLine("  signal LocalPlayerScored"));
        m.SignalOpponentScored.AddListener(() => Console.WriteLine("  signal OpponentScored"));
        GameObject playerGoal = Goal("playerGoalTrigger"), opponentGoal = Goal("player2GoalTrigger");
        // Three cases: the player scores, the AI scores, and the player scores into its own goal
        // with selfGoal set.
        Score(m, "player goal (Player into player2GoalTrigger)", "Player", opponentGoal, false);
        Score(m, "AI goal (Player_2 into playerGoalTrigger)", "Player_2", playerGoal, false);
        Score(m, "own goal (Player into playerGoalTrigger, selfGoal)", "Player", playerGoal, true);

        Console.WriteLine();
        Console.WriteLine("-- as the PvP client, the remote peer is the master");
        m = PvpClientFootball(out PhotonRemotePeer remote);
        SetUp(m);
        m.SignalLocalPlayerScored.AddListener(() => Console.WriteLine("  signal LocalPlayerScored"));
        m.SignalOpponentScored.AddListener(() => Console.WriteLine("  signal OpponentScored"));
        Console.WriteLine($"sent at start-up: {Sent()}; room CS = {PhotonNetwork.room.CustomProperties["CS"]}");
        // Cleared so later Sent calls list only what goes out after start-up.
        PhotonStandIn.Outbox.Clear();
        // The cast throws InvalidCastException if the manager's turn manager is another type.
        FootballRoundTurnManager turns = (FootballRoundTurnManager)m.RoundTurnManager;

        Receive(remote, m, EEventType.ShootBall, new object[] { "ShootBall" }, () => $"ball marker active {m.ball.Marker.activeSelf}");
        Receive(remote, m, EEventType.Goal, new object[] { "Goal", 20, "Player_2", CardID.Wizzard.ToStringID(), true, false },
            () => $"ball GoalHappened {m.ball.GoalHappened}, goal text {C(m.GoalText.color)}, triggers {Triggers(m)}, sounds {Sounds()}");
        Receive(remote, m, EEventType.ShowGoalDamage, new object[] { "Player", 20 }, () => Bars(m));
        Receive(remote, m, EEventType.HideGoalDamage, new object[] { "Player" }, () => Bars(m));
        Receive(remote, m, EEventType.AfterGoal, null,
            () => $"ChangingFormation {m.ChangingFormation}, my turn {m.RoundTurnManager.IsMyTurn}, palisades {turns.PalisadePlayer.gameObject.activeSelf}/{turns.PalisadeOpponent.gameObject.activeSelf}, sounds {Sounds()}");
        // Two palisade values in a row, 1.5 and then 0, so the output shows the opponent palisade
        // going to each.
        Receive(remote, m, EEventType.ChangePalisadeState, 1.5f, () => $"opponent palisade at {V(turns.PalisadeOpponent.transform.localPosition)}");
        Receive(remote, m, EEventType.ChangePalisadeState, 0f, () => $"opponent palisade at {V(turns.PalisadeOpponent.transform.localPosition)}");
        // 99 is not a named event code; the last log entry shows how the manager handles an
        // unknown code.
        Receive(remote, m, (EEventType)99, null, () => $"log: {Host.Logs.Last().message}");
        Host.RunFor(1.1f);

        // My team's cards hit softer than the master's: the goal event carries my team's damage.
        m.ClientPlayerTeamDamage = 12f;
        Console.WriteLine($"my turn: my hero shoots the ball into the opponent's goal (player2GoalTrigger); goal damage master/my team {m.MasterPlayerTeamDamage}/{m.ClientPlayerTeamDamage}");
        m.ShootingHero = m.HeroControllersClient[0];
        m.ShootingHero.RBody.velocity = new Vector3(0f, 6f, 0f);
        m.ball.RBody.velocity = new Vector3(0f, 8f, 0f);
        // The shot state is set by hand before ShootBall; the loop below waits until it goes false
        // again.
        m.shootHappened = true;
        m.ShootBall();
        Host.Step(0.02f);
        // A fixed 0.02 s step goes first, then the goal is started into the opponent's trigger.
        m.StartPostGoalCoroutine("Player_2", CardID.Genie, Goal("player2GoalTrigger"));
        // Contains checks the joined outbox text, so it reports whether a "Goal" entry has gone
        // out yet.
        Console.WriteLine($"sent: {Sent()}; goal stored: goalHappened {FootballGlobalGameManager.goalHappened}, handled yet {Sent().Contains("Goal")}");
        PhotonStandIn.Outbox.Clear();
        while (m.shootHappened) Host.Step(0.02f);
        Console.WriteLine($"shot over, sent: {Sent()}");
        Console.WriteLine($"my turn {m.RoundTurnManager.IsMyTurn}, goal text {C(m.GoalText.color)}, triggers {Triggers(m)}, sounds {Sounds()}, ball marker {m.ball.Marker.activeSelf}");
        Console.WriteLine($"at the shot's end: master team {Team(m.HeroControllersMaster)}; my team {Team(m.HeroControllersClient)}");
        Host.RunFor(1.1f);
        Console.WriteLine($"after PostGoalFormation: master team {Team(m.HeroControllersMaster)}; my team {Team(m.HeroControllersClient)}");

        // The crushed-ball prefab has both trails hidden and a circle sprite; each pass
        // instantiates a fresh copy, so earlier RPCs don't show in later printouts.
        GameObject crushed = Host.CreatePrefab("CrushedBall");
        crushed.AddComponent<PhotonView>();
        crushed.AddComponent<CrushedBallManager>();
        Host.CreatePrefab("Player1Trail", crushed.transform).SetActive(false);
        Host.CreatePrefab("Player2Trail", crushed.transform).SetActive(false);
        Host.CreatePrefab("BallColorCircle", crushed.transform).AddComponent<SpriteRenderer>();
        // Two master flags times two goal tags give four RPCs, each followed by one frame.
        foreach (bool master in new[] { true, false })
        {
            PhotonStandIn.IsMasterClient = master;
            foreach (string tag in new[] { "playerGoalTrigger", "player2GoalTrigger" })
            {
                GameObject ball = UnityEngine.Object.Instantiate(crushed);
                remote.RPC(ball, "UpdateCrushedBallsTrail", tag);
                Host.Step();
                Console.WriteLine($"crushed ball RPC ({(master ? "master" : "client")}, {tag}): Player1Trail {ball.transform.Find("Player1Trail").gameObject.activeSelf}, "
                    + $"Player2Trail {ball.transform.Find("Player2Trail").gameObject.activeSelf}, circle {C(ball.transform.Find("BallColorCircle").GetComponent<SpriteRenderer>().color)}");
            }
        }
        // MultiplayerData is static, so PvP is set back to false here before the next scene.
        MultiplayerData.PvP = false;
    }

    private static void SetUp(FootballGlobalGameManager m)
    {
        Console.WriteLine($"arena: {string.Join(", ", m.ArenaParent.Cast<Transform>().Select(t => t.name))} (crowns {DorlaVia.Server.Playfab.PlayfabManager.Instance.Crowns})");
        Console.WriteLine($"teams: {m.PlayerTeamControllerMaster.GetType().Name} / {m.PlayerTeamControllerClient.GetType().Name}");
        Console.WriteLine($"master heroes ({m.HeroControllersMaster[0].tag}): {Team(m.HeroControllersMaster)}; client heroes ({m.HeroControllersClient[0].tag}): {Team(m.HeroControllersClient)}");
        // The AI team controller is read with ?., so the PvP client printout still works when
        // there is none.
        Console.WriteLine($"ball {m.ballObj.name}, sim controller set {m.BallPhotonController != null}, AI target is ball {m.AITeamController?.target == m.ballObj}, chatbot {m.GetComponentInChildren<Assets.Scripts.AI.ChatBot>().Settings?.name}, "
            + $"goal damage {m.MasterPlayerTeamDamage}/{m.ClientPlayerTeamDamage}, my turn {m.RoundTurnManager.IsMyTurn}");
    }

    private static void Score(FootballGlobalGameManager m, string what, string goalBy, GameObject goal, bool selfGoal)
    {
        foreach (BaseHeroController hero in m.HeroControllersMaster.Concat(m.HeroControllersClient))
        {
            // Every hero is moved off its place first, so the 0.5 s and 1.1 s Team printouts show
            // whether and when the heroes go back.
            hero.transform.position += new Vector3(1f, 1.5f, 0f);
        }
        Console.WriteLine(what + ":");
        m.selfGoal = selfGoal;
        m.StartPostGoalCoroutine(goalBy, CardID.Wizzard, goal);
        Console.WriteLine($"  goal text/stripes {C(m.GoalText.color)}/{C(m.GoalStripe1.color)}/{C(m.GoalStripe2.color)}, triggers {Triggers(m)}, sounds {Sounds()}, chatbot \"{m.GetComponentInChildren<Assets.Scripts.AI.ChatBot>().Bubble.text}\"");
        Console.WriteLine($"  ball: GoalHappened {m.ball.GoalHappened}, marker {m.ball.Marker.activeSelf}, effects {m.ball.Effects.activeSelf}; goalHappened {FootballGlobalGameManager.goalHappened}, my turn {m.RoundTurnManager.IsMyTurn}, ChangingFormation {m.ChangingFormation}");
        Host.RunFor(0.5f);
        Console.WriteLine($"  0.5 s: player {Team(m.HeroControllersMaster)}; AI {Team(m.HeroControllersClient)}");
        Host.RunFor(0.6f);
        Console.WriteLine($"  1.1 s: player {Team(m.HeroControllersMaster)}; AI {Team(m.HeroControllersClient)}; ChangingFormation {m.ChangingFormation}");
    }

    private static void Receive(PhotonRemotePeer remote, FootballGlobalGameManager m, EEventType code, object content, Func<string> show)
    {
        // One frame after the event, so the manager has handled it before show() reads the state.
        remote.RaiseEvent((byte)code, content);
        Host.Step();
        Console.WriteLine($"event {code}: {show()}");
    }

    private static string Bars(FootballGlobalGameManager m) =>
        "damage bars master/client team: " + string.Join(" ", m.HeroControllersMaster.Select(Bar)) + " / " + string.Join(" ", m.HeroControllersClient.Select(Bar));

    /// <summary>
    /// "-" while the bar's object is hidden; otherwise the bar's text.
    /// </summary>
    private static string Bar(BaseHeroController h) => h.DamageBar.gameObject.activeSelf ? h.DamageBar.text : "-";

    private static string Sounds()
    {
        // Reads and then clears, so each call returns only the clips played since the previous
        // call.
        string s = string.Join(",", SoundManager.Played.Select(c => c.name));
        SoundManager.Played.Clear();
        return s;
    }

    /// <summary>
    /// Groups outbox entries by key: an event by its EEventType name, an RPC by method and target,
    /// anything else by its content. A repeated key prints as "key xN"; a single event whose
    /// content is an object[] has its elements listed in brackets.
    /// </summary>
    private static string Sent() => string.Join(", ", PhotonStandIn.Outbox.GroupBy(o => o.Kind + " " + (o.Kind == "Event" ? ((EEventType)o.Code).ToString() : o.Kind == "RPC" ? o.Method + " " + o.Target : o.Content))
        .Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key + (g.First().Kind == "Event" && g.First().Content is object[] a ? " [" + string.Join(", ", a) + "]" : "")));
}
