/*
 * Awake registers the instance and the Photon event handler. Start builds the match through
 * StartGGM and then starts play at once against the AI, or, in PvP, after the room state
 * handshake. FixedUpdate works in one of three modes: recording while a local shot is simulated,
 * replaying frames received for the other client's heroes, or finishing a replay once its frames
 * run out. A finished recording leads through ManagePostShoot to the PostShoot coroutine, which
 * passes the turn. EndGameAndShowAfterLevelWindow sets MatchEnded, which stops all simulation work
 * in FixedUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.ExternalAssets.DorlaVia.CampaignSystem.MultiplayerSystem;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.AI;
using Assets.Scripts.Core;
using Assets.Scripts.Data;
using Assets.Scripts.DorlaVia.Utils;
using Assets.Scripts.Match;
using Assets.Scripts.Match.Data;
using Assets.Scripts.Match.Events;
using Assets.Scripts.Match.Football;
using Assets.Scripts.Match.TeamController;
using DorlaVia.Server.Playfab;
using strange.extensions.signal.impl;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// The match manager shared by the game modes: match set-up, the room state handshake, the Photon
/// event sink, and the shot simulation recorded on the turn owner and replayed on the other client.
/// Heroes of the master team are tagged "Player", those of the client team "Player_2"; each client
/// sees its own team on the positive side of the formation.
/// </summary>
public abstract class GlobalGameManager : Photon.PunBehaviour
{
    /// <summary>
    /// Points at the manager that ran Awake last.
    /// </summary>
    public static GlobalGameManager Instance { get; private set; }

    public Transform ArenaParent;
    public Animator Camera;
    public Animator HammerDown;
    public Animator HammerUp;
    public Animator InfoAnim;
    public Color PlayerColor;
    public Color OpponentColor;
    public OpponentCardsBarView OpponentCardsBar;
    public RoundTurnManager RoundTurnManager;

    /// <summary>Speed under which a simulated object counts as stopped.</summary>
    public float StopThreshold = .5f;
    /// <summary>
    /// Seconds PostShoot waits before it hides the damage bars and passes the turn.
    /// </summary>
    public float PostShootDelay = .5f;

    public PlayerTeamController PlayerTeamControllerMaster;
    public PlayerTeamController PlayerTeamControllerClient;
    public AITeamController AITeamController;
    /// <summary>
    /// Filled by SpawnHeroes. AllHeroes walks this list first and then the client list.
    /// </summary>
    public readonly List<BaseHeroController> HeroControllersMaster = new List<BaseHeroController>();
    public readonly List<BaseHeroController> HeroControllersClient = new List<BaseHeroController>();

    /// <summary>The hero of the current shot; setting shootHappened starts the shot simulation.</summary>
    public BaseHeroController ShootingHero;
    /// <summary>
    /// Set by the shooting code. It is cleared when the recording finishes or the match ends.
    /// </summary>
    public bool shootHappened;
    public bool ChangingFormation;
    public bool SuddenDeathActive;
    public float MasterPlayerTeamDamage;
    public float ClientPlayerTeamDamage;

    public readonly Signal SignalLocalPlayerScored = new Signal();
    public readonly Signal SignalOpponentScored = new Signal();

    public bool MatchEnded { get; private set; }

    protected ChatBot _chatBot;
    /// <summary>
    /// Set to true before each recorded frame and cleared by any hero that still adds frames.
    /// </summary>
    protected bool _allObjectsHaveStopped;

    /// <summary>
    /// True while this client records a shot. Replay is checked only while it is false.
    /// </summary>
    private bool _simulating;
    /// <summary>
    /// Index of the next frame to record, reset to 0 at each new shot.
    /// </summary>
    private int _simFrame;
    /// <summary>
    /// Index of the next received frame to apply. Above 0 means a replay is under way.
    /// </summary>
    private int _replayFrame;

    private IEnumerable<BaseHeroController> AllHeroes => HeroControllersMaster.Concat(HeroControllersClient);

    protected virtual void Awake()
    {
        Instance = this;
        _chatBot = GetComponentInChildren<ChatBot>(true);
        // Removed again in OnDestroy, so a destroyed manager receives no events.
        PhotonNetwork.OnEventCall += OnPhotonEvent;
    }

    private void OnDestroy()
    {
        PhotonNetwork.OnEventCall -= OnPhotonEvent;
        // Cleared only if no newer manager has already taken over Instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Start()
    {
        StartGGM();
        if (IsPvPMatch())
        {
            // Reports this side's state. The master client then promotes it to the shared state
            // once both sides agree.
            MarkState(GameStateEnum.Loaded);
            Game.PhotonMM.SignalReadyToPlayPhase1.AddOnce(() => MarkState(GameStateEnum.Playing));
            // The timestamp is not used; play starts as soon as the signal fires.
            Game.PhotonMM.SignalReadyToPlayPhase2.AddOnce(timestamp => StartPlay());
        }
        else
        {
            StartPlay();
        }
    }

    public bool IsPvPMatch()
    {
        // With PvP set but no room, neither IsPvPMatch nor IsPvAIMatch is true, and the match is
        // spawned the single-player way without a chatbot.
        return MultiplayerData.PvP && PhotonNetwork.room != null;
    }

    public bool IsPvAIMatch()
    {
        return !MultiplayerData.PvP;
    }

    /// <summary>Player 1 is the master client; against the AI it is the local player.</summary>
    public bool AreWePlayer1()
    {
        // Example: against the AI this is always true; in PvP it is false on the non-master
        // client.
        return !IsPvPMatch() || PhotonNetwork.isMasterClient;
    }

    #region start-up

    /// <summary>Arena, team controllers, heroes and ball, then the UI; the AI match gets its chatbot.</summary>
    protected virtual void StartGGM()
    {
        // The league returned is not used here.
        InstantiateArena();
        InstantiateTeamControllers();
        int numOfPlayers = DataObject<PrototypeSettings>.Instance.NumOfPlayers;
        if (IsPvPMatch())
        {
            SpawnMultiplayerObjects();
        }
        else
        {
            SpawnSingleplayerObjects(numOfPlayers);
        }

        // Each hero gets a fresh UniqueUnitID, in team order.
        FillTheUI(Ids(HeroControllersMaster), Ids(HeroControllersClient),
            Stats(HeroControllersMaster), Stats(HeroControllersClient));

        // A chatbot given its settings in the scene keeps them.
        if (IsPvAIMatch() && _chatBot != null && _chatBot.Settings == null)
        {
            _chatBot.Settings = MultiplayerData.MatchType == MatchType.Campaign
                ? AIManager.Instance.GetCampaignChatBot()
                : AIManager.Instance.GetRandomChatBot();
        }
    }

    /// <summary>The league of the player's crowns; its arena is the match's.</summary>
    protected virtual MultiplayerLeague InstantiateArena()
    {
        return MultiplayerLeaguesManager.Instance.GetLeagueByCrowns(PlayfabManager.Instance.Crowns);
    }

    protected virtual void InstantiateTeamControllers()
    {
        PlayerTeamControllerMaster = new GameObject("PlayerTeamControllerMaster").AddComponent<PlayerTeamController>();
        GameObject ptc = new GameObject("PlayerTeamControllerClient");
        if (IsPvPMatch())
        {
            PlayerTeamControllerClient = ptc.AddComponent<PlayerTeamController>();
        }
        else
        {
            // The AI controller also fills the client slot, so code that works through
            // PlayerTeamControllerClient reaches it.
            AITeamController = ptc.AddComponent<AITeamController>();
            PlayerTeamControllerClient = AITeamController;
        }
    }

    /// <summary>Resources path of the mode's hero prefab.</summary>
    protected abstract string SetPlayerPrefab();

    protected virtual void SpawnSingleplayerObjects(int numOfPlayers)
    {
        SpawnHeroes(numOfPlayers, false);
    }

    protected virtual void SpawnMultiplayerObjects()
    {
        SpawnHeroes(DataObject<PrototypeSettings>.Instance.NumOfPlayers, true);
    }

    /// <summary>Both teams at their formation positions, master team first.</summary>
    private void SpawnHeroes(int numOfPlayers, bool network)
    {
        for (int team = 0; team < 2; team++)
        {
            bool master = team == 0;
            // own marks the team this client controls. Example: on a PvP non-master client, team 0
            // is not own and uses the opponent's formation, while team 1 is own and uses the
            // player's formation.
            bool own = master == AreWePlayer1();
            int formation = own ? GlobalData.ApplicationData.FormationID : MultiplayerData.OpponentFormationID;
            PlayerTeamController controller = master ? PlayerTeamControllerMaster : PlayerTeamControllerClient;
            List<BaseHeroController> heroes = master ? HeroControllersMaster : HeroControllersClient;
            for (int i = 0; i < numOfPlayers; i++)
            {
                // The own flag decides which side of the formation the team stands on.
                Vector3 pos = FormationManager.Instance.GetPositionInFormation(formation, i, own, numOfPlayers);
                GameObject go = network
                    ? PhotonNetwork.Instantiate(SetPlayerPrefab(), pos, Quaternion.identity, 0)
                    : Instantiate(Resources.Load<GameObject>(SetPlayerPrefab()), pos, Quaternion.identity);
                // PostShoot compares these tags to tell the shooter's team from the other.
                go.tag = master ? "Player" : "Player_2";
                BaseHeroController hero = go.GetComponent<BaseHeroController>();
                heroes.Add(hero);
                controller.Heroes.Add(hero);
            }
        }
    }

    private static List<UniqueUnitID> Ids(List<BaseHeroController> team)
    {
        return team.Select(hero => new UniqueUnitID()).ToList();
    }

    private static List<HeroStats> Stats(List<BaseHeroController> team)
    {
        return team.Select(hero => new HeroStats { Damage = hero.Damage }).ToList();
    }

    /// <summary>Sets each team's goal damage from its heroes' stats.</summary>
    protected virtual void FillTheUI(List<UniqueUnitID> masterIds, List<UniqueUnitID> clientIds, List<HeroStats> masterStats, List<HeroStats> clientStats)
    {
        // Example: heroes with damage 10, 15 and 20 give the team 45.
        MasterPlayerTeamDamage = masterStats.Sum(s => s.Damage);
        ClientPlayerTeamDamage = clientStats.Sum(s => s.Damage);
    }

    public virtual void SpawnBall()
    {
        Debug.LogWarning("This game mode has no ball");
    }

    /// <summary>Play begins: the turn goes to player 1, bodies move and the palisades rise.</summary>
    private void StartPlay()
    {
        if (RoundTurnManager != null)
        {
            // Player 1 always moves first.
            RoundTurnManager.IsMyTurn = AreWePlayer1();
        }
        // Physics moves the bodies from now on. EndGameAndShowAfterLevelWindow makes them
        // kinematic again.
        SetRigidBodies(false);
        RaisePalisades();
    }

    protected virtual void RaisePalisades()
    {
    }

    protected virtual void AddCheats()
    {
    }

    protected virtual void RemoveCheats()
    {
    }

    #endregion

    #region room state

    private void MarkState(GameStateEnum state)
    {
        // Each side writes only its own key, MS for the master and CS for the client, as a state
        // name.
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { PhotonNetwork.isMasterClient ? "MS" : "CS", state.ToString() } });
    }

    /// <summary>The master client sets GS (and TS when play starts) once both sides report the same state.</summary>
    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        // Only the master client acts, and only on changes to a side key. Its own GS and TS writes
        // therefore do not start this again.
        if (!IsPvPMatch() || !PhotonNetwork.isMasterClient
            || !propertiesThatChanged.ContainsKey("MS") && !propertiesThatChanged.ContainsKey("CS"))
        {
            return;
        }

        Hashtable props = PhotonNetwork.room.CustomProperties;
        if (!props.ContainsKey("MS") || !props.ContainsKey("CS"))
        {
            return;
        }

        // Example: MS and CS both Loaded with GS unset (read as Preloading) give GS Loaded. Later,
        // both Playing give GS Playing plus TS. A state equal to GS is skipped.
        GameStateEnum state = GameState.Parse(props["MS"]);
        if (state == GameStateEnum.Preloading || state != GameState.Parse(props["CS"]) || state == GameState.Parse(props["GS"]))
        {
            return;
        }

        Hashtable hash = new Hashtable { { "GS", state.ToString() } };
        if (state == GameStateEnum.Playing)
        {
            // The start time is Photon's network time in milliseconds, cut to an int.
            hash.Add("TS", (int)(PhotonNetwork.time * 1000));
        }
        PhotonNetwork.room.SetCustomProperties(hash);
    }

    #endregion

    #region photon events

    private void OnPhotonEvent(byte eventCode, object content, int senderId)
    {
        // The sender id is dropped. Subclasses handle the event by its code.
        DetermineEvent(eventCode, content);
    }

    protected virtual void DetermineEvent(byte eventCode, object content)
    {
        Debug.LogWarning("Unhandled Photon event " + eventCode);
    }

    #endregion

    #region shot simulation

    private void FixedUpdate()
    {
        // After the match ends, nothing is recorded or replayed.
        if (MatchEnded)
        {
            return;
        }

        // On the first step after a shot, the start positions are saved and the frame count starts
        // again.
        if (shootHappened && !_simulating)
        {
            _simulating = true;
            _simFrame = 0;
            MarkStartSimulationPosition();
        }

        if (_simulating)
        {
            _allObjectsHaveStopped = true;
            // In PvP each recorded frame is also sent to the other client.
            AddFrameToSimulationList(_simFrame++, IsPvPMatch());
            // Only the football manager supplies a threshold, squared here to match a squared
            // speed. Other modes pass 0, and the base check never waits.
            float ballStop = (this as FootballGlobalGameManager)?.BallStopThreshold ?? 0f;
            if (_allObjectsHaveStopped && CheckBallWasHitted(ballStop * ballStop))
            {
                // Order: clear the flags, put the bodies to sleep, commit the frames and set the
                // positions, then start the post-shot steps.
                _simulating = false;
                shootHappened = false;
                StopAllHeroes();
                CommitSimulationAndSetPos();
                ManagePostShoot();
            }
        }
        else if (AllHeroes.Any(hero => hero.SimController.HasFrame(_replayFrame)))
        {
            // Applies one received frame per physics step while any hero holds the next frame.
            ApplySimulation(false, _replayFrame++);
        }
        else if (_replayFrame > 0)
        {
            // The received frames have run out, but until every hero has its end position the
            // replay holds on by interpolating.
            if (!AllHeroes.All(hero => hero.SimController.HasEndPos))
            {
                // Frames are late: carry on from the last one.
                ApplySimulation(true, _replayFrame);
                return;
            }

            // Snaps to the end positions and clears the buffers. Resetting the counter lets the
            // next shot's frames start at 0.
            ApplyEndSimPos();
            ClearDataBuffers();
            _replayFrame = 0;
            // The other player's turn ends with its moveset, unless a goal already passed the turn.
            if (RoundTurnManager != null && !RoundTurnManager.IsMyTurn)
            {
                RoundTurnManager.EndTurn();
            }
        }
    }

    protected virtual void MarkStartSimulationPosition()
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            hero.SimController.MarkStartSimPos();
        }
    }

    protected virtual void AddFrameToSimulationList(int simFrame, bool sendToClient)
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            if (!hero.SimController.AddFrameToSimulationList(simFrame, sendToClient))
            {
                // A single hero still moving keeps the recording going.
                _allObjectsHaveStopped = false;
            }
        }
    }

    /// <summary>False while a hit ball still moves at or above the (squared) threshold; modes without a ball never wait.</summary>
    protected virtual bool CheckBallWasHitted(float sqSleepMagnitude)
    {
        return true;
    }

    protected virtual void StopAllHeroes()
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            // Sleeping stops the bodies from drifting once the recording has ended.
            hero.RBody.Sleep();
        }
    }

    protected virtual void CommitSimulationAndSetPos()
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            hero.SimController.CommitSimulation();
            hero.SimController.SetOriginalPosition();
        }
    }

    protected virtual void ApplySimulation(bool interpolate, int currentSimFrame)
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            if (interpolate)
            {
                hero.SimController.InterpolateSimulationFrame();
            }
            else
            {
                hero.SimController.ApplySimulationFrame(currentSimFrame);
            }
        }
    }

    protected virtual void ApplyEndSimPos()
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            hero.SimController.ApplyEndPos();
        }
    }

    public virtual void ClearDataBuffers()
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            hero.SimController.ClearDataBuffers();
        }
    }

    public virtual void SetRigidBodies(bool kinematic)
    {
        foreach (BaseHeroController hero in AllHeroes)
        {
            hero.RBody.isKinematic = kinematic;
        }
    }

    #endregion

    #region turns

    protected virtual void ManagePostShoot()
    {
        // ShootingHero must be set, because its tag selects the shooting team.
        StartManagePostShoot(ShootingHero.tag);
    }

    /// <summary>After a short wait hides the damage bars the shooting team showed and ends the turn, unless a goal did.</summary>
    protected void StartManagePostShoot(string tag)
    {
        StartCoroutine(PostShoot(tag));
    }

    private IEnumerator PostShoot(string tag)
    {
        yield return new WaitForSeconds(PostShootDelay);

        // Heroes with a different tag from the shooter, which is the other team, have their bars
        // hidden.
        foreach (BaseHeroController hero in AllHeroes.Where(hero => !hero.CompareTag(tag)))
        {
            hero.HideDamageBar();
        }
        if (IsPvPMatch())
        {
            // The other client gets the shooter's tag, sent reliably, so it can hide the same
            // bars.
            PhotonNetwork.RaiseEvent((byte)EEventType.HideGoalDamage, new object[] { tag }, true, RaiseEventOptions.Default);
        }

        // In the base class no goal is found, so the turn always passes here. Modes that score
        // leave the turn to their goal handling.
        if (!TestGoalHappened())
        {
            RoundTurnManager.EndTurn();
        }
    }

    protected virtual bool TestGoalHappened()
    {
        return false;
    }

    protected virtual bool TestForSuddenDeath()
    {
        return SuddenDeathActive;
    }

    /// <summary>Ends the match and opens the after-level window with the last match results.</summary>
    public void EndGameAndShowAfterLevelWindow()
    {
        // MatchEnded stops FixedUpdate, and the kinematic bodies stay where they are.
        MatchEnded = true;
        shootHappened = false;
        SetRigidBodies(true);
        // LastMatchResults is passed as the window's context and is null until something sets it.
        WindowManager.Instance.OpenWindow(WindowID.AfterLevelWindow, null, PlayfabManager.Instance.LastMatchResults);
    }

    #endregion
}
