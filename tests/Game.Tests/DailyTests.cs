using EB.Sparx;
using UnityEngine;
using Xunit;

// The daily login reward and the daily goals, from the garage.
public class DailyTests
{
    // The first day's coins are collected from the start-up popup and shown on the top bar; the same day the tray's
    // reward has nothing more to give, and a day later on the device's clock the relaunched game gives the second
    // day's reward, fuel (the coins meanwhile are what the cars won online while the player was away).
    [Fact]
    public void LoginRewardIsCollectedOnceADayAndTheNextDaysComesTheNextDay()
    {
        Play.EnterGarage();
        Assert.Equal("1,250", Play.Label("TopBarUI/UpperBar/Currency/Soft/LabelSoft"));
        int coins = Profile.Instance.SoftCurrency;

        Play.Run("tap GarageUI/TrayMenu_btn/Tray_menu/LoginReward_btn/LoginReward_icon");
        Play.Run("wait 1");
        Assert.Equal("ID_UI_CONTINUE", Play.Label("DailyRewardUI/ButtonOk/LabelBtnOk"));
        int fuel = Hub.Instance.InventoryManager.GetCount("fuel");
        Play.Run("tap DailyRewardUI/ButtonOk");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("DailyRewardUI"));
        Assert.Equal(coins, Profile.Instance.SoftCurrency);

        // The device's clock, kept with its settings, a day later.
        PlayerPrefs.SetInt("eb-time", EB.Time.Now + 86400);
        Play.Reopen("DailyRewardUI");
        coins = Profile.Instance.SoftCurrency;
        Assert.Equal(EB.Localizer.Format("ID_UI_DAILY_REWARD_TITLE", 2), Play.Label("DailyRewardUI/LabelPopupTitle"));
        Play.Run("tap DailyRewardUI/ButtonOk");
        Play.Run("wait 3");
        Assert.Equal(fuel + 1, Hub.Instance.InventoryManager.GetCount("fuel"));
        Assert.Equal(coins, Profile.Instance.SoftCurrency);
    }

    // An engine part bought on the Parts screen, then Back, and the daily goals screen from the garage.
    static void UpgradeAndOpenTheGoals()
    {
        Play.BuyEnginePart();
        Play.Run("wait 2");
        Play.Run("tap GarageUI/DailyGoal_btn/Background");
        Play.Run("wait 4");
    }

    // The goal of two performance upgrades shows its progress after the first; the second completes it, and the
    // daily goals screen shows it complete with its reward paid.
    [Fact]
    public void UpgradesShowGoalProgressThenTheCompletedGoalPaysItsReward()
    {
        Play.EnterGarage();
        int tokens = Hub.Instance.InventoryManager.GetCount("ct");

        UpgradeAndOpenTheGoals();
        Assert.Equal("ID_UI_DAILY_GOALS_PU_TITLE", Play.Label("DailyGoalUI/Goal1/GoalView/GoalTitle/Name"));
        Assert.Equal("[3AB1EA]1[-] /2", Play.Label("DailyGoalUI/Goal1/GoalView/ProgressLabel"));
        Assert.Null(Program.FindActive("DailyGoalUI/Goal1/GoalView/CompleteFlag"));
        Play.Run("tap DailyGoalUI/Next_btn");
        Play.Run("wait 1");

        Profile.Instance.AddSoftCurrency(1000);
        UpgradeAndOpenTheGoals();
        Assert.NotNull(Program.FindActive("DailyGoalUI/Goal1/GoalView/CompleteFlag"));
        Assert.Equal("[80BD00]2[-] /2", Play.Label("DailyGoalUI/Goal1/GoalView/ProgressLabel"));
        Assert.Equal(tokens + 5, Hub.Instance.InventoryManager.GetCount("ct"));
        Play.Run("tap DailyGoalUI/Next_btn");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("DailyGoalUI"));
    }
}
