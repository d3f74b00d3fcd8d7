// Stand-in for Unity's engine (UnityEngine): Time on a fixed simulated step, and Random (seeded, repeatable).
using System;

namespace UnityEngine
{
    public static partial class Time
    {
        internal const float Step = 1f / 30f;
        internal static float _levelLoadTime;
        static double _time, _realtime;

        public static float time => (float)_time;
        public static float deltaTime { get; private set; }
        /// <summary>
        /// smoothDeltaTime is not smoothed here, unlike Unity; it always equals deltaTime.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Fixed at 1/30 and read-only here, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime => Step;
        public static float realtimeSinceStartup => (float)_realtime;
        public static float timeSinceLevelLoad => time - _levelLoadTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Step;
            deltaTime = Step * timeScale;
            _time += deltaTime;
            _realtime += Step;
        }

        internal static void Reset()
        {
            _time = _realtime = 0;
            _levelLoadTime = 0f;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static partial class Random
    {
        /// <summary>
        /// Always seeded with 0, so every run gives the same sequence, unlike Unity, which seeds
        /// randomly at startup unless told otherwise.
        /// </summary>
        static System.Random _rng = new System.Random(0);
        internal static void Reset()
        {
            _rng = new System.Random(0);
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)_rng.NextDouble();
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : _rng.Next(min, max);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

}
}
