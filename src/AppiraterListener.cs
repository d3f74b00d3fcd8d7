/*
 * Reports each outcome of the app rating prompt (shown, rated, declined or remind later) as its
 * own telemetry event with a count of one.
 */
using EB.Sparx;
using UnityEngine;

public class AppiraterListener : EB.Sparx.AppiraterListener
{
    public void OnDisplay()
    {
        Telemetry.Event("rate_display", 1, null);
    }

    public void OnRated()
    {
        Telemetry.Event("rate_rated", 1, null);
    }

    public void OnDeclined()
    {
        Telemetry.Event("rate_declined", 1, null);
    }

    public void OnRemind()
    {
        Telemetry.Event("rate_remind", 1, null);
    }
}
