using DorlaVia.View.Window.Animation.DOTween;
using UnityEngine;
using Assets.ExternalAssets.DorlaVia.View.Window.Animation;
using DG.Tweening;

namespace DorlaVia.View.Window.Animation
{
    /// <summary>
    /// Represents a window animation segment that uses DOTweeen to animate the window preferences, 
    /// and an animation to define the animation behaviour.
    /// </summary>
    public class WindowDOTweenSegment : AWindowAnimationSegment
    {
        /// <summary>
        /// The gameobject that receives the animation.
        /// </summary>
        public GameObject AnimationTarget;

        /// <summary>
        /// The animation used for this segment.
        /// </summary>
        public ADOTweenAnimation DOTweenAnimation;

        /// <summary>
        /// Holds the running tween so FinishAnimation can complete it. The finish handlers clear
        /// it.
        /// </summary>
        private Tweener _currentTweener;

        /// <summary>
        /// Sets to the window segment to closed state.
        /// </summary>
        public override void SetToClosedState()
        {
            // Unity's bool conversion treats destroyed objects as missing. When either reference
            // is missing, the state is not changed.
            if (AnimationTarget && DOTweenAnimation)
            {
                _windowAnimationState = WindowAnimationState.Closed;
                DOTweenAnimation.SetToClosedState(AnimationTarget);
            }
        }

        /// <summary>
        /// Sets the window segment to opened state.
        /// </summary>
        public override void SetToOpenedState()
        {
            if (AnimationTarget && DOTweenAnimation)
            {
                _windowAnimationState = WindowAnimationState.Opened;
                DOTweenAnimation.SetToOpenState(AnimationTarget);
            }
        }

        /// <summary>
        /// Begins the close animation.
        /// </summary>
        public override bool StartCloseAnimation()
        {
            if (IsAnimating)
            {
                Debug.LogWarning("[WindowDOTweenSegment] StartCloseAnimation(): Window is already being animated!");
                return false;
            }

            if (_windowAnimationState == WindowAnimationState.Closed)
            {
                Debug.LogWarning("[WindowDOTweenSegment] StartCloseAnimation(): Window is already closed!");
                return false;
            }

            // The state is set before the tween is made, so IsAnimating refuses a second start
            // from now on.
            if (AnimationTarget && DOTweenAnimation)
            {
                _windowAnimationState = WindowAnimationState.Closing;
                _currentTweener = DOTweenAnimation.AnimateClose(AnimationTarget, OnCloseAnimationFinished);
            }
            else
            {
                // Finishes at once so the controller's count still drops even with nothing to
                // animate.
                Debug.LogErrorFormat("[WindowDOTweenSegment] in '{0}' AnimationTarget or DOTweenAnimation is null! Skipping animation!", name);
                OnCloseAnimationFinished();
            }

            return true;
        }

        /// <summary>
        /// Begins the open animation
        /// </summary>
        public override bool StartOpenAnimation()
        {
            if (IsAnimating)
            {
                Debug.LogWarning("[WindowDOTweenSegment] StartOpenAnimation(): Window is already being animated!");
                return false;
            }

            if (_windowAnimationState == WindowAnimationState.Opened)
            {
                Debug.LogWarning("[WindowDOTweenSegment] StartOpenAnimation(): Window is already opened!");
                return false;
            }

            if (AnimationTarget && DOTweenAnimation)
            {
                _windowAnimationState = WindowAnimationState.Opening;
                _currentTweener = DOTweenAnimation.AnimateOpen(AnimationTarget, OnOpenAnimationFinished);
            }
            else
            {
                // Finishes at once so the controller's count still drops even with nothing to
                // animate.
                Debug.LogErrorFormat("[WindowDOTweenSegment] in '{0}' AnimationTarget or DOTweenAnimation is null! Skipping animation!", name);
                OnOpenAnimationFinished();
            }

            return true;
        }

        /// <summary>
        /// Force-finishes a running animation.
        /// </summary>
        public override void FinishAnimation()
        {
            // Kill(true) moves the tween to its end and runs its OnComplete, so the finished
            // signal still fires.
            if (_currentTweener != null)
            {
                // sends tween to completion
                _currentTweener.Kill(true);
            }
        }

        protected override void OnCloseAnimationFinished()
        {
            // Cleared before the base dispatch, so a listener that starts a new animation keeps
            // its new tweener.
            _currentTweener = null;
            base.OnCloseAnimationFinished();
        }

        protected override void OnOpenAnimationFinished()
        {
            // Cleared before the base dispatch, so a listener that starts a new animation keeps
            // its new tweener.
            _currentTweener = null;
            base.OnOpenAnimationFinished();
        }
    }
}
