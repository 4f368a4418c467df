// Engine stand-in: behaviours, coroutines and the frame loop that calls their messages by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy && mb.awoken) EngineLoop.Message(mb, value ? "OnEnable" : "OnDisable", null);
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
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
        public virtual bool isDone { get; internal set; }
        public virtual float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal string methodName;
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeAt;
        internal int frame;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            IEnumerator e = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return EngineLoop.StartCoroutine(this, e, methodName);
        }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines.Where(c => c.methodName == methodName).ToList()) EngineLoop.Stop(c); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.Stop(routine); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.Where(c => c.routine == routine).ToList()) EngineLoop.Stop(c); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToList()) EngineLoop.Stop(c); }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
    }

    /// <summary>
    /// The engine's part: one call of Step is one frame. Messages are found by name on each
    /// behaviour, as Unity does, and an exception in one callback is logged without stopping the
    /// loop.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<Timed> timed = new List<Timed>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly object mainLock = new object();
        static readonly List<Action> mainThreadQueue = new List<Action>();

        class Timed { public MonoBehaviour owner; public string method; public Action action; public float at, repeat; }

        /// <summary>Work handed to the main thread by other threads; runs at the start of the next frame.</summary>
        public static void RunOnMainThread(Action a) { lock (mainLock) mainThreadQueue.Add(a); }

        internal static MethodInfo FindMethod(Type t, string name, int args)
        {
            var key = (t, name, args);
            if (methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args && !mi.ContainsGenericParameters);
            return methods[key] = m;
        }

        /// <summary>Calls a message by name; false when the behaviour has no such method.</summary>
        internal static bool Message(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, arg == null ? 0 : 1) ?? (arg == null ? null : FindMethod(mb.GetType(), name, 0));
            if (m == null && arg == null) m = FindMethod(mb.GetType(), name, 1);
            if (m == null) return false;
            int n = m.GetParameters().Length;
            try
            {
                object r = m.Invoke(mb, n == 0 ? null : new[] { arg ?? DefaultOf(m.GetParameters()[0].ParameterType) });
                if (r is IEnumerator e && (name == "Start" || name == "OnMouseDown")) StartCoroutine(mb, e, name);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
            return true;
        }
        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) Awake(mb);
        }
        static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Message(mb, "Awake", null);
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Message(mb, "OnEnable", null);
        }

        internal static void ActiveChanged(GameObject g, bool active)
        {
            foreach (MonoBehaviour mb in g.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb.destroyed || mb.gameObject.activeInHierarchy != active) continue;
                if (active)
                {
                    if (!mb.awoken) Awake(mb);
                    else if (mb.enabled) Message(mb, "OnEnable", null);
                }
                else
                {
                    foreach (Coroutine c in mb.coroutines.ToList()) Stop(c);
                    if (mb.enabled && mb.awoken) Message(mb, "OnDisable", null);
                }
            }
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in g.components.ToList()) if (!(c is Transform)) DestroyNow(c);
                g.transform.destroyed = true;
                g.transform.parentTf?.children.Remove(g.transform);
                g.destroyed = true;
                GameObject.all.Remove(g);
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    foreach (Coroutine co in mb.coroutines.ToList()) Stop(co);
                    timed.RemoveAll(x => x.owner == mb);
                    if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Message(mb, "OnDisable", null);
                    if (mb.awoken) Message(mb, "OnDestroy", null);
                    behaviours.Remove(mb);
                }
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine { owner = owner, methodName = name, routine = routine };
            co.stack.Push(routine);
            owner.coroutines.Add(co);
            running.Add(co);
            Advance(co);
            return co;
        }
        internal static void Stop(Coroutine c) { c.done = true; c.owner.coroutines.Remove(c); running.Remove(c); }

        static bool Waiting(Coroutine c, bool endOfFrame)
        {
            object w = c.waitFor;
            switch (w)
            {
                case null: return endOfFrame || Time.frameCount <= c.frame;
                case WaitForSeconds _: return endOfFrame || Time.time < c.resumeAt;
                case WaitForEndOfFrame _: return !endOfFrame;
                case Coroutine inner: return !inner.done || endOfFrame;
                case AsyncOperation op: return !op.isDone || endOfFrame;
                case CustomYieldInstruction cy: return cy.keepWaiting || endOfFrame;
                default: return endOfFrame || Time.frameCount <= c.frame;
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(c); return; }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Stop(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.waitFor = y;
                c.frame = Time.frameCount;
                if (y is WaitForSeconds ws) c.resumeAt = Time.time + ws.seconds;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToList())
                if (!c.done && !Waiting(c, endOfFrame) && c.owner && c.owner.gameObject.activeInHierarchy) Advance(c);
        }

        internal static void After(float t, Action a) => timed.Add(new Timed { action = a, at = Time.time + t, repeat = -1 });
        internal static void AddInvoke(MonoBehaviour mb, string method, float t, float repeat) => timed.Add(new Timed { owner = mb, method = method, at = Time.time + t, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method) => timed.RemoveAll(x => x.owner == mb && (method == null || x.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => timed.Any(x => x.owner == mb && x.method == method);

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        /// <summary>Runs one frame of dt seconds (scaled by Time.timeScale for game time).</summary>
        public static int MainThreadId { get; private set; } = System.Threading.Thread.CurrentThread.ManagedThreadId;

        public static void Step(float dt)
        {
            MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Time.Advance(dt);
            List<Action> queued;
            lock (mainLock) { queued = new List<Action>(mainThreadQueue); mainThreadQueue.Clear(); }
            foreach (Action a in queued) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.started && mb.awoken && Live(mb)) { mb.started = true; Message(mb, "Start", null); }
            // FixedUpdate runs exactly once per Step here, after Start and before Update, whatever
            // dt is. Unity calls it on a fixed timestep instead, so a frame can run it zero times
            // or several times.
            foreach (MonoBehaviour mb in behaviours.ToList()) if (mb.started && Live(mb)) Message(mb, "FixedUpdate", null);
            foreach (MonoBehaviour mb in behaviours.ToList()) if (mb.started && Live(mb)) Message(mb, "Update", null);

            foreach (Timed t in timed.ToList())
            {
                if (t.at > Time.time || !timed.Contains(t)) continue;
                if (t.owner != null && !Live(t.owner)) continue;
                if (t.repeat > 0) t.at += t.repeat; else timed.Remove(t);
                try { if (t.action != null) t.action(); else Message(t.owner, t.method, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
            RunCoroutines(false);
            foreach (MonoBehaviour mb in behaviours.ToList()) if (mb.started && Live(mb)) Message(mb, "LateUpdate", null);
            // OnGUI is called once per frame in this stub. Unity calls it once for each GUI event,
            // so it usually runs at least twice per frame, for layout and for repaint.
            foreach (MonoBehaviour mb in behaviours.ToList()) if (mb.started && Live(mb)) Message(mb, "OnGUI", null);
            RunCoroutines(true);
            foreach (Object o in destroyQueue.ToList()) { destroyQueue.Remove(o); DestroyNow(o); }
        }

        /// <summary>Runs frames of dt seconds until seconds of game time have passed or until stops.</summary>
        public static void Run(float seconds, float dt = 0.02f, bool realTime = false, Func<bool> until = null)
        {
            float end = Time.realtimeSinceStartup + seconds;
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (Time.realtimeSinceStartup < end && (until == null || !until()))
            {
                Step(dt);
                if (realTime)
                {
                    int wait = (int)(dt * 1000 - clock.ElapsedMilliseconds);
                    if (wait > 0) System.Threading.Thread.Sleep(wait);
                    clock.Restart();
                }
            }
        }

        /// <summary>Sends a message to every live behaviour, as the engine does for application events.</summary>
        public static void Broadcast(string message, object arg = null)
        {
            foreach (MonoBehaviour mb in behaviours.ToList()) if (!mb.destroyed && mb.awoken) Message(mb, message, arg);
        }

        /// <summary>Ends the application: OnApplicationQuit to every behaviour, then every object destroyed.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            Reset();
        }

        /// <summary>Destroys every object and clears the loop's state.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.all.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            behaviours.Clear(); destroyQueue.Clear(); running.Clear(); timed.Clear();
            lock (mainLock) mainThreadQueue.Clear();
            Time.timeScale = 1;
        }
    }
}
