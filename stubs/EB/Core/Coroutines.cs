// Replacement for the studio's EB framework: EB.Coroutines, coroutines and timers on a hidden runner object.
using System.Collections;
using UnityEngine;

namespace EB
{
    public static partial class Coroutines
    {
        class Runner : MonoBehaviour
        {
        }

        class Timer
        {
            public bool Cleared;
        }

        static Runner _runner;

        static Runner Host
        {
            get
            {
                if (_runner == null)
                {
                    var go = new GameObject("EB.Coroutines");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _runner = go.AddComponent<Runner>();
                }
                return _runner;
            }
        }

        public static Coroutine Run(IEnumerator routine)
        {
            return Host.StartCoroutine(routine);
        }

        public static object SetTimeout(Action callback, int milliseconds)
        {
            return Start(callback, milliseconds);
        }

        public static void ClearInterval(object handle)
        {
            if (handle is Timer timer)
            {
                timer.Cleared = true;
            }
        }

        public static object NextFrame(Action callback)
        {
            return Start(callback, 0);
        }

        static object Start(Action callback, int milliseconds)
        {
            var timer = new Timer();
            Run(Wait(timer, callback, milliseconds / 1000f));
            return timer;
        }

        static IEnumerator Wait(Timer timer, Action callback, float seconds)
        {
            float end = UnityEngine.Time.realtimeSinceStartup + seconds;
            do
            {
                yield return null;
            }
            while (UnityEngine.Time.realtimeSinceStartup < end);
            if (!timer.Cleared)
            {
                callback();
            }
        }
    }
}
