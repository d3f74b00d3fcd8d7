using System;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class PremiumTests
{
    static void Tap(string path)
    {
        UICamera.Tap(Program.FindActive(path));
        EngineLoop.RunSeconds(1);
    }

    // A guest who has finished the tutorial, in the garage with the free car.
    static void LogIn()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        Server.Reset();
        Program.Start();
        Play.Until(() => ScreenManager.Instance != null && ScreenManager.Instance.IsPopupOpen("LoginTosUI"));
        Hub.Instance.LoginManager.LoginGuest();
        Play.Until(() => CarManager.Instance.OwnedCars.Count > 0 && GameObject.Find("LOCATOR_PLAYER")?.GetComponentInChildren<CarEngineUpgrade>() != null);
        Profile.Instance.LastCompletedTutorialId = TutorialManager.TOTAL_TUTORIALS;
    }

    // Joining from the fuel screen's banner goes to the store: unpaid it is refused; paid, the membership
    // starts and its fuel benefit fills the tank.
    [Fact]
    public void MembershipIsRefusedUnpaidAndGrantedOnceTheStorePays()
    {
        LogIn();
        Profile.Instance.UseEnergy(Profile.Instance.Energy, "e_drag_ladder_01", false, false);
        ScreenManager.Instance.OpenScreen("FuelInventoryUI");
        EngineLoop.RunSeconds(1);
        Tap("FuelInventoryUI/BannerPremiumAccount");
        Assert.True(ScreenManager.Instance.IsPopupOpen("PremiumAccountUI"));

        Tap("PremiumAccountUI/ButtonJoin/Background");
        Assert.False(PremiumAccountManager.Instance.IsMember());
        Assert.Equal(0, Profile.Instance.Energy);

        Server.PayNextPurchase();
        Tap("PremiumAccountUI/ButtonJoin/Background");
        Assert.True(PremiumAccountManager.Instance.IsMember());
        Assert.Equal(Profile.Instance.EnergyMax, Profile.Instance.Energy);
        Assert.NotNull(Program.FindActive("PremiumAccountUI/ButtonOk/Background"));
        Assert.False(ScreenManager.Instance.BlockingOperationUIIsOpen);
    }

    // A fully upgraded class 1 car, with class 2 open, is promoted for soft currency through the parts screen's
    // prestige popup; without the currency the store opens instead and the car stays as it was.
    [Fact]
    public void FullyUpgradedCarIsPromotedForCurrency()
    {
        LogIn();
        Profile.Instance.AddRaceWon("e_story_09");
        CarDB.Recipe recipe = Profile.Instance.Recipe;
        CarEngineUpgrade upgrades = GameObject.Find("LOCATOR_PLAYER").GetComponentInChildren<CarEngineUpgrade>();
        foreach (CarDB.ENGINE_UPGRADE_CATEGORY category in Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)))
        {
            recipe.SetUpgrade(category, upgrades.TotalUpgrades(category) - 1);
        }
        ScreenManager.Instance.OpenScreen("PerformanceUpgradeUI");
        EngineLoop.RunSeconds(3);
        int soft = Profile.Instance.SoftCurrency;

        Tap("PerformanceUpgradeUI/FadePanels/Prestige_btn");
        Tap("PrestigeUI/ButtonCancel");
        Tap("ConfirmationUI/ButtonOk");
        Assert.True(ScreenManager.Instance.IsPopupOpen("StoreCurrencyUI"));
        Assert.Equal(CarClass.CAR_CLASS.ONE, recipe.CarClass);
        ScreenManager.Instance.ClosePopup("StoreCurrencyUI");
        EngineLoop.RunSeconds(1);

        Profile.Instance.AddSoftCurrency(20000);
        Tap("PerformanceUpgradeUI/FadePanels/Prestige_btn");
        Tap("PrestigeUI/ButtonCancel");
        Tap("ConfirmationUI/ButtonOk");
        EngineLoop.RunSeconds(2);
        Assert.Equal(soft, Profile.Instance.SoftCurrency);
        Assert.Equal(CarClass.CAR_CLASS.TWO, recipe.CarClass);
        Assert.Equal("car_attribute_dodge_challenger_srt8", recipe.PrestigeCar);
        Assert.Equal(-1, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
    }
}
