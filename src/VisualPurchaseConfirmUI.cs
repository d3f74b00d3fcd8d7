using UnityEngine;

// Asked when the player leaves the style screen with a part on the car that is not bought: buy it for soft or
// hard currency (the style screen buys it, then closes this popup and leaves), leave and drop it, or stay (back).
public class VisualPurchaseConfirmUI : PopupScript
{
    VisualUpgradeUI _visualUpgradeUI;

    protected override void OnStart()
    {
        base.OnStart();
        _visualUpgradeUI = ScreenManager.Instance.GetScreen("VisualUpgradeUI").GetComponent<VisualUpgradeUI>();
        SetParameters("ID_UI_VISUALCONFIRM_TITLE", string.Empty, "ID_UI_VISUALCONFIRM_DESC", POPUP_TYPE.LEAVE_SOFT_HARD, null,
            _visualUpgradeUI._hardCurrencyLbl.text, _visualUpgradeUI._softCurrencyLbl.text, "ID_UI_VISUALCONFIRM_LEAVE");
        NGUITools.SetActive(_okGameObject, _visualUpgradeUI._hardCurrencyBtn.activeSelf);
        NGUITools.SetActive(_cancelGameObject, _visualUpgradeUI._softCurrencyBtn.activeSelf);
    }

    void OnPurchaseWithHardCurrency()
    {
        _visualUpgradeUI.OnPurchaseWithHardCurrency();
    }

    void OnPurchaseWithSoftCurrency()
    {
        _visualUpgradeUI.OnPurchaseWithSoftCurrency();
    }

    void OnLeave()
    {
        _pressedButton = CALLBACK_BUTTON.CLOSE;
        ClosePopup();
        _visualUpgradeUI.CloseScreen();
    }

    protected override void OnBackClicked()
    {
        _pressedButton = CALLBACK_BUTTON.CANCEL;
        ClosePopup();
    }
}
