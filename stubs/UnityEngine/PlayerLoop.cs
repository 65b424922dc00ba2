// Stand-in for the Unity player loop: the scene's root objects, Awake/Start/Update/LateUpdate, coroutines, Invoke,
// deferred Destroy and level loading, one frame of a fixed step at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal bool done;
    }

    public static class PlayerLoop
    {
        public const float FrameTime = 1f / 30f;

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();

        class Invocation { public MonoBehaviour owner; public string method; public float at; public float rate; }

        /// <summary>Exceptions that the game's code threw inside a message or coroutine (they are logged and the loop goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static IEnumerable<GameObject> Roots() { return roots.Where(r => !r.destroyed).ToArray(); }
        internal static bool IsRoot(GameObject go) { return roots.Contains(go); }
        internal static void AddRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
        internal static void Register(Behaviour b) { behaviours.Add(b); }
        internal static void Unregister(Behaviour b) { behaviours.Remove(b); }

        /// <summary>The scene's root objects, as the start program shows them.</summary>
        public static GameObject[] RootObjects { get { return Roots().ToArray(); } }

        // --- frames ---

        public static void Frame()
        {
            Time.Advance(FrameTime);
            Input.BeginFrame();

            Time.fixedAccumulator += Time.deltaTime;
            while (Time.fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                Broadcast("FixedUpdate", true);
            }

            RunStarts();
            Broadcast("Update", true);
            RunInvokes();
            ResumeCoroutines(false);
            RunStarts();
            Broadcast("LateUpdate", true);
            ResumeCoroutines(true);
            RunDestroys();
            Application.FinishLevelLoad();
        }

        /// <summary>Runs frames for the given game seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Destroys everything and starts a fresh empty scene with the clock at zero (a new player process).</summary>
        public static void Reset()
        {
            foreach (var r in roots.ToArray()) r.DestroyNow();
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroys.Clear(); Exceptions.Clear();
            Resources.ClearCache();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Reload();
        }

        static void RunStarts()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !b.running || b.destroyed) continue;
                b.started = true;
                Messages.Call(b, "Start");
            }
        }

        static void Broadcast(string message, bool onlyStarted)
        {
            foreach (var b in behaviours.ToArray())
                if (b.running && !b.destroyed && (!onlyStarted || b.started)) Messages.Call(b, message);
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationQuit, OnApplicationPause, OnLevelWasLoaded).</summary>
        public static void SendToAll(string message, object arg)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b is MonoBehaviour) Messages.Invoke(b, message, arg, arg == null ? 0 : 1);
        }

        // --- coroutines ---

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == (object)owner && which(c)) { c.done = true; coroutines.Remove(c); }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.waitingFor;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is Coroutine) return ((Coroutine)w).done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            return true;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || !coroutines.Contains(c)) continue;
                if (Ready(c, endOfFrame)) Step(c);
            }
        }

        // runs the coroutine up to its next yield
        static void Step(Coroutine c)
        {
            while (true)
            {
                if (c.done || c.owner.destroyed) { Finish(c); return; }
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) { Finish(c); return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator && !(y is Coroutine)) { c.stack.Push((IEnumerator)y); continue; }
                c.waitingFor = y;
                if (y is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
                if (y is Coroutine && ((Coroutine)y).done) continue;
                return;
            }
        }

        static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

        // --- Invoke ---

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new Invocation { owner = owner, method = method, at = Time.time + time, rate = rate });
        }
        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.rate >= 0f) i.at += Math.Max(i.rate, 0.0001f); else invokes.Remove(i);
                Messages.Invoke(i.owner, i.method, null, 0);
            }
        }

        // --- Destroy ---

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }
        static void RunDestroys()
        {
            foreach (var p in pendingDestroys.ToArray())
            {
                if (p.Value > Time.time) continue;
                pendingDestroys.Remove(p);
                if (p.Key) p.Key.DestroyNow();
            }
        }

        // --- level change: everything not kept by DontDestroyOnLoad goes ---

        internal static void ClearScene()
        {
            foreach (var r in roots.ToArray())
                if (!r.keepOnLoad) r.DestroyNow();
        }

        // --- types by name (AddComponent(string), prefabs) ---

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        public static Type FindType(string name)
        {
            Type t;
            if (typeCache.TryGetValue(name, out t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => x.FullName == name) ?? types.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) break;
            }
            return typeCache[name] = t;
        }
    }
}
