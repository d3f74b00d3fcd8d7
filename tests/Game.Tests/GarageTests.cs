using Xunit;

// The garage of a player who has finished the tutorial.
public class GarageTests
{
    // Once the tutorial is done, the garage gives the active car the two holiday decals, behind the unlock that keeps
    // it to once.
    [Fact]
    public void GarageAfterTheTutorialGrantsTheHolidayDecals()
    {
        Play.ToGarage(true);

        Assert.True(UnlocksManager.Instance.IsUnlocked("hol_dec"));
        foreach (CarDB.VisualUpgradeMetaData decal in CarDB.GetVisualUpgradeMetaDataList(CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD).FindAll(d => d.visualUpgradeHidden))
        {
            Assert.True(Profile.ItemOwned(Profile.Instance.Recipe.Name, decal));
        }
    }

    // Touching the 3D garage opens the crew and customize screens, each again after Back: the UI stands apart from the
    // garage, so a touch meant for the garage does not land on the tray's test-track icon.
    [Fact]
    public void TouchingTheGarageOpensTheCrewAndCustomizeScreensAgainAfterBack()
    {
        Play.EnterGarage();
        foreach (string target in new[] { "CUSTOMIZE", "MY_CREW", "CUSTOMIZE" })
        {
            Play.Run("tap " + target);
            Play.Run("wait 3");
            Assert.True(ScreenManager.Instance.IsScreenOpen(target == "MY_CREW" ? "MyCrewUI" : "CustomizeUI"), target);
            Play.Run("tap TopBarUI/BackButton/Background");
            Play.Run("wait 3");
        }
    }
}
