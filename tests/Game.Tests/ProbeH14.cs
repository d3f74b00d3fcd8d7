using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
public class ProbeH14
{
    readonly ITestOutputHelper _out;
    public ProbeH14(ITestOutputHelper o) { _out = o; }
    static object F(object o, string n) => o.GetType().GetField(n, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);

    // Reads /work/scripts/h14/probe.in: Player commands, with DRIVE-mode lines: "DRIVE drift" / "DRIVE nodrift".
    [Fact]
    public void Probe()
    {
        EngineLoop.Reset(); PlayerPrefs.DeleteAll(); EB.Sparx.Server.Reset(); Program.Start();
        var outp = new List<string>();
        foreach (string line in System.IO.File.ReadAllLines("/work/scripts/h14/probe.in"))
        {
            if (line.StartsWith("SETWON "))
            {
                foreach (var r in line.Substring(7).Split(' ')) Profile.Instance.AddRaceWon(r);
                continue;
            }
            if (!line.StartsWith("DRIVE")) { outp.Add(line); if (line.Length > 0 && !line.StartsWith("#") && line != "quit") Play.Run(line); continue; }
            bool drift = line.Contains(" drift");
            int pending = 0; bool launched = false; bool lastShown = false; bool pressed = false;
            for (int f = 0; f < 6000; f++)
            {
                EngineLoop.Frame(); pending++;
                var cd = Program.FindActive("HudUI/Countdown/Label");
                var p = Program.FindActive("HudUI/FeedbackSmall/Label");
                var hudGo = Program.FindActive("HudUI");
                GameHud hud = hudGo != null ? hudGo.GetComponent<GameHud>() : null;
                bool shown = p != null && p.transform.localScale.x > 0f && p.GetComponent<UILabel>().text == "ID_UI_HUD_FEEDBACK_SHIFT_NOW";
                string tap = null;
                if (!launched && cd != null && cd.GetComponent<UILabel>().text == "ID_UI_HUD_FEEDBACK_GO") { launched = true; tap = "tap HudUI/Launch_btn"; }
                else if (shown && !lastShown) tap = "tap HudUI/Shifter";
                else if (drift && hud != null && !pressed && (bool)F(hud, "_approachingDrift") && (float)F(hud, "_currentDriftApproachPercent") > 93f) { tap = "press HudUI/EBrake"; pressed = true; }
                else if (drift && hud != null && pressed && (bool)F(hud, "_inDriftExitPerfectZone")) { tap = "release HudUI/EBrake"; pressed = false; }
                lastShown = shown;
                if (tap != null) { outp.Add("frames " + pending); pending = 0; outp.Add(tap); Play.Run(tap); _out.WriteLine(f + ": " + tap); }
                var pc = RaceManager.Instance.LocalPlayerController;
                if (launched && pc.RaceState == PlayerController.RACE_STATE.FINISHED) { outp.Add("frames " + pending); break; }
            }
            var lp = RaceManager.Instance.LocalPlayerController; var ai = RaceManager.Instance.AiPlayerController;
            _out.WriteLine("finish " + lp.FinishTime + " ai " + (ai != null ? ai.FinishTime : -1) + " won " + RaceManager.Instance.HasPlayerWon() + " boosts " + lp.NumDriftBoost + " perfect " + lp.NumDriftPerfect + " early " + lp.NumDriftEarly + " bonuses " + string.Join(",", lp.DriftBonuses.ToArray()));
        }
        System.IO.File.WriteAllLines("/work/scripts/h14/probe.out.txt", outp);
    }
}
