using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J29/J30: the daily login reward popup and the daily goals, from the garage.
public class DailyTests
{
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    static string Label(string path)
    {
        return Program.FindActive(path).GetComponent<UILabel>().text;
    }

    void EnterGarageAsNewPlayer()
    {
        Play.ToGarage();
        Assert.NotNull(Program.FindActive("GarageUI"));
    }

    [Fact]
    public void LoginRewardIsCollectedOnceADayAndTheNextDaysComesTheNextDay()
    {
        EnterGarageAsNewPlayer();
        int coins = Profile.Instance.SoftCurrency;

        Run("tap GarageUI/TrayMenu_btn/Tray_menu/LoginReward_btn/LoginReward_icon");
        Run("wait 1");
        Assert.Equal(EB.Localizer.Format("ID_UI_DAILY_REWARD_TITLE", 1), Label("DailyRewardUI/LabelPopupTitle"));
        Run("tap DailyRewardUI/ButtonOk");
        Run("wait 3");
        Assert.Equal(coins + 250, Profile.Instance.SoftCurrency);
        Run("tap DailyRewardUI/CollectPopup/Continue_btn");
        Run("tap DailyRewardUI/ButtonOk");
        Run("wait 1");
        Assert.Null(Program.FindActive("DailyRewardUI"));

        // The same day there is nothing more to collect; midnight passes while the popup is open.
        Run("tap GarageUI/TrayMenu_btn/Tray_menu/LoginReward_btn/LoginReward_icon");
        Run("wait 1");
        Assert.Equal("ID_UI_CONTINUE", Label("DailyRewardUI/ButtonOk/LabelBtnOk"));
        int fuel = Hub.Instance.InventoryManager.GetCount("fuel");
        try
        {
            Server.DaysAhead = 1;
            Run("tap DailyRewardUI/ButtonOk");
            Run("wait 1");
            Assert.Null(Program.FindActive("DailyRewardUI"));
            Assert.Equal(coins + 250, Profile.Instance.SoftCurrency);

            Run("tap GarageUI/TrayMenu_btn/Tray_menu/LoginReward_btn/LoginReward_icon");
            Run("wait 1");
            Assert.Equal(EB.Localizer.Format("ID_UI_DAILY_REWARD_TITLE", 2), Label("DailyRewardUI/LabelPopupTitle"));
            Run("tap DailyRewardUI/ButtonOk");
            Run("wait 3");
            Assert.Equal(fuel + 1, Hub.Instance.InventoryManager.GetCount("fuel"));
            Assert.Equal(coins + 250, Profile.Instance.SoftCurrency);
        }
        finally
        {
            Server.DaysAhead = 0;
        }
    }

    [Fact]
    public void UpgradesReportedByTheGameShowGoalProgressThenTheCompletedGoalPaysItsReward()
    {
        EnterGarageAsNewPlayer();
        ObjectivesManager goals = ObjectivesManager.Instance;
        int tokens = Hub.Instance.InventoryManager.GetCount("ct");

        // One performance upgrade installed, reported as the upgrade screen does; the garage shows the progress.
        goals.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFORMANCE_UPGRADE, true);
        goals.Report();
        Run("wait 1");
        Program.FindActive("GoalProgressPanelUI").GetComponent<GoalProgressPanel>().ShowProgress();
        Run("wait 1");
        Assert.Equal("ID_UI_DAILY_GOALS_PU_TITLE", Label("GoalProgressPanelUI/Item0/ItemName"));
        Assert.Equal("[3AB1EA]1[-] /2", Label("GoalProgressPanelUI/Item0/ProgressLabel"));

        // The second completes the goal; the daily goals screen shows it complete and collects its reward.
        goals.LogObjectiveAction(ObjectivesManager.ObjectiveRequirementType.PERFORMANCE_UPGRADE, true);
        goals.Report();
        Run("wait 5");
        Run("tap GarageUI/DailyGoal_btn/Background");
        Run("wait 4");
        Assert.NotNull(Program.FindActive("DailyGoalUI/Goal1/GoalView/CompleteFlag"));
        Assert.Equal("[80BD00]2[-] /2", Label("DailyGoalUI/Goal1/GoalView/ProgressLabel"));
        Assert.Equal(tokens + 5, Hub.Instance.InventoryManager.GetCount("ct"));
        Run("tap DailyGoalUI/Next_btn");
        Run("wait 1");
        Assert.Null(Program.FindActive("DailyGoalUI"));
    }
}
