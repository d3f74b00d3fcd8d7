using System;
using System.IO;
using UnityEngine;
using Xunit;

public class RaceScratchTests
{
    [Fact]
    public void Map()
    {
        var log = new StreamWriter("/tmp/racerun/map.log") { AutoFlush = true };
        Console.SetOut(log);
        Console.SetError(log);
        AppDomain.CurrentDomain.FirstChanceException += (s, e) => { if (!(e.Exception is System.Reflection.TargetInvocationException)) log.WriteLine("FIRST CHANCE: " + e.Exception.GetType().Name + ": " + e.Exception.Message + "\n" + e.Exception.StackTrace); };
        var o = new StringWriter();
        EngineLoop.Reset();
        EB.Sparx.Server.Reset();
        EngineLoop.LoadLevel("boot");
        foreach (string line in "wait 3|tap LoginTosUI/Button_Accept/Background|wait 3|tap SplashUI/Continue_btn|wait 1|type LoginNameUI/Input racer|tap LoginNameUI/Button_OK|wait 1|tap GarageUI/Next_btn/Background|wait 3|tap LOCATOR_MAP/Map/e_story_01/MapIcon|wait 2|tap MapUI/RaceInfo/Race_btn|wait 8".Split('|'))
        {
            log.WriteLine("> " + line);
            Program.Run(line, o);
        }
        log.Flush();
    }
}
