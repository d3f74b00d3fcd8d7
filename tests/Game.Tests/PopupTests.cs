using System;
using EB.Sparx;
using UnityEngine;
using Xunit;

// The start-up popups in the garage one after another (waiting while the player has the store open), the
// message of the day, the flash sale, the store's sale and the Samsung reward.
public class PopupTests
{
    [Fact]
    public void StartUpPopupsShowOneAfterAnotherAndTheFlashSaleSellsACarAtItsPrice()
    {
        Play.ToGarage(true);
        Assert.Equal("WELCOME, RACER", Play.Label("MotdPopupUI/Messages/motd_item_[0]/LabelPopupTitle"));
        Assert.Null(Program.FindActive("DailyRewardUI"));
        Play.Run("tap MotdPopupUI/CloseButton");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("MotdPopupUI"));
        Play.Run("tap DailyRewardUI/ButtonOk");
        Play.Run("wait 3");
        Play.Run("tap DailyRewardUI/CollectPopup/Continue_btn");
        Play.Run("tap DailyRewardUI/ButtonOk");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("DailyRewardUI"));

        // The flash sale: the Dodge at 30% off, bought at that price (the gold refused while short and the store are
        // the car purchase's, CarsTests).
        const string Dodge = "car_attribute_dodge_challenger_srt8";
        int price = Mathf.CeilToInt(CarDB.GetCarMetaData(Dodge).hardCost * 0.7f);
        Hub.Instance.WalletManager.Credit(100, "test");
        Play.Run("wait 1");
        int gold = Profile.Instance.HardCurrency;
        string item = "FlashSaleUI/MidHolder/Draggable Panel/Grid/MyCar_CarItem[1]";
        if (Program.FindActive(item).GetComponent<ChooseCarCarItem>().CarMetaData.name != Dodge)
        {
            item = item.Replace("[1]", "[2]");
        }
        Play.Run("tap " + item);
        Assert.Equal(price.ToString(), Play.Label("FlashSaleUI/BotHolder/HardCur_btn/Amount"));
        Play.Run("tap FlashSaleUI/BotHolder/HardCur_btn");
        Play.Run("tap ConfirmationUI/ButtonOk");
        Play.Run("frames 3");
        Assert.Equal(gold - price, Profile.Instance.HardCurrency);
        Play.Run("wait 2");
        Assert.Single(CarManager.Instance.GetCars(CarDB.GetCarMetaData(Dodge).hash, CarClass.CAR_CLASS.TWO));
        Assert.Null(Program.FindActive("FlashSaleUI"));
        Assert.False(FlashSaleManager.Instance.ActiveSale.IsActive);
        Assert.NotNull(ScreenManager.Instance.GetPopup("CarPurchasedUI"));
    }

    [Fact]
    public void TheMessageOfTheDaysSalePageLeadsToTheStoreWhoseBannerShowsTheSale()
    {
        Play.ToGarage(true);
        Play.Run("wait 7");
        Play.Run("tap MotdPopupUI/Messages/motd_item_[1]/ButtonOK");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("MotdPopupUI"));
        Assert.NotNull(ScreenManager.Instance.GetPopup("StoreCurrencyUI"));

        Play.Run("tap StoreCurrencyUI/StoreBanner");
        Play.Run("wait 1");
        Assert.Equal("WEEKEND SALE", Play.Label("SaleUI/LabelPopupTitle"));
        Assert.Contains("500 x", Play.Label("SaleUI/ScrollListPanel/LabelDescription"));
        Play.Run("tap SaleUI/ButtonNo");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("SaleUI"));

        // The start-up popups wait while the store is open: the daily reward comes once it is closed, and is collected.
        Assert.Null(Program.FindActive("DailyRewardUI"));
        Play.Run("tap StoreCurrencyUI/CloseButton");
        Play.Run("wait 1");
        int soft = Profile.Instance.SoftCurrency;
        Assert.NotNull(Program.FindActive("DailyRewardUI"));
        Play.ClosePopups("FlashSaleUI");
        Assert.True(Profile.Instance.SoftCurrency > soft);
    }

    // The Samsung reward: on a desktop the garage's reward screen closes itself with nothing granted; the same
    // player on a Samsung Galaxy (DEVICE_MODEL, set for this test's run only) is shown it and granted 10 gold, 10000
    // coins and the Samsung vinyl, once.
    [Fact]
    public void TheSamsungRewardIsGrantedOnceOnASamsungPhone()
    {
        Play.EnterGarage();
        Assert.Null(Program.FindActive("SamsungRewardUI"));
        int gold = Profile.Instance.HardCurrency;
        int coins = Profile.Instance.SoftCurrency;
        CarDB.VisualUpgradeMetaData vinyl = CarDB.GetVisualUpgradeMetaData(-613453778);
        Assert.False(Profile.ItemOwned(Profile.Instance.Recipe.Name, vinyl));

        string model = Environment.GetEnvironmentVariable("DEVICE_MODEL");
        Environment.SetEnvironmentVariable("DEVICE_MODEL", "SAMSUNG-SGH-I337");
        try
        {
            Play.Reopen();
            Assert.Equal("ID_UI_GALAXY_REWARD", Play.Label("SamsungRewardUI/Description"));
            Assert.Equal(gold + 10, Profile.Instance.HardCurrency);
            Assert.Equal(coins + 10000, Profile.Instance.SoftCurrency);
            Assert.True(Profile.ItemOwned(Profile.Instance.Recipe.Name, vinyl));
            Play.Run("tap SamsungRewardUI/ButtonOk");
            Play.Run("wait 1");
            Assert.Null(Program.FindActive("SamsungRewardUI"));

            Play.Reopen();
            Assert.Null(Program.FindActive("SamsungRewardUI"));
            Assert.Equal(gold + 10, Profile.Instance.HardCurrency);
        }
        finally
        {
            Environment.SetEnvironmentVariable("DEVICE_MODEL", model);
        }
    }
}
