/*
 * Extends the shared game manager with the football parts of a match: a ball, two goals, palisades
 * and goal handling. Most overrides call the base first and then do the same step for the ball.
 * This keeps the ball spawned, recorded, replayed, frozen and reset alongside the heroes during
 * the turn simulation. A goal enters through StartPostGoalCoroutine, which sets the static
 * goalHappened flag. Against AI the goal is handled at once by ManagePostGoal; in PvP its details
 * are held until ManagePostShoot runs on this client's turn. Goal, damage, palisade and after-goal
 * changes reach the other PvP client as Photon events, which DetermineEvent decodes.
 */
using System.Collections.Generic;
using UnityEngine;
using DorlaVia.View.Window;
using Assets.Scripts.Data;
using Assets.Scripts.Photon;
using strange.extensions.signal.impl;
using Assets.Scripts.Match.Events;
using Assets.Scripts.Match.TeamController;
using Assets.Scripts.Objects.LeveledCards.Presets;
using Assets.Scripts.Match.Football;
using Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem;
using Assets.Scripts.Match;
using Assets.Scripts.DorlaVia.Utils;
using Assets.Scripts.Core.Dough;

public class FootballGlobalGameManager : GlobalGameManager
{
    /// <summary>
    /// Returned by SetPlayerPrefab as the prefab type for hero units.
    /// </summary>
    private const string playerPrefabType = "playerUnit-c#";

    #region fields and consts

    public PhotonSimulationController BallPhotonController;
    public Vector3 BallStartingPosition;

    /// <summary>
    /// Goal plane. Not use in final gameplay, only for testing goal areas.
    /// </summary>
    public GameObject goalPlane;
    public BallController ball;
    public GameObject ballObj;
    public GameObject BallPrefab;
    public GoalController PlayerGoalController;
    public GoalController OpponentGoalController;
    public GameObject PlayerPalisade;
    public GameObject OpponentPalisade;

    public Sprite PlayerGoal;
    public Sprite Player2Goal;
    public TMPro.TextMeshProUGUI GoalText;
    public UnityEngine.UI.Image GoalStripe1;
    public UnityEngine.UI.Image GoalStripe2;

    //Threshold for testing whether the ball stopped or not
    public float BallStopThreshold = .5f;

    /// <summary>
    /// Goal details that StartPostGoalCoroutine stores in PvP, held until ManagePostShoot passes
    /// them to ManagePostGoal on this client's turn.
    /// </summary>
    private string _goalBy;
    private CardID _goalShooter;
    private GameObject _goalObj;

    public bool goalPerformed = false;
    public bool selfGoal = false;
    /// <summary>
    /// Static, so it is shared by every instance and outlives a scene load. Awake resets it,
    /// StartPostGoalCoroutine sets it, and TestGoalHappened and ManagePostShoot read it.
    /// </summary>
    public static bool goalHappened = false;
    #endregion 

    /// <summary>
    /// Set in StartGGM by casting RoundTurnManager, so it is null when the turn manager is not a
    /// FootballRoundTurnManager; the palisade calls go through it.
    /// </summary>
    private FootballRoundTurnManager FootballRTM;

    protected override void StartGGM()
    {
        base.StartGGM();

        FootballRTM = RoundTurnManager as FootballRoundTurnManager;
    }

    protected override void Awake() 
    {
        base.Awake();

        PrototypeSettings.SetInstance("FootballSettings");
        // Being static, the flag would otherwise carry a goal over from an earlier match.
        goalHappened = false;
    }

    protected override MultiplayerLeague InstantiateArena()
    {
        MultiplayerLeague league = base.InstantiateArena();
        // The league's arena prefab goes under ArenaParent and is moved to the first child slot,
        // ahead of any siblings already there.
        GameObject go = Instantiate(league.ArenaSettings.Arena, ArenaParent);
        go.transform.SetAsFirstSibling();
        return league;
    }

    protected override void InstantiateTeamControllers()
    {
        //Instantiate and assign PTCs
        PlayerTeamControllerMaster = new GameObject("PlayerTeamControllerMaster").AddComponent<PlayerTeamController>();
        GameObject ptc = new GameObject("PlayerTeamControllerClient");
        // In PvP both slots hold player controllers. Otherwise the AI controller also fills the
        // client slot, so code that addresses the client side drives the AI.
        if (IsPvPMatch())
        {
            PlayerTeamControllerClient = ptc.AddComponent<PlayerTeamController>();
        }
        else
        {
            AITeamController = ptc.AddComponent<FootballAITeamController>();
            PlayerTeamControllerClient = AITeamController;
        }
    }

    /// <summary>
    /// Returns false only while the ball has been hit and its squared speed is still at or above
    /// sqSleepMagnitude; an unhit ball, or one slowed below that, gives true. Squared values avoid
    /// a square root: with sqSleepMagnitude 0.25, a speed of 0.6 (0.36) gives false and 0.4 (0.16)
    /// gives true.
    /// </summary>
    protected override bool CheckBallWasHitted(float sqSleepMagnitude)
    {
        if (ball.wasHitted)
        {
            if (ball.RBody.velocity.sqrMagnitude >= sqSleepMagnitude)
            {
                return false;
            }
        }
        return true;
    }

    #region simulation logic methods

    protected override void MarkStartSimulationPosition()
    {
        base.MarkStartSimulationPosition();

        BallPhotonController.MarkStartSimPos();
    }

    protected override void AddFrameToSimulationList(int simFrame, bool sendToClient)
    {
        base.AddFrameToSimulationList(simFrame, sendToClient);

        // Ball frames are recorded only once the ball has been hit. While its controller reports
        // the ball still moving, clearing _allObjectsHaveStopped keeps the simulation going.
        if (ball.wasHitted)
        {
            bool ballStopped = BallPhotonController.AddFrameToSimulationList(simFrame, sendToClient);
            if (!ballStopped)
            {
                _allObjectsHaveStopped = false;
            }
        }
    }
    
    protected override void StopAllHeroes()
    {
        base.StopAllHeroes();

        // Zeroes the ball's velocity along with the heroes'.
        StopBall();
    }

    protected override void CommitSimulationAndSetPos()
    {
        base.CommitSimulationAndSetPos();
        //ball
        BallPhotonController.CommitSimulation();
        // Commits the recorded ball frames, then puts the ball back at its original position.
        BallPhotonController.SetOriginalPosition();
    }

    #endregion

    /// <summary>
    /// Activates the player palisade and hides the opponent's. Local-team heroes within 3.5 of x =
    /// 0 are pushed out to a random distance between 3.5 and 6 on their own side, and the ball is
    /// placed at a fixed spot. Mathf.Sign gives 1 for 0, so a hero at x = 0 goes to the positive
    /// side; a hero at x = -1 lands between -6 and -3.5.
    /// </summary>
    private void PrepareGoalCheat()
    {
        PlayerPalisade.SetActive(true);
        OpponentPalisade.SetActive(false);

        List<BaseHeroController> currentTeam = AreWePlayer1() ? HeroControllersMaster : HeroControllersClient;
        foreach (BaseHeroController hero in currentTeam)
		{
            if (Mathf.Abs(hero.transform.position.x) < 3.5f)
            {
                hero.transform.position = new Vector3(Mathf.Sign(hero.transform.position.x) * Random.Range(3.5f, 6f), hero.transform.position.y, hero.transform.position.z);
            }
        }

        if(ball != null)
        {
            ball.transform.position = new Vector3(0, 10.8f, -0.5f);
        }
    }

    public override void SpawnBall()
    {
        // Any existing ball is destroyed first, so only one ball stays. The new ball is made at
        // the origin, set as the AI's target, and then its spawn animation is triggered.
        if(ball)
            Destroy(ball.gameObject);

        ballObj = Instantiate(BallPrefab, new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 90f, 90f));
        ball = ballObj.GetComponent<BallController>();
        ball.gameObject.SetActive(true);

        AITeamController.target = ballObj;
        ball.SpawnAnim.SetTrigger("SpawnBall");
    }

    protected override void SpawnSingleplayerObjects(int numOfPlayers)
    {
        base.SpawnSingleplayerObjects(numOfPlayers);

        // The singleplayer ball is made directly, without Photon, and becomes the AI's target.
        ballObj = Instantiate(BallPrefab, new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 90f, 90f));
        ball = ballObj.GetComponent<BallController>();

        AITeamController.target = ballObj;
    }

    protected override string SetPlayerPrefab()
    {
        return playerPrefabType;
    }

    protected override void SpawnMultiplayerObjects()
    {
        base.SpawnMultiplayerObjects();

        //spawn ball
        ballObj = PhotonNetwork.Instantiate("BallMP", new Vector3(0f, 0f, 0f), Quaternion.Euler(0f, 90f, 90f), 0);
        PhotonView ballPV = ballObj.GetComponent<PhotonView>();
        BallPhotonController = ballObj.GetComponent<PhotonSimulationController>();
        ballPV.RPC("InitializeBall", PhotonTargets.All);
    }

    protected override void ApplySimulation(bool interpolate, int currentSimFrame)
    {
        base.ApplySimulation(interpolate, currentSimFrame);

        // Interpolation moves the ball between recorded frames; otherwise it is set straight to
        // frame currentSimFrame.
        if (interpolate)
        {
            BallPhotonController.InterpolateSimulationFrame();
        }
        else
        {
            BallPhotonController.ApplySimulationFrame(currentSimFrame);
        }
    }
    protected override void ApplyEndSimPos()
    {
        base.ApplyEndSimPos();

        BallPhotonController.ApplyEndPos();
    }

    public override void ClearDataBuffers()
    {
        base.ClearDataBuffers();

        BallPhotonController.ClearDataBuffers();
    }
    protected override bool TestGoalHappened()
    {
        if (goalHappened)
        {
            return true;
        }

        return false;
    }

    #region ball methods

    /// <summary>
    /// Only velocity is zeroed, and nothing happens when the ball has no Rigidbody.
    /// </summary>
    protected void StopBall()
    {
        Rigidbody ballRb = ball.GetComponent<Rigidbody>();
        if (ballRb)
        {
            ballRb.velocity = new Vector3(0, 0, 0);
        }
    }
    #endregion

    #region cheat methods

    protected override void AddCheats()
    {
        base.AddCheats();
    }

    protected override void RemoveCheats()
    {
        base.RemoveCheats();
    }
    #endregion cheat methods

    #region goal and turn methods

    protected override void ManagePostShoot()
    {
        // On this client's turn, a shot without a goal goes to the normal post-shot path under the
        // shooting hero's tag, and a stored goal is handled now.
        if (RoundTurnManager.IsMyTurn && !goalHappened)
        {
            StartManagePostShoot(ShootingHero.tag);
        }
        else if (RoundTurnManager.IsMyTurn && goalHappened)
        {
            ManagePostGoal(_goalBy, _goalShooter, _goalObj);
        }
        // If it's not my turn, do nothing... Other player's app will do the turn changing itself once he detects ChangeTurn in my moveset
    }

    /// <summary>
    /// Shows damage bars on one team chosen by tag: "Player" marks the client team and "Player_2"
    /// the master team, and any other tag does nothing. The ShowGoalDamage event feeds it as [tag,
    /// damage].
    /// </summary>
    public void DisplayGoalDamage(string tag, int damage)
    {
        if (tag == "Player")
        {
            foreach (BaseHeroController hero in HeroControllersClient)
            {
                hero.ShowDamageBar(damage);
            }
        }
        else if (tag == "Player_2")
        {
            foreach (BaseHeroController hero in HeroControllersMaster)
            {
                hero.ShowDamageBar(damage);
            }
        }
    }

    /// <summary>
    /// Uses the same tag-to-team mapping as DisplayGoalDamage, but hides the bars.
    /// </summary>
    public void HideGoalDamage(string tag)
    {
        if (tag == "Player")
        {
            foreach (BaseHeroController hero in HeroControllersClient)
            {
                hero.HideDamageBar();
            }
        }
        else if (tag == "Player_2")
        {
            foreach (BaseHeroController hero in HeroControllersMaster)
            {
                hero.HideDamageBar();
            }
        }
    }
        
    /// <summary>
    /// Sudden death applies only while it is active and no goal has been performed.
    /// </summary>
    protected override bool TestForSuddenDeath()
    {
        if (SuddenDeathActive && !goalPerformed)
        {
            return true;
        }
        return false;
    }

    public void DisableBallMarker()
    {
        // Does nothing when there is no ball.
        if(ball)
        {
            ball.Marker.SetActive(false);
        }
    }

    public override void SetRigidBodies(bool kinematic)
    {
        base.SetRigidBodies(kinematic);

        // A kinematic ball has gravity off and a non-kinematic one has it on, so a frozen ball
        // does not fall.
        ball.RBody.isKinematic = kinematic;
        ball.RBody.useGravity = !kinematic;
    }

    /// <summary>
    /// goalHappened is set first in both cases. In PvP the goal is only stored here for
    /// ManagePostShoot to handle on this client's turn; against AI it is handled at once.
    /// </summary>
    public void StartPostGoalCoroutine(string goalBy, CardID shooter, GameObject goal)
    {
        goalHappened = true;
        if (IsPvPMatch())
        {
            _goalBy = goalBy;
            _goalShooter = shooter;
            _goalObj = goal;
        }
        else
        {
            ManagePostGoal(goalBy, shooter, goal);
        }
    }

    public void ManagePostGoal(string goalBy, CardID shooter, GameObject goalobj)
    {
        shootHappened = false;

        // The damage is picked by which side scored, in PvP as against AI.
        int damage = goalBy == "Player" ? (int) MasterPlayerTeamDamage : (int) ClientPlayerTeamDamage;

        PhotonView ballPV = ball.gameObject.GetComponent<PhotonView>();
        // In PvP the after-goal ball state is set on every client through an RPC; otherwise it is
        // set locally.
        if(IsPvPMatch())
        {
            ballPV.RPC("SetAfterGoalBall", PhotonTargets.All);
        }
        else
        {
            ball.SetAfterGoalBall();
        }
            
        // In PvP the host is the master client; against AI this device is always the host.
        bool isHost = IsPvAIMatch() || PhotonNetwork.isMasterClient;
        switch (goalBy)
        {
            case "Player":
            {
                // The event payload is ["Goal", damage, the other side's tag, shooter ID, whether
                // goalobj is tagged player2GoalTrigger, selfGoal]. It is sent reliably, and the
                // receiver's DetermineEvent reads indices 4 and 5.
                if (IsPvPMatch())
                {
                    //Send Goal event                    
                    PhotonNetwork.RaiseEvent((byte)EEventType.Goal, new object[] {"Goal", damage, "Player_2", shooter.ToStringID(), goalobj.CompareTag("player2GoalTrigger"), selfGoal }, true, RaiseEventOptions.Default);
                }
                else if (_chatBot != null) // AI
                {
                    _chatBot.PlayerGoalReaction();
                }

                //Visuals
                VisualizeGoal(goalobj.CompareTag("playerGoalTrigger"));
                Camera.SetTrigger("GoalTrigger");

                // For a "Player" goal the local player is credited when isHost and selfGoal
                // differ, meaning host without a self goal or client with one. Example: a client
                // with selfGoal true gives false || true, so SignalLocalPlayerScored fires.
                if ((isHost && !selfGoal) || (!isHost && selfGoal))
                {
                    SignalLocalPlayerScored.Dispatch();
                }
                else
                {
                    SignalOpponentScored.Dispatch();
                }

                break;
            }

            case "Player_2":
            {
                if (IsPvPMatch())
                {
                    //Send Goal event
                    PhotonNetwork.RaiseEvent((byte)EEventType.Goal, new object[] {"Goal", damage, "Player", shooter.ToStringID(), goalobj.CompareTag("player2GoalTrigger"), selfGoal }, true, RaiseEventOptions.Default);
                }
                else if (_chatBot != null)
                {
                    _chatBot.OpponentGoalReaction();
                }
                //Visuals
                VisualizeGoal(goalobj.CompareTag("playerGoalTrigger"));
                Camera.SetTrigger("GoalTrigger");

                // The reverse of the "Player" case: when isHost and selfGoal differ, the opponent
                // is credited.
                if ((isHost && !selfGoal) || (!isHost && selfGoal))
                {
                    SignalOpponentScored.Dispatch();
                }
                else
                {
                    SignalLocalPlayerScored.Dispatch();
                }
                break;
            }
        }

        //Audio
        SoundManager.PlaySFX(SoundModel.Instance.GetRandomClip(SoundModel.Instance.GoalsHappened));

        ball.DisableEffects();
        // Effects are turned off before the goal object is handed to the turn manager for its
        // after-goal step.
        RoundTurnManager.DoAfterGoal(goalobj);
    }

    public void VisualizeGoal(bool player1sGoal)
    {
        if (player1sGoal) // When player1 scores 
        {
            DisplayGoal(OpponentColor); // display Goal color for player2
            HammerDown.SetTrigger("HammerSmashTrigger");
        }
        else
        {
            DisplayGoal(PlayerColor); // display Goal color for player1
            HammerUp.SetTrigger("HammerSmashTrigger");
        }
    }

    /// <summary>
    /// Player 1 is the master client's side. The master uses its own formation as player1Formation
    /// and the opponent's as player2Formation, while a non-master client swaps them. In PvP only
    /// the client whose turn it is starts both formation coroutines, and the last argument is true
    /// for the side this client owns. Against AI the local and AI formations are used directly, the
    /// AI's with 0.6f instead of 1f.
    /// </summary>
    public void PostGoalFormation()
    {
        int player1Formation = 0;
        int player2Formation = 0;

        if(PhotonNetwork.isMasterClient)
        {
            player1Formation = GlobalData.ApplicationData.FormationID;
            player2Formation = MultiplayerData.OpponentFormationID;
        }
        else
        {
            player2Formation = GlobalData.ApplicationData.FormationID;
            player1Formation = MultiplayerData.OpponentFormationID;
        }

        if(IsPvPMatch())
        {
            if(RoundTurnManager.IsMyTurn)
            {
                StartCoroutine(
                    PlayerTeamControllerMaster.ChangeFormation(player1Formation, 1f, PhotonNetwork.isMasterClient));
                StartCoroutine(
                    PlayerTeamControllerClient.ChangeFormation(player2Formation, 1f, !PhotonNetwork.isMasterClient));
            }
            else
            {
                // Do nothing
            }
        }
        else
        {
            StartCoroutine(
                PlayerTeamControllerMaster.ChangeFormation(GlobalData.ApplicationData.FormationID, 1f, true));
            StartCoroutine(
                AITeamController.ChangeFormation(MultiplayerData.OpponentFormationID, 0.6f));
        }
    }

    protected override void RaisePalisades()
    {
        base.RaisePalisades();
        FootballRTM.RaisePalisades();
    }

    #endregion

    #region photon methods

    public void ShootBall()
    {
        // Sent reliably; receivers hide the ball marker.
        PhotonNetwork.RaiseEvent((byte)EEventType.ShootBall, new object[] {"ShootBall" }, true, RaiseEventOptions.Default);
    }

    //Called on event arrival
    protected override void DetermineEvent(byte eventCode, object content)
    {
        // Any code not handled in the switch sets invoked to false and is passed on to the base
        // class.
        bool invoked = true;
        //decide which action to take based on incoming event
        switch ((EEventType)eventCode)
        {
            case EEventType.ShootBall:
                {
                    // Shoot ball
                    object[] objects = (object[])content;

                    DisableBallMarker();
                    break;
                }
            case EEventType.Goal:
                // Goal received
                object[] goalData = (object[])content;

                // Index 5 holds the sender's selfGoal and index 4 its goal-trigger flag, in the
                // order ManagePostGoal packs them.
                ball.GoalHappened = true;

                selfGoal = (bool)goalData[5];
                if (!selfGoal)
                {
                    SignalOpponentScored.Dispatch();
                }
                else
                {
                    SignalLocalPlayerScored.Dispatch();
                }

                VisualizeGoal((bool)goalData[4]);
                Camera.SetTrigger("GoalTrigger");
                SoundManager.PlaySFX(SoundModel.Instance.GetRandomClip(SoundModel.Instance.GoalsHappened));

                break;

            case EEventType.ShowGoalDamage: 
                // Show damage from goal
                object[] damageData = (object[])content;
                DisplayGoalDamage((string)damageData[0], (int) damageData[1]);
                break;

            case EEventType.HideGoalDamage:
                // Hide damage from goal
                object[] hideDamageData = (object[])content;
                HideGoalDamage((string)hideDamageData[0]);
                break;
        
            case EEventType.AfterGoal:

                // Ends the turn with ChangingFormation set, raises the palisades through the
                // football turn manager and plays the match-start sound.
                ChangingFormation = true;
                RoundTurnManager.EndTurn();

                FootballRTM.RaisePalisades();

                // Reset after goal and play match start sfx
                SoundManager.PlaySFX(SoundModel.Instance.MatchStart);
                            
                break;

            case EEventType.ChangePalisadeState:
                // Repose palisade after perk
                float offsetX = (float)content;

                if(offsetX > 0)
                {
                    FootballRTM.PalisadeOpponent.RaiseByPerk(offsetX);
                }
                else
                {
                    FootballRTM.PalisadeOpponent.RemovePerk();
                }
                break;

            default:
                invoked = false;
                break;
        }

        if (!invoked)
        {
            base.DetermineEvent(eventCode, content);
        }
    }

    #endregion
        
    #region goal notification methods

    /// <summary>
    /// Displays the goal notification in the given color.
    /// </summary>
    /// <param name="color">Color of the goal notification.</param>
    private void DisplayGoal(Color color)
    {
        GoalText.color = color;     // Color based on which player scored
        GoalStripe1.color = color;
        GoalStripe2.color = color;
        InfoAnim.SetTrigger("DisplayGoal");
    }

    #endregion
}
