// Stand-in for Unity's static services: Time, Debug, Application, SystemInfo, Screen, Resources, JsonUtility, GUILayout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>Advanced by Host.Step.</summary>
    public static partial class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    /// <summary>
    /// There is no Assert member here, so Warning, Log and Exception are numbered 1, 2 and 3. Unity
    /// numbers them 2, 3 and 4, with Assert at 1.
    /// </summary>
    public enum LogType { Error, Warning, Log, Exception }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    /// <summary>Every message goes to Host.Logs.</summary>
    public static partial class Debug
    {
        public static void Log(object message) => Host.Log(LogType.Log, message);
        public static void LogWarning(object message) => Host.Log(LogType.Warning, message);
        public static void LogError(object message) => Host.Log(LogType.Error, message);
        /// <summary>
        /// The context is ignored here; Unity uses it to link the console entry to that object.
        /// </summary>
        public static void LogError(object message, Object context) => Host.Log(LogType.Error, message);
        public static void LogWarningFormat(string format, params object[] args) => Host.Log(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Host.Log(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
        public static void LogException(Exception exception) => Host.Log(LogType.Exception, exception);
    }

    public static partial class Application
    {
        /// <summary>
        /// Unlike Unity's persistentDataPath, which keeps its files across runs of the app, nothing
        /// here outlives the process.
        /// </summary>
        static readonly string dataPath = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);

        public static string version => Host.AppVersion;

        public static RuntimePlatform platform => Host.Platform;

        /// <summary>One temporary folder per process, emptied by Host.Reset and removed when the process exits.</summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        static Application() => AppDomain.CurrentDomain.ProcessExit += (s, e) => ClearDataPath();

        internal static void ClearDataPath()
        {
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }

        /// <summary>
        /// Only records the URL, where Unity opens it in the browser or the app that handles it.
        /// </summary>
        public static void OpenURL(string url) => Host.OpenedUrls.Add(url);
    }

    public static partial class SystemInfo
    {
        public static string deviceUniqueIdentifier => Host.DeviceId;
    }

    public static partial class Screen
    {
        /// <summary>
        /// A fixed 1080 by 1920 size here, where Unity reports the real screen or window.
        /// </summary>
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
    }

    /// <summary>Assets registered by the host by path; a ScriptableObject is read from [Assets/]Resources/&lt;path&gt;.json beside the program.</summary>
    public static partial class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        internal static Object Load(string path, Type type)
        {
            if (Host.assets.TryGetValue(path, out var asset))
                return type.IsInstanceOfType(asset) ? asset
                    : asset is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
            string file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path + ".json");
            if (!typeof(ScriptableObject).IsAssignableFrom(type) || !File.Exists(file)) return null;
            var so = (ScriptableObject)Object.Create(type);
            so.name = Path.GetFileName(path);
            JsonUtility.Populate(File.ReadAllText(file), so);
            Host.assets[path] = so;
            return so.Wake();
        }
    }

    /// <summary>Unity's field rules (public or [SerializeField]); an engine-object field holds a Resources path.</summary>
    public static partial class JsonUtility
    {
        /// <summary>
        /// A UnityEngine.Object type is created here like any other, where Unity's FromJson throws
        /// for MonoBehaviour and ScriptableObject types.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings(typeof(T)));
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => Populate(json, objectToOverwrite);
        internal static void Populate(string json, object target) =>
            JsonConvert.PopulateObject(json, target, Settings(target.GetType()));

        static readonly FieldResolver resolver = new FieldResolver();

        static JsonSerializerSettings Settings(Type root) => new JsonSerializerSettings
        {
            ContractResolver = resolver,
            Converters = { new AssetConverter { root = root } },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Object.IsSerialized(f)) list.Add(f);
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        sealed class AssetConverter : JsonConverter
        {
            internal Type root;
            public override bool CanConvert(Type t) => t != root && typeof(Object).IsAssignableFrom(t);
            public override void WriteJson(JsonWriter w, object value, JsonSerializer s) => w.WriteValue(((Object)value)?.name);
            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
            {
                if (r.Value is string path) return Resources.Load(path, t);
                if (r.TokenType != JsonToken.StartObject || !typeof(ScriptableObject).IsAssignableFrom(t)) { r.Skip(); return null; }
                object inline = Object.Create(t);
                s.Populate(r, inline);
                return inline;
            }
        }
    }

    public sealed partial class GUILayoutOption { }

    /// <summary>Immediate-mode GUI is not drawn: no button is ever pressed.</summary>
    public static partial class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }
}
