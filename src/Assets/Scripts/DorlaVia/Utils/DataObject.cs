using UnityEngine;

namespace Assets.Scripts.DorlaVia.Utils
{
    /// <summary>
    /// A data asset with one current instance, chosen by asset name.
    /// </summary>
    public class DataObject<T> : ScriptableObject where T : DataObject<T>
    {
        public static T Instance { get; private set; }

        /// <summary>
        /// Makes the asset of that name under Resources the current instance (null when missing).
        /// </summary>
        public static void SetInstance(string name)
        {
            Instance = Resources.Load<T>(name);
        }
    }
}
