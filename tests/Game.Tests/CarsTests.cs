using EB.Sparx;
using UnityEngine;
using Xunit;

// Through the Player's path: the garage's Cars button, the class tabs, a car's tile, its details screen.
public class CarsTests
{
    const string Dodge = "car_attribute_dodge_challenger_srt8";

    // Garage -> MyCarsUI, class two -> the Dodge's tile -> CarDetailsUI.
    static void OpenDodgeDetails()
    {
        Play.Run("tap GarageUI/Cars_btn/Background");
        Play.Run("wait 2");
        Play.Run("tap MyCarsUI/tierButton2");
        Play.Run("wait 2");
        Play.Run("tap MyCar_CarItem[1]");
        Play.Run("wait 1");
        Assert.Equal(Dodge, ScreenManager.Instance.GetScreen("CarDetailsUI").GetComponent<CarDetailsUI>().GetCarViewed());
    }

    // The details screen's price button, then OK.
    static void Buy(string price)
    {
        Play.Run("tap CarDetailsUI/Purchase/" + price);
        Play.Run("wait 1");
        Play.Run("tap ConfirmationUI/ButtonOk");
        Play.Run("wait 2");
    }

    // The bought car is the player's and the active one; the details screen has closed on CarPurchasedUI.
    static void AssertBought()
    {
        Assert.Single(CarManager.Instance.GetCars(CarDB.GetCarMetaData(Dodge).hash, CarClass.CAR_CLASS.TWO));
        Assert.Equal(CarDB.GetCarMetaData(Dodge).hash, Profile.Instance.ActiveRecipeHash);
        Assert.NotNull(Program.FindActive("CarPurchasedUI"));
        Assert.Null(Program.FindActive("MyCarsUI"));
        Assert.Null(Program.FindActive("CarDetailsUI"));
    }

    // Owned cars are listed in their class, a prize-box car with no coin or gold price (the Honda) too, and a class with
    // no car is padded with a row of tiles; the Dodge picked from its details screen becomes the active car in the
    // garage and on the top bar.
    [Fact]
    public void OwnedCarsAreListedAndThePickedOneBecomesTheActiveCar()
    {
        const string Honda = "car_attribute_honda_civic_euro2012";
        Play.EnterGarage();
        CarManager.Instance.SaveCar(new CarManager.CarRecord { recipe = CarDB.GetRecipe(Honda) }, ok => { });
        CarManager.Instance.SaveCar(new CarManager.CarRecord { recipe = CarDB.GetRecipe(CarDB.GetCarMetaData(Dodge)) }, ok => { });
        Play.Run("wait 1");

        Play.Run("tap GarageUI/Cars_btn/Background");
        Play.Run("wait 2");
        Play.Run("tap MyCarsUI/tierButton1");
        Play.Run("wait 2");
        bool listed = false;
        foreach (Transform item in Program.FindActive("MyCarsUI/Draggable Panel/MyCarsClassItem(Clone)/Grid").transform)
        {
            listed |= item.Find("Label").GetComponent<UILabel>().text == CarDB.GetCarMetaData(Honda).friendlyName;
        }
        Assert.True(listed);
        // A class with no car yet shows a full row of "Coming soon" tiles.
        Play.Run("tap MyCarsUI/tierButton3");
        Play.Run("wait 2");
        Assert.Equal("ID_UI_MYCAR_PADDED_ITEM", Play.Label("MyCarsUI/Draggable Panel/MyCarsClassItem(Clone)/Grid/MyCar_CarItem[4]/Label"));
        Play.Run("tap TopBarUI/BackButton/Background");
        Play.Run("wait 2");

        OpenDodgeDetails();
        Play.Run("tap CarDetailsUI/Select_btn");
        Play.Run("wait 1");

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
        Play.EnterGarage();
        int gold = Profile.Instance.HardCurrency;
        Assert.True(gold < CarDB.GetCarMetaData(Dodge).hardCost);
        OpenDodgeDetails();

        Buy("Hard");
        Assert.NotNull(Program.FindActive("StoreCurrencyUI"));
        Assert.Empty(CarManager.Instance.GetCars(CarDB.GetCarMetaData(Dodge).hash, CarClass.CAR_CLASS.TWO));
        Assert.Equal(gold, Profile.Instance.HardCurrency);
        Play.Run("tap StoreCurrencyUI/CloseButton");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("StoreCurrencyUI"));

        Hub.Instance.WalletManager.Credit(100, "test");
        Play.Run("wait 1");
        Buy("Hard");
        AssertBought();
        Assert.Equal(gold + 100 - CarDB.GetCarMetaData(Dodge).hardCost, Profile.Instance.HardCurrency);
    }

    // The car tokens the server prices the Dodge at (as earned from goals and boxes) buy it on its details screen.
    [Fact]
    public void BuyingACarWithCarTokensSpendsThem()
    {
        Play.EnterGarage();
        Hub.Instance.InventoryManager.AddItem("ct", 25);
        OpenDodgeDetails();
        Assert.Equal("25", Play.Label("CarDetailsUI/Purchase/CarTokens/LabelTokenCost"));

        Buy("CarTokens");
        AssertBought();
        Assert.Equal(0, Hub.Instance.InventoryManager.GetCount("ct"));
    }
}
