using System.Collections;
using System.IO;
using System.Reflection;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J40/J41/J03/J48/J21: the options screen from the garage, logging out, a lost session, a new version, the quit question
// and the level-up popup.
public class OptionsTests
{
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    // A new player on a fresh device, past the tutorial (so it does not start), who has let the start-up popups go.
    void EnterGarage()
    {
        Play.ToGarage(true);
        CloseStartUpPopupsUntil(null);
        Assert.Same(ScreenManager.Instance.GetScreen("GarageUI"), ScreenManager.Instance.GetActiveScreen());
    }

    void CloseStartUpPopupsUntil(string popup)
    {
        for (int i = 0; i < 10 && ScreenManager.Instance.PopupOpen && ScreenManager.Instance.GetActivePopup().name != popup; i++)
        {
            ScreenManager.Instance.ClosePopup();
            Run("wait 1");
        }
    }

    void OpenOptions()
    {
        Run("tap GarageUI/Options_btn/Background");
        Run("wait 2");
        Assert.NotNull(Program.FindActive("OptionsUI"));
    }

    [Fact]
    public void UnitsAndMusicChangedInOptionsAreKeptWhenTheyOpenAgain()
    {
        EnterGarage();
        OpenOptions();
        bool imperial = EB.Options.UseImperial;

        Run("tap OptionsUI/TopBox/ButtonUnits");
        Run("drag OptionsUI/TopBox/MusicSlider 0.8 0");
        Run("tap TopBarUI/BackButton/Background");
        Run("wait 1");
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
        Run("tap OptionsUI/TopBox/ButtonLanguage");
        Run("tap SelectLanguageUI/Continue_btn");
        Run("wait 1");
        Assert.Null(Program.FindActive("SelectLanguageUI"));
        Assert.NotNull(Program.FindActive("OptionsUI"));
        PlayerPrefs.DeleteAll();
    }

    [Fact]
    public void LoggingOutFromOptionsReturnsToTheLoginFlow()
    {
        EnterGarage();
        OpenOptions();
        Run("tap OptionsUI/ButtonCreate");
        Run("type LoginCreateUI/Slider/Input_Email racer@example.com");
        Run("type LoginCreateUI/Slider/Input_Password secret12");
        Run("type LoginCreateUI/Slider/Input_PasswordRepeat secret12");
        Run("tap LoginCreateUI/ButtonLogin/Background");
        Run("wait 5");
        CloseStartUpPopupsUntil(null);
        OpenOptions();
        Assert.Equal("racer@example.com", Program.FindActive("OptionsUI/PrivetorId").GetComponent<UILabel>().text);

        Run("tap OptionsUI/AccountButtons/ButtonLogout");
        Run("wait 1");
        Assert.Equal(LoginState.OUT, Hub.Instance.LoginManager.LoginState);
        Assert.NotNull(Program.FindActive("OptionsUI/AccountButtons/ButtonLogin"));
        Assert.Null(Program.FindActive("OptionsUI/AccountButtons/ButtonLogout"));

        // Leaving the options signed out logs in again as a guest and asks the new player's name.
        Run("back");
        Run("wait 5");
        Assert.Equal(LoginState.Finished, Hub.Instance.LoginManager.LoginState);
        Assert.True(Hub.Instance.LoginManager.LocalUser.IsGuest);
        Assert.NotNull(Program.FindActive("LoginNameUI"));
    }

    static string Label(string path)
    {
        return Program.FindActive(path).GetComponent<UILabel>().processedText;
    }

    // A second language chosen from the options reloads the garage with its string table.
    [Fact]
    public void ChoosingFrenchInTheOptionsTranslatesTheLabels()
    {
        EnterGarage();
        OpenOptions();
        Assert.Equal("Guest", Label("OptionsUI/PrivetorId"));

        Play.Run("tap OptionsUI/TopBox/ButtonLanguage");
        Play.Run("tap SelectLanguageUI/FRENCH");
        Play.Run("tap SelectLanguageUI/Continue_btn");
        Play.Run("wait 3");
        OpenOptions();
        Assert.Equal(EB.Language.FRENCH, Profile.Instance.Language);
        Assert.Equal("Invité", Label("OptionsUI/PrivetorId"));
    }

    // The server's state removed while in the garage: the next call finds the session lost, the listener shows the
    // error, and its OK logs in again, as a new guest of the server that lost the account.
    [Fact]
    public void ALostSessionShowsTheErrorAndLogsInAgain()
    {
        EnterGarage();
        File.Delete(Server.StateFile);

        Play.Run("tap TopBarUI/AddButton/Background");
        Play.Run("wait 1");
        Assert.Equal(LoginState.OUT, Hub.Instance.LoginManager.LoginState);
        Assert.Equal(EB.Localizer.GetString("ID_SPARX_ERROR_SESSION_LOST"), Label("ErrorUI/LabelDesc"));

        Play.Run("tap ErrorUI/ButtonOk/Background");
        Play.Run("wait 5");
        Assert.Equal(LoginState.Finished, Hub.Instance.LoginManager.LoginState);
        Assert.NotNull(Program.FindActive("LoginNameUI"));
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
            Play.Run("tap LoginTosUI/Button_Accept/Background");
            Play.Run("wait 2");
            Assert.Equal(EB.Localizer.GetString("ID_UI_NEW_BUILD_TITLE"), Label("ConfirmationUI/LabelPopupTitle"));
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
        EnterGarage();

        Run("back");
        Assert.NotNull(Program.FindActive("BackConfirmationUI"));
        Run("tap BackConfirmationUI/ButtonCancel");
        Assert.Null(Program.FindActive("BackConfirmationUI"));
        Assert.NotNull(Program.FindActive("GarageUI"));
    }

    [Fact]
    public void GainingALevelShowsTheLevelUpPopupWithItsReward()
    {
        EnterGarage();
        int gold = Profile.Instance.HardCurrency;
        int tokens = Hub.Instance.InventoryManager.GetCount("ct");

        // Back in the garage with a level gained (as after a race), the start-up popups come again.
        Profile.Instance.AddXP(Tuning.Instance.Levels[1].XP);
        Setup.Instance.LoadMainScene();
        Run("wait 3");
        CloseStartUpPopupsUntil("LevelUpUI");
        Assert.Equal("2", Program.FindActive("LevelUpUI/LevelCircle/LabelLevel").GetComponent<UILabel>().text);
        Assert.Equal(gold + Tuning.Instance.Levels[1].Reward, Profile.Instance.HardCurrency);
        Assert.Equal(tokens + Tuning.Instance.Levels[1].CarTokenReward, Hub.Instance.InventoryManager.GetCount("ct"));
        Run("wait 3");
        Run("tap LevelUpUI/ButtonClaim");
        Run("wait 1");
        Assert.Null(Program.FindActive("LevelUpUI"));
        Assert.Equal(0, Profile.Instance.NumOfLevelUpPopups);
    }
}
