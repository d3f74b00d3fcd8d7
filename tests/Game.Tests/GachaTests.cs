using EB.Sparx;
using Xunit;

// The prize boxes from the garage's box button.
public class GachaTests
{
    const string Box = "NewGachaUI/Tab_Holder/GachaTab(Clone)/DraggablePanel/Grid/{0}(Clone)/Holder_Global/Panel_Button";

    // A new player opens the boxes from the garage, buys the event box with coins and reveals its prize; then
    // the bonus tab's dearest box (the gold box) is refused for want of gold.
    [Fact]
    public void PickingABoxSpendsItsPriceAndGrantsTheRevealedPrize()
    {
        Play.EnterGarage();
        Play.Run("tap GarageUI/Gacha_btn/Background");
        Play.Run("wait 3");
        string eventBox = string.Format(Box, "GachaEventBox");
        int price = int.Parse(Play.Label(eventBox + "/Amount"));
        int soft = Profile.Instance.SoftCurrency;

        Play.Run("tap " + eventBox);
        Play.Run("wait 6");
        RedeemerItem prize = Program.FindActive("GachaRewardsUI").GetComponentInChildren<GachaRewardItem>()._info;
        Play.Run("tap GachaRewardsUI/Holder_Description/Label_Collect");
        Play.Run("wait 4");
        Play.Run("tap GachaRewardsUI/Button_Continue");
        Play.Run("wait 2");
        Assert.Equal(soft - price, Profile.Instance.SoftCurrency);
        Assert.Equal(prize.Quantity, Hub.Instance.InventoryManager.GetCount(prize.Data));
        Assert.False(ScreenManager.Instance.PopupOpen);

        Play.Run("tap NewGachaUI/Panel_TabSelector/Tab_Bonus");
        Play.Run("wait 1");
        string bonusBox = string.Format(Box, "GachaBonusBox");
        int hard = Profile.Instance.HardCurrency;
        Assert.True(int.Parse(Play.Label(bonusBox + "/Amount#2")) > hard);
        Play.Run("tap " + bonusBox + "#2");
        Play.Run("wait 3");
        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Assert.Null(Program.FindActive("GachaRewardsUI"));
    }
}
