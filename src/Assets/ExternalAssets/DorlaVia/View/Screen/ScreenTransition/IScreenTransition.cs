/*
 * Declares the contract for a screen transition: it is initialized with a TransitionManager, can
 * show an overlay, runs as an IEnumerator the caller iterates, and reports completion through a
 * signal.
 */
using System.Collections;
using Assets.ExternalAssets.DorlaVia.View.Screen.ScreenTransition.transitions.Cube;
using strange.extensions.signal.impl;
using UnityEngine;

namespace Assets.ExternalAssets.DorlaVia.View.Screen.ScreenTransition
{
    public interface IScreenTransition
    {
        /// <summary>
        /// Each UsesScreenShot flag is paired with the settable ScreenShot texture of the same
        /// number.
        /// </summary>
        bool UsesScreenShot1 { get; }
        bool UsesScreenShot2 { get; }
        Texture2D ScreenShot1 { get; set; }
        Texture2D ScreenShot2 { get; set; }

        void Initialize(TransitionManager manager);
        void ShowScreenOverlay(TransitionParams transitionParams = null);
        IEnumerator StartTransition(TransitionParams transitionParams = null);
        Signal OnTransitionComplete { get; }
    }
}
