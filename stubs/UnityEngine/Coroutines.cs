// Stand-in for the engine's MonoBehaviour coroutines and yield instructions (UnityEngine): a frame-phase scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.realtimeSinceStartupAsDouble + time;
        }

        public override bool keepWaiting => Time.realtimeSinceStartupAsDouble < _until - 1e-6;
    }

    /// <summary>A running coroutine: a stack of enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Phase
        {
            Update,
            Fixed,
            EndOfFrame,
        }

        private static readonly List<Coroutine> _running = new List<Coroutine>();
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _wait;
        private int _waitFrame;
        private float _waitUntil;
        internal readonly MonoBehaviour _owner;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            _running.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            _done = true;
            _running.Remove(this);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (c._owner == (object)owner)
                {
                    c.Stop();
                }
            }
        }

        internal static void StopMatching(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (c._owner == (object)owner && match(c))
                {
                    c.Stop();
                }
            }
        }

        /// <summary>Resumes every coroutine whose wait is over in this phase of the frame.</summary>
        internal static void Run(Phase phase)
        {
            foreach (Coroutine c in _running.ToArray())
            {
                if (!c._done && c.Ready(phase))
                {
                    c.Step();
                }
            }
        }

        private bool Ready(Phase phase)
        {
            switch (_wait)
            {
                case WaitForFixedUpdate:
                    return phase == Phase.Fixed;
                case WaitForEndOfFrame:
                    return phase == Phase.EndOfFrame;
                case WaitForSeconds:
                    return phase == Phase.Update && Time.frameCount > _waitFrame && Time._time >= _waitUntil - 1e-5f;
                case Coroutine other:
                    return other._done;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                default:
                    return phase == Phase.Update && Time.frameCount > _waitFrame;
            }
        }

        private void Step()
        {
            while (!_done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                if (current is Coroutine { _done: true })
                {
                    continue;
                }
                _wait = current;
                _waitFrame = Time.frameCount;
                if (current is WaitForSeconds seconds)
                {
                    _waitUntil = Time._time + seconds._seconds;
                }
                return;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (_gameObject == null || !_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        /// <summary>
        /// Only the overload taking a Coroutine handle exists here; UnityEngine's MonoBehaviour
        /// also has StopCoroutine overloads taking an IEnumerator or a method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Coroutine.StopMatching(this, c => c == routine);
            }
        }

        public void StopAllCoroutines() => Coroutine.StopAll(this);

        [NonSerialized]
        internal bool _awoken;
        [NonSerialized]
        internal bool _onEnabled;
        [NonSerialized]
        internal bool _started;
    }
}
