using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J05/J06 car in the garage and J11 paint / visual upgrades.
public class VisualTests
{
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    void LogIn()
    {
        EngineLoop.Reset();
        Server.Reset();
        EngineLoop.LoadLevel("boot");
        Run("wait 3");
        Run("tap LoginTosUI/Button_Accept/Background");
        Run("wait 3");
    }

    [Fact]
    public void GarageShowsTheActiveCar()
    {
        LogIn();

        CarEngine car = GameObject.Find("LOCATOR_PLAYER").GetComponentInChildren<CarEngine>();
        Assert.StartsWith(Profile.Instance.Recipe.Name, car.name);
        Assert.NotNull(car.GetComponent<CarCreator>().Composite);
    }
}
