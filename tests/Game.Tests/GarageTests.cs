using Xunit;

// J05: the garage of a player who has finished the tutorial.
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
}
