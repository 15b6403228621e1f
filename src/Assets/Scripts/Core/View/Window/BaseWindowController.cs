using Assets.ExternalAssets.DorlaVia.Data.Cache;
using Assets.ExternalAssets.DorlaVia.Utils;
using Assets.ExternalAssets.DorlaVia.View.Window;
using Assets.Scripts.Net;
using Assets.Scripts.Windows.Extensions;
using Assets.Scripts.Windows.Helper;
using UnityEngine;

namespace Assets.Scripts.Core.View.Window
{
    public class BaseWindowController : PuppetBaseWindowController
    {
        public object ContextObj;
       
        protected override internal void InitializeWindow()
        {
        }

        /// <summary>
        /// Stores the context passed on opening; each open overwrites it, so it holds only the
        /// latest one.
        /// </summary>
        protected override internal void PrepareToOpenWindow(object context)
        {
            ContextObj = context;
        }
    }
}
