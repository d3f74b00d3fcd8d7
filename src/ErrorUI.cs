/*
 * Shows an error popup with a localized title and the given message, and closes it through the OK
 * button or a gamepad activate/OK press while it is the active popup or screen.
 */
using UnityEngine;


public class ErrorUI : PopupScript
{    
    public void ShowError(string error, EB.Action<PopupScript.CALLBACK_BUTTON> callback)
    {
        EB.UIUtils.SetLabelContents(gameObject, "LabelPopupTitle", "ID_UI_ERROR_TITLE");
        EB.UIUtils.SetLabelContents(this.gameObject, "LabelDesc", error);
         
        // Stored in the base popup's callback field, so Close can report which button dismissed
        // the error.
        _callback = callback;     
                        
        GameObject btnOk = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonOk");
        if(btnOk != null)
        {
            ButtonScript btnScript = EB.Util.FindComponent<ButtonScript>(btnOk);
            btnScript.onButtonClick += new ButtonScript.buttonEventHandler(Close);
        }
    }
    
    public void ShowOopsTitle(bool show) {
        NGUITools.SetActive(EB.Util.GetObjectExactMatch(this.gameObject, "LabelPopupTitle"), show);
    }

    public void SetBGAlpha(float a)
    {
        // Clamped so out-of-range input is pinned, e.g. 1.5 becomes 1 and -0.2 becomes 0.
        a = Mathf.Clamp(a, 0, 1);
        UISprite fadeBackground = EB.Util.GetObjectExactMatch(this.gameObject, "fader").GetComponent<UISprite>();
        if(fadeBackground != null)
        {
            fadeBackground.alpha = a;
        }
    }

    void Update()
    {
        bool isActive = ScreenManager.Instance.GetActivePopup() == gameObject || ScreenManager.Instance.GetActiveScreen() == gameObject;
        if (isActive)
        {
            if (FastGamepad.ActivateButtonPressed() || FastGamepad.Instance.OKPressed())
            {
                Close(gameObject);
            }
        }
    }

    /// <summary>
    /// Left empty so the base popup's parameter setup writes nothing. ShowError sets the title and
    /// text instead.
    /// </summary>
    protected override void SetParameters(string title, string subtitle, string desc, PopupScript.POPUP_TYPE popupType, string textureName) { }

    protected override void OnTransitionOutComplete()
    {
        base.OnTransitionOutComplete();
    }
}
