/*
 * Fills a confirmation popup with a title, subtitle, description, optional texture, currency
 * amount and button labels, then stores the callback and back-button setting in base-class fields.
 * The shorter SetParameters overload passes the common OK and Cancel label ids. When no texture
 * name is given, the description and subtitle labels get new pivots and are moved to x = 0. Update
 * lets the gamepad activate or OK button confirm while this object is the active popup or screen.
 * OnOk and OnCancel record which button was pressed before closing.
 */
using System;
using UnityEngine;
using EB;

public class ConfirmationWithTexutreUI : PopupScript
{
    public void SetParameters(string titleStringId, string subtitleStringId, string description, string textureName, 
        int currency, bool disableBackButton, PopupScript.POPUP_TYPE popupType, EB.Action<PopupScript.CALLBACK_BUTTON> callback)
    {
        SetParameters(titleStringId, subtitleStringId, description, textureName, currency, disableBackButton, popupType, "ID_UI_COMMON_OK", "ID_UI_COMMON_CANCEL", callback);
    }

    public void SetParameters(string titleStringId, string subtitleStringId, string description, string textureName, 
        int currency, bool disableBackButton, PopupScript.POPUP_TYPE popupType, 
        string okLabel, string cancelLabel, EB.Action<PopupScript.CALLBACK_BUTTON> callback)
    {
        base.SetParameters(titleStringId, subtitleStringId, description, popupType, textureName, okLabel, cancelLabel);

        // Read by OnBackClicked to decide whether back acts as Cancel.
        _disableBackButton = disableBackButton;

        GameObject currencyObject = EB.Util.GetObjectExactMatch(gameObject, "Currency");
        if (currencyObject != null)
        {
            // A zero or negative amount hides the currency child. A positive amount shows it with
            // the number formatted by the localizer.
            if (currency > 0)
            {
                NGUITools.SetActive(currencyObject, true);
                EB.UIUtils.SetLabelContents(currencyObject, EB.Localizer.FormatNumber((float)currency, true));
            }
            else
            {
                NGUITools.SetActive(currencyObject, false);
            }
        }

        _callback = callback;

        // A null or empty texture name triggers the relayout below. Each label keeps its y and z;
        // only x is reset.
        if (string.IsNullOrEmpty(textureName))
        {
            GameObject labelDesc = EB.Util.GetObjectExactMatch(gameObject, "LabelDesc");
            if (labelDesc != null)
            {
                UILabel descLabel = labelDesc.GetComponent<UILabel>();
                if (descLabel != null)
                {
                    descLabel.pivot = UIWidget.Pivot.Top;
                }
                labelDesc.transform.localPosition = new Vector3(0, labelDesc.transform.localPosition.y, labelDesc.transform.localPosition.z);
            }

            GameObject labelSubtitle = EB.Util.GetObjectExactMatch(gameObject, "LabelSubtitle");
            if (labelSubtitle != null)
            {
                UILabel subtitleLabel = labelSubtitle.GetComponent<UILabel>();
                if (subtitleLabel != null)
                {
                    subtitleLabel.pivot = UIWidget.Pivot.Center;
                }
                labelSubtitle.transform.localPosition = new Vector3(0, labelSubtitle.transform.localPosition.y, labelSubtitle.transform.localPosition.z);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so the gamepad confirm only fires while this popup is on top.
        bool isPopupTopMost = ScreenManager.Instance.GetActivePopup() == this.gameObject ||
            ScreenManager.Instance.GetActiveScreen() == this.gameObject;
        if (isPopupTopMost)
        {
            if (FastGamepad.ActivateButtonPressed() || (FastGamepad.Instance.OKPressed()))
            {
                OnOk();
            }
        }
    }

    void OnOk()
    {
        _pressedButton = PopupScript.CALLBACK_BUTTON.OK;
        ClosePopup();
    }

    void OnCancel()
    {
        _pressedButton = PopupScript.CALLBACK_BUTTON.CANCEL;
        ClosePopup();
    }

    protected override void OnBackClicked()
    {
        // When the back button is disabled, a back press does nothing here.
        if (!_disableBackButton)
        {
            OnCancel();
        }
    }
}
