// Replacement for the studio's EB framework: EB.Time, the wall clock in Unix seconds.
namespace EB
{
    public static partial class Time
    {
        public static int Now
        {
            get { return (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }
    }
}
