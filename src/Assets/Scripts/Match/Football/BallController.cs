using Assets.Scripts.Photon;
using UnityEngine;

namespace Assets.Scripts.Match.Football
{
    /// <summary>
    /// The football: its body, marker, effects and spawn animation. wasHitted holds while the ball
    /// moves (a hit gave it speed) and clears once it is stopped.
    /// </summary>
    public class BallController : MonoBehaviour
    {
        public Animator SpawnAnim;
        public GameObject Marker;
        public GameObject Effects;
        public Rigidbody RBody;
        public bool GoalHappened;
        public bool wasHitted;

        private void Awake()
        {
            InitializeBall();
        }

        /// <summary>
        /// Makes this the match's ball (on every client when sent as an RPC).
        /// </summary>
        [PunRPC]
        public void InitializeBall()
        {
            if (!RBody)
            {
                RBody = GetComponent<Rigidbody>();
            }

            if (GlobalGameManager.Instance is FootballGlobalGameManager ggm)
            {
                ggm.ball = this;
                ggm.ballObj = gameObject;
                ggm.BallPhotonController = GetComponent<PhotonSimulationController>();
            }
        }

        private void FixedUpdate()
        {
            wasHitted = RBody.velocity.sqrMagnitude > 0f;
        }

        /// <summary>
        /// After a goal the ball stops and its marker hides until a new ball is spawned.
        /// </summary>
        [PunRPC]
        public void SetAfterGoalBall()
        {
            GoalHappened = true;
            RBody.velocity = Vector3.zero;
            Marker.SetActive(false);
        }

        public void DisableEffects()
        {
            Effects.SetActive(false);
        }
    }
}
