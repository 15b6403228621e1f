// Stand-in for Unity's Component, Behaviour, Transform and RectTransform: hierarchy with sibling order and local/world math (scale and translation; rotation is only stored).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        /// <summary>Removes only this component.</summary>
        internal override void DestroyNow()
        {
            // Unity logs an error when asked to destroy a Transform; this stub silently ignores
            // it.
            if (destroyed || this is Transform) return;
            go.components.Remove(this);
            destroyed = true;
        }
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Refresh();
            }
        }

        /// <summary>Follows a change of active-and-enabled (MonoBehaviour messages, Animator reset).</summary>
        internal virtual void Refresh() { }
    }

    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        Vector3 _localScale = Vector3.one;
        Quaternion _rotation = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Quaternion rotation { get => _rotation; set => _rotation = value; }
        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        internal Vector3 LossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.LossyScale, _localScale);

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = _localPosition + Vector3.Scale(_localScale, position);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = _parent == null ? position : _parent.InverseTransformPoint(position);
            return Vector3.Unscale(p - _localPosition, _localScale);
        }

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Iterates a copy of the children, so reparenting during a foreach does not skip children
        /// as Unity's index-based enumerator can.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>Finds a child by name; "a/b" walks down a path.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.Find(c => c.name == part)) == null) return null;
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            // Only world position and scale are kept when worldPositionStays is true; Unity's
            // SetParent also keeps the world rotation.
            Vector3 pos = position, scale = LossyScale;
            Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                _localScale = p == null ? scale : Vector3.Unscale(scale, p.LossyScale);
            }
            if (p != null && p.go.live != go.live) go.SetLive(p.go.live);
            go.Refresh();
        }

        internal void Attach(Transform p)
        {
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
        }

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            var list = _parent.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        internal virtual void CopyLocal(Transform s)
        {
            _localPosition = s._localPosition;
            _localScale = s._localScale;
            _rotation = s._rotation;
        }

        /// <summary>Swaps this transform for a RectTransform in place (a UI component was added).</summary>
        internal RectTransform ToRect()
        {
            var r = new RectTransform { go = go, _parent = _parent };
            r.CopyLocal(this);
            r.children.AddRange(children);
            foreach (var c in children) c._parent = r;
            if (_parent != null) _parent.children[_parent.children.IndexOf(this)] = r;
            go.components[go.components.IndexOf(this)] = r;
            destroyed = true;
            return r;
        }
    }

    /// <summary>anchoredPosition is the local x/y position; rect is centred on the pivot with sizeDelta's size.</summary>
    public partial class RectTransform : Transform
    {
        Vector2 _sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        /// <summary>
        /// Always centred: unlike Unity, neither the pivot nor the anchors shift it, and stretched
        /// anchors add nothing to its size.
        /// </summary>
        public Rect rect => new Rect(-_sizeDelta.x / 2, -_sizeDelta.y / 2, _sizeDelta.x, _sizeDelta.y);

        internal override void CopyLocal(Transform s)
        {
            base.CopyLocal(s);
            if (s is RectTransform r) _sizeDelta = r._sizeDelta;
        }
    }
}
