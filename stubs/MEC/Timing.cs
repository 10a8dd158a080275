// Stand-in for MEC (More Effective Coroutines): runs IEnumerator<float> coroutines on a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public enum Segment { Update, FixedUpdate, SlowUpdate }

    public struct CoroutineHandle
    {
        internal readonly Timing.Routine Routine;

        internal CoroutineHandle(Timing.Routine routine) { Routine = routine; }
    }

    public class Timing : MonoBehaviour
    {
        /// <summary>Yielded to resume on the next frame.</summary>
        public static readonly float WaitForOneFrame = float.NegativeInfinity;
        private const float SlowUpdatePeriod = 1f / 7f;
        private const double TimeTolerance = 0.001; // resume times are floats; allow for their rounding

        internal class Routine
        {
            public IEnumerator<float> Body;
            public Segment Segment;
            public string Tag;
            public float ResumeAt;
            public Routine WaitingFor;
            public bool Done;
        }

        private static Timing runner;
        private static Routine waitTarget; // set by WaitUntilDone during the step that yields it
        private readonly List<Routine> routines = new List<Routine>();
        private double localTime;
        private float slowTimer;

        // The runner lives on a DontDestroyOnLoad object; EngineHost.Reset drops it, and the next call makes a new one.
        private static Timing Runner
        {
            get
            {
                if (runner == null)
                {
                    GameObject go = new GameObject("[MEC Timing]");
                    DontDestroyOnLoad(go);
                    runner = go.AddComponent<Timing>();
                }
                return runner;
            }
        }

        /// <summary>The time to resume at: the runner's local time plus waitTime.</summary>
        public static float WaitForSeconds(float waitTime)
        {
            return (float)Runner.localTime + waitTime;
        }

        /// <summary>Yielded to resume once the other coroutine has ended.</summary>
        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            waitTarget = otherCoroutine.Routine;
            return float.NaN;
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            return RunCoroutine(coroutine, Segment.Update, null);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            return RunCoroutine(coroutine, segment, null);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, string tag)
        {
            return RunCoroutine(coroutine, Segment.Update, tag);
        }

        /// <summary>Runs the first step at once; the rest follow in the segment's updates.</summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment, string tag)
        {
            Routine routine = new Routine { Body = coroutine, Segment = segment, Tag = tag };
            Runner.routines.Add(routine);
            Step(routine);
            return new CoroutineHandle(routine);
        }

        public static int KillCoroutines(string tag)
        {
            int count = 0;
            foreach (Routine routine in Runner.routines)
            {
                if (!routine.Done && routine.Tag == tag)
                {
                    routine.Done = true;
                    count++;
                }
            }
            return count;
        }

        // An exception ends only this coroutine.
        private static void Step(Routine routine)
        {
            waitTarget = null;
            try
            {
                if (!routine.Body.MoveNext())
                {
                    routine.Done = true;
                    return;
                }
                routine.ResumeAt = routine.Body.Current;
                if (float.IsNaN(routine.ResumeAt))
                    routine.WaitingFor = waitTarget;
            }
            catch (Exception e)
            {
                routine.Done = true;
                Debug.LogException(e);
            }
        }

        private void Tick(Segment segment)
        {
            foreach (Routine routine in routines.ToArray())
            {
                if (routine.Done || routine.Segment != segment)
                    continue;
                if (routine.WaitingFor != null)
                {
                    if (!routine.WaitingFor.Done)
                        continue;
                    routine.WaitingFor = null;
                }
                else if (routine.ResumeAt > localTime + TimeTolerance)
                    continue;
                Step(routine);
            }
            routines.RemoveAll(r => r.Done);
        }

        private void Update()
        {
            localTime += Time.deltaTime;
            Tick(Segment.Update);
            slowTimer += Time.deltaTime;
            if (slowTimer >= SlowUpdatePeriod)
            {
                slowTimer -= SlowUpdatePeriod;
                Tick(Segment.SlowUpdate);
            }
        }

        private void FixedUpdate()
        {
            Tick(Segment.FixedUpdate);
        }
    }

    public static class MECExtensionMethods
    {
        /// <summary>Ends the coroutine once the object is destroyed or inactive.</summary>
        public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
        {
            while (gameObject != null && gameObject.activeInHierarchy && coroutine.MoveNext())
                yield return coroutine.Current;
        }
    }
}
