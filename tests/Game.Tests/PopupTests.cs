using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J32-J35: the start-up popups in the garage one after another, the message of the day, the flash sale and the store's sale.
public class PopupTests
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

    // A new guest in the garage who has finished the tutorial, so the start-up popups may show.
    void LogInToGarage()
    {
        Play.ToGarage();
        Profile.Instance.LastCompletedTutorialId = TutorialManager.TOTAL_TUTORIALS;
        Run("wait 1");
    }

    [Fact]
    public void StartUpPopupsShowOneAfterAnotherAndTheFlashSaleSellsACarAtItsPrice()
    {
        LogInToGarage();
        Assert.Equal("WELCOME, RACER", Label("MotdPopupUI/Messages/motd_item_[0]/LabelPopupTitle"));
        Assert.Null(Program.FindActive("DailyRewardUI"));
        Run("tap MotdPopupUI/CloseButton/Background");
        Run("wait 1");
        Assert.Null(Program.FindActive("MotdPopupUI"));
        Run("tap DailyRewardUI/ButtonOk");
        Run("wait 3");
        Run("tap DailyRewardUI/CollectPopup/Continue_btn");
        Run("tap DailyRewardUI/ButtonOk");
        Run("wait 1");
        Assert.Null(Program.FindActive("DailyRewardUI"));

        // The flash sale: the Dodge at 30% off, refused while the gold is short, then bought at that price.
        const string Dodge = "car_attribute_dodge_challenger_srt8";
        int price = Mathf.CeilToInt(CarDB.GetCarMetaData(Dodge).hardCost * 0.7f);
        int gold = Profile.Instance.HardCurrency;
        Assert.True(gold < price);
        string item = "FlashSaleUI/MidHolder/Draggable Panel/Grid/MyCar_CarItem[1]";
        if (Program.FindActive(item).GetComponent<ChooseCarCarItem>().CarMetaData.name != Dodge)
        {
            item = item.Replace("[1]", "[2]");
        }
        Run("tap " + item);
        Assert.Equal(price.ToString(), Label("FlashSaleUI/BotHolder/HardCur_btn/Amount"));
        Run("tap FlashSaleUI/BotHolder/HardCur_btn");
        Run("tap ConfirmationUI/ButtonOk");
        Run("wait 1");
        Assert.NotNull(ScreenManager.Instance.GetPopup("StoreCurrencyUI"));
        Assert.Equal(gold, Profile.Instance.HardCurrency);
        Run("tap StoreCurrencyUI/CloseButton");

        Hub.Instance.WalletManager.Credit(100, "test");
        Run("wait 1");
        Run("tap FlashSaleUI/BotHolder/HardCur_btn");
        Run("tap ConfirmationUI/ButtonOk");
        Run("frames 3");
        Assert.Equal(gold + 100 - price, Profile.Instance.HardCurrency);
        Run("wait 2");
        Assert.Single(CarManager.Instance.GetCars(CarDB.GetCarMetaData(Dodge).hash, CarClass.CAR_CLASS.TWO));
        Assert.Null(Program.FindActive("FlashSaleUI"));
        Assert.False(FlashSaleManager.Instance.ActiveSale.IsActive);
        Assert.NotNull(ScreenManager.Instance.GetPopup("CarPurchasedUI"));
    }

    [Fact]
    public void TheMessageOfTheDaysSalePageLeadsToTheStoreWhoseBannerShowsTheSale()
    {
        LogInToGarage();
        Run("wait 7");
        Run("tap MotdPopupUI/Messages/motd_item_[1]/ButtonOK/Background");
        Run("wait 1");
        Assert.Null(Program.FindActive("MotdPopupUI"));
        Assert.NotNull(ScreenManager.Instance.GetPopup("StoreCurrencyUI"));

        Run("tap StoreCurrencyUI/StoreBanner");
        Run("wait 1");
        Assert.Equal("WEEKEND SALE", Label("SaleUI/LabelPopupTitle"));
        Assert.Contains("500 x", Label("SaleUI/ScrollListPanel/LabelDescription"));
        Run("tap SaleUI/ButtonNo/Background");
        Run("wait 1");
        Assert.Null(Program.FindActive("SaleUI"));
    }

    // The garage's sale banner opens the sale popup when tapped.
    [Fact]
    public void TheGaragesSaleBannerOpensTheSalePopup()
    {
        LogInToGarage();
        Run("tap GarageUI/Banners/BannerSale");
        Run("wait 1");
        Assert.Equal("WEEKEND SALE", Label("SaleUI/LabelPopupTitle"));
    }
}
