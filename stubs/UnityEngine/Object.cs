// Stand-in for Unity's UnityEngine.Object: names, fake null, Instantiate (deep clone with reference remapping), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : _name;
            set { if (this is Component c && c.go != null) c.go.name = value; else _name = value; }
        }

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !Dead(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static Object Instantiate(Object original) => Clone(original, null, false);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, false, position, rotation);

        /// <summary>Destroys the object at the end of the current frame (Host.Step).</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Host.destroyQueue.Add(obj);
        }

        /// <summary>Scenes are not modelled, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void DestroyNow() => destroyed = true;

        static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position = null, Quaternion? rotation = null)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                var asset = (Object)Create(original.GetType());
                map[original] = asset;
                CopyFields(original, asset, map, 0);
                asset.name = original.name + "(Clone)";
                return asset is ScriptableObject so ? so.Wake() : asset;
            }
            GameObject root = CloneTree(src, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
            root.name = src.name + "(Clone)";
            Vector3 world = src.transform.position;
            root.SetLive(parent == null || parent.gameObject.live);
            root.transform.Attach(parent);
            // Only the world position is put back here, while Unity's Instantiate with
            // worldPositionStays also keeps the original's world rotation and scale.
            if (worldPositionStays) root.transform.position = world;
            if (position != null) root.transform.position = position.Value;
            if (rotation != null) root.transform.rotation = rotation.Value;
            root.Refresh();
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name, s.transform is RectTransform);
            g.tag = s.tag;
            g.activeSelf0 = s.activeSelf;
            g.transform.CopyLocal(s.transform);
            map[s] = g;
            map[s.transform] = g.transform;
            foreach (var c in s.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Create(c.GetType());
                copy.go = g;
                g.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in s.transform.children)
                CloneTree(child.gameObject, map).transform.Attach(g.transform);
            return g;
        }

        internal static object Create(Type t)
        {
            object o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            if (o is Object) FillSerialized(o, 0);
            return o;
        }

        /// <summary>Like Unity's serializer, a new object's serialized lists, arrays and plain classes are never null.</summary>
        static void FillSerialized(object o, int depth)
        {
            if (depth >= 7) return;
            for (Type t = o.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(o) != null || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    Type ft = f.FieldType;
                    object v = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft, true);
                    if (!ft.IsArray && !(v is IList)) FillSerialized(v, depth + 1);
                    f.SetValue(o, v);
                }
        }

        /// <summary>Copies the fields Unity would serialize: public or [SerializeField] (every field of a stand-in type), not [NonSerialized].</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }

        internal static bool IsSerialized(FieldInfo f) => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsStatic
            && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.DeclaringType.Assembly == typeof(Object).Assembly)
            && IsSerializable(f.FieldType);

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract
                && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return copy;
            }
            if (v is IList list)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, map, depth));
                return copy;
            }
            if (depth >= 10) return null;
            object plain = Create(v.GetType());
            CopyFields(v, plain, map, depth + 1);
            return plain;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => ((ScriptableObject)Create(type)).Wake();

        /// <summary>Awake and OnEnable, as Unity sends them to a created or loaded asset.</summary>
        internal ScriptableObject Wake()
        {
            Host.Call(this, "Awake");
            Host.Call(this, "OnEnable");
            return this;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            Host.Call(this, "OnDisable");
            Host.Call(this, "OnDestroy");
            destroyed = true;
        }
    }

    public partial class Sprite : Object { }

    public partial class AudioClip : Object { }
}
