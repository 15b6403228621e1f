/*
 * Runs one shot in a local match, storing each hero's and the ball's position and velocity at
 * every fixed step until the manager clears shootHappened. It then feeds those frames to a PvP
 * client match through the remote peer's RPCs. Both matches build the controller array the same
 * way (master heroes, client heroes, ball last), and that shared index ties each recorded list,
 * end position and Send call to one object. The ball records only after it was hit, so ballFirst
 * maps its shorter list back to step numbers. Frames go out in two batches, then end positions,
 * and the client steps until its buffers empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Match;
using Assets.Scripts.Photon;
using UnityEngine;
using static MatchWorld;

/// <summary>Scene football-shot: a shot against the AI taken frame by frame (each object's position and velocity at the
/// manager's fixed steps; the ball's once it was hit), then replayed on a PvP client's manager from frames the remote peer sends.</summary>
public static class FootballShotScene
{
    /// <summary>
    /// Recording and replay both advance by this one step length, so a frame number names the same
    /// step on either side.
    /// </summary>
    private const float Step = 0.02f;

    public static void Run()
    {
        GameObject ballPrefab = Services("playerUnit-c#");
        MultiplayerData.PvP = false;
        MultiplayerData.MatchType = MatchType.Multiplayer;
        GlobalData.ApplicationData.FormationID = 0;
        MultiplayerData.OpponentFormationID = 2;
        FootballGlobalGameManager m = Football(ballPrefab);
        m.gameObject.SetActive(true);
        Host.Step();

        // Master hero 1; because sims lists master heroes first, its recorded list and end
        // position also sit at index 1.
        BaseHeroController shooter = m.HeroControllersMaster[1];
        Rigidbody ball = m.ball.RBody;
        Console.WriteLine($"shooter at {V(shooter.transform.position)}, ball at {V(ball.position)}; stop threshold {m.StopThreshold}, ball stop threshold {m.BallStopThreshold}");
        m.ShootingHero = shooter;
        shooter.RBody.velocity = (ball.position - shooter.transform.position).normalized * 12f;
        // The loop below never clears this flag itself; it ends only when the manager resets
        // shootHappened during a host step.
        m.shootHappened = true;
        Console.WriteLine($"flick: shooter velocity {V(shooter.RBody.velocity)}");
        // Master heroes, then client heroes, then the ball appended last; the replay rebuilds the
        // array in this order so indices match.
        PhotonSimulationController[] sims = m.HeroControllersMaster.Concat(m.HeroControllersClient).Select(h => h.SimController).Append(m.BallPhotonController).ToArray();
        List<PhotonSimulationController.SimFrame>[] shot = sims.Select(s => new List<PhotonSimulationController.SimFrame>()).ToArray();
        int frame = 0;
        bool ballStopped = false;
        while (m.shootHappened)
        {
            for (int i = 0; i < sims.Length; i++)
            {
                // Frames are taken before each step, so entry 0 is the state before any motion.
                // Heroes record on every pass; the last entry, the ball, records only once
                // wasHitted is set.
                if (i < sims.Length - 1 || m.ball.wasHitted)
                {
                    shot[i].Add(new PhotonSimulationController.SimFrame { Position = sims[i].transform.position, Velocity = sims[i].GetComponent<Rigidbody>().velocity });
                }
            }
            Host.Step(Step);
            frame++;
            // Hit test: the ball is exactly at rest and the shooter is within 0.6 of it. Once the
            // ball moves, the test stays false while it rolls.
            if (ball.velocity == Vector3.zero && Vector3.Distance(shooter.transform.position, ball.position) < 0.6f)
            {
                // The collision the engine's physics would resolve: the hero passes most of its speed to the ball.
                ball.velocity = shooter.RBody.velocity * 0.9f;
                // If the shooter still moves at 12, the ball leaves at 10.8 and the shooter keeps
                // 3.
                shooter.RBody.velocity *= 0.25f;
                Console.WriteLine($"fixed step {frame}: hero hits the ball at {V(ball.position)}, ball velocity {V(ball.velocity)}");
            }
            // Comparing squared values avoids a square root: with a threshold of 0.5, the ball
            // counts as stopped below sqrMagnitude 0.25. ballStopped limits the message to one
            // print.
            if (!ballStopped && m.ball.wasHitted && ball.velocity.sqrMagnitude < m.BallStopThreshold * m.BallStopThreshold)
            {
                ballStopped = true;
                Console.WriteLine($"fixed step {frame}: ball speed {ball.velocity.magnitude:0.###} is under the threshold - the ball counts as stopped");
            }
        }
        Console.WriteLine($"fixed step {frame}: simulation over (shootHappened false); ball velocity {V(ball.velocity)}, shooter velocity {V(shooter.RBody.velocity)}");
        Console.WriteLine("frames recorded per object (heroes master order, then ball): " + string.Join(" ", shot.Select(s => s.Count)));
        Console.WriteLine($"final positions: shooter {V(shooter.transform.position)}, ball {V(ball.position)}; my turn {m.RoundTurnManager.IsMyTurn}");
        Host.RunFor(m.PostShootDelay + 0.1f);
        Console.WriteLine($"after the post-shoot delay: my turn {m.RoundTurnManager.IsMyTurn}");

        Vector3[] ends = sims.Select(s => s.transform.position).ToArray();
        // The step number of the ball's first frame: 120 hero frames and 95 ball frames give 25.
        int ballFirst = shot[0].Count - shot[sims.Length - 1].Count;

        Console.WriteLine();
        Console.WriteLine("-- replay on the PvP client: the remote peer (master) sends the recorded shot");
        m = PvpClientFootball(out PhotonRemotePeer remote);
        sims = m.HeroControllersMaster.Concat(m.HeroControllersClient).Select(h => h.SimController).Append(m.BallPhotonController).ToArray();
        Transform replayShooter = m.HeroControllersMaster[1].transform, replayBall = m.ball.transform;
        Console.WriteLine($"client sees the shooter at {V(replayShooter.position)}, the ball at {V(replayBall.position)}; my turn {m.RoundTurnManager.IsMyTurn}");

        int half = shot[0].Count / 2;
        Send(remote, sims, shot, ballFirst, 0, half);
        Host.Step(Step);
        // Runs three more steps than frames were sent, so the last steps have no frame yet. Prints
        // every tenth step and each step from half-1 on.
        for (int f = 0; f < half + 3; f++)
        {
            Host.Step(Step);
            if (f % 10 == 0 || f >= half - 1)
            {
                Console.WriteLine($"replay fixed step {f}: shooter {V(replayShooter.position)}, ball {V(replayBall.position)}{(f >= half ? " (frame late: carried on by the last velocity)" : "")}");
            }
        }
        Send(remote, sims, shot, ballFirst, half, shot[0].Count);
        for (int i = 0; i < sims.Length; i++)
        {
            remote.RPC(sims[i].gameObject, "ReceiveEndPos", ends[i]);
        }
        Host.Step(Step);
        Console.WriteLine($"rest of the frames and the end positions arrived: shooter {V(replayShooter.position)}, ball {V(replayBall.position)}");
        // Only sims[0] is watched here; the prints after the loop count the leftover frames and
        // end positions over every controller.
        while (sims[0].HasFrame(0) || sims[0].HasEndPos)
        {
            Host.Step(Step);
        }
        Console.WriteLine($"end positions applied: shooter {V(replayShooter.position)} (sent {V(ends[1])}), ball {V(replayBall.position)} (sent {V(ends[sims.Length - 1])})");
        Console.WriteLine($"buffers cleared: frame 0 held {sims.Count(s => s.HasFrame(0))}, end positions held {sims.Count(s => s.HasEndPos)}; my turn {m.RoundTurnManager.IsMyTurn}");
        MultiplayerData.PvP = false;
    }

    /// <summary>
    /// For each controller, sends the frames numbered from to to-1 that it holds. The ball's list
    /// starts at ballFirst, so it skips earlier numbers and reads entry f - ballFirst. With
    /// ballFirst 25, the batch 0-59 sends ball entries 0-34 as frames 25-59. If ballFirst is at
    /// least to, the ball sends nothing in that batch.
    /// </summary>
    private static void Send(PhotonRemotePeer remote, PhotonSimulationController[] sims, List<PhotonSimulationController.SimFrame>[] shot, int ballFirst, int from, int to)
    {
        for (int i = 0; i < sims.Length; i++)
        {
            int first = i == sims.Length - 1 ? ballFirst : 0;
            for (int f = Math.Max(from, first); f < to; f++)
            {
                PhotonSimulationController.SimFrame frame = shot[i][f - first];
                remote.RPC(sims[i].gameObject, "ReceiveSimFrame", f, frame.Position, frame.Velocity);
            }
        }
        Console.WriteLine($"remote sends frames {from}-{to - 1}");
    }
}
