// Replacement for the studio's EB framework: EB.Time, the device's clock in Unix seconds. At each launch it starts at
// the wall clock, or at the last time it showed if that is later (kept with the device's settings, PlayerPrefs), as a
// device's clock never goes back; it advances with the engine's simulated time, so the game's timers follow the frames
// the player runs.
namespace EB
{
    public static partial class Time
    {
        const string Kept = "eb-time";
        static long _start;
        static float _since = float.MaxValue;

        public static int Now
        {
            get
            {
                // The engine's time since start-up going back is a new launch.
                float since = UnityEngine.Time.realtimeSinceStartup;
                int kept = UnityEngine.PlayerPrefs.GetInt(Kept);
                if (since < _since)
                {
                    _start = System.Math.Max(System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(), kept) - (long)since;
                }
                _since = since;
                int now = (int)(_start + (long)since);
                if (now > kept)
                {
                    UnityEngine.PlayerPrefs.SetInt(Kept, now);
                }
                return now;
            }
        }
    }
}
