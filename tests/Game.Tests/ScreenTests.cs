using UnityEngine;
using Xunit;

public class ScreenTests
{
    // A UI root like the boot level's, with the screen manager on it, after its first frame.
    static ScreenManager BuildUIRoot()
    {
        EngineLoop.Reset();
        ScreenManager screens = new GameObject("UI Root (2D)").AddComponent<ScreenManager>();
        EngineLoop.Frame();
        return screens;
    }

    [Fact]
    public void ConfirmationAnsweredByTapCallsBackAndCloses()
    {
        ScreenManager screens = BuildUIRoot();
        PopupScript.CALLBACK_BUTTON? answer = null;
        screens.ShowConfirmationOkCancel("ID_UI_MYCAR_SELL", "ID_UI_MYCAR_SELL_CONFIRM", true, button => answer = button);
        EngineLoop.Frame();

        UICamera.Tap(EB.Util.GetObjectExactMatch(screens.GetActivePopup(), "ButtonCancel"));
        EngineLoop.Frame();

        Assert.Equal(PopupScript.CALLBACK_BUTTON.CANCEL, answer);
        Assert.False(screens.PopupOpen);
        Assert.Null(GameObject.Find("ConfirmationUI"));
    }

    [Fact]
    public void ClosingPopupOverScreenLeavesScreenActive()
    {
        ScreenManager screens = BuildUIRoot();
        GameObject screen = screens.OpenScreen("DownloadingUI", false);
        bool answered = false;
        screens.ShowError("ID_SPARX_ERROR_UNKNOWN", button => answered = true);
        EngineLoop.Frame();
        Assert.Same(screen, screens.GetActiveScreen());

        UICamera.Tap(EB.Util.GetObjectExactMatch(screens.GetPopup("ErrorUI"), "Background"));
        EngineLoop.Frame();

        Assert.True(answered);
        Assert.Null(screens.GetActivePopup());
        Assert.Same(screen, screens.GetActiveScreen());
        Assert.True(screen.activeInHierarchy);
    }
}
