using UnityEngine;
using Assets.ExternalAssets.DorlaVia.View.Window.Animation;
using strange.extensions.signal.impl;

namespace DorlaVia.View.Window.Animation
{
    /// <summary>
    /// Base class for a custom window animation setting. 
    /// When fired the window animation controller will traver all the animation segments in
    /// the window prefab and invoke Open and Close animation for all of them.
    /// The window animation controller counts all segment signal returns, and declaress the animation
    /// finished only when that mumber is equal to the number of animation segments
    /// in the window prefab.
    /// </summary>
    public abstract class AWindowAnimationSegment : MonoBehaviour, IWindowAnimationSegment
    {
        /// <summary>
        /// Segments start as Opened, so an open request is refused until the segment is put in the
        /// closed state. The controller does this before opening.
        /// </summary>
        protected WindowAnimationState _windowAnimationState = WindowAnimationState.Opened;

        /// <summary>
        /// Readonly, so listeners the controller attaches in Awake stay on the same signal
        /// instance.
        /// </summary>
        private readonly Signal _onOpenAnimationFinishedSignal = new Signal();
        private readonly Signal _onCloseAnimationFinishedSignal = new Signal();

        public bool IsAnimating
        {
            get
            {
                return _windowAnimationState == WindowAnimationState.Opening ||
                       _windowAnimationState == WindowAnimationState.Closing;
            }
        }

        public WindowAnimationState AnimationState { get { return _windowAnimationState; } }

        public Signal OnOpenAnimationFinishedSignal { get { return _onOpenAnimationFinishedSignal; } }

        public Signal OnCloseAnimationFinishedSignal { get { return _onCloseAnimationFinishedSignal; } }

        /// <summary>
        /// Sets the window segment to closed state.
        /// </summary>
        public abstract void SetToClosedState();

        /// <summary>
        /// Sets the window segment to opened state.
        /// </summary>
        public abstract void SetToOpenedState();

        /// <summary>
        /// Begins the close animation.
        /// </summary>
        public abstract bool StartCloseAnimation();

        /// <summary>
        /// Begins the open animation
        /// </summary>
        public abstract bool StartOpenAnimation();

        /// <summary>
        /// Force-finishes a running animation.
        /// </summary>
        public abstract void FinishAnimation();

        /// <summary>
        /// The state changes before the dispatch so listeners already see Opened. Overrides must
        /// call base, or the controller never counts this segment as finished.
        /// </summary>
        protected virtual void OnOpenAnimationFinished()
        {
            _windowAnimationState = WindowAnimationState.Opened;
            _onOpenAnimationFinishedSignal.Dispatch();
        }
        /// <summary>
        /// Closed is set before listeners run, matching the open path.
        /// </summary>
        protected virtual void OnCloseAnimationFinished()
        {
            _windowAnimationState = WindowAnimationState.Closed;
            _onCloseAnimationFinishedSignal.Dispatch();
        }
    }
}
