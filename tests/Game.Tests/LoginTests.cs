using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J02/J04 through the Player's path: boot, the login screens, the splash and the name prompt.
public class LoginTests
{
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    // A fresh device and server: the new player is shown the terms of service.
    void BootAsNewPlayer()
    {
        Play.NewPlayer();
    }

    // Accepting the terms signs the new player in as a guest; the main scene then shows the splash.
    void AcceptTermsAndTapThroughSplash()
    {
        Assert.NotNull(Program.FindActive("LoginTosUI"));
        Run("tap LoginTosUI/Button_Accept/Background");
        Run("wait 3");
        Assert.Null(Program.FindActive("LoginTosUI"));
        Assert.True(Hub.Instance.LoginManager.LocalUser.IsGuest);
        Assert.NotNull(Program.FindActive("SplashUI"));

        Run("tap SplashUI/Continue_btn");
        Run("wait 1");
        Assert.Null(Program.FindActive("SplashUI"));
    }

    [Fact]
    public void NewPlayerAcceptsTermsPlaysAsGuestAndLandsInTheGarage()
    {
        BootAsNewPlayer();
        AcceptTermsAndTapThroughSplash();

        Run("type LoginNameUI/Input racer");
        Run("tap LoginNameUI/Button_OK");
        Run("wait 1");

        Assert.Equal("Racer", Hub.Instance.LoginManager.LocalUser.Name);
        Assert.Null(Program.FindActive("LoginNameUI"));
        Assert.NotNull(Program.FindActive("GarageUI"));
        string screen = Program.DescribeScreen();
        Assert.Contains("LabelHard  \"25\"", screen);
        Assert.Contains("LabelSoft  \"1,000\"", screen);
    }

    [Fact]
    public void EmptyNameIsRefusedWithAnError()
    {
        BootAsNewPlayer();
        AcceptTermsAndTapThroughSplash();

        Run("tap LoginNameUI/Button_OK");
        Run("wait 1");

        Assert.False(Hub.Instance.LoginManager.LocalUser.HasName);
        Assert.NotNull(Program.FindActive("LoginNameUI"));
        Assert.Contains("\"" + EB.Localizer.GetString("ID_SPARX_ERROR_NAME_INVALID") + "\"", Program.DescribeScreen());
        Assert.Null(Program.FindActive("GarageUI"));
    }
}
