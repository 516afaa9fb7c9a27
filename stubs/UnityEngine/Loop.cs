// Stand-in for the Unity engine API (not Unity's code): the frame loop, Time, Input, Random, Debug, Application,
// and the small control API (UnityEngine.StandIn) with which the player and the tests drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46,
        Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Equals = 61,
        BackQuote = 96, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        /// <summary>
        /// An axis that was never set gives 0 here and is returned exactly as set, with no
        /// smoothing; Unity throws an ArgumentException for an axis not set up in its Input
        /// Manager.
        /// </summary>
        public static float GetAxis(string axisName) => StandIn.InputState.Axis(axisName);
        /// <summary>
        /// An unknown button name simply reads as not held here, where Unity throws an
        /// ArgumentException.
        /// </summary>
        public static bool GetButton(string buttonName) => StandIn.InputState.IsHeld(buttonName);
        public static bool GetButtonDown(string buttonName) => StandIn.InputState.IsDown(buttonName);
        public static bool GetKey(KeyCode key) => StandIn.InputState.IsHeld(StandIn.InputState.KeyName(key));
        public static bool GetKeyDown(KeyCode key) => StandIn.InputState.IsDown(StandIn.InputState.KeyName(key));
    }

    public static class Random
    {
        static readonly object gate = new object();
        static System.Random rng = new System.Random();

        internal static void Reseed() { lock (gate) rng = new System.Random(); }
        public static void InitState(int seed) { lock (gate) rng = new System.Random(seed); }

        // 0..1, both ends included.
        public static float value { get { lock (gate) return rng.Next(0, 0x1000001) / (float)0x1000000; } }

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (gate)
            {
                if (minInclusive < maxExclusive) return rng.Next(minInclusive, maxExclusive);
                if (minInclusive == maxExclusive) return minInclusive;
                return maxExclusive + 1 + rng.Next(0, minInclusive - maxExclusive);
            }
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The message is prefixed with Time.time and written to standard output; Unity's Debug.Log
        /// adds no time to the text and writes to its own console and log file.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "[{0:0.00}] {1}", Time.time, message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture)));

        /// <summary>
        /// Errors get the same plain line as Log, with no error level or stack trace, unlike
        /// Unity's LogError.
        /// </summary>
        public static void LogError(object message) => Log(message);
    }

    public static class Application
    {
        public static string persistentDataPath => StandIn.Engine.PersistentDataPath;
        /// <summary>
        /// Only a flag is set and the loop keeps running; in a built Unity player, Quit closes the
        /// application.
        /// </summary>
        public static void Quit() => StandIn.Engine.QuitRequested = true;
    }
}

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool inFrame;

        static string DefaultPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "Game");

        public static bool QuitRequested { get; internal set; }
        public static string PersistentDataPath { get; set; } = DefaultPath;
        public static IEnumerable<GameObject> AllObjects => objects.Where(o => !o.destroyed).ToArray();

        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            Terrain.registry.Clear();
            inFrame = false;
            Time.deltaTime = Time.time = Time.fixedTime = 0f;
            Time.timeScale = 1f;
            InputState.Clear();
            RenderSettings.fog = false;
            RenderSettings.fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            Cursor.visible = true;
            AudioListener.volume = 1f;
            EventSystems.EventSystem.current = null;
            QuitRequested = false;
            PersistentDataPath = DefaultPath;
            Random.Reseed();
        }

        public static void Frame(float step)
        {
            if (inFrame) throw new InvalidOperationException("Engine.Frame called during a frame");
            inFrame = true;
            try
            {
                Time.deltaTime = step * Time.timeScale;
                Time.time += Time.deltaTime;
                // fixedTime moves by each frame's scaled step here; in Unity it moves by
                // fixedDeltaTime with each physics step.
                Time.fixedTime += Time.deltaTime;
                InputState.BeginFrame();

                MonoBehaviour[] snapshot = behaviours.ToArray();
                foreach (MonoBehaviour b in snapshot)
                    if (!b.started && Runnable(b)) Start(b);
                foreach (MonoBehaviour b in snapshot)
                {
                    if (!Runnable(b)) continue;
                    if (!b.started) Start(b);
                    // Only Start and Update are sent; Unity also sends messages such as Awake,
                    // OnEnable, FixedUpdate and LateUpdate.
                    if (Runnable(b)) Call(b, "Update");
                }

                for (int i = 0; i < delayedDestroy.Count; i++)
                    if (delayedDestroy[i].Key <= Time.time + 1e-4f)
                    {
                        Object o = delayedDestroy[i].Value;
                        delayedDestroy.RemoveAt(i--);
                        if (o) pendingDestroy.Add(o);
                    }
                while (pendingDestroy.Count > 0)
                {
                    Object[] batch = pendingDestroy.ToArray();
                    pendingDestroy.Clear();
                    foreach (Object o in batch) Object.DestroyNow(o);
                }
            }
            finally
            {
                inFrame = false;
                InputState.EndFrame();
                objects.RemoveAll(o => o.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f)
                delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
            else if (inFrame)
            {
                Object.MarkDoomed(obj);
                pendingDestroy.Add(obj);
            }
            else
                Object.DestroyNow(obj);
        }

        static bool Runnable(MonoBehaviour b) =>
            !b.destroyed && !b.doomed && b.enabled && b.go != null && !b.go.doomed && b.go.activeInHierarchy;

        static void Start(MonoBehaviour b)
        {
            b.started = true;
            Call(b, "Start");
        }

        static void Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        // Unity finds the message however it is declared, private ones in base classes included.
        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return methods[(type, name)] = found;
        }
    }

    public static class InputState
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> queuedPress = new HashSet<string>(), queuedHold = new HashSet<string>();
        static readonly HashSet<string> held = new HashSet<string>(), pressed = new HashSet<string>(), down = new HashSet<string>();

        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void Press(string name) => queuedPress.Add(Name(name));

        public static void Hold(string name, bool held)
        {
            string n = Name(name);
            if (held)
            {
                if (!InputState.held.Contains(n)) queuedHold.Add(n);
            }
            else
            {
                queuedHold.Remove(n);
                InputState.held.Remove(n);
            }
        }

        // Keys are kept as "key:" + their KeyCode name, buttons by their own name.
        static string Name(string name)
        {
            if (!string.IsNullOrEmpty(name) && char.IsLetter(name[0]) && name.IndexOf(',') < 0 && Enum.TryParse(name, false, out KeyCode key) && Enum.IsDefined(key))
                return KeyName(key);
            return name;
        }

        internal static string KeyName(KeyCode key) => "key:" + key;
        internal static float Axis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
        internal static bool IsHeld(string name) => held.Contains(name) || pressed.Contains(name);
        internal static bool IsDown(string name) => down.Contains(name);

        internal static void BeginFrame()
        {
            foreach (string n in queuedPress) { pressed.Add(n); down.Add(n); }
            foreach (string n in queuedHold) { held.Add(n); down.Add(n); }
            queuedPress.Clear();
            queuedHold.Clear();
        }

        internal static void EndFrame()
        {
            pressed.Clear();
            down.Clear();
        }

        internal static void Clear()
        {
            axes.Clear();
            queuedPress.Clear();
            queuedHold.Clear();
            held.Clear();
            EndFrame();
        }
    }
}
