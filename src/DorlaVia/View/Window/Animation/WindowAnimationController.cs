using System;
using System.Collections;
using strange.extensions.signal.impl;
using UnityEngine;
using Assets.ExternalAssets.DorlaVia.View.Window.Animation;

namespace DorlaVia.View.Window.Animation
{
    /// <summary>
    /// "WindowAnimationController" is a MonoBehaviour that evaluates an array of WindowAnimationSegment instances, which are children of the GameObject.  
    /// The WindowAnimationController provides methods for managing the state of each animation segment (open or closed), and its associated GameObject.  
    /// It also manages the transitions of the animation segments. 
    /// Transitions are achieved in this manner:
    /// All Children of the GameObject that implement AWindowAnimationSegment are evaluated.
    /// The number of returned callbacks for segment Open and Close animations are counted.
    /// Animation is considered finished only when the counter reaches the number of segments evaluated in the previous step.
    /// </summary>
    public class WindowAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Each callback is cleared as it runs, so it fires at most once per start call.
        /// </summary>
        public Action CloseFinishedCallback;

        public Action OpenFinishedCallback;

        /// <summary>
        /// Gets or sets the animation segments associated with this controller.
        /// </summary>
        public AWindowAnimationSegment[] AnimationSegments;
        /// <summary>
        /// Holds one count per non-null segment plus one for the starting call itself.
        /// </summary>
        private int _animationsFinishedCounter = 0;

        /// <summary>
        /// Gets or sets the number of frames delayed before starting the Open animation
        /// This allows the ui to prepare the open by setting the transforms and layout.
        /// </summary>
        public int OpenAnimationFramesDelay = 2;

        private Signal _onOpenAnimationFinishedSignal = new Signal();
        private Signal _onCloseAnimationFinishedSignal = new Signal();

        /// <summary>
        /// Gets or sets the state of the window animation (Opened by default).
        /// </summary>
        public WindowAnimationState WindowAnimationState { get; private set; } = WindowAnimationState.Opened;

        public bool IsOpened { get { return WindowAnimationState == WindowAnimationState.Opened; } }

        /// <summary>
        /// Gets a value indicating whether the window is animating.
        /// </summary>
        public bool Animating
        {
            get
            {
                return WindowAnimationState == WindowAnimationState.Opening ||
                       WindowAnimationState == WindowAnimationState.Closing;
            }
        }

        internal Signal OnOpenAnimationFinishedSignal { get { return _onOpenAnimationFinishedSignal; } }

        internal Signal OnCloseAnimationFinishedSignal { get { return _onCloseAnimationFinishedSignal; } }

        /// <summary>
        /// Segments are subscribed once, here. Segments added to the array later are never counted
        /// as finished.
        /// </summary>
        private void Awake()
        {
            if (AnimationSegments != null)
            {
                for (int index = 0; index < AnimationSegments.Length; ++index)
                {
                    var segment = AnimationSegments[index];
                    if (segment != null)
                    {
                        segment.OnOpenAnimationFinishedSignal.AddListener(OnWindowOpenAnimationFinished);
                        segment.OnCloseAnimationFinishedSignal.AddListener(OnWindowCloseAnimationFinished);
                    }
                }
            }
        }

        /// <summary>
        /// Listeners are removed so segments that outlive this controller no longer call into it.
        /// </summary>
        private void OnDestroy()
        {
            if (AnimationSegments != null)
            {
                for (int index = 0; index < AnimationSegments.Length; ++index)
                {
                    var segment = AnimationSegments[index];
                    if (segment != null)
                    {
                        segment.OnOpenAnimationFinishedSignal.RemoveListener(OnWindowOpenAnimationFinished);
                        segment.OnCloseAnimationFinishedSignal.RemoveListener(OnWindowCloseAnimationFinished);
                    }
                }
            }
        }

        /// <summary>
        /// Sets to opened state.
        /// </summary>
        public void SetToOpenedState()
        {
            // AnimationSegments must be non-null here.
            for (int index = 0; index < AnimationSegments.Length; ++index)
            {
                var segment = AnimationSegments[index];
                if (segment != null)
                {
                    segment.SetToOpenedState();
                }
            }
            WindowAnimationState = WindowAnimationState.Opened;
        }

        /// <summary>
        /// Sets to closed state.
        /// </summary>
        public void SetToClosedState()
        {
            for (int index = 0; index < AnimationSegments.Length; ++index)
            {
                var segment = AnimationSegments[index];
                if (segment != null)
                {
                    segment.SetToClosedState();
                }
            }
            WindowAnimationState = WindowAnimationState.Closed;
        }

        /// <summary>
        /// Begins the open animation.
        /// </summary>
        public bool StartOpenAnimation(Action openFinishedCallback)
        {
            // The extra 1 means completion fires only after this call has started every segment.
            // It also lets completion fire when there are no segments. For example, two non-null
            // segments give 3: the call at the end drops it to 2, and each segment signal takes it
            // down to 0.
            _animationsFinishedCounter = 1;
            // A delayed open still pending from an earlier call must not start the segments later.
            StopAllCoroutines();

            OpenFinishedCallback = openFinishedCallback;

            if (AnimationSegments != null && AnimationSegments.Length > 0)
            {
                // Forces every segment to Closed first, so their StartOpenAnimation is not refused
                // as already open and the animation starts from closed values.
                SetToClosedState();
                WindowAnimationState = WindowAnimationState.Opening;

                for (int index = 0; index < AnimationSegments.Length; ++index)
                {
                    // Null entries are skipped, so they are never waited for.
                    if (AnimationSegments[index] != null)
                    {
                        _animationsFinishedCounter++;
                    }
                }

                // With a delay, the segments start some frames later. The counter still holds
                // their counts, so completion waits for them.
                if (OpenAnimationFramesDelay > 0)
                {
                    StartCoroutine(DelayedOpenAnimation(OpenAnimationFramesDelay));
                }
                else
                {
                    for (int index = 0; index < AnimationSegments.Length; ++index)
                    {
                        var segment = AnimationSegments[index];
                        if (segment != null)
                        {
                            segment.StartOpenAnimation();
                        }
                    }
                }
            }

            // The controller's own decrement. With no segments this finishes at once, and the
            // callback runs before this method returns.
            OnWindowOpenAnimationFinished();

            return true;
        }

        /// <summary>
        /// Begins the close animation.
        /// </summary>
        public bool StartCloseAnimation(Action closeFinishedCallback)
        {
            // Same counting scheme as the open path.
            _animationsFinishedCounter = 1;
            StopAllCoroutines();

            CloseFinishedCallback = closeFinishedCallback;

            if (AnimationSegments != null && AnimationSegments.Length > 0)
            {
                // Forces every segment to Opened first so a close is not refused as already
                // closed. Closing starts at once, with no frame delay.
                SetToOpenedState();
                WindowAnimationState = WindowAnimationState.Closing;

                for (int index = 0; index < AnimationSegments.Length; ++index)
                {
                    if (AnimationSegments[index] != null)
                    {
                        _animationsFinishedCounter++;
                    }
                }

                for (int index = 0; index < AnimationSegments.Length; ++index)
                {
                    var segment = AnimationSegments[index];
                    if (segment != null)
                    {
                        segment.StartCloseAnimation();
                    }
                }
            }

            // Completes at once when there are no segments, or when every segment finished during
            // the loop.
            OnWindowCloseAnimationFinished();

            return true;
        }

        /// <summary>
        /// Force-finishes any running animation.
        /// </summary>
        public void FinishAnimation()
        {
            // Only forwards the request. Each segment finishes through its finished signal, which
            // completes the count.
            if (Animating && AnimationSegments != null && AnimationSegments.Length > 0)
            {
                for (int index = 0; index < AnimationSegments.Length; ++index)
                {
                    var segment = AnimationSegments[index];
                    if (segment != null)
                    {
                        segment.FinishAnimation();
                    }
                }
            }
        }

        /// <summary>
        /// Each yield waits one frame. For example, frames = 2 starts the segments two frames after
        /// the call.
        /// </summary>
        private IEnumerator DelayedOpenAnimation(int frames)
        {
            while (frames > 0)
            {
                --frames;
                yield return null;
            }

            for (int index = 0; index < AnimationSegments.Length; ++index)
            {
                var segment = AnimationSegments[index];
                if (segment != null)
                {
                    segment.StartOpenAnimation();
                }
            }
        }

        /// <summary>
        /// A segment signal or the starting call decrements the counter. Only the one that brings
        /// it to zero completes the open.
        /// </summary>
        private void OnWindowOpenAnimationFinished()
        {
            --_animationsFinishedCounter;
            if (_animationsFinishedCounter > 0)
            {
                return;
            }

            WindowAnimationState = WindowAnimationState.Opened;

            if (OpenFinishedCallback != null)
            {
                // On open the callback runs before the signal. On close the order is the reverse.
                // It is cleared first, so a callback that starts another open keeps the new one.
                Action callback = OpenFinishedCallback;
                OpenFinishedCallback = null;
                callback();
            }

            _onOpenAnimationFinishedSignal.Dispatch();
        }

        /// <summary>
        /// A segment signal or the starting call decrements the counter. Only the one that brings
        /// it to zero completes the close.
        /// </summary>
        private void OnWindowCloseAnimationFinished()
        {
            --_animationsFinishedCounter;
            if (_animationsFinishedCounter > 0)
            {
                return;
            }
            WindowAnimationState = WindowAnimationState.Closed;
            _onCloseAnimationFinishedSignal.Dispatch();
            if (CloseFinishedCallback != null)
            {
                Action callback = CloseFinishedCallback;
                CloseFinishedCallback = null;
                callback();
            }
        }
    }
}
