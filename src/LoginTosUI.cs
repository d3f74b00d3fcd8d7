/*
 * Shows a terms-of-service popup. Awake finds the Accept and OK buttons, wires Accept to record
 * acceptance and close the popup and OK to just close it, then hides both. SetData fills the
 * message, ToS and privacy labels from the hashtable, using an empty string for missing keys, and
 * makes the two link labels clickable. It then shows exactly one of the two buttons.
 */
using System;
using System.Collections;
using UnityEngine;

public class LoginTosUI : MonoBehaviour
{
    private GameObject _buttonOk;
    private GameObject _buttonAccept;

    public void SetData(Hashtable data, bool toggleOkButton = false)
    {
        string tosUrl = EB.Dot.String("tos_link", data, string.Empty);
        string privacyUrl = EB.Dot.String("privacy_link", data, string.Empty);
        string message = EB.Dot.String("message", data, string.Empty);

        EB.UIUtils.SetLabelContents(gameObject, "Label_Message", message);
        GameObject tosGO = EB.UIUtils.SetLabelContents(gameObject, "Label_ToS", tosUrl);
        GameObject privacyGO = EB.UIUtils.SetLabelContents(gameObject, "Label_Privacy", privacyUrl);

        UIEventListener.Get(tosGO).onClick = OnClick;
        UIEventListener.Get(privacyGO).onClick = OnClick;

        ToggleOkBtn(toggleOkButton);
    }

    /// <summary>
    /// True shows only OK; false shows only Accept, which is the only button that records
    /// acceptance.
    /// </summary>
    public void ToggleOkBtn(bool enable)
    {
        NGUITools.SetActive(_buttonOk, enable);
        NGUITools.SetActive(_buttonAccept, !enable);
    }

    private void Awake()
    {
        _buttonAccept = EB.Util.GetObjectExactMatch(gameObject, "Button_Accept");
        if (_buttonAccept != null)
            _buttonAccept.GetComponent<ButtonScript>().onButtonClick += OnAccept;
        // Stays hidden until SetData picks which button to show.
        NGUITools.SetActive(_buttonAccept, false);

        _buttonOk = EB.Util.GetObjectExactMatch(gameObject, "Button_OK");
        if (_buttonOk != null)
            _buttonOk.GetComponent<ButtonScript>().onButtonClick += OnClose;
        NGUITools.SetActive( _buttonOk, false);
    }

    private void OnClose(GameObject src)
    {
        ScreenManager.Instance.ClosePopup();
    }

    private void OnAccept(GameObject src)
    {
        EB.Sparx.Hub.Instance.TosManager.Accept();
        ScreenManager.Instance.ClosePopup();
    }

    private void OnClick(GameObject src)
    {
        UILabel label = src.GetComponent<UILabel>();
        // Opens the label's own text as a URL, and only when it starts with "http", so plain-text
        // or empty labels do nothing.
        if (label && label.text.StartsWith("http"))
            Application.OpenURL(label.text);
    }
}
