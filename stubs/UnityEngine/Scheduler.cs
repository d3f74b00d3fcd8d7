// Stand-in for Unity's engine (UnityEngine): the player's coroutine and Invoke scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every running coroutine and pending Invoke in two static lists that Clear empties.
    /// Start runs a routine right away up to its first yield. Each yield records what it waits on:
    /// the next frame, a Time.time deadline, end of frame, fixed update, or a child coroutine,
    /// which starts at once and resumes its parent from Finish. Run is called per phase and steps
    /// each coroutine whose wait matches and that did not yield earlier in the same frame.
    /// RunInvokes calls each due Invoke by name once, then drops it.
    /// </summary>
    internal static class Scheduler
    {
        internal enum Wait
        {
            Frame,
            Seconds,
            EndOfFrame,
            FixedUpdate,
            Child
        }

        sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Name;
            public float Time;
            public bool Cancelled;
        }

        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Invocation> _invokes = new List<Invocation>();

        internal static void Clear()
        {
            _coroutines.Clear();
            _invokes.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return new Coroutine { _owner = owner, _routine = routine, _done = true };
            }
            var c = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c._done)
            {
                bool more;
                try
                {
                    more = c._routine.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.LogException(e);
                    more = false;
                }
                if (c._done)
                {
                    return;
                }
                if (!more)
                {
                    Finish(c);
                    return;
                }
                object y = c._routine.Current;
                c._yieldFrame = Time.frameCount;
                c._wait = Wait.Frame;
                if (y is WaitForSeconds w)
                {
                    c._wait = Wait.Seconds;
                    c._resumeAt = Time.time + w._seconds;
                }
                else if (y is WaitForEndOfFrame)
                {
                    c._wait = Wait.EndOfFrame;
                }
                else if (y is WaitForFixedUpdate)
                {
                    c._wait = Wait.FixedUpdate;
                }
                else if (y is Coroutine || y is IEnumerator)
                {
                    Coroutine child = y as Coroutine ?? Start(c._owner, (IEnumerator)y, null);
                    if (child._done)
                    {
                        continue;
                    }
                    c._wait = Wait.Child;
                    c._child = child;
                    child._waiter = c;
                }
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            c._done = true;
            _coroutines.Remove(c);
            Coroutine waiter = c._waiter;
            if (waiter != null && !waiter._done && waiter._child == c)
            {
                waiter._child = null;
                Step(waiter);
            }
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._owner == (object)owner && match(c))
                {
                    c._done = true;
                    _coroutines.Remove(c);
                }
            }
        }

        internal static void Run(Wait phase)
        {
            int frame = Time.frameCount;
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (c._done)
                {
                    continue;
                }
                bool due;
                switch (c._wait)
                {
                    case Wait.Frame:
                        due = phase == Wait.Frame && c._yieldFrame < frame;
                        break;
                    case Wait.Seconds:
                        due = phase == Wait.Frame && c._yieldFrame < frame && Time.time + 1e-4f >= c._resumeAt;
                        break;
                    case Wait.Child:
                        due = false;
                        break;
                    default:
                        due = c._wait == phase;
                        break;
                }
                if (due)
                {
                    Step(c);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay)
        {
            _invokes.Add(new Invocation { Owner = owner, Name = name, Time = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour owner)
        {
            foreach (Invocation i in _invokes)
            {
                if (i.Owner == (object)owner)
                {
                    i.Cancelled = true;
                }
            }
            _invokes.RemoveAll(i => i.Cancelled);
        }

        internal static void RunInvokes()
        {
            foreach (Invocation i in _invokes.ToArray())
            {
                if (i.Cancelled || Time.time + 1e-4f < i.Time)
                {
                    continue;
                }
                i.Cancelled = true;
                if (i.Owner)
                {
                    System.Reflection.MethodInfo m = Messages.FindMethod(i.Owner.GetType(), i.Name, null, false);
                    if (m != null)
                    {
                        Messages.Call(i.Owner, m, null);
                    }
                }
            }
            _invokes.RemoveAll(i => i.Cancelled);
        }
    }
}
