/*
 * Custom yield instruction that waits a given number of seconds of real time scaled by the window
 * controller's WindowTimeScale, so the pause follows that window's speed instead of
 * Time.timeScale.
 */
using Assets.ExternalAssets.DorlaVia.View.Window;
using UnityEngine;

namespace Assets.Scripts.Core.View.Window
{
    public class WaitForSecondsWindow : CustomYieldInstruction
    {
        private float waitTime;
        private float _previousRealTime = 0f;
        private float _elapsedTime;
        private ABaseWindowController _windowController;

        public WaitForSecondsWindow(ABaseWindowController windowController, float time)
        {
            this._previousRealTime = Time.realtimeSinceStartup;
            this._windowController = windowController;
            this.waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                var currTime = Time.realtimeSinceStartup;
                // For example, a 0.1 s real gap at scale 0.5 adds 0.05; at scale 0 the wait never
                // ends.
                this._elapsedTime += (currTime - this._previousRealTime) * _windowController.WindowTimeScale;
                this._previousRealTime = currTime;

                return this._elapsedTime < this.waitTime;
            }
        }
    }
}
