using Xunit;

// The tutorial's steps as TutorialManager numbers them, each shown where it takes place and done by what its
// arrow points at.
public class TutorialTests
{
    const string Message = "TutorialUI(Clone)/Tutorial_Message/Dialogue/Dialogue_MSG";

    // A new player with the tutorial done up to the step before a tutorial race: the garage's message tapped, to the
    // race's countdown.
    static void ToTutorialRace(int done, string race)
    {
        Play.ToGarage(tutorialDone: done);
        Play.Run("tap TutorialUI(Clone)");
        Play.WaitFor(() => Program.FindActive("HudUI/Countdown/Label") != null, 30);
        Assert.Equal(race, RaceManager.Instance.RaceData.raceID);
    }

    // A new player's first step is tutorial_01: a tap on the garage's welcome starts it; in the race the launch is
    // taught with its arrow, then shifting (the gear's arrow; the shifter comes on) and the nitrous.
    [Fact]
    public void TheFirstTutorialRaceTeachesLaunchShiftAndNitrousStepByStep()
    {
        Play.ToGarage();
        Assert.Equal(1, TutorialManager.Instance.CurrentTutorialId);
        Assert.Contains("first race", Play.Label(Message));

        Play.Run("tap TutorialUI(Clone)");
        Play.WaitFor(() => Program.FindActive("HudUI/TutorialUI(Clone)") != null, 30);
        Assert.Equal("tutorial_01", RaceManager.Instance.RaceData.raceID);
        Assert.NotNull(Program.FindActive("HudUI/TutorialUI(Clone)/Perfect_RPM_Arrow"));
        Play.WaitFor(() => Play.Label("HudUI/Countdown/Label") == "ID_UI_HUD_FEEDBACK_GO", 30);
        Play.Run("tap HudUI/Launch_btn");
        Play.Run("wait 1");
        Assert.Equal(1, Profile.Instance.LastCompletedTutorialId);
        Assert.NotNull(Program.FindActive("HudUI/TutorialUI(Clone)/Gear_Arrow"));

        Play.WaitFor(() => Play.Label("HudUI/FeedbackSmall/Label") == "ID_UI_HUD_FEEDBACK_SHIFT_NOW", 30);
        Play.Run("tap HudUI/Shifter");
        Play.Run("wait 1");
        Assert.Equal(2, Profile.Instance.LastCompletedTutorialId);
        Assert.NotNull(Program.FindActive("HudUI/TutorialUI(Clone)/NOS_Arrow"));
        Play.Run("tap HudUI/NOS_btn");
        Play.Run("wait 1");
        Assert.Equal(3, Profile.Instance.LastCompletedTutorialId);
        Assert.Null(Program.FindActive("HudUI/TutorialUI(Clone)"));
    }

    // Lost, the second tutorial race is tried again: back in the garage its step is still to do.
    [Fact]
    public void ALostSecondTutorialRaceIsTriedAgain()
    {
        ToTutorialRace(4, "tutorial_02");
        Play.WaitFor(() => Program.FindActive("ResultsUI/Next_btn") != null, 30);
        Play.TapThroughStory();
        Play.Run("tap ResultsUI/Next_btn");
        Play.Run("wait 4");
        Assert.Equal(5, TutorialManager.Instance.CurrentTutorialId);
        Assert.Equal("Try again!", Play.Label(Message));
    }

    // Step 10 is the drift ladder's race with the HUD's drift tutorial: the first corner is announced; the drift button
    // let go before the way out of the corner brings the message to hold it, which goes when it is pressed again;
    // let go on the way out, the drift earns its boost and the drift tutorial ends.
    [Fact]
    public void TheDriftStepAnnouncesTheCornerAndAsksToHoldTheDriftButtonUntilTheWayOut()
    {
        ToTutorialRace(9, "e_drift_ladder_01");
        PlayerController player = RaceManager.Instance.LocalPlayerController;
        string hud = "HudUI/" + Message;
        int step = 0;
        Play.Drive(() =>
        {
            if (step == 0 && Program.FindActive(hud) != null)
            {
                Assert.Equal("A corner is coming up!", Play.Label(hud));
                step++;
            }
            else if (step == 1 && player.DriftState == PlayerController.DRIFT_STATE.ENTERING_HIGHLIGHTED_ZONE)
            {
                Play.Run("press HudUI/EBrake");
                step++;
            }
            else if (step == 2 && player.DriftTotalTurnProgress > 5f)
            {
                Play.Run("release HudUI/EBrake");
                step++;
            }
            else if (step == 3 && Program.FindActive(hud) != null)
            {
                Assert.Equal("Hold the drift button to drift through the corner.", Play.Label(hud));
                Play.Run("press HudUI/EBrake");
                Assert.Null(Program.FindActive("HudUI/TutorialUI(Clone)/Tutorial_Message"));
                step++;
            }
            else if (step == 4 && player.DriftTotalTurnProgress > 85f)
            {
                Play.Run("release HudUI/EBrake");
                step++;
            }
        });

        Assert.Equal(5, step);
        Assert.Equal(1, player.NumDriftBoost);
    }

    // From Parts on (steps 12 and 13 skipped), each garage step's arrow points at what ends it, to the first race.
    // Style, tapped on the way, can be left again.
    [Fact]
    public void TheGarageStepsWalkFromPartsThroughTheFreeUpgradeAndMapToTheFirstRace()
    {
        Play.ToGarage(tutorialDone: 10);
        Assert.Equal(11, TutorialManager.Instance.CurrentTutorialId);
        Assert.Contains("Tap Parts", Play.Label(Message));
        Play.Run("tap GarageUI/Style_btn/Background");
        Play.Run("wait 2");
        Play.Run("tap TopBarUI/BackButton/Background");
        Play.Run("wait 2");
        Assert.False(ScreenManager.Instance.IsScreenOpen("VisualUpgradeUI"));

        string[,] steps = {
            { "GarageUI/Parts_btn/Arrow", "GarageUI/Parts_btn/Background" },
            { "PerformanceUpgradeUI/FadePanels/Purchase/Free_btn/Arrow", "PerformanceUpgradeUI/FadePanels/Purchase/Free_btn" },
            { "TopBarUI/BackButton/Arrow", "TopBarUI/BackButton/Background" },
            { "GarageUI/Next_btn/Arrow", "GarageUI/Next_btn/Background" },
            { "MapUI/RaceInfo/Race_btn/Arrow", "MapUI/RaceInfo/Race_btn" } };
        for (int i = 0; i < steps.GetLength(0); i++)
        {
            Assert.NotNull(Program.FindActive(steps[i, 0]));
            Play.Run("tap " + steps[i, 1]);
            Play.Run("wait 4");
            Assert.Null(Program.FindActive(steps[i, 0]));
        }
        Assert.Equal(TutorialManager.TOTAL_TUTORIALS, Profile.Instance.LastCompletedTutorialId);
        Assert.True(TutorialManager.Instance.IsTutorialCompleted());
    }
}
