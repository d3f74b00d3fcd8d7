/*
 * Confirmation popup with a title, a description and OK or cancel choices; it reports the pressed
 * button through the callback stored after PopupScript's SetParameters. A Facebook button, hidden
 * in OnAwake, is shown only by SetParametersFB, which puts it where the OK button was.
 */
using UnityEngine;
using EB;

public class ConfirmationUI : PopupScript
{
	private GameObject _buttonFB;

	protected override void OnAwake ()
	{
		_buttonFB = EB.Util.GetObjectExactMatch(gameObject, "FacebookButton");

		// Hide
		NGUITools.SetActive(_buttonFB, false);
	}

	public void SetParameters(
			string title,
			string desc,
			POPUP_TYPE popupType,
			Action<PopupScript.CALLBACK_BUTTON> callback)
	{
		SetParameters(title, string.Empty, desc, popupType, null);
		// Stored after the base call, since the base call was given null.
		_callback = callback;
	}

	public void SetParameters(
			string title,
			string desc,
			POPUP_TYPE popupType,
			string okLabel,
			string cancelLabel,
			Action<PopupScript.CALLBACK_BUTTON> callback)
	{
		SetParameters(title, string.Empty, desc, popupType, null, okLabel, cancelLabel);
		_callback = callback;
	}
	
	public void SetParametersFB(
		string title,
		string desc,
		POPUP_TYPE popupType,
		string okLabel,
		string cancelLabel,
		Action<PopupScript.CALLBACK_BUTTON> callback)
	{
		SetParameters(title, string.Empty, desc, popupType, null, okLabel, cancelLabel);
		_callback = callback;

		// Enable
		if(_buttonFB != null)
		{
			NGUITools.SetActive(_buttonFB, true);
			_buttonFB.transform.position = _okGameObject.transform.position;

			// Hide the Ok Button
			NGUITools.SetActive(_okGameObject, false);
		}
	}

    void Update()
    {
        // Gamepad confirm counts only while this popup or screen is the active one, so only the
        // front popup reacts to the press.
        bool isActive = (ScreenManager.Instance.GetActivePopup() == this.gameObject) || 
            (ScreenManager.Instance.GetActiveScreen() == this.gameObject);

        // If we are attached to the active screen, then we can listen for activations
        if (isActive)
        {
            if (FastGamepad.ActivateButtonPressed() || FastGamepad.Instance.OKPressed())
            {
                OnOk();
            }
        }
    }

	private void OnOk()
	{
		_pressedButton = PopupScript.CALLBACK_BUTTON.OK;
		ClosePopup();
	}

	private void OnCancel()
	{
		// In OK-only popups, cancelling still reports OK.
		if (_popupType == POPUP_TYPE.OK)
		{
			OnOk();
		}
		else
		{
			_pressedButton = PopupScript.CALLBACK_BUTTON.CANCEL;
			ClosePopup();
		}
	}
	
	private void OnFB()
	{
		// Login into facebook
		EB.Sparx.Hub.Instance.LoginManager.LoginFacebook();
		
		ClosePopup();
	}
}
