using System.IO;
using EB;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class GachaTests
{
    // A new player opens the boxes from the garage, buys the event box with coins and reveals its prize; then
    // the bonus tab's dearest box is refused for want of gold.
    [Fact]
    public void PickingABoxSpendsItsPriceAndGrantsTheRevealedPrize()
    {
        EngineLoop.Reset();
        Server.Reset();
        Program.Start();
        foreach (string line in new[] { "wait 5", "tap Button_Accept/Background", "wait 3", "tap Continue_btn", "wait 5",
            "type Input Bob", "tap Button_OK", "wait 5", "tap Gacha_btn/Background", "wait 3" })
        {
            Program.Run(line, TextWriter.Null);
        }
        NewGachaUI gacha = ScreenManager.Instance.GetActiveScreen().GetComponent<NewGachaUI>();
        GachaBoxObject box = gacha.ActiveTab.Boxes[0];
        int soft = Profile.Instance.SoftCurrency;

        UICamera.Tap(Util.GetObjectExactMatch(box.gameObject, "Panel_Button"));
        EngineLoop.RunSeconds(6);
        GameObject rewards = ScreenManager.Instance.GetActivePopup();
        RedeemerItem prize = rewards.GetComponentInChildren<GachaRewardItem>()._info;
        UICamera.Tap(Util.GetObjectExactMatch(rewards, "Label_Collect"));
        EngineLoop.RunSeconds(4);
        UICamera.Tap(Util.GetObjectExactMatch(rewards, "Button_Continue"));
        EngineLoop.RunSeconds(2);

        Assert.Equal(soft - box._box.SoftCurrency.Cost, Profile.Instance.SoftCurrency);
        Assert.Equal(prize.Quantity, Hub.Instance.InventoryManager.GetCount(prize.Data));
        Assert.Null(ScreenManager.Instance.GetActivePopup());

        UICamera.Tap(Util.GetObjectExactMatch(gacha.gameObject, "Tab_Bonus"));
        int hard = Profile.Instance.HardCurrency;
        GachaBoxObject dear = gacha.ActiveTab.Boxes.Find(b => b._box.HardCurrency.Cost > hard);
        UICamera.Tap(Util.GetObjectExactMatch(dear.gameObject, "Panel_Button"));
        EngineLoop.RunSeconds(3);

        Assert.Equal(hard, Profile.Instance.HardCurrency);
        Assert.False(ScreenManager.Instance.IsPopupOpen("GachaRewardsUI"));
    }
}
