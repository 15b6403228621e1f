using UnityEngine;

namespace DorlaVia.ExtensionMethods
{
    public static class ComponentExtensions
    {
        public static T GetOrAddComponent<T>(this Component component) where T : Component
        {
            return component.GetOrAddComponent<T>(out _);
        }

        /// <summary>
        /// added tells whether the component had to be added.
        /// </summary>
        public static T GetOrAddComponent<T>(this Component component, out bool added) where T : Component
        {
            var found = component.GetComponent<T>();
            added = found == null;
            return added ? component.gameObject.AddComponent<T>() : found;
        }

        /// <summary>
        /// Returns the TBase already on the object, else adds a TDefault.
        /// </summary>
        public static TBase GetOrAddComponent<TBase, TDefault>(this Component component) where TBase : Component where TDefault : TBase
        {
            var found = component.GetComponent<TBase>();
            return found != null ? found : component.gameObject.AddComponent<TDefault>();
        }
    }
}
