// Stand-in for Unity Ads rewarded video: no ad is ready unless a test readies one; showing answers on a later frame.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        private static int _ready;

        public static bool IsReady(string placementId = null) => _ready > 0;

        /// <summary>Plays a ready ad to the end (Finished), or reports Failed when none is ready.</summary>
        public static void Show(string placementId, ShowOptions options)
        {
            var result = _ready > 0 ? ShowResult.Finished : ShowResult.Failed;
            if (_ready > 0)
                _ready--;
            Host.NextFrame(() => options?.resultCallback?.Invoke(result));
        }

        /// <summary>Test hook: readies one ad.</summary>
        public static void MakeReadyForTest() => _ready++;

        internal static void Reset() => _ready = 0;
    }
}
