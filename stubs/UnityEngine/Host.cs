// Stand-in for the Unity player loop: the host API that creates objects, steps frames, pauses, registers assets and reads logs.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>Drives the stand-in engine (tests and the example play Unity's part through it).</summary>
    public static partial class Host
    {
        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float due;
            internal int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static List<Action> nextFrame = new List<Action>();
        static float fixedTime;

        /// <summary>Every Debug message in order.</summary>
        public static readonly List<(LogType type, string message)> Logs = new List<(LogType, string)>();
        /// <summary>Every Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>Application.version.</summary>
        public static string AppVersion = "1.0.0";
        /// <summary>Application.platform (Reset: Android).</summary>
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        /// <summary>SystemInfo.deviceUniqueIdentifier (Reset gives a new one).</summary>
        public static string DeviceId = Guid.NewGuid().ToString("N");
        /// <summary>Raised once per Step with the delta time (survives Reset).</summary>
        public static event Action<float> FrameTick;

        /// <summary>Destroys every object, clears registries, logs and time; Screen 1080x1920, Android, an empty persistentDataPath,
        /// a new device id; resets every library stand-in (Photon, PlayFab, IAP, ads, notifications, sounds, analytics).</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray())
                if (g.transform.parent == null) g.DestroyNow();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            assets.Clear();
            nextFrame.Clear();
            Logs.Clear();
            OpenedUrls.Clear();
            AppVersion = "1.0.0";
            Platform = RuntimePlatform.Android;
            DeviceId = Guid.NewGuid().ToString("N");
            Time.time = Time.deltaTime = Time.unscaledTime = Time.realtimeSinceStartup = fixedTime = 0f;
            Time.frameCount = 0;
            Time.fixedDeltaTime = 0.02f;
            SetScreen(1080, 1920);
            Application.ClearDataPath();
            Random.InitState(0);
            PhotonStandIn.Reset();
            PlayFab.PlayFabStandIn.Reset();
            Purchasing.PurchasingStandIn.Reset();
            Advertisements.Advertisement.Reset();
            Assets.SimpleAndroidNotifications.NotificationManager.Reset();
            SoundManager.Played.Clear();
            Firebase.Analytics.FirebaseAnalytics.Logged.Clear();
        }

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>One frame: time, Start, fixed steps (FixedUpdate, Rigidbody), Update, coroutines, Invoke timers, FrameTick,
        /// LateUpdate, NextFrame callbacks queued earlier, end-of-frame Destroy.</summary>
        public static void Step(float dt = 1f / 60)
        {
            var due = nextFrame;
            nextFrame = new List<Action>();
            Time.frameCount++;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            Time.deltaTime = dt;
            Time.time += Time.deltaTime;

            foreach (var b in behaviours.ToArray())
                if (b.running && !b.started && !b.destroyed)
                {
                    b.started = true;
                    if (Call(b, "Start") is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
                }
            float frameDelta = Time.deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            for (fixedTime += frameDelta; fixedTime >= Time.fixedDeltaTime; fixedTime -= Time.fixedDeltaTime)
            {
                Send("FixedUpdate");
                foreach (var g in objects.ToArray())
                    g.GetComponent<Rigidbody>()?.Integrate(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            Send("Update");
            foreach (var c in coroutines.ToArray())
                if (c.Ready()) c.Advance();
            foreach (var i in invokes.ToArray())
                if (Time.time >= i.due && Time.frameCount > i.frame && invokes.Remove(i)) Call(i.owner, i.method);
            FrameTick?.Invoke(Time.deltaTime);
            Send("LateUpdate");
            foreach (var a in due) Guard(a);
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                o.DestroyNow();
            }
        }

        public static void Steps(int frames, float dt = 1f / 60)
        {
            for (int i = 0; i < frames; i++) Step(dt);
        }

        /// <summary>Steps frames until at least seconds of unscaled time have passed.</summary>
        public static void RunFor(float seconds, float dt = 1f / 60)
        {
            float end = Time.unscaledTime + seconds - dt * 0.001f;
            while (Time.unscaledTime < end) Step(dt);
        }

        /// <summary>Runs a at the next Step (stand-ins answer asynchronously with it).</summary>
        public static void NextFrame(Action a) => nextFrame.Add(a);

        /// <summary>Sends OnApplicationPause(paused) to every active and enabled MonoBehaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (b.running) Call(b, "OnApplicationPause", paused);
        }

        /// <summary>Clicks a button as a player would: only when it is active, enabled and interactable. Returns whether it clicked.</summary>
        public static bool Click(Button button)
        {
            if (!button || !button.enabled || !button.gameObject.activeInHierarchy || !button.interactable) return false;
            button.onClick.Invoke();
            return true;
        }

        /// <summary>A prefab template (parent: null or another template): not in the scene (no messages, not found by Find);
        /// Instantiate makes live copies. UI component types give it a RectTransform.</summary>
        public static GameObject CreatePrefab(string name, Transform parent = null, params Type[] components)
        {
            var g = new GameObject(name, components, false);
            g.transform.Attach(parent);
            return g;
        }

        /// <summary>Registers a prefab for Resources.Load; it becomes a template (taken out of the scene).</summary>
        public static void RegisterPrefab(string resourcesPath, GameObject prefab) => Register(resourcesPath, prefab);

        /// <summary>Registers a blank sprite named after the path's last part.</summary>
        public static Sprite RegisterSprite(string resourcesPath)
        {
            var s = new Sprite { name = resourcesPath.Substring(resourcesPath.LastIndexOf('/') + 1) };
            Register(resourcesPath, s);
            return s;
        }

        public static void Register(string path, Object asset)
        {
            if (asset is GameObject g)
            {
                g.transform.Attach(null);
                g.SetLive(false);
            }
            assets[path] = asset;
        }

        internal static void Log(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Logs.Add((type, text));
        }

        static void Send(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.running && b.started && !b.destroyed) Call(b, message);
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Calls the instance method of that name (any access, most derived first); exceptions are logged like Unity.</summary>
        internal static object Call(object target, string name, params object[] args)
        {
            var key = (target.GetType(), name, args.Length);
            if (!methods.TryGetValue(key, out var m))
            {
                for (Type t = key.Item1; m == null && t != null; t = t.BaseType)
                    foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == name && candidate.GetParameters().Length == args.Length) { m = candidate; break; }
                methods[key] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }
}
