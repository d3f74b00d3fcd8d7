using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J06/J07 through the Player's path: the garage's Cars button, the class tabs, a car's tile, its details screen.
public class CarsTests
{
    const string Dodge = "car_attribute_dodge_challenger_srt8";

    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    // A new guest who has finished the tutorial (so every class tab is open), in the garage.
    void LogInToGarage()
    {
        Play.ToGarage();
        Profile.Instance.LastCompletedTutorialId = TutorialManager.TOTAL_TUTORIALS;
    }

    // Garage -> MyCarsUI, class two -> the Dodge's tile -> CarDetailsUI.
    void OpenDodgeDetails()
    {
        Run("tap GarageUI/Cars_btn/Background");
        Run("wait 2");
        Run("tap MyCarsUI/tierButton2");
        Run("wait 2");
        Run("tap MyCar_CarItem[1]");
        Run("wait 1");
        Assert.Equal(Dodge, ScreenManager.Instance.GetScreen("CarDetailsUI").GetComponent<CarDetailsUI>().GetCarViewed());
    }

    void BuyWithGold()
    {
        Run("tap CarDetailsUI/Purchase/Hard");
        Run("wait 1");
        Run("tap ConfirmationUI/ButtonOk");
        Run("wait 2");
    }

    [Fact]
    public void PickingAnotherOwnedCarMakesItTheActiveCar()
    {
        LogInToGarage();
        CarManager.Instance.SaveCar(new CarManager.CarRecord { recipe = CarDB.GetRecipe(CarDB.GetCarMetaData(Dodge)) }, ok => { });
        Run("wait 1");
        Assert.NotEqual(CarDB.GetCarMetaData(Dodge).hash, Profile.Instance.ActiveRecipeHash);

        OpenDodgeDetails();
        Run("tap CarDetailsUI/Select_btn");
        Run("wait 1");

        Assert.Equal(CarDB.GetCarMetaData(Dodge).hash, Profile.Instance.ActiveRecipeHash);
        Assert.Equal(CarManager.Instance.GetCars(CarDB.GetCarMetaData(Dodge).hash, CarClass.CAR_CLASS.TWO)[0].carId, Profile.Instance.ActiveCarId);
        Assert.Null(Program.FindActive("MyCarsUI"));
        Assert.Null(Program.FindActive("CarDetailsUI"));
        Assert.NotNull(Program.FindActive("LOCATOR_PLAYER/" + Dodge + "(Clone)"));
        Assert.Equal(CarDB.GetCarMetaData(Dodge).friendlyName, Play.Label("TopBarUI/LabelCarName"));
        Assert.Equal("2", Play.Label("TopBarUI/LowerBarOnlineFuel/LabelClass"));
        Assert.Equal(CarStatsDisplayHelper.Instance.GetStockPI(Dodge).ToString(), Play.Label("TopBarUI/LowerBarOnlineFuel/LabelPerf"));
    }

    [Fact]
    public void BuyingACarIsRefusedWithoutGoldAndGrantedWithIt()
    {
        LogInToGarage();
        int gold = Profile.Instance.HardCurrency;
        Assert.True(gold < CarDB.GetCarMetaData(Dodge).hardCost);
        OpenDodgeDetails();

        BuyWithGold();
        Assert.NotNull(ScreenManager.Instance.GetPopup("StoreCurrencyUI"));
        Assert.Empty(CarManager.Instance.GetCars(CarDB.GetCarMetaData(Dodge).hash, CarClass.CAR_CLASS.TWO));
        Assert.Equal(gold, Profile.Instance.HardCurrency);
        Run("tap StoreCurrencyUI/CloseButton");
        Run("wait 1");
        Assert.Null(ScreenManager.Instance.GetPopup("StoreCurrencyUI"));

        Hub.Instance.WalletManager.Credit(100, "test");
        Run("wait 1");
        BuyWithGold();

        Assert.Single(CarManager.Instance.GetCars(CarDB.GetCarMetaData(Dodge).hash, CarClass.CAR_CLASS.TWO));
        Assert.Equal(CarDB.GetCarMetaData(Dodge).hash, Profile.Instance.ActiveRecipeHash);
        Assert.Equal(gold + 100 - CarDB.GetCarMetaData(Dodge).hardCost, Profile.Instance.HardCurrency);
        Assert.NotNull(ScreenManager.Instance.GetPopup("CarPurchasedUI"));
        Assert.Null(Program.FindActive("MyCarsUI"));
        Assert.Null(Program.FindActive("CarDetailsUI"));
    }

    // A car with no coin or gold price that comes out of prize boxes (the Honda) is listed once owned.
    [Fact]
    public void AnOwnedPrizeBoxCarIsListedInItsClass()
    {
        const string Honda = "car_attribute_honda_civic_euro2012";
        LogInToGarage();
        CarManager.Instance.SaveCar(new CarManager.CarRecord { recipe = CarDB.GetRecipe(Honda) }, ok => { });
        Run("wait 1");

        Run("tap GarageUI/Cars_btn/Background");
        Run("wait 2");
        Run("tap MyCarsUI/tierButton1");
        Run("wait 2");
        bool listed = false;
        foreach (Transform item in Program.FindActive("MyCarsUI/Draggable Panel/MyCarsClassItem(Clone)/Grid").transform)
        {
            listed |= item.Find("Label").GetComponent<UILabel>().text == CarDB.GetCarMetaData(Honda).friendlyName;
        }
        Assert.True(listed);
    }
}
