// Replacement for the studio's EB framework: EB.Telemetry, analytics events written to the game's log (no service behind it).
using System.Collections;

namespace EB
{
    public static partial class Telemetry
    {
        public static void Event(string name, int value, Hashtable data = null)
        {
            Debug.Log("Telemetry " + name + " " + value + " " + JSON.Stringify(data ?? new Hashtable()));
        }
    }
}
