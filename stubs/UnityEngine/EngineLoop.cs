// The Unity stand-in's own frame loop (not a Unity API): the host drives frames, scenes and input through it.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Engine state is static and single-threaded. Every GameObject is tracked from creation; one without a
    /// parent is a scene root. Messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnClick, ...)
    /// are private methods found by name; an exception in one is logged and the frame goes on.
    /// </summary>
    public static partial class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static int suspended;
        static bool inStep, paused;
        static string pendingScene;

        /// <summary>Raised by Reset so the other stand-ins can clear their own static state.</summary>
        internal static event Action Resetting;

        /// <summary>
        /// One frame: advance Time, run queued actions, Start pending behaviours, Update the active and enabled
        /// ones (objects created during the frame start next frame), resume due coroutines, then forget the
        /// key presses. A LoadScene asked for during the frame happens after it. While the app is paused no
        /// frame runs: only the real-time clock moves on.
        /// </summary>
        public static void Step(float deltaSeconds)
        {
            if (paused)
            {
                Time.PassRealTime(deltaSeconds);
                return;
            }
            inStep = true;
            try
            {
                Time.Advance(deltaSeconds);
                Input.BeginFrame();
                var actions = nextFrame.ToArray();
                nextFrame.Clear();
                foreach (var action in actions)
                {
                    try { action(); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                var snapshot = behaviours.ToArray();
                foreach (var mb in snapshot)
                    if (!mb.destroyed && mb.enableSent && !mb.started)
                    {
                        mb.started = true;
                        Send(mb, "Start");
                    }
                foreach (var mb in snapshot)
                    if (!mb.destroyed && mb.enableSent && mb.started) Send(mb, "Update");

                ResumeCoroutines();
            }
            finally
            {
                Input.EndFrame();
                inStep = false;
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
        }

        /// <summary>The key reads as down (Input.GetKeyDown) for the whole next frame.</summary>
        public static void PressKey(KeyCode key) => Input.Press(key);

        /// <summary>Sends OnApplicationPause(paused) to every active and enabled behaviour; no frame runs until it is false again.</summary>
        public static void ApplicationPause(bool paused)
        {
            EngineLoop.paused = paused;
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed && mb.enableSent) SendMessage(mb, "OnApplicationPause", paused);
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy) and clears engine state: time, coroutines, input, flags.</summary>
        public static void Reset()
        {
            inStep = paused = false;
            suspended = 0;
            pendingScene = null;
            DestroyRoots();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            nextFrame.Clear();
            Time.Reset();
            Input.Clear();
            Application.ResetState();
            PlayerPrefs.Forget();
            SceneManagement.SceneManager.activeName = "";
            Resetting?.Invoke();
        }

        internal static void RunNextFrame(Action action) => nextFrame.Add(action);

        internal static GameObject[] Roots() => objects.FindAll(go => go.transform.parent == null).ToArray();

        // Outside a frame the load happens now; during one it waits until the frame ends, as in Unity.
        internal static void LoadScene(string name)
        {
            if (inStep)
            {
                pendingScene = name;
                return;
            }
            DestroyRoots();
            SceneManagement.SceneManager.activeName = name;
            Suspend();
            try { SceneManagement.SceneManager.SceneFactory?.Invoke(name); }
            finally { Resume(); }
            // Everything is wired before any Awake: now wake the active objects in creation order.
            foreach (var mb in behaviours.ToArray()) Sync(mb);
        }

        static void DestroyRoots()
        {
            foreach (var root in Roots()) root.DestroyTree();
        }

        internal static void Track(GameObject go) => objects.Add(go);
        internal static void Untrack(GameObject go) => objects.Remove(go);
        internal static void Register(MonoBehaviour mb) => behaviours.Add(mb);

        // While suspended (scene build, cloning) no lifecycle message is sent.
        internal static void Suspend() => suspended++;
        internal static void Resume() => suspended--;

        /// <summary>Brings one behaviour in line with its object's state: Awake once when active, then OnEnable/OnDisable.</summary>
        internal static void Sync(MonoBehaviour mb)
        {
            if (suspended > 0 || mb.destroyed) return;
            if (!mb.awoken && mb.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            bool want = mb.awoken && mb.isActiveAndEnabled;
            if (want && !mb.enableSent)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
            else if (!want && mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void SyncTree(GameObject root)
        {
            if (suspended > 0) return;
            var list = new List<MonoBehaviour>();
            CollectBehaviours(root, list);
            foreach (var mb in list) Sync(mb);
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> into)
        {
            foreach (var c in go.components) if (c is MonoBehaviour mb) into.Add(mb);
            foreach (var child in go.transform.children) CollectBehaviours(child.gameObject, into);
        }

        /// <summary>OnDisable (if enabled) and OnDestroy (if it ever woke), then the behaviour is gone.</summary>
        internal static void Kill(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (mb.enableSent)
            {
                mb.enableSent = false;
                Send(mb, "OnDisable");
            }
            if (mb.awoken) Send(mb, "OnDestroy");
            mb.destroyed = true;
            behaviours.Remove(mb);
        }

        static void Send(MonoBehaviour mb, string name)
        {
            var method = Find(mb.GetType(), name, 0);
            if (method != null) Invoke(mb, method, null);
        }

        internal static void SendMessage(MonoBehaviour mb, string name, object value)
        {
            var method = value != null ? Find(mb.GetType(), name, 1) ?? Find(mb.GetType(), name, 0) : Find(mb.GetType(), name, 0);
            if (method != null) Invoke(mb, method, method.GetParameters().Length == 1 ? new[] { value } : null);
        }

        static MethodInfo Find(Type type, string name, int argCount)
        {
            if (methods.TryGetValue((type, name, argCount), out var found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == name && !m.IsGenericMethod && m.GetParameters().Length == argCount)
                    {
                        found = m;
                        break;
                    }
            methods[(type, name, argCount)] = found;
            return found;
        }

        static void Invoke(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            try { method.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    public static class Time
    {
        static double now, real;

        public static float deltaTime { get; private set; }
        public static float time => (float)now;
        /// <summary>The host steps frames in real time; unlike time, it goes on while the app is paused.</summary>
        public static float realtimeSinceStartup => (float)real;
        public static int frameCount { get; private set; }

        internal static double Now => now;

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            now += delta;
            real += delta;
            frameCount++;
        }

        internal static void PassRealTime(float delta) => real += delta;

        internal static void Reset()
        {
            now = real = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        /// <summary>True for the whole frame in which the host pressed the key (EngineLoop.PressKey).</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void Press(KeyCode key) => pressed.Add(key);

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame() => down.Clear();

        internal static void Clear()
        {
            pressed.Clear();
            down.Clear();
        }
    }
}
