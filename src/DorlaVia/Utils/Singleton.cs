using UnityEngine;

namespace DorlaVia.Utils
{
    /// <summary>
    /// A component of which one instance lives at a time, reached through Instance.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T _instance;

        /// <summary>
        /// The live instance, looked up among live objects when none is known or the known one was
        /// destroyed; null when there is none.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<T>();
                return _instance;
            }
        }
    }
}
