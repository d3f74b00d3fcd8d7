using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class ScratchDaily
{
    readonly StringWriter _output = new StringWriter();
    void Run(string line) { Assert.True(Program.Run(line, _output)); }

    [Fact]
    public void Scratch()
    {
        EngineLoop.Reset();
        Server.Reset();
        EngineLoop.LoadLevel("boot");
        Run("wait 3");
        Run("tap LoginTosUI/Button_Accept/Background");
        Run("wait 3");
        Run("tap SplashUI/Continue_btn");
        Run("wait 1");
        Run("type LoginNameUI/Input racer");
        Run("tap LoginNameUI/Button_OK");
        Run("wait 1");
        for (int i = 0; i < 3; i++)
        {
            ObjectivesManager.Instance.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.RACE_WON, true);
        }
        ObjectivesManager.Instance.Report();
        Run("wait 1");
        Run("tap GarageUI/DailyGoal_btn/Background");
        Run("wait 4");
        Run("tap DailyGoalUI/Goal1/Info_btn");
        Run("wait 1");
        Run("screen");
        Run("tap DailyGoalUI/Goal1/Info_btn");
        Run("wait 1");
        Run("screen");
        Run("tap DailyGoalUI/Next_btn");
        Run("wait 1");
        Run("screen");
        File.WriteAllText("/tmp/daily/scratch.txt", _output.ToString());
    }
}
