using EB.Sparx;
using UnityEngine;
using Xunit;

public class StoreTests
{
    // Boots and signs in as a guest, as the login screens' guest choice does.
    static void LogIn()
    {
        EngineLoop.Reset();
        Server.Reset();
        Program.Start();
        for (int i = 0; i < 600 && !ScreenManager.Instance.IsPopupOpen("LoginTosUI"); i++)
        {
            EngineLoop.Frame();
        }
        Hub.Instance.LoginManager.LoginGuest();
        EngineLoop.RunSeconds(5);
        Assert.Equal(LoginState.Finished, Hub.Instance.LoginManager.LoginState);
    }

    static void Tap(GameObject root, string name)
    {
        UICamera.Tap(EB.Util.GetObjectExactMatch(root, name));
        EngineLoop.RunSeconds(1);
    }

    static void TapOk(string popup)
    {
        Tap(ScreenManager.Instance.GetPopup(popup), "ButtonOk");
    }

    [Fact]
    public void CurrencyPackIsRefusedUnpaidAndCreditedOnceTheStorePays()
    {
        LogIn();
        int hard = Profile.Instance.HardCurrency;
        GameObject store = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
        EngineLoop.RunSeconds(1);
        const string pack = "[1] CurrencyOffer - 110 for '$4.99'";

        Tap(store, pack);
        Assert.True(ScreenManager.Instance.IsPopupOpen("ErrorUI"));
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Tap(ScreenManager.Instance.GetPopup("ErrorUI"), "Background");

        Server.PayNextPurchase();
        Tap(store, pack);
        Assert.Equal(hard + 110, Profile.Instance.HardCurrency);
        Assert.Equal((hard + 110).ToString(), EB.Util.GetObjectExactMatch(store, "LabelCoinsHard").GetComponent<UILabel>().text);
        Assert.True(ScreenManager.Instance.IsPopupOpen("PurchaseConfirmUI"));
        Assert.False(ScreenManager.Instance.BlockingOperationUIIsOpen);
    }

    [Fact]
    public void FuelRefillIsBoughtWithCurrencyAndFillsTheTank()
    {
        LogIn();
        Profile.Instance.UseEnergy(Profile.Instance.Energy, "e_drag_ladder_01", false, false);
        int hard = Profile.Instance.HardCurrency;
        GameObject fuel = ScreenManager.Instance.OpenScreen("FuelInventoryUI");
        EngineLoop.RunSeconds(1);
        InventoryManager inventory = Hub.Instance.InventoryManager;

        Tap(EB.Util.GetObjectExactMatch(fuel, "Refill3"), "HardCur_btn");
        TapOk("ConfirmationUI");
        Assert.True(ScreenManager.Instance.IsPopupOpen("StoreCurrencyUI"));
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Assert.Equal(0, inventory.GetCount("fuel"));
        Tap(ScreenManager.Instance.GetPopup("StoreCurrencyUI"), "CloseButton");

        Tap(EB.Util.GetObjectExactMatch(fuel, "Refill1"), "HardCur_btn");
        TapOk("ConfirmationUI");
        Assert.Equal(hard - 5, Profile.Instance.HardCurrency);
        Assert.Equal(1, inventory.GetCount("fuel"));
        Assert.Equal(0, Profile.Instance.Energy);

        Tap(fuel, "Fuel");
        Assert.Equal(Profile.Instance.EnergyMax, Profile.Instance.Energy);
        Assert.Equal(0, inventory.GetCount("fuel"));
    }
}
