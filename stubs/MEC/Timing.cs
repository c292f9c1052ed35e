// Stand-in for More Effective Coroutines (MovementEffects.Timing): IEnumerator<float> coroutines run by the engine's frames, with tags.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MovementEffects
{
    public class Timing
    {
        class Routine
        {
            public IEnumerator<float> body;
            public string tag;
            public float resumeAt;
            public int frame;
            public bool done;
        }

        static readonly List<Routine> routines = new List<Routine>();

        // The first step runs at once; each yielded value is the number of seconds to wait (0: the next frame).
        public static IEnumerator<float> RunCoroutine(IEnumerator<float> coroutine, string tag)
        {
            // Only the tagged overload exists in this stub; MEC also offers RunCoroutine without a
            // tag.
            if (coroutine == null)
                return null;
            var r = new Routine { body = coroutine, tag = tag };
            routines.Add(r);
            Step(r);
            return coroutine;
        }

        public static int KillCoroutines(string tag)
        {
            int n = 0;
            foreach (Routine r in routines)
                if (!r.done && r.tag == tag)
                {
                    r.done = true;
                    n++;
                }
            return n;
        }

        static void Step(Routine r)
        {
            r.frame = Time.frameCount;
            bool more;
            try
            {
                more = r.body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
                r.done = true;
            else if (!r.done)
                r.resumeAt = Time.time + (float.IsNaN(r.body.Current) ? 0f : r.body.Current);
        }

        internal static void UpdateAll()
        {
            foreach (Routine r in routines.ToArray())
                if (!r.done && r.frame < Time.frameCount && Time.time >= r.resumeAt)
                    Step(r);
            routines.RemoveAll(r => r.done);
        }

        internal static void Clear() { routines.Clear(); }
    }
}
