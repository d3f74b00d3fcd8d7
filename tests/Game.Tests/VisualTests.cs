using System.IO;
using EB.Sparx;
using UnityEngine;
using Xunit;

// J05/J06 the active car in the garage; J11 paint bought from the style screen.
public class VisualTests
{
    readonly StringWriter _output = new StringWriter();

    void Run(string line)
    {
        Assert.True(Program.Run(line, _output));
    }

    static GameObject PlayerCar()
    {
        return GameObject.Find("LOCATOR_PLAYER").GetComponentInChildren<CarEngine>().gameObject;
    }

    void LogIn()
    {
        Play.AcceptTerms();
    }

    // Garage Style button, the Paint category, then the paint's tile.
    void ChoosePaint(string paint)
    {
        ScreenManager.Instance.OpenScreen("GarageUI");
        Run("wait 1");
        Run("tap GarageUI/Style_btn/Background");
        Run("wait 1");
        Run("tap VisualUpgradeUI/ScrollListPanel(Clone)/contents/ScrollListItem");
        Run("wait 1");
        foreach (Transform item in Program.FindActive("VisualUpgradeUI/ScrollListPanel(Clone)/contents").transform)
        {
            if (item.GetComponent<ScrollListItemVisualUpgrade>().VisualUpgradeMetadata.visualUpgradeName == paint)
            {
                UICamera.Tap(item.gameObject);
            }
        }
        Run("wait 1");
    }

    [Fact]
    public void GarageShowsTheActiveCar()
    {
        LogIn();

        Assert.Equal(Profile.Instance.Recipe.Name + "(Clone)", PlayerCar().name);
        Assert.NotNull(PlayerCar().GetComponent<CarCreator>().Composite);
    }

    [Fact]
    public void PaintBoughtWithHardCurrencyIsPaidAndPutOnTheCar()
    {
        LogIn();
        int hard = Profile.Instance.HardCurrency;
        ChoosePaint("vu_paint_red");

        Run("tap VisualUpgradeUI/Right/HardCur_btn");
        Run("tap ConfirmationUI/ButtonOk");
        Run("wait 1");

        CarDB.VisualUpgradeMetaData red = CarDB.GetVisualUpgradeMetaData(EB.Hash.StringHash("vu_paint_red"));
        Assert.Equal(hard - (int)red.visualUpgradeHardCurrency, Profile.Instance.HardCurrency);
        Assert.Equal(red.Hash, Profile.Instance.Recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.BODY));
        Assert.True(Profile.ItemOwned(Profile.Instance.Recipe.Name, red));
        Assert.StartsWith("carpaint_red", Program.FindActive("Body_mesh").GetComponent<MeshRenderer>().sharedMaterial.name);
    }

    [Fact]
    public void PaintCostingMoreThanTheWalletIsRefused()
    {
        LogIn();
        int soft = Profile.Instance.SoftCurrency;
        int stock = Profile.Instance.Recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.BODY);
        ChoosePaint("vu_paint_black");

        Run("tap VisualUpgradeUI/Right/SoftCur_btn");
        Run("tap ConfirmationUI/ButtonOk");
        Run("wait 1");

        Assert.True(CarDB.GetVisualUpgradeMetaData(EB.Hash.StringHash("vu_paint_black")).visualUpgradeSoftCurrency > soft);
        Assert.Equal(soft, Profile.Instance.SoftCurrency);
        Assert.Equal(stock, Profile.Instance.Recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.BODY));
        Assert.NotNull(Program.FindActive("StoreCurrencyUI"));
    }

    // Rims bought in a paint from the rim paint bar, then a spoiler; the top bar's Back leaves each category for the list.
    [Fact]
    public void RimsInAPaintAndASpoilerAreFittedAndBackLeavesTheCategory()
    {
        const string List = "VisualUpgradeUI/ScrollListPanel(Clone)/contents/ScrollListItem";
        Play.ToGarage(true);
        Play.ClosePopups();
        Profile.Instance.AddSoftCurrency(1000);
        Play.Run("tap GarageUI/Style_btn/Background");
        Play.Run("wait 2");
        // The category's tile, one of its items (and a rim paint), bought with soft currency, then Back.
        void Fit(params string[] taps)
        {
            foreach (string tap in taps)
            {
                Play.Run("tap " + tap);
                Play.Run("wait 2");
            }
            Play.Run("tap VisualUpgradeUI/Right/SoftCur_btn");
            Play.Run("tap ConfirmationUI/ButtonOk");
            Play.Run("wait 2");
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
