// Stand-in for the Unity engine (UnityEngine): coroutines, yield instructions and Invoke/InvokeRepeating.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal int mode;              // 0 next frame, 1 until resumeAt, 2 end of frame, 3 until waitFor is done
        internal float resumeAt;
        internal Coroutine waitFor;
        internal int steppedFrame = -1;
    }

    internal static class Scheduler
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float due, rate;
            public bool cancelled;
        }

        internal static void Clear()
        {
            running.Clear();
            invokes.Clear();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            // A null routine gives null here with no error or log line; Unity's StartCoroutine
            // throws a NullReferenceException for a null routine.
            if (routine == null)
                return null;
            if (owner.go == null || !owner.go.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.steppedFrame = Time.frameCount;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.done)
                return;
            if (!more)
            {
                c.done = true;
                foreach (Coroutine waiter in running.ToArray())
                    if (!waiter.done && waiter.mode == 3 && waiter.waitFor == c)
                        Step(waiter);
                return;
            }
            object y = c.routine.Current;
            c.mode = 0;
            if (y is WaitForSeconds w)
            {
                c.mode = 1;
                c.resumeAt = Time.time + w.seconds;
            }
            else if (y is WaitForEndOfFrame)
                c.mode = 2;
            else if (y is Coroutine other)
            {
                c.mode = 3;
                c.waitFor = other;
            }
            else if (y is IEnumerator nested)
            {
                c.mode = 3;
                c.waitFor = Start(c.owner, nested, null);
                if (c.waitFor == null)
                    c.mode = 0;
            }
        }

        internal static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done)
                    continue;
                bool fresh = c.steppedFrame < Time.frameCount;
                bool ready = endOfFrame ? c.mode == 2
                    : c.mode == 0 ? fresh
                    : c.mode == 1 ? fresh && Time.time >= c.resumeAt
                    : c.mode == 3 && (c.waitFor.done);
                if (ready)
                    Step(c);
            }
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in running.ToArray())
                if (ReferenceEquals(c.owner, owner) && !c.done && match(c))
                {
                    c.done = true;
                    if (c.mode == 3 && c.waitFor != null && c.waitFor.methodName == null)
                        c.waitFor.done = true;
                }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
                if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method))
                    e.cancelled = true;
            invokes.RemoveAll(e => e.cancelled);
        }

        internal static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled || e.owner.destroyed || Time.time < e.due)
                    continue;
                if (e.rate > 0f)
                    e.due += e.rate;
                else
                    e.cancelled = true;
                MethodInfo m = Engine.FindMethod(e.owner.GetType(), e.method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                    e.cancelled = true;
                    continue;
                }
                Engine.Call(e.owner, m, null);
            }
            invokes.RemoveAll(e => e.cancelled || e.owner.destroyed);
        }
    }
}
