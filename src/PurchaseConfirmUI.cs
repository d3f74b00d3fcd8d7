using UnityEngine;

// Tells the player a store purchase went through: the bought item's picture and text, what it brought in soft and
// hard currency (an amount of 0 hides its line), and an OK that closes it.
public class PurchaseConfirmUI : PopupScript
{
    public void SetParam(string title, string subtitle, string desc, string textureName, int softAmount, int hardAmount,
        EB.Action<CALLBACK_BUTTON> callback)
    {
        // It takes the place of the store's "transaction in progress" overlay.
        ScreenManager.Instance.HideBlockingOperationUI();
        SetParameters(title, subtitle, desc, POPUP_TYPE.OK, textureName);
        ShowAmount("SoftAmount", softAmount);
        ShowAmount("HardAmount", hardAmount);
        _callback = callback;
    }

    void ShowAmount(string name, int amount)
    {
        GameObject amountObj = EB.Util.GetObjectExactMatch(gameObject, name);
        if (amountObj == null)
        {
            return;
        }
        NGUITools.SetActive(amountObj, amount > 0);
        EB.UIUtils.SetLabelContents(amountObj, "+" + EB.Localizer.FormatNumber(amount, true));
    }

    void OnOk()
    {
        _pressedButton = CALLBACK_BUTTON.OK;
        ClosePopup();
    }

    protected override void OnBackClicked()
    {
        OnOk();
    }
}
