// Stand-in for Unity's engine (UnityEngine): MonoBehaviour with coroutines and Invoke.
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _onEnabled;
        internal bool _started;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Scheduler.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = Messages.FindMethod(GetType(), methodName, value, value != null);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object routine = Messages.Call(this, m, value);
            return routine is IEnumerator e ? Scheduler.Start(this, e, methodName) : null;
        }

        public void StopCoroutine(string methodName)
        {
            Scheduler.Stop(this, c => c._methodName == methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Scheduler.Stop(this, c => c == routine);
        }

        public void StopAllCoroutines()
        {
            Scheduler.Stop(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            Scheduler.AddInvoke(this, methodName, time);
        }

}
}
