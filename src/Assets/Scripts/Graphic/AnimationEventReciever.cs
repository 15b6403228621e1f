using strange.extensions.signal.impl;
using UnityEngine;

namespace Assets.Scripts.Graphic
{
    /// <summary>
    /// Sits beside an Animator; an animation event calling OnAnimationEvent dispatches SignalEventRecieved.
    /// </summary>
    public class AnimationEventReciever : MonoBehaviour
    {
        public Signal SignalEventRecieved = new Signal();

        public void OnAnimationEvent()
        {
            SignalEventRecieved.Dispatch();
        }
    }
}
