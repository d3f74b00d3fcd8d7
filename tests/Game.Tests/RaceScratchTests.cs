using System;
using System.IO;
using UnityEngine;
using Xunit;

public class RaceScratchTests
{
    [Fact]
    public void Loss()
    {
        var log = new StreamWriter("/tmp/racerun/loss.log") { AutoFlush = true };
        Console.SetOut(log);
        Console.SetError(log);
        RaceTests.Probe = () =>
        {
            var rm = RaceManager.Instance;
            if (rm == null || rm.AiCarGameObject == null || Time.frameCount % 15 != 0) return;
            var a = rm.AiCarGameObject.GetComponent<CarEngine>();
            var p = rm.LocalPlayerCarEngine;
            Console.WriteLine($"t={Time.time:0.0} P gear={p.Gear} rpm={p.RPM:0} v={p.Speed:0.0} d={rm.LocalCarController.DistanceTravelled:0} on={p.EngineOn} | A gear={a.Gear} rpm={a.RPM:0} v={a.Speed:0.0} d={rm.AiCarController.DistanceTravelled:0} on={a.EngineOn} st={rm.AiPlayerController.StartShiftQuality} ai={rm.AiPlayerController.IsAI}");
        };
        try { new RaceTests().StayingInFirstGearLosesAndPaysNothing(); }
        finally { log.Flush(); }
    }
}
