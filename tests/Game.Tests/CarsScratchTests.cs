using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class CarsScratchTests
{
    const string Dodge = "car_attribute_dodge_challenger_srt8";
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        _output.WriteLine("> " + line);
        Assert.True(Program.Run(line, _output));
        File.WriteAllText("/tmp/cars/scratch.txt", _output.ToString());
    }

    [Fact]
    public void Scratch()
    {
        EngineLoop.Reset();
        Server.Reset();
        EngineLoop.LoadLevel("boot");
        Run("wait 3");
        Run("tap LoginTosUI/Button_Accept/Background");
        Run("wait 3");
        Run("tap SplashUI/Continue_btn");
        Run("wait 1");
        Run("type LoginNameUI/Input racer");
        Run("tap LoginNameUI/Button_OK");
        Run("wait 3");
        Profile.Instance.LastCompletedTutorialId = TutorialManager.TOTAL_TUTORIALS;
        Run("tap GarageUI/Cars_btn/Background");
        Run("wait 2");
        Run("tap MyCarsUI/tierButton2");
        Run("wait 2");
        Run("tap MyCar_CarItem[1]");
        Run("wait 1");
        Run("tap CarDetailsUI/Purchase/CarTokens");
        Run("wait 1");
        Run("screen");
        Run("tap ConfirmationUI/ButtonOk");
        Run("wait 2");
        Run("screen");
        Hub.Instance.InventoryManager.AddItem("ct", 30);
        Run("wait 2");
        _output.WriteLine("tokens " + Setup.Instance.InventoryListener.NumCarTokens);
        Run("tap MyCarsUI/tierButton2");
        Run("wait 2");
        Run("tap MyCar_CarItem[1]");
        Run("wait 1");
        Run("tap CarDetailsUI/Purchase/CarTokens");
        Run("wait 1");
        Run("tap ConfirmationUI/ButtonOk");
        Run("wait 2");
        Run("screen");
        _output.WriteLine("tokens " + Setup.Instance.InventoryListener.NumCarTokens + " active " + Profile.Instance.Recipe.Name);
        Run("tap CarPurchasedUI/ButtonYes/Background");
        Run("wait 1");
        Run("back");
        Run("wait 1");
        Run("screen");
        CarManager.Instance.SaveCar(new CarManager.CarRecord { recipe = CarDB.GetRecipe(CarDB.GetCarMetaData(Dodge)) }, ok => { });
        Run("wait 1");
        Run("tap GarageUI/Cars_btn/Background");
        Run("wait 2");
        Run("tap MyCarsUI/tierButton2");
        Run("wait 2");
        Run("screen");
        Run("tap MyCar_CarItem[1]");
        Run("wait 1");
        Run("screen");
        Run("tap CarDetailsUI/Sell_btn");
        Run("wait 1");
        Run("tap ConfirmationUI/ButtonOk");
        Run("wait 4");
        Run("screen");
        _output.WriteLine("tokens " + Setup.Instance.InventoryListener.NumCarTokens + " cars " + CarManager.Instance.OwnedCars.Count + " active " + Profile.Instance.ActiveCarId);
        File.WriteAllText("/tmp/cars/scratch.txt", _output.ToString());
    }
}
