using System;
using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J13/J20: a drag race run by the master sequence from the race-loading event, to the results and back to the garage.
public class RaceTests
{
    const string Race = "e_story_01";
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    static void WaitFor(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 30 && !done(); i++)
        {
            EngineLoop.Frame();
        }
        Assert.True(done(), "timed out");
    }

    // A new guest in the garage picks the race; MapUI.LoadRace closes the screens and raises the loading event.
    void LoadRace()
    {
        Play.ToGarage();
        Assert.NotNull(Program.FindActive("GarageUI"));

        Profile.Instance.CurrentRaceId = Race;
        ScreenManager.Instance.CloseAllScreens();
        EB.Sequence.Component.Activate(null, "OnRaceTrackLoading", typeof(SequenceEvent_GameEvent));
        WaitFor(() => Program.FindActive("HudUI/Countdown/Label") != null, 10);
    }

    // The results open on their own after the pre-results stamp; the reward is granted once they have played out.
    int FinishAndCollect()
    {
        int soft = Profile.Instance.SoftCurrency;
        WaitFor(() => Program.FindActive("PreResultsUI") != null, 60);
        WaitFor(() => Program.FindActive("ResultsUI/Next_btn") != null, 15);
        Run("wait 3");
        int paid = Profile.Instance.SoftCurrency - soft;
        Run("tap ResultsUI/Next_btn");
        Run("wait 3");
        Assert.NotNull(Program.FindActive("GarageUI"));
        return paid;
    }

    [Fact]
    public void LaunchingOnGoAndShiftingOnTimeWinsAndPaysTheRaceReward()
    {
        LoadRace();
        WaitFor(() => Program.FindActive("HudUI/Countdown/Label").GetComponent<UILabel>().text == "ID_UI_HUD_FEEDBACK_GO", 10);
        Run("tap HudUI/Launch_btn");
        UILabel prompt = Program.FindActive("HudUI/FeedbackSmall/Label").GetComponent<UILabel>();
        WaitFor(() =>
        {
            if (prompt.transform.localScale.x > 0f && prompt.text == "ID_UI_HUD_FEEDBACK_SHIFT_NOW")
            {
                Run("tap HudUI/Shifter");
            }
            return RaceManager.Instance.LocalPlayerController.RaceState == PlayerController.RACE_STATE.FINISHED;
        }, 60);

        Assert.Equal(PlayerController.START_SHIFT_QUALITY.PERFECT, RaceManager.Instance.LocalPlayerController.StartShiftQuality);
        Assert.True(RaceManager.Instance.LocalPlayerCarEngine.Gear > 2);
        Assert.Equal(RaceDB.GetRaceDB(Race).softReward, FinishAndCollect());
        Assert.True(Profile.Instance.IsRaceWon(Race));
    }

    [Fact]
    public void StayingInFirstGearLosesAndPaysNothing()
    {
        LoadRace();
        Assert.Equal(0, FinishAndCollect());
        Assert.False(RaceManager.Instance.HasPlayerWon());
        Assert.False(Profile.Instance.IsRaceWon(Race));
    }
}
