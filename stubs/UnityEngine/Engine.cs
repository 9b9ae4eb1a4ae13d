// Stand-in for Unity's player loop: the frame loop with its simulated clock, script lifecycle
// (Awake, OnEnable, Start, Update, FixedUpdate, OnGUI, OnDisable), Invoke, coroutines and
// animation clips. A host (the example, the tests) drives it with Frame and RunUntilSettled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Work that a host waits for when it runs the game "until settled", such as a tween.</summary>
    public interface IPending
    {
        bool pending { get; }
    }

    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public double time;
            public float repeat;
        }

        internal class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Func<bool> waitUntil;
            public Coroutine handle;
        }

        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static int deferDepth;
        static bool loadingScene;

        public const float FrameTime = 0.02f;

        /// <summary>Script exceptions caught and logged since the last Reset.</summary>
        public static int exceptionCount { get; private set; }

        internal static bool deferLifecycle { get { return deferDepth > 0 || loadingScene; } }

        /// <summary>Destroys every object and clears the clock, the invokes and the coroutines.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray())
                if (go.transform.parent == null && !go.destroyed) go.DestroyTree();
            GameObject.all.Clear();
            behaviours.Clear();
            invokes.Clear();
            routines.Clear();
            Time.time = 0;
            exceptionCount = 0;
            Debug.lines.Clear();
        }

        /// <summary>Objects made inside build get their Awake and OnEnable only when build is done,
        /// in the order they were made, as when Unity loads a scene.</summary>
        public static void LoadScene(Action build)
        {
            loadingScene = true;
            try { build(); }
            finally { loadingScene = false; }
            foreach (var mb in behaviours.ToArray())
                if (mb.gameObject.activeInHierarchy) Activate(mb);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (deferLifecycle) return;
            var list = new List<MonoBehaviour>();
            CollectActive(go, list);
            foreach (var mb in list)
            {
                if (nowActive)
                {
                    Activate(mb);
                    continue;
                }
                Deactivate(mb, false);
                // As in Unity, deactivating an object stops its scripts' coroutines.
                routines.RemoveAll(r => r.owner == mb);
            }
        }

        /// <summary>The scripts of the object whose state changed and of its active children.</summary>
        static void CollectActive(GameObject go, List<MonoBehaviour> list)
        {
            list.AddRange(go.components.OfType<MonoBehaviour>());
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) CollectActive(child.gameObject, list);
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (deferLifecycle || mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake", null);
            }
            if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable", null);
            }
        }

        internal static void Deactivate(MonoBehaviour mb, bool destroying)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Call(mb, "OnDisable", null);
            }
            if (destroying)
            {
                behaviours.Remove(mb);
                invokes.RemoveAll(i => i.target == mb);
                routines.RemoveAll(r => r.owner == mb);
            }
        }

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name + "/" + argCount);
            if (methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethod);
            methods[key] = found;
            return found;
        }

        /// <summary>Calls a script's method by name (private ones too), as Unity's messages do;
        /// an exception is logged and counted and play goes on.</summary>
        internal static void Call(MonoBehaviour mb, string name, object arg)
        {
            var method = FindMethod(mb.GetType(), name, 1);
            object[] args = { arg };
            if (method == null || arg == null && FindMethod(mb.GetType(), name, 0) != null)
            {
                method = FindMethod(mb.GetType(), name, 0);
                args = null;
            }
            if (method == null) return;
            Guard(() => method.Invoke(mb, args));
        }

        /// <summary>Runs a piece of script code the way the engine does: an exception is logged and
        /// counted instead of stopping the game.</summary>
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                exceptionCount++;
                Debug.LogException(e);
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new Invocation { target = target, method = method, time = Time.time + delay, repeat = repeat });
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner, handle = new Coroutine() };
            r.stack.Push(routine);
            routines.Add(r);
            Step(r);
            return r.handle;
        }

        static void Step(Routine r)
        {
            r.waitUntil = null;
            while (r.stack.Count > 0)
            {
                var top = r.stack.Peek();
                var moved = false;
                Guard(() => moved = top.MoveNext());
                if (!moved)
                {
                    r.stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                // yield null, or a WWW (done when made), resumes on the next frame.
                var inner = current as Coroutine;
                var resumeAt = Time.time + (current is WaitForSeconds w ? w.seconds : FrameTime);
                r.waitUntil = () => Time.time >= resumeAt - 1e-6 && (inner == null || inner.done);
                return;
            }
            r.handle.done = true;
            routines.Remove(r);
        }

        /// <summary>True when nothing one-shot waits: no Invoke, coroutine, playing clip or tween.</summary>
        public static bool IsSettled()
        {
            if (invokes.Any(i => i.repeat < 0)) return false;
            if (routines.Count > 0) return false;
            foreach (var mb in behaviours)
            {
                if (!mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                if (mb is IPending p && p.pending) return false;
            }
            return !Animation.all.Any(a => a.isPlaying && a.gameObject.activeInHierarchy);
        }

        /// <summary>Runs frames until the game is settled or maxSeconds of game time have passed.</summary>
        public static void RunUntilSettled(float maxSeconds)
        {
            var end = Time.time + maxSeconds;
            do Frame(); while (!IsSettled() && Time.time < end);
        }

        public static void RunFor(float seconds)
        {
            var end = Time.time + seconds;
            while (Time.time < end - 1e-6) Frame();
        }

        /// <summary>One frame: Start for new scripts, FixedUpdate, Update, due invokes, coroutines,
        /// animation clips, OnGUI.</summary>
        public static void Frame()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            var live = behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy).ToArray();
            foreach (var mb in live)
            {
                if (mb.started || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                mb.started = true;
                Call(mb, "Start", null);
            }
            foreach (var name in new[] { "FixedUpdate", "Update" })
                foreach (var mb in live)
                    if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, name, null);
            RunInvokes();
            foreach (var r in routines.ToArray())
            {
                // A routine that an earlier one in this frame stopped is skipped.
                if (routines.Contains(r) && (r.waitUntil == null || r.waitUntil())) Step(r);
            }
            foreach (var a in Animation.all.ToArray())
                if (a.isPlaying && a.gameObject.activeInHierarchy && !a.destroyed) a.Advance(FrameTime);
            GUI.BeginFrame();
            foreach (var mb in live)
                if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnGUI", null);
            GUI.EndFrame();
        }

        static void RunInvokes()
        {
            while (true)
            {
                var due = invokes.Where(i => i.time <= Time.time + 1e-6).OrderBy(i => i.time).FirstOrDefault();
                if (due == null) return;
                if (due.repeat >= 0) due.time += Math.Max(due.repeat, FrameTime);
                else invokes.Remove(due);
                Call(due.target, due.method, null);
            }
        }
    }

    public sealed class Coroutine
    {
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
