/*
 * Window base class whose initialization hook does nothing and which keeps the context handed to
 * it before each opening.
 */
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Windows.Extensions;
using UnityEngine;

namespace Assets.Scripts.Core.View.Window
{
    public class BaseWindowController : PuppetBaseWindowController
    {
        public object ContextObj;
       
        protected override internal void InitializeWindow()
        {
        }

        protected override internal void PrepareToOpenWindow(object context)
        {
            // Replaced on every open, so it holds only the latest context.
            ContextObj = context;
        }
    }
}
