using System.Collections;
using System.Reflection;
using EB.Sparx;
using UnityEngine;
using Xunit;

// The options screen from the garage, logging out, a lost session, a new version, the quit question
// and the level-up popup.
public class OptionsTests
{
    static void OpenOptions()
    {
        Play.Run("tap GarageUI/Options_btn/Background");
        Play.Run("wait 2");
        Assert.NotNull(Program.FindActive("OptionsUI"));
    }

    [Fact]
    public void UnitsAndMusicChangedInOptionsAreKeptWhenTheyOpenAgain()
    {
        Play.EnterGarage();
        OpenOptions();
        bool imperial = EB.Options.UseImperial;

        Play.Run("tap OptionsUI/TopBox/ButtonUnits");
        Play.Run("drag OptionsUI/TopBox/MusicSlider 0.8 0");
        Play.Run("tap TopBarUI/BackButton/Background");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("OptionsUI"));

        OpenOptions();
        Assert.Equal(!imperial, EB.Options.UseImperial);
        Assert.Equal(0f, AudioControl.MusicLevel);
        Assert.Equal(0f, Program.FindActive("OptionsUI/TopBox/MusicSlider").GetComponent<UISlider>().sliderValue);
        Assert.NotNull(Program.FindActive("OptionsUI/TopBox/MusicSlider/NoSoundIcon"));
        string locator = imperial ? "LocatorMetric" : "LocatorImperial";
        Assert.Equal(Program.FindActive("OptionsUI/TopBox/ButtonUnits/" + locator).transform.localPosition,
            Program.FindActive("OptionsUI/TopBox/ButtonUnits/ToggleIcon").transform.localPosition);

        // The language list opens from here and closes again on the language already in use.
        Play.Run("tap OptionsUI/TopBox/ButtonLanguage");
        Play.Run("tap SelectLanguageUI/Continue_btn");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("SelectLanguageUI"));
        Assert.NotNull(Program.FindActive("OptionsUI"));
        PlayerPrefs.DeleteAll();
    }

    [Fact]
    public void LoggingOutFromOptionsReturnsToTheLoginFlow()
    {
        Play.EnterGarage();
        OpenOptions();
        Play.Run("tap OptionsUI/ButtonCreate");
        Play.Run("type LoginCreateUI/Slider/Input_Email racer@example.com");
        Play.Run("type LoginCreateUI/Slider/Input_Password secret12");
        Play.Run("type LoginCreateUI/Slider/Input_PasswordRepeat secret12");
        Play.Run("tap LoginCreateUI/ButtonLogin/Background");
        Play.Run("wait 5");
        Play.ClosePopups();
        OpenOptions();
        Assert.Equal("racer@example.com", Play.Label("OptionsUI/PrivetorId"));

        Play.Run("tap OptionsUI/AccountButtons/ButtonLogout");
        Play.Run("wait 1");
        Assert.Equal(LoginState.OUT, Hub.Instance.LoginManager.LoginState);
        Assert.NotNull(Program.FindActive("OptionsUI/AccountButtons/ButtonLogin"));
        Assert.Null(Program.FindActive("OptionsUI/AccountButtons/ButtonLogout"));

        // Leaving the options signed out logs in again as a guest and asks the new player's name.
        Play.Run("back");
        Play.Run("wait 5");
        Assert.Equal(LoginState.Finished, Hub.Instance.LoginManager.LoginState);
        Assert.True(Hub.Instance.LoginManager.LocalUser.IsGuest);
        Assert.NotNull(Program.FindActive("LoginNameUI"));
    }

    // A second language chosen from the options reloads the garage with its string table, and the device keeps it
    // for the next launch.
    [Fact]
    public void ChoosingFrenchInTheOptionsTranslatesTheLabelsAndIsKept()
    {
        Play.EnterGarage();
        OpenOptions();
        Assert.Equal("Guest", Play.Shown("OptionsUI/PrivetorId"));

        Play.Run("tap OptionsUI/TopBox/ButtonLanguage");
        Play.Run("tap SelectLanguageUI/FRENCH");
        Play.Run("tap SelectLanguageUI/Continue_btn");
        Play.Run("wait 3");
        OpenOptions();
        Assert.Equal(EB.Language.FRENCH, Profile.Instance.Language);
        Assert.Equal("Invité", Play.Shown("OptionsUI/PrivetorId"));

        Play.Reopen();
        OpenOptions();
        Assert.Equal(EB.Language.FRENCH, Profile.Instance.Language);
        Assert.Equal("Invité", Play.Shown("OptionsUI/PrivetorId"));
    }

    // A session idle for an hour of the device's clock is ended by the server: the next call finds it lost, the
    // listener shows the error, and its OK logs in again to the same account, back in its garage.
    [Fact]
    public void ALostSessionShowsTheErrorAndLogsInAgain()
    {
        Play.EnterGarage();
        long id = Hub.Instance.LoginManager.LocalUser.Id.Value;
        Play.Run("wait 3601");

        Play.Run("tap TopBarUI/AddButton/Background");
        Play.Run("wait 1");
        Assert.Equal(LoginState.OUT, Hub.Instance.LoginManager.LoginState);
        Assert.Equal(EB.Localizer.GetString("ID_SPARX_ERROR_SESSION_LOST"), Play.Shown("ErrorUI/LabelDesc"));

        Play.Run("tap ErrorUI/ButtonOk");
        Play.Run("wait 5");
        Assert.Equal(LoginState.Finished, Hub.Instance.LoginManager.LoginState);
        Assert.Equal(id, Hub.Instance.LoginManager.LocalUser.Id.Value);
        Assert.Null(Program.FindActive("LoginNameUI"));
        Assert.Null(Program.FindActive("StoreCurrencyUI"));
    }

    // A client older than the minimum version the server's content names is refused at login with the new-version
    // prompt, whose OK opens the update's address and tries again.
    [Fact]
    public void AnOldClientIsAskedForTheNewVersion()
    {
        Play.NewPlayer();
        Hashtable content = (Hashtable)typeof(Server).GetField("_content", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Hashtable client = (Hashtable)content["client"];
        client["minVersion"] = "9.0.0";
        try
        {
            Play.Run("tap LoginTosUI/Button_Accept");
            Play.Run("wait 2");
            Assert.Equal(EB.Localizer.GetString("ID_UI_NEW_BUILD_TITLE"), Play.Shown("ConfirmationUI/LabelPopupTitle"));
            Assert.NotEqual(LoginState.Finished, Hub.Instance.LoginManager.LoginState);

            Play.Run("tap ConfirmationUI/ButtonOk");
            Play.Run("wait 2");
            Assert.NotNull(Program.FindActive("ConfirmationUI"));
            Assert.NotEqual(LoginState.Finished, Hub.Instance.LoginManager.LoginState);
        }
        finally
        {
            client["minVersion"] = "1.0.0";
        }
    }

    [Fact]
    public void BackAtTheGarageAsksToQuit()
    {
        Play.EnterGarage();

        Play.Run("back");
        Assert.NotNull(Program.FindActive("BackConfirmationUI"));
        Play.Run("tap BackConfirmationUI/ButtonCancel");
        Assert.Null(Program.FindActive("BackConfirmationUI"));
        Assert.NotNull(Program.FindActive("GarageUI"));
    }

    [Fact]
    public void GainingALevelShowsTheLevelUpPopupWithItsReward()
    {
        Play.EnterGarage();
        int gold = Profile.Instance.HardCurrency;
        int tokens = Hub.Instance.InventoryManager.GetCount("ct");

        // A level gained in a race: the garage goes on to the map, and the level up shows once the garage is back, in
        // the same session.
        Profile.Instance.AddXP(Tuning.Instance.Levels[1].XP - 10);
        Play.Run("tap GarageUI/Next_btn/Background");
        Play.Run("wait 6");
        Play.PickOnMap("e_story_01");
        Play.Drive();
        Play.WaitFor(() => Program.FindActive("ResultsUI/Next_btn") != null, 30);
        Play.Run("wait 3");
        Play.TapThroughStory();
        Play.Run("tap ResultsUI/Next_btn");
        Play.Run("wait 5");
        Assert.Null(Program.FindActive("LevelUpUI"));
        Play.Run("back");
        Play.Run("wait 1");
        Assert.Equal("2", Play.Label("LevelUpUI/LevelCircle/LabelLevel"));
        Assert.Equal(gold + Tuning.Instance.Levels[1].Reward, Profile.Instance.HardCurrency);
        Assert.Equal(tokens + Tuning.Instance.Levels[1].CarTokenReward, Hub.Instance.InventoryManager.GetCount("ct"));
        Play.Run("wait 3");
        Play.Run("tap LevelUpUI/ButtonClaim");
        Play.Run("wait 1");
        Assert.Null(Program.FindActive("LevelUpUI"));
        Assert.Equal(0, Profile.Instance.NumOfLevelUpPopups);
    }

    // Several levels gained at once show their popups one after another in the garage.
    [Fact]
    public void LevelsGainedAtOnceShowTheirPopupsInTurn()
    {
        Play.EnterGarage();
        Profile.Instance.AddXP(Tuning.Instance.Levels[2].XP);
        foreach (string level in new[] { "2", "3" })
        {
            Play.Run("wait 3");
            Assert.Equal(level, Play.Label("LevelUpUI/LevelCircle/LabelLevel"));
            Play.Run("tap LevelUpUI/ButtonClaim");
        }
        Play.Run("wait 3");
        Assert.Null(Program.FindActive("LevelUpUI"));
    }
}
