using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Photon
{
    /// <summary>
    /// The shot simulation of one hero or ball. The turn owner takes a frame (position, velocity)
    /// per physics step and, when asked, sends it to the other client by RPC; the other client
    /// buffers the received frames (mirrored, as each client sees its own team on the positive
    /// side) and replays them.
    /// </summary>
    public class PhotonSimulationController : MonoBehaviour
    {
        public struct SimFrame
        {
            public Vector3 Position;
            public Vector3 Velocity;
        }

        private readonly Dictionary<int, SimFrame> _received = new Dictionary<int, SimFrame>();
        private Vector3 _endPos;
        private Vector3 _lastVelocity;
        private bool _sending;

        public bool HasEndPos { get; private set; }

        private Rigidbody Body => GetComponent<Rigidbody>();

        public bool HasFrame(int f)
        {
            return _received.ContainsKey(f);
        }

        public void MarkStartSimPos()
        {
            _sending = false;
            _endPos = transform.position;
        }

        /// <summary>
        /// Takes frame i (sent when send) and returns whether the object counts as stopped (speed under the stop threshold).
        /// </summary>
        public bool AddFrameToSimulationList(int i, bool send)
        {
            SimFrame frame = new SimFrame { Position = transform.position, Velocity = Body.velocity };
            if (send)
            {
                _sending = true;
                GetComponent<PhotonView>().RPC("ReceiveSimFrame", PhotonTargets.Others, i, frame.Position, frame.Velocity);
            }

            float threshold = GlobalGameManager.Instance.StopThreshold;
            return frame.Velocity.sqrMagnitude < threshold * threshold;
        }

        /// <summary>
        /// The object's current position becomes the end of the simulation (sent when frames were).
        /// </summary>
        public void CommitSimulation()
        {
            _endPos = transform.position;
            if (_sending)
            {
                GetComponent<PhotonView>().RPC("ReceiveEndPos", PhotonTargets.Others, _endPos);
            }
        }

        /// <summary>
        /// Puts the object at the simulation's end position, at rest.
        /// </summary>
        public void SetOriginalPosition()
        {
            transform.position = _endPos;
            Body.velocity = Vector3.zero;
        }

        [PunRPC]
        public void ReceiveSimFrame(int i, Vector3 position, Vector3 velocity)
        {
            _received[i] = new SimFrame { Position = Mirror(position), Velocity = Mirror(velocity) };
        }

        [PunRPC]
        public void ReceiveEndPos(Vector3 position)
        {
            _endPos = Mirror(position);
            HasEndPos = true;
        }

        public void ApplySimulationFrame(int f)
        {
            SimFrame frame;
            if (_received.TryGetValue(f, out frame))
            {
                transform.position = frame.Position;
                _lastVelocity = frame.Velocity;
            }
        }

        /// <summary>
        /// Moves on by the last applied frame's velocity until the next frame arrives.
        /// </summary>
        public void InterpolateSimulationFrame()
        {
            transform.position += _lastVelocity * Time.fixedDeltaTime;
        }

        public void ApplyEndPos()
        {
            if (HasEndPos)
            {
                SetOriginalPosition();
            }
        }

        public void ClearDataBuffers()
        {
            _received.Clear();
            HasEndPos = false;
            _lastVelocity = Vector3.zero;
        }

        private static Vector3 Mirror(Vector3 v)
        {
            return new Vector3(-v.x, -v.y, v.z);
        }
    }
}
