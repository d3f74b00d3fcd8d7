// Replacement for the studio's EB framework: EB.Time, the clock in Unix seconds. It starts at the wall clock and
// advances with the engine's simulated time, so the game's timers follow the frames the player runs.
namespace EB
{
    public static partial class Time
    {
        static readonly long _start = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public static int Now
        {
            get { return (int)(_start + (long)UnityEngine.Time.realtimeSinceStartup); }
        }
    }
}
