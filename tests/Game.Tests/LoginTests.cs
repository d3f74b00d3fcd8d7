using EB.Sparx;
using UnityEngine;
using Xunit;

// Through the Player's path: boot, the login screens, the splash, the name prompt and the garage.
public class LoginTests
{
    // Accepting the terms signs the new player in as a guest; the main scene then shows the splash.
    static void AcceptTermsAndTapThroughSplash()
    {
        Play.NewPlayer();
        Assert.NotNull(Program.FindActive("LoginTosUI"));
        Play.Run("tap LoginTosUI/Button_Accept");
        Play.Run("wait 3");
        Assert.Null(Program.FindActive("LoginTosUI"));
        Assert.True(Hub.Instance.LoginManager.LocalUser.IsGuest);
        Assert.NotNull(Program.FindActive("SplashUI"));

        Play.Run("tap SplashUI/Continue_btn");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("SplashUI"));
    }

    // The garage shows the player's car, and the top bar its name and the new player's currencies.
    [Fact]
    public void NewPlayerAcceptsTermsPlaysAsGuestAndLandsInTheGarage()
    {
        AcceptTermsAndTapThroughSplash();

        Play.Run("type LoginNameUI/Input racer");
        Play.Run("tap LoginNameUI/Button_OK");
        Play.Run("wait 1");

        Assert.Equal("Racer", Hub.Instance.LoginManager.LocalUser.Name);
        Assert.Null(Program.FindActive("LoginNameUI"));
        Assert.NotNull(Program.FindActive("GarageUI/Next_btn/Background"));
        CarDB.Recipe recipe = Profile.Instance.Recipe;
        GameObject car = GameObject.Find("LOCATOR_PLAYER").GetComponentInChildren<CarEngine>().gameObject;
        Assert.Equal(recipe.Name + "(Clone)", car.name);
        Assert.NotNull(car.GetComponent<CarCreator>().Composite);
        Assert.Equal(CarDB.GetCarMetaData(recipe.hash).friendlyName, Play.Label("TopBarUI/LabelCarName"));
        Assert.Equal("25", Play.Label("TopBarUI/UpperBar/Currency/Hard/LabelHard"));
        Assert.Equal("1,000", Play.Label("TopBarUI/UpperBar/Currency/Soft/LabelSoft"));
    }

    [Fact]
    public void EmptyNameIsRefusedWithAnError()
    {
        AcceptTermsAndTapThroughSplash();

        Play.Run("tap LoginNameUI/Button_OK");
        Play.Run("wait 1");

        Assert.False(Hub.Instance.LoginManager.LocalUser.HasName);
        Assert.NotNull(Program.FindActive("LoginNameUI"));
        Assert.Contains("\"" + EB.Localizer.GetString("ID_SPARX_ERROR_NAME_INVALID") + "\"", Program.DescribeScreen());
        Assert.Null(Program.FindActive("GarageUI"));
    }
}
