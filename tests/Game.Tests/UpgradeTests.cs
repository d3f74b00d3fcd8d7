using System;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class UpgradeTests
{
    static void Tap(string path)
    {
        UICamera.Tap(Program.FindActive(path));
        EngineLoop.RunFrames(3);
    }

    // A guest who has finished the tutorial, in the garage with the free car, opens the parts screen as the Parts button does.
    static CarDB.Recipe OpenPartsScreen(int engineLevel)
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Server.Reset();
        Program.Start();
        Play.Until(() => ScreenManager.Instance != null && ScreenManager.Instance.IsPopupOpen("LoginTosUI"));
        Hub.Instance.LoginManager.LoginGuest();
        Play.Until(() => CarManager.Instance.OwnedCars.Count > 0 && GameObject.Find("LOCATOR_PLAYER")?.GetComponentInChildren<CarEngineUpgrade>() != null);
        Profile.Instance.LastCompletedTutorialId = TutorialManager.TOTAL_TUTORIALS;
        CarDB.Recipe recipe = Profile.Instance.Recipe;
        recipe.SetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE, engineLevel);
        ScreenManager.Instance.OpenScreen("PerformanceUpgradeUI");
        EngineLoop.RunSeconds(3);
        return recipe;
    }

    // Level 4 of the engine (index 3) comes with a delivery time: soft currency pays for it, hard currency delivers it now.
    [Fact]
    public void SoftPurchaseIsDeliveredNowForHardCurrency()
    {
        CarDB.Recipe recipe = OpenPartsScreen(2);
        Profile.Instance.AddSoftCurrency(5000);
        int soft = Profile.Instance.SoftCurrency;
        int hard = Profile.Instance.HardCurrency;

        Tap("PerformanceUpgradeUI/FadePanels/Purchase/SoftCur_btn");
        Tap("ConfirmationPerformanceUI/ButtonOk");
        Assert.True(ScreenManager.Instance.IsPopupOpen("DeliveryTimeUI"));
        Assert.Equal(soft - 2000, Profile.Instance.SoftCurrency);
        Assert.Equal(2, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.True(recipe._upgradeTimesList[0] > EB.Time.Now);

        Tap("DeliveryTimeUI/ButtonPay/Background");
        Play.Until(() => !ScreenManager.Instance.IsPopupOpen("DeliveryTimeUI"));
        Assert.Equal(hard - 6, Profile.Instance.HardCurrency);
        Assert.Equal(3, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.Equal(0, recipe._upgradeTimesList[0]);
    }

    [Fact]
    public void PurchaseWithoutTheCurrencyIsRefused()
    {
        CarDB.Recipe recipe = OpenPartsScreen(2);
        int soft = Profile.Instance.SoftCurrency;

        Tap("PerformanceUpgradeUI/FadePanels/Purchase/SoftCur_btn");
        Tap("ConfirmationPerformanceUI/ButtonOk");

        Assert.Equal(soft, Profile.Instance.SoftCurrency);
        Assert.True(ScreenManager.Instance.IsPopupOpen("StoreCurrencyUI"));
        Assert.Equal(2, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
    }

    // A part bought with hard currency raises the PI on the top bar, and the server keeps the car's new time:
    // after a relaunch the car has the same PI.
    [Fact]
    public void HardCurrencyPartRaisesThePiAndKeepsItAfterARelaunch()
    {
        Play.ToGarage(true);
        int stock = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
        Play.ClosePopups();
        Play.Run("tap GarageUI/Parts_btn/Background");
        Play.Run("wait 5");
        Play.Run("tap PerformanceUpgradeUI/FadePanels/Purchase/HardCur_btn");
        Play.Run("tap ConfirmationPerformanceUI/ButtonOk");
        Play.Run("wait 1");
        int pi = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
        Assert.Equal(0, Profile.Instance.Recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.True(pi > stock);
        Assert.Equal(pi.ToString(), Play.Label("TopBarUI/LowerBarOnlineFuel/LabelPerf"));

        EngineLoop.Reset();
        EngineLoop.LoadLevel("boot");
        Play.Run("wait 3");
        Assert.Equal(pi, CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe));
    }

    // A part bought with soft currency that comes with a delivery time (the engine's fourth level) is installed
    // once the time has come, and the delivered-part panel announces it in the garage.
    [Fact]
    public void DeliveredPartIsInstalledAndAnnouncedInTheGarage()
    {
        Play.ToGarage(true);
        Play.ClosePopups();
        Profile.Instance.AddSoftCurrency(5000);
        Play.Run("tap GarageUI/Parts_btn/Background");
        Play.Run("wait 5");
        for (int level = 0; level < 4; level++)
        {
            Play.Run("tap PerformanceUpgradeUI/FadePanels/Purchase/SoftCur_btn");
            Play.Run("tap ConfirmationPerformanceUI/ButtonOk");
            Play.Run("wait 1");
        }
        Play.Run("tap DeliveryTimeUI/ButtonOk/Background");
        Play.Run("wait 1");
        Play.Run("tap TopBarUI/BackButton/Background");
        Play.Run("wait 3590");
        Assert.Equal(2, Profile.Instance.Recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));

        const string Item = "ItemDeliveredPanelUI/List/contents/ScrollListItem/";
        Play.Until(() => Program.FindActive(Item + "LabelName") != null);
        Assert.Equal(3, Profile.Instance.Recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.True(ScreenManager.Instance.FindScreen("ItemDeliveredPanelUI", true).GetComponent<ItemDeliveredPanelUI>().DeliveryInProgress);
        Assert.Equal("ID_UI_PERF_UPGRADE_ENGINE", Play.Label(Item + "LabelName"));
        Assert.Equal("3", Play.Label(Item + "LabelPreviousLevel"));
        Assert.Equal("4", Play.Label(Item + "LabelLevel"));
        Play.Run("wait 5");
        Assert.Null(Program.FindActive(Item + "LabelName"));
    }
}
