using Xunit;

// Engine parts bought from the garage's Parts screen, their delivery times, delivered or paid for now.
public class UpgradeTests
{
    const CarDB.ENGINE_UPGRADE_CATEGORY Engine = CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE;

    static void BuyWithCoins()
    {
        Play.Run("tap PerformanceUpgradeUI/FadePanels/Purchase/SoftCur_btn");
        Play.Run("tap ConfirmationPerformanceUI/ButtonOk");
        Play.Run("wait 1");
    }

    // The engine's second level is refused while the coins are short. With the coins, its fourth level comes with a
    // delivery time: it is installed once the time has come, and the delivered-part panel announces it in the garage;
    // the fifth is delivered now for gold.
    [Fact]
    public void PartsAreRefusedWithoutTheCoinsAndDeliveredOnTimeOrNowForGold()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Parts_btn/Background");
        Play.Run("wait 3");
        BuyWithCoins();
        int soft = Profile.Instance.SoftCurrency;
        BuyWithCoins();
        Assert.NotNull(Program.FindActive("StoreCurrencyUI"));
        Assert.Equal(soft, Profile.Instance.SoftCurrency);
        Assert.Equal(0, Profile.Instance.Recipe.GetUpgrade(Engine));
        Play.Run("tap StoreCurrencyUI/CloseButton");
        Play.Run("wait 1");

        Profile.Instance.AddSoftCurrency(7000);
        for (int level = 1; level < 4; level++)
        {
            BuyWithCoins();
        }
        Assert.Equal(2, Profile.Instance.Recipe.GetUpgrade(Engine));
        Assert.True(Profile.Instance.Recipe._upgradeTimesList[0] > EB.Time.Now);
        Play.Run("tap DeliveryTimeUI/ButtonOk");
        Play.Run("wait 1");
        Play.Run("tap TopBarUI/BackButton/Background");
        Play.Run("wait 3590");
        Assert.Equal(2, Profile.Instance.Recipe.GetUpgrade(Engine));

        const string Item = "ItemDeliveredPanelUI/List/contents/ScrollListItem/";
        Play.WaitFor(() => Program.FindActive(Item + "LabelName") != null, 30);
        Assert.Equal(3, Profile.Instance.Recipe.GetUpgrade(Engine));
        Assert.Equal("ID_UI_PERF_UPGRADE_ENGINE", Play.Label(Item + "LabelName"));
        Assert.Equal("3", Play.Label(Item + "LabelPreviousLevel"));
        Assert.Equal("4", Play.Label(Item + "LabelLevel"));
        Play.Run("wait 5");
        Assert.Null(Program.FindActive(Item + "LabelName"));

        int hard = Profile.Instance.HardCurrency;
        Play.Run("tap GarageUI/Parts_btn/Background");
        Play.Run("wait 3");
        BuyWithCoins();
        Play.Run("tap DeliveryTimeUI/ButtonPay");
        Play.WaitFor(() => Program.FindActive("DeliveryTimeUI") == null, 30);
        Assert.Equal(hard - Tuning.Instance.GetDeliveryCost(CarClass.CAR_CLASS.ONE, 9000), Profile.Instance.HardCurrency);
        Assert.Equal(4, Profile.Instance.Recipe.GetUpgrade(Engine));
        Assert.Equal(0, Profile.Instance.Recipe._upgradeTimesList[0]);
    }

    // A part bought with hard currency raises the PI on the top bar, and the server keeps the car's new time:
    // after a relaunch the car has the same PI.
    [Fact]
    public void HardCurrencyPartRaisesThePiAndKeepsItAfterARelaunch()
    {
        Play.EnterGarage();
        int stock = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
        Play.Run("tap GarageUI/Parts_btn/Background");
        Play.Run("wait 5");
        Play.Run("tap PerformanceUpgradeUI/FadePanels/Purchase/HardCur_btn");
        Play.Run("tap ConfirmationPerformanceUI/ButtonOk");
        Play.Run("wait 1");
        int pi = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
        Assert.Equal(0, Profile.Instance.Recipe.GetUpgrade(Engine));
        Assert.True(pi > stock);
        Assert.Equal(pi.ToString(), Play.Label("TopBarUI/LowerBarOnlineFuel/LabelPerf"));

        Play.Relaunch();
        Assert.Equal(pi, CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe));
    }
}
