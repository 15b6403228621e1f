using UnityEngine;
using Assets.ExternalAssets.DorlaVia.View.Window.Animation;

namespace DorlaVia.View.Window.Animation
{
    /// <summary>
    /// Represents an animation window segment, which triggers an animation
    /// with the given animator.
    /// 
    /// The animator needs to have two paramters defined:
    /// A bool value select between closed and opened state (default isOpen).
    /// A bool value to skip the animation (default skipAnim).
    /// </summary>
    public class WindowAnimationBridge : AWindowAnimationSegment
    {
        /// <summary>
        /// The animator used for this animation segment.
        /// </summary>
        public Animator Animator;

        /// <summary>
        /// If true, animation is skipped and transition is instant.
        /// </summary>
        public bool SkipAnimation;

        /// <summary>
        /// Gets or sets the name of the boolean animator parameter that drives the animation.
        /// </summary>
        public string AnimatorOpenParam = "isOpen";

        /// <summary>
        /// Gets or sets the name of the boolean animator parameter that allows to skip the animation.
        /// </summary>
        public string AnimatorSkipParameter = "skipAnim";

        /// <summary>
        /// Sets the window segment to the opened state.
        /// </summary>
        public override void SetToOpenedState()
        {
            if (Animator != null)
            {
                // The bool is set before Play so the controller's transitions do not pull the
                // state straight back. The states "OpenIdle" and "ClosedIdle" must exist in the
                // controller. With no Animator only the segment's state is set.
                Animator.SetBool(AnimatorOpenParam, true);
                Animator.Play("OpenIdle");
            }
            _windowAnimationState = WindowAnimationState.Opened;
        }

        /// <summary>
        /// Sets the window segment to the closed state.
        /// </summary>
        public override void SetToClosedState()
        {
            if (Animator != null)
            {
                Animator.SetBool(AnimatorOpenParam, false);
                Animator.Play("ClosedIdle");
            }
            _windowAnimationState = WindowAnimationState.Closed;
        }

        /// <summary>
        /// Begins the open animation.
        /// </summary>
        public override bool StartOpenAnimation()
        {
            // A false return dispatches no finished signal.
            if (IsAnimating)
            {
                Debug.LogWarning("In BeginOpenAnimation(): Window is already being animated!");
                return false;
            }

            if (_windowAnimationState == WindowAnimationState.Opened)
            {
                Debug.LogWarning("In BeginOpenAnimation(): Window is already open!");
                return false;
            }

            // Animates only with an enabled Animator that has the open parameter. Otherwise the
            // state stays unchanged and the check below finishes at once.
            if (Animator != null && ContainsParameter(Animator.parameters, AnimatorOpenParam) && Animator.enabled)
            {
                _windowAnimationState = WindowAnimationState.Opening;
                Animator.SetBool(AnimatorSkipParameter, SkipAnimation);
                Animator.SetBool(AnimatorOpenParam, true);
            }

            // Reached with the state unchanged when no animation was started. Finishing right away
            // sets Opened and signals the controller, so its count still drops.
            if (!IsAnimating)
            {
                OnOpenAnimationFinished();
            }

            return true;
        }

        /// <summary>
        /// Begins the close animation.
        /// </summary>
        public override bool StartCloseAnimation()
        {
            if (IsAnimating)
            {
                Debug.LogWarning("In BeginCloseAnimation(): Window is already being animated!");
                return false;
            }

            if (_windowAnimationState == WindowAnimationState.Closed)
            {
                Debug.LogWarning("In BeginCloseAnimation(): Window is already closed!");
                return false;
            }

            if (Animator != null && ContainsParameter(Animator.parameters, AnimatorOpenParam) && Animator.enabled)
            {
                _windowAnimationState = WindowAnimationState.Closing;
                Animator.SetBool(AnimatorSkipParameter, SkipAnimation);
                Animator.SetBool(AnimatorOpenParam, false);
            }

            // Mirrors the open path, so a segment with no usable Animator reports closed at once.
            if (!IsAnimating)
            {
                OnCloseAnimationFinished();
            }

            return true;
        }

        /// <summary>
        /// Force-finishes a running animation.
        /// </summary>
        public override void FinishAnimation()
        {
            // Jumps straight to the idle state, then finishes through the finished handler so the
            // finished signal still fires.
            if (_windowAnimationState == WindowAnimationState.Opening)
            {
                SetToOpenedState();
                OnOpenAnimationFinished();
            }
            else if (_windowAnimationState == WindowAnimationState.Closing)
            {
                SetToClosedState();
                OnCloseAnimationFinished();
            }
        }

        /// <summary>
        /// A null parameter array counts as not found.
        /// </summary>
        private bool ContainsParameter(AnimatorControllerParameter[] parameters, string parameterName)
        {
            if (parameters == null)
            {
                return false;
            }

            for (int index = 0; index < parameters.Length; ++index)
            {
                if (parameters[index].name == parameterName)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
