// Stand-in for Unity's GameObject: components, activation (Awake/OnEnable/OnDisable), Find, templates (prefabs) vs live objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        /// <summary>Live objects are in the scene (messages, Find); templates (prefabs) are not.</summary>
        [NonSerialized] internal bool live;
        [NonSerialized] internal bool activeSelf0 = true;

        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelf0;
        public bool activeInHierarchy => activeSelf0 && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components) : this(name, components, true) { }

        /// <summary>A live object, or a template (Host.CreatePrefab).</summary>
        internal GameObject(string name, Type[] components, bool live) : this(name, Array.Exists(components, NeedsRect))
        {
            SetLive(live);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
        }

        /// <summary>UI types live on a RectTransform.</summary>
        internal static bool NeedsRect(Type t) => t == typeof(Canvas) || t == typeof(RectTransform)
            || t.Namespace == "UnityEngine.UI" || t.Namespace == "TMPro";

        /// <summary>
        /// Only whole names match here; Unity's Find also reads a name containing '/' as a path
        /// down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            Host.objects.Find(g => g.name == name && !g.destroyed && g.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelf0 == value) return;
            activeSelf0 = value;
            Refresh();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (NeedsRect(type) && !(transform is RectTransform)) transform = transform.ToRect();
            var c = (Component)Create(type);
            c.go = this;
            components.Add(c);
            if (live && c is MonoBehaviour m)
            {
                Host.behaviours.Add(m);
                m.Refresh();
            }
            return c;
        }

        internal Component GetComponent(Type t) => components.Find(t.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            foreach (var c in components)
                if (c is T t) list.Add(t);
            foreach (var child in transform.children)
                if (includeInactive || child.gameObject.activeSelf0) child.gameObject.Collect(list, includeInactive);
        }

        /// <summary>
        /// Every parent is searched whether its object is active or not, unlike Unity, whose
        /// GetComponentInParent by default skips inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Brings every behaviour below in line with its active/enabled state (Awake, OnEnable, OnDisable).</summary>
        internal void Refresh()
        {
            if (!live || destroyed) return;
            foreach (var c in components.ToArray())
                if (c is Behaviour b) b.Refresh();
            foreach (var child in transform.children.ToArray())
                child.gameObject.Refresh();
        }

        internal void SetLive(bool value)
        {
            if (live != value)
            {
                live = value;
                if (value) Host.objects.Add(this); else Host.objects.Remove(this);
                foreach (var c in components)
                    if (c is MonoBehaviour m)
                        if (value) Host.behaviours.Add(m); else Host.behaviours.Remove(m);
            }
            foreach (var child in transform.children) child.gameObject.SetLive(value);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            DestroyTree(); // OnDisable/OnDestroy still see the parent, as in Unity
            transform.Attach(null);
        }

        void DestroyTree()
        {
            foreach (var c in components.ToArray())
                if (!(c is Transform)) c.DestroyNow();
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            destroyed = transform.destroyed = true;
            Host.objects.Remove(this);
        }
    }
}
