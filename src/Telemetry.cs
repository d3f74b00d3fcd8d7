using System.Collections;

/// <summary>
/// The game's analytics events: each goes to EB.Telemetry with the player's level and account type
/// added to its data.
/// </summary>
public static class Telemetry
{
    public static class LogLevel
    {
        public const int Normal = 1;
    }

    public static class LogMask
    {
        public const int CRM = 2;
    }

    public static int UserLevel { get; set; }

    public static void Event(string name, int value, Hashtable data = null)
    {
        Hashtable all = data != null ? new Hashtable(data) : new Hashtable();
        all["level"] = UserLevel;
        if (TelemetryManager.getPremiumAccountType != null)
        {
            all["account"] = TelemetryManager.getPremiumAccountType();
        }
        EB.Telemetry.Event(name, value, all);
    }

    public static void Event(string name, EB.Debug.Level level, Hashtable data)
    {
        Event(name, (int)level, data);
    }

    // Events are sent as they come, so none are left waiting.
    public static void Flush()
    {
    }
}
