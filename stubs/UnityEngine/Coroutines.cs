// Stand-in for Unity's coroutine types (Coroutine and the yield instructions); EngineHost runs them.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        // Read by the scheduler at each yield, so one instance can be yielded again and again.
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;            // set when started by name, for StopCoroutine(name)
        internal bool done;
        internal int phase;                // 0 after Update, 1 after FixedUpdate, 2 at the end of the frame
        internal int frame;                // not resumed before this frame
        internal double until;             // not resumed before this game time (WaitForSeconds)
        internal object waitFor;           // a Coroutine, AsyncOperation or CustomYieldInstruction to wait on
    }
}
