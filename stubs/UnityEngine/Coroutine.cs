// Stand-in for Unity's engine (UnityEngine): Coroutine and the yield instructions.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal string _methodName;
        internal bool _done;
        internal Scheduler.Wait _wait;
        internal float _resumeAt;
        internal int _yieldFrame;
        internal Coroutine _child;
        internal Coroutine _waiter;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public partial class AsyncOperation : YieldInstruction
    {
    }
}
