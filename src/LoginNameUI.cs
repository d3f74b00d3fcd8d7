/*
 * Runs a name-entry screen. Start moves the panel to z = -290, stores that position, fills the
 * input with the logged-in user's existing name, attaches a name validator and turns off
 * main-camera rotation input. While the input is focused, Update slides the panel to (0, 207, 0),
 * and slides it back to the stored position when focus is lost. OnSelect cleans the typed name,
 * shows a blocking wait UI and sends the name to the login manager; the callback hides the wait
 * UI, then shows the error or closes the screen. OnDestroy fires a sequence event and turns camera
 * input back on.
 */
using System;
using UnityEngine;

public class LoginNameUI : MonoBehaviour
{
    private UIInput label;
    /// <summary>
    /// True once the slide-up animation has started, so Update starts each animation only once per
    /// change of focus instead of every frame.
    /// </summary>
    private bool hasMoved;
    private Vector3 origPosition;
    private CameraRotation cameraRotation;

    static EB.Action<string> xi;

    UIInput[] _textInputFields = new UIInput[0];

    private string Name
    {
        get
        {
            GameObject inputGO = EB.Util.GetObjectExactMatch(gameObject, "Input");
            UIInput input = EB.Util.FindComponent<UIInput>(inputGO);

            return input.text;
        }
        set
        {
            GameObject inputGO = EB.Util.GetObjectExactMatch(gameObject, "Input");
            UIInput input = EB.Util.FindComponent<UIInput>(inputGO);

            input.text = value;
        }
    }

    private void Start()
    {
        // Make sure the username screen is closer to the camera
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -290.0f);
        // Captured after the depth change, so the revert animation returns to z = -290 and not to
        // the prefab's depth.
        origPosition = transform.localPosition;

        if (EB.Sparx.Hub.Instance.LoginManager.LocalUser != null && string.IsNullOrEmpty(EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name) == false)
            Name = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;

        GameObject inputGO = EB.Util.GetObjectExactMatch(gameObject, "Input");
        label = EB.Util.FindComponent<UIInput>(inputGO);
        label.validator = EB.UIUtils.TextValidatorForName;

        if (EB.Sparx.Hub.Instance.LoginManager.LocalUser != null && string.IsNullOrEmpty(EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name) == false)
            Name = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;

        cameraRotation = EB.Util.FindComponent<CameraRotation>(Camera.mainCamera.gameObject);
        cameraRotation.DisableInput();
        
        _textInputFields = gameObject.GetComponentsInChildren<UIInput>();
	}

    public void OnSelect(GameObject caller)
    {
        string name = Name;
        string caratChar = label.caratChar;
        // Drops the caret and anything after its last occurrence; with caret "|", the text "Bob|"
        // becomes "Bob".
        if (name.EndsWith(label.caratChar))
        {
            name = name.Remove(name.LastIndexOf(label.caratChar));
        }
        // The localized prompt text counts as no name and is sent as an empty string.
        if (name.Equals(EB.Localizer.GetString("ID_UI_LOGIN_NAME_INPUT")))
            name = string.Empty;

        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        EB.Sparx.Hub.Instance.LoginManager.SelectName(name, EB.SafeAction.Wrap<string>(this, (string err) =>
            {
                ScreenManager.Instance.HideBlockingOperationUI();

                if (string.IsNullOrEmpty(err) == false)
                    ScreenManager.Instance.ShowError(err);
                else
                    ScreenManager.Instance.CloseScreen("LoginNameUI");
            }));
    }

    private void OnDestroy()
    {
        EB.Sequence.Component.Activate(gameObject, "OnLoginNameUIClosed", typeof(SequenceEvent_GameEvent));
        // Uses the reference found in Start, so it needs Start to have run on this object.
        cameraRotation.EnableInput();
    }

    /// <summary>
    /// Capitalises only the first character and leaves the rest as typed; "alice" gives "Alice",
    /// while null or "" gives an empty string.
    /// </summary>
    private string UppercaseFirst(string s)
    {
        // Check for empty string.
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        // Return char and concat substring.
        return char.ToUpper(s[0]) + s.Substring(1);
    }

    public void OnSubmit(string inputString)
    {
        Name = UppercaseFirst(inputString);
    }

    void Update()
    {
        GameObject inputGO = EB.Util.GetObjectExactMatch(gameObject, "Input");
        UIInput input = EB.Util.FindComponent<UIInput>(inputGO);

        if (input.selected && !hasMoved)
        {
            AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0, 207, 0), EZAnimation.sinusInOut, 0.5f, 0);
            hasMoved = true;
        }
        else if (!input.selected && hasMoved)
        {
            // RevertTo with the position saved in Start returns the panel to where it sat before
            // focus.
            AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.RevertTo, origPosition, EZAnimation.sinusInOut, 0.5f, 0);
            hasMoved = false;
        }
    }
}
