// Stand-in for the Unity player's loop: the host drives frames (Frame, RunFrames, RunUntil); each
// frame runs Start, Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines and deferred
// destruction, then advances the simulated Time. Work done on other threads (HTTP) is handed back
// with Post and runs inside a frame.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
using System.Threading;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal object waitingOn;
        internal bool stopped, done, endOfFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            string typeName = routine.GetType().Name;
            methodName = typeName.StartsWith("<") ? typeName.Substring(1, typeName.IndexOf('>') - 1) : typeName;
        }
    }

    public static class Player
    {
        internal sealed class Invocation
        {
            public string method;
            public float time;
            public float repeat;
        }

        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<(float time, Action action)> scheduled = new List<(float, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int pendingWork;

        /// <summary>Exceptions thrown by the project's code inside a frame (also logged, as Unity does).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Other threads hand work back to the loop; it runs at the start of the next frame.</summary>
        public static void Post(Action action) => posted.Enqueue(action);

        /// <summary>Counts work running on another thread (a web request) that the next frame waits for.</summary>
        public static void BeginWork() => Interlocked.Increment(ref pendingWork);

        public static void EndWork(Action then)
        {
            if (then != null) posted.Enqueue(then);
            Interlocked.Decrement(ref pendingWork);
        }

        /// <summary>Real time the frame waits for work on other threads before going on.</summary>
        public static TimeSpan WorkTimeout = TimeSpan.FromSeconds(30);

        internal static void Schedule(float time, Action action) => scheduled.Add((time, action));

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            var deadline = DateTime.UtcNow + WorkTimeout;
            while (Volatile.Read(ref pendingWork) > 0 && DateTime.UtcNow < deadline) Thread.Sleep(1);

            foreach (var entry in scheduled.Where(s => s.time <= Time.time).ToList())
            {
                scheduled.Remove(entry);
                Guard(entry.action);
            }

            List<MonoBehaviour> live = LiveBehaviours();
            StartNew(live);
            foreach (MonoBehaviour mb in live)
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update");

            // Work handed back from other threads (web requests) completes after Update, as in Unity.
            while (posted.TryDequeue(out Action action)) Guard(action);

            foreach (MonoBehaviour mb in live)
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.coroutines.ToList())
                    if (!co.endOfFrame && Ready(co)) Step(co);
                foreach (Invocation inv in mb.invocations.ToList())
                {
                    if (inv.time > Time.time || mb.destroyed) continue;
                    if (inv.repeat > 0) inv.time += inv.repeat; else mb.invocations.Remove(inv);
                    Call(mb, inv.method);
                }
            }
            FrameUpdate?.Invoke();

            // Objects made during the frame start before its end, as Unity documents.
            StartNew(LiveBehaviours());
            foreach (MonoBehaviour mb in live)
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate");
            foreach (MonoBehaviour mb in live)
            {
                if (mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.coroutines.ToList())
                    if (co.endOfFrame) { co.endOfFrame = false; co.waitingOn = null; Step(co); }
            }

            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            Input.EndFrame();
            Time.Advance();
        }

        /// <summary>Starts what is not started yet; objects made during Start get theirs in the same pass.</summary>
        static void StartNew(List<MonoBehaviour> behaviours)
        {
            List<MonoBehaviour> starting;
            while ((starting = behaviours.Where(mb => !mb.started && mb.isActiveAndEnabled && !mb.destroyed).ToList()).Count > 0)
            {
                foreach (MonoBehaviour mb in starting)
                {
                    if (mb.started || mb.destroyed) continue;
                    mb.started = true;
                    object r = Call(mb, "Start");
                    if (r is IEnumerator e) mb.StartCoroutine(e);
                }
                behaviours = LiveBehaviours();
            }
        }

        /// <summary>Hooks run each frame after coroutines (tweens, calls, video playback).</summary>
        public static event Action FrameUpdate;

        /// <summary>Raised by Reset so stand-ins drop what they keep from the previous run.</summary>
        public static event Action Resetting;

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>Runs frames until the condition holds; false when maxSeconds of simulated time pass first.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            float end = Time.time + maxSeconds;
            while (!condition())
            {
                if (Time.time > end) return false;
                Frame();
            }
            return true;
        }

        /// <summary>Runs frames for the given simulated seconds.</summary>
        public static void RunSeconds(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end) Frame();
        }

        /// <summary>Destroys every object, clears the loop and starts a new empty scene (for a fresh start in one process).</summary>
        public static void Reset(string sceneName = "")
        {
            // OnDestroy may make new objects (e.g. a singleton's getter): they go too.
            while (GameObject.all.Any(go => !go.destroyed))
                foreach (GameObject go in GameObject.all.ToList()) if (!go.destroyed) DestroyNow(go);
            GameObject.all.Clear();
            destroyQueue.Clear();
            scheduled.Clear();
            while (posted.TryDequeue(out _)) { }
            Exceptions.Clear();
            Application.OpenedUrls.Clear();
            Application.QuitRequested = false;
            Resetting?.Invoke();
            SceneManager.activeScene = new Scene(sceneName);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var result = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.all.ToList())
                if (!go.destroyed && !go.prefab && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour mb && !mb.destroyed) result.Add(mb);
            return result;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case null: return true;
                case WaitForSeconds w: return Time.time >= w.until;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done || other.stopped;
                default: return true;
            }
        }

        internal static void Step(Coroutine co)
        {
            while (!co.stopped && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); more = false; co.stack.Clear(); }
                if (!more)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        w.until = Time.time + w.seconds;
                        break;
                    case WaitForEndOfFrame _:
                        co.endOfFrame = true;
                        break;
                    case Coroutine other when other.done || other.stopped:
                        continue;
                }
                co.waitingOn = current;
                if (current is CustomYieldInstruction c && !c.keepWaiting) { co.waitingOn = null; }
                return;
            }
            co.done = true;
            co.owner.coroutines.Remove(co);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) =>
            mb.invocations.Add(new Invocation { method = method, time = Time.time + time, repeat = repeat });

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                methods[(type, name)] = m;
                return m;
            }
        }

        /// <summary>Calls a message by name, as Unity does, if the behaviour has it; exceptions are logged.</summary>
        public static object Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Report(e); }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Activate(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour mb) Call(mb, "Awake");
            }
            if (b.enabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                if (b is MonoBehaviour mb) Call(mb, "OnEnable");
                if (b is IActivation a) a.OnActivated();
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledCalled) return;
            b.enabledCalled = false;
            if (b is MonoBehaviour mb) Call(mb, "OnDisable");
        }

        /// <summary>Called before an active object is deactivated: OnDisable down the tree, coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void DeactivateTree(GameObject go) => Deactivate(go);

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                go.transform.SetParentInternal(null, -1);
                go.destroyed = true;
                GameObject.all.Remove(go);
            }
            else if (obj is Component c)
            {
                // Nothing stops a Transform from being destroyed here, and it is then removed from
                // its object's component list. Unity refuses to destroy a Transform component and
                // logs an error.
                if (c is Behaviour b && b.gameObject.activeInHierarchy) Disable(b);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.awoken) Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }
    }

    /// <summary>Lets stand-in components react when they become enabled and active.</summary>
    internal interface IActivation
    {
        void OnActivated();
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool _isDone;
        public bool isDone => _isDone;
        /// <summary>
        /// Progress jumps straight from 0 to 1 in this stub. Unity reports fractional progress
        /// while an operation runs.
        /// </summary>
        public float progress => _isDone ? 1f : 0f;
        /// <summary>
        /// A handler added after Complete has run is never called here. Unity calls a handler
        /// registered after completion at once, synchronously.
        /// </summary>
        public event Action<AsyncOperation> completed;

        /// <summary>Marks the operation done and raises completed inside a frame.</summary>
        protected internal void Complete()
        {
            _isDone = true;
            completed?.Invoke(this);
        }
    }
}
