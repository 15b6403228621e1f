/*
 * Builds a small match scene and drives the football and deathmatch managers through it: goals
 * against the AI, a PvP client that receives Photon events and sends its own goal, a shot that
 * lasts until the hit ball slows down, mirrored replay of a received shot, deathmatch setup and
 * the crushed-ball trail RPC. Match<T> first assembles every manager and the hero and ball
 * prefabs. For PvP it also joins the room a remote peer opened. Only then does it activate the
 * game manager. The fields _local and _opp count the two scoring signals, so goal assertions read
 * them after each goal.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem;
using Assets.Scripts.Core;
using Assets.Scripts.Data;
using Assets.Scripts.Match;
using Assets.Scripts.Match.Football;
using Assets.Scripts.Match.TeamController;
using Assets.Scripts.Objects.Formations;
using Assets.Scripts.Photon;
using DorlaVia.Server.Playfab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Assets.Scripts.Objects.LeveledCards.Presets.CardID;
using E = Assets.Scripts.Match.Events.EEventType;
using F = FootballGlobalGameManager;

public class MatchTests : EngineTest
{
    /// <summary>
    /// Remote side of the PvP room; set only when Match is called with pvp true.
    /// </summary>
    PhotonRemotePeer _peer;
    /// <summary>
    /// Number of SignalLocalPlayerScored and SignalOpponentScored raises seen in one test, counted
    /// from the moment Match returns.
    /// </summary>
    int _local, _opp;

    /// <summary>
    /// Adds T on a fresh object, or on a prefab created under parent when one is given; active
    /// false gives an object that starts hidden, so assertions such as the damage bar check can
    /// prove that something turned it on.
    /// </summary>
    static T Add<T>(GameObject parent = null, bool active = true) where T : Component
    {
        GameObject go = parent ? Host.CreatePrefab(typeof(T).Name, parent.transform) : new GameObject("o");
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    static Vector3 V(float x, float y, float z = 0f) => new Vector3(x, y, z);

    static GameObject Goal(string tag) => new GameObject("g") { tag = tag };

    // A match scene (formation: unit i at (i+1, -i-2)); pvp: as client in the peer's room.
    T Match<T>(bool pvp = false) where T : GlobalGameManager
    {
        (MultiplayerData.PvP, MultiplayerData.MatchType) = (pvp, MatchType.Multiplayer);
        Add<PlayfabManager>();
        // Range(1, 4) makes i run 1..4, so the first unit sits at (1, -2), the spot later checked
        // as (1, -2, -0.5) after formations reset.
        Add<FormationManager>().Formations = new List<Formation> { new Formation { Player4Positions = Enumerable.Range(1, 4).Select(i => V(i, -1 - i)).ToList() } };
        Add<MultiplayerLeaguesManager>().Leagues.Add(new MultiplayerLeague { ArenaSettings = { Arena = Host.CreatePrefab("Arena") } });
        Add<SoundModel>();
        AIManager ai = Add<AIManager>();
        ai.Easy = ScriptableObject.CreateInstance<AIDifficulty>();

        // Hero and ball get the same three components so both can move under the physics step and
        // take simulation frames over Photon RPCs.
        var parts = new[] { typeof(Rigidbody), typeof(PhotonView), typeof(PhotonSimulationController) };
        GameObject hero = Host.CreatePrefab("H", null, parts), ball = Host.CreatePrefab("B", null, parts);
        // Drag 2 makes a hit ball slow to a stop on its own, which the shot test needs before the
        // shot can end.
        hero.GetComponent<Rigidbody>().drag = ball.GetComponent<Rigidbody>().drag = 2f;
        var hc = hero.AddComponent<BaseHeroController>();
        (hc.Damage, hc.DamageBar) = (5f, Add<TextMeshProUGUI>(hero, false));
        // The football manager and the deathmatch manager spawn units from differently named
        // prefabs, so the hero is registered under the name the chosen T asks for.
        Host.RegisterPrefab(typeof(T) == typeof(F) ? "playerUnit-c#" : "DeathPlayerUnit-c#", hero);
        var bc = ball.AddComponent<BallController>();
        (bc.SpawnAnim, bc.Marker, bc.Effects) = (Add<Animator>(ball), Add<Image>(ball).gameObject, Add<Text>(ball).gameObject);
        Host.RegisterPrefab("BallMP", ball);
        if (pvp)
        {
            (_peer = new PhotonRemotePeer()).OpenRoom("r", 1);
            // The peer's room exists before this side connects, so joining at random puts this
            // side in it as a client rather than master.
            PhotonNetwork.ConnectUsingSettings("1");
            Host.Step();
            PhotonNetwork.JoinRandomRoom(null, 0, MatchmakingMode.FillRoom, null, null);
            Host.Step();
            Add<Game>().gameObject.AddComponent<PhotonManager>();
        }

        // Added inactive so every field below is filled before the manager's Awake and OnEnable
        // run; activation and one Step then start the match.
        T m = Add<T>(null, false);
        m.ArenaParent = Add<Animator>().transform;
        // One Animator serves as the camera, both hammers and the info animation, so its
        // TriggersSet collects the triggers of all four.
        m.Camera = m.HammerDown = m.HammerUp = m.InfoAnim = Add<Animator>();
        (m.PlayerColor, m.OpponentColor, m.OpponentCardsBar) = (Color.green, Color.red, Add<OpponentCardsBarView>());
        m.OpponentCardsBar.CrownsText = Add<TextMeshProUGUI>(m.OpponentCardsBar.gameObject, false);
        // The player's palisade starts hidden so the AfterGoal assertion can show it being turned
        // on.
        var turns = Add<FootballRoundTurnManager>();
        (turns.PalisadePlayer, turns.PalisadeOpponent, m.RoundTurnManager) = (Add<Palisade>(null, false), Add<Palisade>(), turns);
        if (m is F f)
            (f.BallPrefab, f.GoalText, f.GoalStripe1, f.GoalStripe2) = (ball, Add<TextMeshProUGUI>(), Add<Image>(), Add<Image>());
        m.gameObject.SetActive(true);
        Host.Step();
        // Listeners attach after the start step, so nothing raised during setup is counted.
        m.SignalLocalPlayerScored.AddListener(() => _local++);
        m.SignalOpponentScored.AddListener(() => _opp++);
        return m;
    }

    [Fact]
    public void SetUpThenGoalAgainstTheAi()
    {
        var m = Match<F>();
        // The arena from the league's ArenaSettings is instantiated as the first child of
        // ArenaParent.
        Assert.Equal("Arena(Clone)", m.ArenaParent.GetChild(0).name);
        // Without PvP the client side of the match is played by the AI controller.
        Assert.IsType<FootballAITeamController>(m.PlayerTeamControllerClient);
        BallController old = m.ball;
        m.SpawnBall();
        Host.Step();
        // Destroyed Unity objects compare equal to null, so this checks that spawning removed the
        // old ball and pointed the AI at the new one.
        Assert.True(old == null && m.AITeamController.target == m.ballObj);
        Assert.Equal("SpawnBall", m.ball.SpawnAnim.TriggersSet.Single());

        Transform me = m.HeroControllersMaster[0].transform, it = m.HeroControllersClient[0].transform;
        // Both heroes start at the origin so the assertions below can tell when each is moved back
        // into formation.
        me.position = it.position = Vector3.zero;
        // "Player" scoring into player2GoalTrigger counts for the local side: one local goal, the
        // stripe in PlayerColor and one sound.
        m.StartPostGoalCoroutine("Player", Wizzard, Goal("player2GoalTrigger"));
        Assert.Equal((1, 0, m.PlayerColor, 1), (_local, _opp, m.GoalStripe2.color, SoundManager.Played.Count));
        Assert.Equal(new[] { "DisplayGoal", "HammerSmashTrigger", "GoalTrigger" }, m.Camera.TriggersSet);
        // After a goal the ball marker and effects are hidden and the turn is taken away until the
        // formation reset ends.
        Assert.False(m.ball.Marker.activeSelf || m.ball.Effects.activeSelf || m.RoundTurnManager.IsMyTurn);
        // At 0.65 s the client hero already stands at (-1, 2, -0.5), the first slot (1, -2) with x
        // and y negated, while the local hero is still travelling; by 1.05 s it reaches (1, -2,
        // -0.5) and ChangingFormation is off.
        Host.RunFor(0.65f);
        Assert.Equal(V(-1, 2, -0.5f), it.position);
        Assert.NotEqual(V(1, -2, -0.5f), me.position);
        Host.RunFor(0.4f);
        Assert.Equal((V(1, -2, -0.5f), false), (me.position, m.ChangingFormation));

        // "Player_2" into the player's goal counts for the opponent; with selfGoal set, a "Player"
        // shot into that same goal counts for the opponent too, giving 1 to 2 and GoalText in
        // OpponentColor.
        m.StartPostGoalCoroutine("Player_2", Wizzard, Goal("playerGoalTrigger"));
        m.selfGoal = true;
        m.StartPostGoalCoroutine("Player", Wizzard, Goal("playerGoalTrigger"));
        Assert.Equal((1, 2, m.OpponentColor), (_local, _opp, m.GoalText.color));
    }

    [Fact]
    public void PvpClientTakesEventsThenSendsItsGoal()
    {
        var m = Match<F>(true);
        var turns = (FootballRoundTurnManager)m.RoundTurnManager;
        TMP_Text bar = m.HeroControllersMaster[3].DamageBar;
        // Raises the event from the peer and steps once so the manager handles it before the next
        // assertion.
        void Receive(E code, object content)
        {
            _peer.RaiseEvent((byte)code, content);
            Host.Step();
        }
        Receive(E.ShootBall, null);
        // Scorer names are swapped between the sides: the master's "Player_2" counts as a local
        // goal here, and a local "Player_2" goal further down goes out as "Player".
        Receive(E.Goal, new object[] { "Goal", 20, "Player_2", "Genie", false, true });
        Assert.Equal((false, true, 1, m.PlayerColor), (m.ball.Marker.activeSelf, m.ball.GoalHappened, _local, m.GoalText.color));
        // Damage for "Player_2" shows on master hero index 3 as "-7" and reveals its bar.
        Receive(E.ShowGoalDamage, new object[] { "Player_2", 7 });
        Assert.Equal(("-7", true), (bar.text, bar.gameObject.activeSelf));
        Receive(E.HideGoalDamage, new object[] { "Player_2" });
        Receive(E.ChangePalisadeState, 1.5f);
        Assert.Equal((false, 1.5f), (bar.gameObject.activeSelf, turns.PalisadeOpponent.transform.localPosition.x));
        Receive(E.ChangePalisadeState, 0f);
        // A code outside the enum is logged as unhandled and leaves the palisade where the 0 event
        // put it.
        Receive((E)99, null);
        Assert.Equal((0f, "Unhandled Photon event 99"), (turns.PalisadeOpponent.transform.localPosition.x, Host.Logs.Last().message));
        // AfterGoal gives the turn back, starts the formation change and shows the player's
        // palisade.
        Receive(E.AfterGoal, null);
        Assert.True(m.RoundTurnManager.IsMyTurn && m.ChangingFormation && turns.PalisadePlayer.gameObject.activeSelf);

        (m.ShootingHero = m.HeroControllersClient[0]).RBody.velocity = Vector3.up;
        m.shootHappened = true;
        (m.selfGoal, m.ClientPlayerTeamDamage) = (false, 12f);
        // The moving shooting hero, shootHappened and ClientPlayerTeamDamage set just above put
        // the manager mid-shot, so this local goal is sent with damage 12.
        m.StartPostGoalCoroutine("Player_2", Genie, Goal("player2GoalTrigger"));
        // After 2 s the Goal event has gone out exactly once and the after-goal ball RPC has gone
        // to all players. The local count reaches 2 and the shooter is back at (1, -2, -0.5).
        Host.RunFor(2f);
        var sent = PhotonStandIn.Outbox;
        Assert.Equal(new object[] { "Goal", 12, "Player", "Genie", true, false }, sent.Single(o => o.Code == (byte)E.Goal).Content);
        Assert.Contains(sent, o => o.Method == "SetAfterGoalBall" && o.Target == PhotonTargets.All);
        Assert.Equal((2, V(1, -2, -0.5f)), (_local, m.ShootingHero.transform.position));
    }

    [Fact]
    public void ShotRunsUntilTheHitBallStopsThenTheOwnerPassesTheTurn()
    {
        var m = Match<F>();
        // With threshold 0.1 the shot must end on the first step where ball speed drops below 0.1
        // after being at least 0.1 the step before; the loop keeps those two speeds in before and
        // last.
        m.BallStopThreshold = 0.1f;
        BaseHeroController hero = m.ShootingHero = m.HeroControllersMaster[0];
        hero.RBody.velocity = V(0, 2);
        m.shootHappened = true;
        // The hero moves alone for three steps before the ball is hit; if the shot ended while the
        // ball was at rest, the loop would not run and the assertion after it would fail.
        Host.Steps(3, 0.02f);
        m.ball.RBody.velocity = V(0, 2);
        float before = 0f, last = 0f;
        while (m.shootHappened)
        {
            (before, last) = (last, m.ball.RBody.velocity.magnitude);
            Host.Step(0.02f);
        }
        Assert.True(last < 0.1f && before >= 0.1f);
        // Ending the shot zeroes the ball's velocity but keeps the turn; 0.6 s later the turn has
        // passed.
        Assert.Equal((Vector3.zero, true), (m.ball.RBody.velocity, m.RoundTurnManager.IsMyTurn));
        Host.RunFor(0.6f);
        Assert.False(m.RoundTurnManager.IsMyTurn);

        // A second shot whose ball is never hit still ends within 1.5 s and does not give the turn
        // back.
        hero.RBody.velocity = Vector3.up;
        m.shootHappened = true;
        Host.RunFor(1.5f);
        Assert.False(m.shootHappened || m.RoundTurnManager.IsMyTurn);
    }

    [Fact]
    public void ReceivedShotIsReplayedMirrored()
    {
        var m = Match<F>(true);
        PhotonSimulationController hero = m.HeroControllersMaster[0].SimController;
        // Frames 0 and 1 for the first master hero and frame 1 for the ball arrive in the sender's
        // coordinates and are replayed with x and y negated.
        _peer.RPC(hero.gameObject, "ReceiveSimFrame", 0, V(1, 2), Vector3.zero);
        _peer.RPC(hero.gameObject, "ReceiveSimFrame", 1, V(1, 3), V(0, 5));
        _peer.RPC(m.ballObj, "ReceiveSimFrame", 1, V(0, 1), Vector3.zero);
        Host.Steps(3, 0.02f);
        // The hero's (1, 3) shows as (-1, -3) and the ball's (0, 1) as (0, -1).
        Assert.Equal((V(-1, -3), V(0, -1)), (hero.transform.position, m.ballObj.transform.position));
        // The frame velocity (0, 5) is mirrored to (0, -5); one 0.02 s step moves y by -0.1 to
        // -3.1.
        Host.Step(0.02f);
        Assert.Equal(-3.1f, hero.transform.position.y, 3);
        // Every hero on both teams gets end position (4, 4); afterwards each lands on the mirrored
        // (-4, -4), the stored end position and frame 1 are cleared, and the turn belongs to this
        // side.
        foreach (BaseHeroController h in m.HeroControllersMaster.Concat(m.HeroControllersClient))
            _peer.RPC(h.gameObject, "ReceiveEndPos", V(4, 4));
        Host.Steps(2, 0.02f);
        Assert.Equal((V(-4, -4), false, false, true), (hero.transform.position, hero.HasEndPos, hero.HasFrame(1), m.RoundTurnManager.IsMyTurn));
    }

    [Fact]
    public void DeathmatchShowsPointsAndAiFollowsItsSettings()
    {
        // The opponent's DMPoints set before the match is what the crowns text shows.
        MultiplayerData.CurrentOpponent = new OpponentData { DMPoints = 37 };
        var m = Match<DeathmatchGlobalGameManager>();
        TMP_Text crowns = m.OpponentCardsBar.CrownsText;
        Assert.Equal((4, "37", true), (m.HeroControllersClient.Count, crowns.text, crowns.gameObject.activeSelf));
        AIManager ai = AIManager.Instance;
        // Expert difficulty uses a predetermined hero; a null name yields a difficulty without the
        // clear-path detection module.
        Assert.True(ai.GetDifficulty("Expert").UsePredeterminedHero);
        Assert.False(ai.GetDifficulty(null).ClearPathDetectionModule);
    }

    [Theory]
    [InlineData(true, "playerGoalTrigger", "Player2Trail", false)]
    [InlineData(true, "opponentGoalTrigger", "Player1Trail", true)]
    [InlineData(false, "playerGoalTrigger", "Player1Trail", true)]
    [InlineData(false, "opponentGoalTrigger", "Player2Trail", false)]
    public void CrushedBallTrailRpcLightsTheScorersTrailMirroredForTheClient(bool master, string tag, string trail, bool playerColor)
    {
        // The manager only needs to exist for its two colours.
        F manager = new GameObject("GGM").AddComponent<F>();
        manager.PlayerColor = Color.green;
        manager.OpponentColor = Color.red;
        manager.gameObject.SetActive(false); // GlobalGameManager.Instance is set; no match starts
        // For the master, a hit on playerGoalTrigger lights Player2Trail in OpponentColor. The
        // client gets the mirror, Player1Trail in PlayerColor, and opponentGoalTrigger swaps both.
        PhotonStandIn.IsMasterClient = master;
        GameObject ball = new GameObject("CrushedBall");
        foreach (string child in new[] { "Player1Trail", "Player2Trail", "BallColorCircle" })
        {
            var go = new GameObject(child);
            go.transform.SetParent(ball.transform);
            // Both trails start hidden so the assertion can require exactly one of them to be lit.
            go.SetActive(child == "BallColorCircle");
        }
        var circle = ball.transform.Find("BallColorCircle").gameObject.AddComponent<SpriteRenderer>();
        ball.AddComponent<PhotonView>();
        ball.AddComponent<CrushedBallManager>();

        new PhotonRemotePeer().RPC(ball, "UpdateCrushedBallsTrail", tag);
        Host.Step();

        Assert.Equal(new[] { trail }, new[] { "Player1Trail", "Player2Trail" }.Where(n => ball.transform.Find(n).gameObject.activeSelf));
        Assert.Equal(playerColor ? Color.green : Color.red, circle.color);
    }
}
