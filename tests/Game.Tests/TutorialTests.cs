using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J38: a new player reaching the garage is shown the tutorial; taps and the events each step waits for advance it.
public class TutorialTests
{
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    [Fact]
    public void NewPlayerIsWalkedFromTheGarageWelcomeThroughPartsUpgradeAndMapToTheFirstRace()
    {
        Play.ToGarage();

        Assert.NotNull(Program.FindActive("GarageUI"));
        Assert.Equal(1, TutorialManager.Instance.CurrentTutorialId);
        Assert.Contains("Welcome to the garage, Racer!", Program.FindActive("TutorialUI(Clone)/Tutorial_Message/Dialogue/Dialogue_MSG").GetComponent<UILabel>().text);

        Run("tap TutorialUI(Clone)");
        Run("wait 3");
        Assert.Equal(11, TutorialManager.Instance.CurrentTutorialId);
        Assert.Contains("Tap Parts", Program.FindActive("TutorialUI(Clone)/Tutorial_Message/Dialogue/Dialogue_MSG").GetComponent<UILabel>().text);
        foreach (string step in new[] { "GarageUI/Parts_btn/Background", "PerformanceUpgradeUI/FadePanels/Purchase/Free_btn",
            "TopBarUI/BackButton/Background", "GarageUI/Next_btn/Background", "MapUI/RaceInfo/Race_btn" })
        {
            Run("tap " + step);
            Run("wait 4");
        }
        Assert.Equal(TutorialManager.TOTAL_TUTORIALS, Profile.Instance.LastCompletedTutorialId);
        Assert.True(TutorialManager.Instance.IsTutorialCompleted());
    }
}
