using UnityEngine;

// The user guide's popup that suggests a performance upgrade, with the part's picture and level.
public class UserGuideUpgradeUI : ConfirmationWithTexutreAndPriceUI
{
    public void SetParameters(string title, string subtitle, string desc, string textureName, int currency,
        POPUP_TYPE popupType, string okLabel, string cancelLabel, EB.Action<CALLBACK_BUTTON> callback)
    {
        SetParameters(title, subtitle, desc, textureName, currency, false, popupType, okLabel, cancelLabel, "ID_UI_VISUALCONFIRM_LEAVE", callback);
    }

    public void SetUpgradeLevel(bool show, int level)
    {
        GameObject levelObj = EB.Util.GetObjectExactMatch(gameObject, "UpgradeLevel");
        NGUITools.SetActive(levelObj, show);
        EB.UIUtils.SetLabelContents(levelObj, level.ToString());
    }
}
