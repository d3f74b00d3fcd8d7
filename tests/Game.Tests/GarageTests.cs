using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J05: the garage opened through ScreenManager, with its persistent top bar.
public class GarageTests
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

    [Fact]
    public void GarageTopBarShowsThePlayersCarAndCurrenciesAndFollowsThem()
    {
        Play.AcceptTerms();

        ScreenManager.Instance.OpenScreen("GarageUI");
        Run("wait 1");

        Profile profile = Profile.Instance;
        Assert.NotNull(Program.FindActive("GarageUI/Next_btn/Background"));
        Assert.Equal(CarDB.GetCarMetaData(profile.Recipe.hash).friendlyName, Label("TopBarUI/LabelCarName"));
        Assert.Equal(EB.Localizer.FormatNumber(profile.HardCurrency, true), Label("TopBarUI/UpperBar/Currency/Hard/LabelHard"));
        Assert.Equal(EB.Localizer.FormatNumber(profile.SoftCurrency, true), Label("TopBarUI/UpperBar/Currency/Soft/LabelSoft"));

        profile.AddSoftCurrency(500);
        Run("wait 3");
        Assert.Equal(EB.Localizer.FormatNumber(profile.SoftCurrency, true), Label("TopBarUI/UpperBar/Currency/Soft/LabelSoft"));
    }

    // Once the tutorial is done, the next garage gives the active car the two holiday decals, once.
    [Fact]
    public void GarageAfterTheTutorialGrantsTheHolidayDecalsOnce()
    {
        Play.ToGarage();
        Profile.Instance.LastCompletedTutorialId = TutorialManager.TOTAL_TUTORIALS;
        Setup.Instance.LoadMainScene();
        Run("wait 6");

        Assert.True(UnlocksManager.Instance.IsUnlocked("hol_dec"));
        foreach (CarDB.VisualUpgradeMetaData decal in CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD).FindAll(d => d.visualUpgradeHidden))
        {
            Assert.True(Profile.ItemOwned(Profile.Instance.Recipe.Name, decal));
        }
    }
}
