using UnityEngine;
using Xunit;

// Paint, rims and a spoiler bought from the garage's Style screen.
public class VisualTests
{
    const string List = "VisualUpgradeUI/ScrollListPanel(Clone)/contents/ScrollListItem";

    // A new guest past the tutorial in the garage, on the Style screen.
    static void OpenStyle()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Style_btn/Background");
        Play.Run("wait 2");
    }

    // In the open category, the tile of the given item.
    static void Choose(string name)
    {
        int n = 1;
        foreach (Transform item in Program.FindActive("VisualUpgradeUI/ScrollListPanel(Clone)/contents").transform)
        {
            if (item.GetComponent<ScrollListItemVisualUpgrade>().VisualUpgradeMetadata.visualUpgradeName == name)
            {
                break;
            }
            n++;
        }
        Play.Run("tap " + List + "#" + n);
        Play.Run("wait 1");
    }

    static void Buy(string button)
    {
        Play.Run("tap VisualUpgradeUI/Right/" + button);
        Play.Run("tap ConfirmationUI/ButtonOk");
        Play.Run("wait 2");
    }

    // A paint dearer than the coins sends the player to the store and leaves the car as it was; one bought with gold
    // is paid and put on the car.
    [Fact]
    public void PaintBeyondTheWalletIsRefusedAndPaintBoughtWithGoldIsPutOnTheCar()
    {
        OpenStyle();
        int soft = Profile.Instance.SoftCurrency;
        int hard = Profile.Instance.HardCurrency;
        int stock = Profile.Instance.Recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.BODY);
        Play.Run("tap " + List);
        Play.Run("wait 1");

        Choose("vu_paint_black");
        Buy("SoftCur_btn");
        Assert.True(CarDB.GetVisualUpgradeMetaData(EB.Hash.StringHash("vu_paint_black")).visualUpgradeSoftCurrency > soft);
        Assert.Equal(soft, Profile.Instance.SoftCurrency);
        Assert.Equal(stock, Profile.Instance.Recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.BODY));
        Assert.NotNull(Program.FindActive("StoreCurrencyUI"));
        Play.Run("tap StoreCurrencyUI/CloseButton");
        Play.Run("wait 1");

        Choose("vu_paint_red");
        Buy("HardCur_btn");
        CarDB.VisualUpgradeMetaData red = CarDB.GetVisualUpgradeMetaData(EB.Hash.StringHash("vu_paint_red"));
        Assert.Equal(hard - (int)red.visualUpgradeHardCurrency, Profile.Instance.HardCurrency);
        Assert.Equal(red.Hash, Profile.Instance.Recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.BODY));
        Assert.True(Profile.ItemOwned(Profile.Instance.Recipe.Name, red));
        Assert.StartsWith("carpaint_red", Program.FindActive("Body_mesh").GetComponent<MeshRenderer>().sharedMaterial.name);
    }

    // Rims bought in a paint from the rim paint bar, then a spoiler; the top bar's Back leaves each category for the list.
    [Fact]
    public void RimsInAPaintAndASpoilerAreFittedAndBackLeavesTheCategory()
    {
        OpenStyle();
        Profile.Instance.AddSoftCurrency(1000);
        // The category's tile, one of its items (and a rim paint), bought with soft currency, then Back.
        void Fit(params string[] taps)
        {
            foreach (string tap in taps)
            {
                Play.Run("tap " + tap);
                Play.Run("wait 2");
            }
            Buy("SoftCur_btn");
            Play.Run("tap TopBarUI/BackButton/Background");
            Play.Run("wait 2");
        }
        Fit(List + "#7", List + "#1", "VisualUpgradeUI/RimPaintBar/contents/visualUpgradeRimPaintItem#2");
        Fit(List + "#6", List + "#2");

        CarDB.Recipe recipe = Profile.Instance.Recipe;
        Assert.Equal(EB.Hash.StringHash("vu_rim_sport"), recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.RIM));
        Assert.Equal(EB.Hash.StringHash("vu_rim_paint_black"), recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL));
        Assert.Equal(EB.Hash.StringHash("vu_spoiler_ducktail"), recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER));
        Assert.NotNull(Program.FindActive("LOCATOR_PLAYER/" + recipe.Name + "(Clone)/Model/Body/Spoiler/spoiler_ducktail(Clone)"));
        Assert.Equal(9, Program.FindActive("VisualUpgradeUI/ScrollListPanel(Clone)/contents").transform.childCount);
    }
}
