using System;
using EB.Sparx;
using UnityEngine;
using Xunit;

// The premium membership from the fuel screen's banner; a car promoted from the parts screen.
public class PremiumTests
{
    // Joining from the fuel screen's banner goes to the store: unpaid it is refused; paid, the membership
    // starts and its fuel benefit fills the tank.
    [Fact]
    public void MembershipIsRefusedUnpaidAndGrantedOnceTheStorePays()
    {
        Play.EnterGarage();
        Profile.Instance.UseEnergy(Profile.Instance.Energy, "e_drag_ladder_01", false, false);
        Play.Run("tap TopBarUI/LowerBarOnlineFuel/NosData");
        Play.Run("wait 1");
        Play.Run("tap FuelInventoryUI/BannerPremiumAccount");
        Play.Run("wait 1");
        Assert.NotNull(Program.FindActive("PremiumAccountUI"));

        Play.Run("tap PremiumAccountUI/ButtonJoin");
        Play.Run("wait 1");
        Assert.False(PremiumAccountManager.Instance.IsMember());
        Assert.Equal(0, Profile.Instance.Energy);

        Server.PayNextPurchase();
        Play.Run("tap PremiumAccountUI/ButtonJoin");
        Play.Run("wait 1");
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
        Play.EnterGarage();
        Profile.Instance.AddRaceWon("e_story_09");
        CarDB.Recipe recipe = Profile.Instance.Recipe;
        CarEngineUpgrade upgrades = GameObject.Find("LOCATOR_PLAYER").GetComponentInChildren<CarEngineUpgrade>();
        foreach (CarDB.ENGINE_UPGRADE_CATEGORY category in Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)))
        {
            recipe.SetUpgrade(category, upgrades.TotalUpgrades(category) - 1);
        }
        Play.Run("tap GarageUI/Parts_btn/Background");
        Play.Run("wait 3");
        int soft = Profile.Instance.SoftCurrency;
        void Promote()
        {
            Play.Run("tap PerformanceUpgradeUI/FadePanels/Prestige_btn");
            Play.Run("wait 1");
            Play.Run("tap PrestigeUI/ButtonCancel");
            Play.Run("wait 1");
            Play.Run("tap ConfirmationUI/ButtonOk");
            Play.Run("wait 2");
        }

        Promote();
        Assert.NotNull(Program.FindActive("StoreCurrencyUI"));
        Assert.Equal(CarClass.CAR_CLASS.ONE, recipe.CarClass);
        Play.Run("tap StoreCurrencyUI/CloseButton");
        Play.Run("wait 1");

        Profile.Instance.AddSoftCurrency(20000);
        Promote();
        Assert.Equal(soft, Profile.Instance.SoftCurrency);
        Assert.Equal(CarClass.CAR_CLASS.TWO, recipe.CarClass);
        Assert.Equal("car_attribute_dodge_challenger_srt8", recipe.PrestigeCar);
        Assert.Equal(-1, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));

        // The next part bought is fitted on the prestige car, which then stands beside the car.
        Profile.Instance.AddSoftCurrency(20000);
        Play.Run("tap PerformanceUpgradeUI/FadePanels/Purchase/SoftCur_btn");
        Play.Run("tap ConfirmationPerformanceUI/ButtonOk");
        Play.Run("wait 1");
        Assert.Equal(0, recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE));
        Assert.Single(GameObject.FindGameObjectsWithTag("Prestige"));
    }
}
