// Stand-in for the Unity player's loop (not the engine): scene loading through the host's builders,
// Awake/Start/Update/OnDestroy, coroutines, deferred Destroy, fixed-step Time, Input from the held keys,
// and Debug. Output goes to standard output, one line each, instead of a screen and speakers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Backslash,
        C,
        DownArrow,
        Escape,
        LeftArrow,
        Period,
        R,
        RightArrow,
        Semicolon,
        Slash,
        T,
        UpArrow,
        X,
        Z
    }

    // what the host hands the player: its scene builders and the prefabs that Resources.Load finds
    public static class Engine
    {
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> wasHeld = new HashSet<KeyCode>();
        internal static string pendingScene;
        internal static bool loading;
        internal static int frame;

        internal static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        // destroys the scene's objects (not those kept with DontDestroyOnLoad), builds the named one and wakes it
        public static void LoadScene(string name)
        {
            Action build;
            if (!Scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded");
                return;
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null && !go.keep) DestroyNow(go);
            }
            Console.WriteLine("[scene] " + name);
            loading = true;
            try { build(); }
            finally { loading = false; }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null) Wake(go);
            }
            Sweep();
        }

        // one frame with these keys held: Start, Update, coroutines, then the end of the frame
        public static void Frame(params KeyCode[] keys)
        {
            frame++;
            wasHeld = held;
            held = new HashSet<KeyCode>(keys);
            MonoBehaviour[] now = behaviours.ToArray();
            foreach (MonoBehaviour b in now)
            {
                if (!Runs(b) || b.started) continue;
                b.started = true;
                IEnumerator routine = Send(b, "Start") as IEnumerator;
                if (routine != null) b.StartCoroutine(routine);
            }
            foreach (MonoBehaviour b in now)
            {
                if (Runs(b) && b.started) Send(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            Sweep();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadScene(name);
            }
        }

        // destroys every object, kept ones too, and forgets the host's builders and prefabs
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null) DestroyNow(go);
            }
            doomed.Clear();
            coroutines.Clear();
            Scenes.Clear();
            Assets.Clear();
            held.Clear();
            pendingScene = null;
            Random.rng = new System.Random(1);
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static void Wake(GameObject go)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.awoken) continue;
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }

        // calls a script's message (Awake, Start, Update, OnDestroy) if it has one; an exception is logged, as Unity does
        private static object Send(MonoBehaviour b, string message)
        {
            (Type, string) key = (b.GetType(), message);
            MethodInfo m;
            if (!messages.TryGetValue(key, out m))
            {
                m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            return null;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            c.Step();
            if (!c.done) coroutines.Add(c);
            return c;
        }

        private static void Sweep()
        {
            foreach (KeyValuePair<Object, float> d in doomed.ToArray())
            {
                if (d.Value > Time.time + 0.0001f) continue;
                doomed.Remove(d);
                DestroyNow(d.Key);
            }
        }

        private static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go == null)
            {
                // A component destroyed alone is only marked. It stays in its object's list, so
                // GetComponent still returns it (comparing equal to null). A script destroyed this
                // way gets no OnDestroy and is only skipped by Runs. Unity removes the component
                // and calls OnDestroy.
                if ((object)obj != null) obj.destroyed = true;
                return;
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyNow(child.gameObject);
            }
            foreach (Component c in go.components)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && b.awoken) Send(b, "OnDestroy");
                if (b != null) behaviours.Remove(b);
                c.destroyed = true;
            }
            go.transform.SetParent(null);
            go.destroyed = true;
            objects.Remove(go);
        }
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waiting;
        private float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            if (done) return;
            Coroutine inner = waiting as Coroutine;
            // Only destruction stops a coroutine here. Unity also stops an object's coroutines
            // when the object is deactivated, while this one keeps stepping.
            if (owner.destroyed) { done = true; return; }
            if (inner != null && !inner.done) return;
            if (Time.time + 0.0001f < until) return;
            try { done = !routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); done = true; }
            if (done) return;
            waiting = routine.Current;
            WaitForSeconds wait = waiting as WaitForSeconds;
            until = wait != null ? Time.time + wait.seconds : 0f;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            get { return 1f / 60f; }
        }

        public static float time
        {
            get { return Engine.frame / 60f; }
        }

        public static float realtimeSinceStartup
        {
            // The frame clock again, so it stands still between frames and never counts real time
            // as Unity's does.
            get { return time; }
        }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return Engine.held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Engine.held.Contains(key) && !Engine.wasHeld.Contains(key);
        }
    }

    public static class Application
    {
        // the level is loaded at the end of the frame
        public static void LoadLevel(string name)
        {
            Engine.pendingScene = name;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[log] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[error] " + message);
        }
    }
}
