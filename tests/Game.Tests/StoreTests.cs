using EB.Sparx;
using Xunit;

// The store from the top bar's add button, the fuel screen from the top bar's fuel gauge, the garage's
// offer tab.
public class StoreTests
{
    [Fact]
    public void CurrencyPackIsRefusedUnpaidAndCreditedOnceTheStorePays()
    {
        Play.EnterGarage();
        int hard = Profile.Instance.HardCurrency;
        Play.Run("tap TopBarUI/AddButton/Background");
        Play.Run("wait 1");
        const string Pack = "tap StoreCurrencyUI/Grid/[1] CurrencyOffer - 110 for '$4.99'";

        Play.Run(Pack);
        Play.Run("wait 1");
        Assert.NotNull(Program.FindActive("ErrorUI"));
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Play.Run("tap ErrorUI/ButtonOk");
        Play.Run("wait 1");

        Server.PayNextPurchase();
        Play.Run(Pack);
        Play.Run("wait 1");
        Assert.Equal(hard + 110, Profile.Instance.HardCurrency);
        Assert.Equal((hard + 110).ToString(), Play.Label("StoreCurrencyUI/LabelCoinsHard"));
        Assert.NotNull(Program.FindActive("PurchaseConfirmUI"));
        Assert.False(ScreenManager.Instance.BlockingOperationUIIsOpen);
    }

    // With the tank empty (as after a day's races), a refill too dear for the wallet sends the player to the store;
    // one the wallet holds is paid and kept, and using it fills the tank.
    [Fact]
    public void FuelRefillIsBoughtWithCurrencyAndFillsTheTank()
    {
        Play.EnterGarage();
        Profile.Instance.UseEnergy(Profile.Instance.Energy, "e_drag_ladder_01", false, false);
        int hard = Profile.Instance.HardCurrency;
        InventoryManager inventory = Hub.Instance.InventoryManager;
        Play.Run("tap TopBarUI/LowerBarOnlineFuel/NosData");
        Play.Run("wait 1");

        Play.Run("tap FuelInventoryUI/RefillContainer/Refill3/HardCur_btn");
        Play.Run("wait 1");
        Play.Run("tap ConfirmationUI/ButtonOk");
        Play.Run("wait 1");
        Assert.NotNull(Program.FindActive("StoreCurrencyUI"));
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Assert.Equal(0, inventory.GetCount("fuel"));
        Play.Run("tap StoreCurrencyUI/CloseButton");
        Play.Run("wait 1");

        Play.Run("tap FuelInventoryUI/RefillContainer/Refill1/HardCur_btn");
        Play.Run("wait 1");
        Play.Run("tap ConfirmationUI/ButtonOk");
        Play.Run("wait 1");
        Assert.Equal(hard - 5, Profile.Instance.HardCurrency);
        Assert.Equal(1, inventory.GetCount("fuel"));
        Assert.Equal(0, Profile.Instance.Energy);

        Play.Run("tap FuelInventoryUI/InventoryDropDown/InventoryPvE/Fuel");
        Play.Run("wait 1");
        Assert.Equal(Profile.Instance.EnergyMax, Profile.Instance.Energy);
        Assert.Equal(0, inventory.GetCount("fuel"));
    }

    // The garage's trial tab asks the server for an offer; the server has none to give: the wait ends on the garage
    // with nothing granted.
    [Fact]
    public void AnOfferRefusedGrantsNothing()
    {
        Play.EnterGarage();
        int hard = Profile.Instance.HardCurrency;
        int soft = Profile.Instance.SoftCurrency;
        Play.Run("tap GarageUI/TrialPay_btn/Content");
        Assert.True(ScreenManager.Instance.BlockingOperationUIIsOpen);
        Play.Run("wait 1");
        Assert.False(ScreenManager.Instance.BlockingOperationUIIsOpen);
        Assert.Null(Program.FindActive("ErrorUI"));
        Assert.True(ScreenManager.Instance.IsScreenOpen("GarageUI"));
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Assert.Equal(soft, Profile.Instance.SoftCurrency);
    }

    // The tank fills again on the device's clock, which carries on across launches: a unit used and its time waited,
    // the relaunched game's top bar shows the tank full.
    [Fact]
    public void TheTankFilledWhileWaitingIsFullAfterARelaunch()
    {
        Play.EnterGarage();
        Profile.Instance.UseEnergy(1, "e_drag_ladder_01", false, false);
        Play.Run("wait 1");
        const string Last = "TopBarUI/LowerBarOnlineFuel/NosData/BottleIndicators/NosItem6";
        Assert.Equal("TopBar_Nos_Bar_Back", Program.FindActive(Last).GetComponent<UISprite>().spriteName);

        Play.Run("wait " + Tuning.Instance.EnergyRegenTime);
        Play.Reopen();
        Assert.Equal("TopBar_Nos_Bar_Fill", Program.FindActive(Last).GetComponent<UISprite>().spriteName);
    }
}
