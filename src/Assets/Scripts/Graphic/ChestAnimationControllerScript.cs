using strange.extensions.signal.impl;
using UnityEngine;

namespace Assets.Scripts.Graphic
{
    /// <summary>
    /// Sits beside the chest's Animator; the event at the end of the open animation calls
    /// OnOpenAnimationEnd, which dispatches OnChestOpened.
    /// </summary>
    public class ChestAnimationControllerScript : MonoBehaviour
    {
        public Signal OnChestOpened = new Signal();

        public void OnOpenAnimationEnd()
        {
            OnChestOpened.Dispatch();
        }
    }
}
