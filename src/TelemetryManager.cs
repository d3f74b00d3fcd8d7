/// <summary>
/// Where telemetry reads the player's account type from, each time it is asked.
/// </summary>
public static class TelemetryManager
{
    public static System.Func<string> getPremiumAccountType;
}
