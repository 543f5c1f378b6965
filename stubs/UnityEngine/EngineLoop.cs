// Stand-in for the engine's player loop (UnityEngine): object lifecycle (Awake/OnEnable/Start/OnDisable/OnDestroy), frame phases, end-of-frame Destroy.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Runs the simulated frames: fixed steps, Update, coroutines, LateUpdate, end-of-frame work.</summary>
    public static class EngineLoop
    {
        private const float FrameTime = 1f / 60f;
        private static double _time;
        private static double _fixedTime;
        private static double _realtime;
        private static FrameSynchronizationContext _context;

        /// <summary>One frame of 1/60 s (game time scaled by Time.timeScale).</summary>
        public static void RunFrame()
        {
            if (_context == null || SynchronizationContext.Current != _context)
            {
                _context ??= new FrameSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(_context);
            }
            Time.unscaledDeltaTime = FrameTime;
            // Each frame's length is fixed here rather than measured. The scaled delta is never
            // clamped to Time.maximumDeltaTime as it is in the engine, so a large Time.timeScale
            // lengthens each frame's game time without limit.
            Time._deltaTime = FrameTime * Time.timeScale;
            _time += Time._deltaTime;
            _realtime += FrameTime;
            Time._time = (float)_time;
            Time.unscaledTime = (float)_realtime;
            Time.realtimeSinceStartupAsDouble = _realtime;

            SceneManagement.SceneManager.ProcessPending();
            Lifecycle.RunStarts();

            double step = Time.fixedDeltaTime;
            while (step > 0 && _fixedTime + step <= _time + 1e-7)
            {
                _fixedTime += step;
                Time._fixedTime = (float)_fixedTime;
                Time._inFixedStep = true;
                try
                {
                    Lifecycle.RunStarts();
                    Lifecycle.Broadcast("FixedUpdate");
                    // Coroutines waiting on WaitForFixedUpdate resume here, before this step's
                    // Physics2D.Simulate. In the engine they resume after the fixed step's physics
                    // update and its collision callbacks.
                    Coroutine.Run(Coroutine.Phase.Fixed);
                    Guard(() => Physics2D.Simulate((float)step));
                }
                finally
                {
                    Time._inFixedStep = false;
                }
            }

            Lifecycle.RunStarts();
            Lifecycle.Broadcast("Update");
            Coroutine.Run(Coroutine.Phase.Update);
            Video.VideoPlayer.TickAll();
            Networking.UnityWebRequest.WaitForPending();
            _context.Drain();
            Guard(() => DG.Tweening.DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime));
            Lifecycle.Broadcast("LateUpdate");
            // End-of-frame coroutines resume before ProcessDestroys, so objects passed to Destroy
            // this frame still exist while they run. The engine finishes those destructions before
            // rendering, which comes ahead of WaitForEndOfFrame.
            Coroutine.Run(Coroutine.Phase.EndOfFrame);
            Lifecycle.ProcessDestroys();
            Time.frameCount++;
        }

        /// <summary>
        /// Stand-in: ends the running game (every object destroyed, nothing pending, not quit) so that
        /// a new start in the same process begins as a fresh player, with the data folder the setting names now.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject root in Lifecycle.Roots.ToArray())
            {
                Lifecycle.DestroyNow(root);
            }
            Lifecycle.ProcessDestroys();
            Application.HasQuit = false;
            Application._persistentDataPath = null;
            Physics2D.gravity = new Vector2(0f, -9.81f);
        }

        /// <summary>Runs frames until that much unscaled time has passed.</summary>
        public static void Advance(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames && !Application.HasQuit; i++)
            {
                RunFrame();
            }
        }

        /// <summary>Every live GameObject in the scene (depth first from the roots; templates excluded).</summary>
        public static IEnumerable<GameObject> AllGameObjects()
        {
            Stack<Transform> stack = new Stack<Transform>();
            foreach (GameObject root in Lifecycle.Roots.ToArray())
            {
                stack.Push(root.transform);
                while (stack.Count > 0)
                {
                    Transform t = stack.Pop();
                    if (t._destroyed || t.gameObject == null || t.gameObject._destroyed)
                    {
                        continue;
                    }
                    yield return t.gameObject;
                    for (int i = t._children.Count - 1; i >= 0; i--)
                    {
                        stack.Push(t._children[i]);
                    }
                }
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Brings await continuations back to the loop thread, run once a frame.</summary>
        private sealed class FrameSynchronizationContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            /// <summary>
            /// Send only queues the callback and returns at once, so the callback runs at the next
            /// Drain. The engine's context runs a Send made on the main thread immediately, and
            /// blocks a Send from another thread until the callback has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            public void Drain()
            {
                int count = _queue.Count;
                while (count-- > 0 && _queue.TryDequeue(out (SendOrPostCallback callback, object state) item))
                {
                    Guard(() => item.callback(item.state));
                }
            }
        }
    }

    /// <summary>Lifecycle bookkeeping: which behaviours are awake, enabled, started; roots; pending destroys.</summary>
    internal static class Lifecycle
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float at)> _destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<GameObject> _deferred = new List<GameObject>();
        private static readonly HashSet<GameObject> _deferredSet = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        private static int _suspended;

        internal static void RegisterRoot(GameObject go)
        {
            if (!go._isTemplate && !go._destroyed && !Roots.Contains(go))
            {
                Roots.Add(go);
            }
        }

        internal static void UnregisterRoot(GameObject go) => Roots.Remove(go);

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                _behaviours.Add(mb);
            }
        }

        /// <summary>While suspended (scene build, asset load, cloning) callbacks wait; Resume brings the touched objects up to date.</summary>
        internal static void Suspend() => _suspended++;

        internal static void Resume()
        {
            if (--_suspended > 0)
            {
                return;
            }
            GameObject[] touched = _deferred.ToArray();
            _deferred.Clear();
            _deferredSet.Clear();
            foreach (GameObject go in touched)
            {
                Refresh(go);
            }
        }

        internal static void Refresh(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            if (_suspended > 0)
            {
                if (_deferredSet.Add(go))
                {
                    _deferred.Add(go);
                }
                return;
            }
            foreach (Component c in go._components.ToArray())
            {
                RefreshOne(c);
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        internal static void Refresh(Component c)
        {
            if (_suspended > 0)
            {
                Refresh(c.gameObject);
            }
            else
            {
                RefreshOne(c);
            }
        }

        private static void RefreshOne(Component c)
        {
            if (c is not MonoBehaviour mb || mb._destroyed || mb._gameObject == null)
            {
                return;
            }
            bool active = mb._gameObject.activeInHierarchy;
            if (active && !mb._awoken)
            {
                mb._awoken = true;
                Invoke(mb, "Awake");
            }
            bool enable = !mb._destroyed && mb.enabled && mb._gameObject.activeInHierarchy;
            if (enable && !mb._onEnabled)
            {
                mb._onEnabled = true;
                if (!mb._started && !_pendingStart.Contains(mb))
                {
                    _pendingStart.Add(mb);
                }
                Invoke(mb, "OnEnable");
            }
            else if (!enable && mb._onEnabled)
            {
                mb._onEnabled = false;
                Invoke(mb, "OnDisable");
            }
            if (!mb._gameObject.activeInHierarchy)
            {
                Coroutine.StopAll(mb);
            }
        }

        internal static void RunStarts()
        {
            while (_pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = _pendingStart.ToArray();
                _pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (!mb._destroyed && !mb._started && mb.isActiveAndEnabled)
                    {
                        mb._started = true;
                        if (Invoke(mb, "Start") is System.Collections.IEnumerator routine)
                        {
                            mb.StartCoroutine(routine);
                        }
                    }
                }
            }
        }

        internal static void Broadcast(string method)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb._destroyed && mb._started && mb._onEnabled && mb.isActiveAndEnabled)
                {
                    Invoke(mb, method);
                }
            }
        }

        /// <summary>OnApplicationQuit on every live behaviour.</summary>
        internal static void Quit()
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (!mb._destroyed && mb._awoken)
                {
                    Invoke(mb, "OnApplicationQuit");
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            if (_methods.TryGetValue((type, name, parameters), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
            }
            _methods[(type, name, parameters)] = found;
            return found;
        }

        /// <summary>Calls a parameterless message method if the object's type has one; an exception is logged.</summary>
        internal static object Invoke(object target, string name)
        {
            MethodInfo method = FindMethod(target.GetType(), name, 0);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroyQueue.Add((obj, Time._time + Math.Max(0, delay)));
        }

        internal static void ProcessDestroys()
        {
            List<(Object obj, float at)> due = _destroyQueue.Where(d => d.at <= Time._time + 1e-5f).ToList();
            _destroyQueue.RemoveAll(d => d.at <= Time._time + 1e-5f);
            foreach ((Object obj, float _) in due)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> tree = new List<GameObject>();
                    Collect(go, tree);
                    List<MonoBehaviour> behaviours = tree.SelectMany(g => g._components).OfType<MonoBehaviour>().Where(b => !b._destroyed).ToList();
                    foreach (MonoBehaviour mb in behaviours)
                    {
                        Coroutine.StopAll(mb);
                        if (mb._onEnabled)
                        {
                            mb._onEnabled = false;
                            Invoke(mb, "OnDisable");
                        }
                    }
                    foreach (MonoBehaviour mb in behaviours)
                    {
                        if (mb._awoken)
                        {
                            Invoke(mb, "OnDestroy");
                        }
                    }
                    Transform parent = go.transform.parent;
                    if (parent != null)
                    {
                        parent._children.Remove(go.transform);
                    }
                    Roots.Remove(go);
                    foreach (GameObject g in tree)
                    {
                        g._destroyed = true;
                        foreach (Component c in g._components)
                        {
                            MarkDestroyed(c);
                        }
                    }
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                // No RequireComponent dependency is checked before removal. The engine refuses to
                // destroy a component that another component on the same object requires, and logs
                // an error instead.
                case Component component:
                    if (component is MonoBehaviour behaviour)
                    {
                        Coroutine.StopAll(behaviour);
                        if (behaviour._onEnabled)
                        {
                            behaviour._onEnabled = false;
                            Invoke(behaviour, "OnDisable");
                        }
                        if (behaviour._awoken)
                        {
                            Invoke(behaviour, "OnDestroy");
                        }
                    }
                    component._gameObject?._components.Remove(component);
                    MarkDestroyed(component);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void MarkDestroyed(Component c)
        {
            c._destroyed = true;
            if (c is MonoBehaviour mb)
            {
                _behaviours.Remove(mb);
                _pendingStart.Remove(mb);
            }
        }

        private static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform._children)
            {
                Collect(child.gameObject, into);
            }
        }
    }
}
