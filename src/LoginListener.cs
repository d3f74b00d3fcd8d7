/*
 * Drives the login user interface from the callbacks of the Sparx hub's login manager.
 * ShowLoginScreen picks which popup or screen to open from the login screen flags. EnableInput
 * covers login screens with a blocking overlay while the server works, and OnLoggedIn,
 * OnLoginFailed and OnDisconnected finish, retry or restart the flow. IsLoggingIn is the shared
 * state: setting it toggles the "Login" loading screen, Login and Logout raise it before calling
 * the manager, and the result callbacks lower it. The failure and disconnect coroutines wait one
 * fixed update after changing screens before the next login call, and several paths fall back to a
 * guest login.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using Debug = EB.Debug;

/// <summary>
/// Its public methods are the callbacks of the EB.Sparx.LoginListener interface it implements, and
/// they run as the login manager changes state.
/// </summary>
public class LoginListener : MonoBehaviour, global::EB.Sparx.LoginListener
{
    /// <summary>
    /// Chooses which popup the default branch of ShowLoginScreen opens. Facebook has no branch
    /// there, so it logs a warning and logs in as a guest.
    /// </summary>
    public enum LoginSelect
    {
        Create,
        Existing,
        Facebook
    }

    public LoginSelect LoginType { get; set; }

    /// <summary>
    /// True only while the hub reports IN_GAME, independent of the IsLoggingIn flag.
    /// </summary>
    public bool IsLoggedIn { get { return Hub.Instance.State == HubState.IN_GAME; } }

    public bool IsLoggingIn
    {
        get { return _isLoggingIn; }
        set
        {
            // Only a real change shows or hides the loading screen, so assigning the same value
            // twice makes no second loading-screen call.
            if (_isLoggingIn != value)
            {
                _isLoggingIn = value;
                ScreenManager.Instance.DisplayLoadingScreen(value, "Login");
            }
        }
    }

    public bool JustLoggedIn
    {
        // Reading consumes the flag: once OnLoggedIn sets it, only the first reader gets true and
        // every later read returns false until the next login.
        get
        {
            bool res = _justLoggedIn;
            _justLoggedIn = false;
            return res;
        }
        private set { _justLoggedIn = value; }
    }

    /// <summary>
    /// These hold the flags and data of the most recent ShowLoginScreen call, and _flags is also
    /// written into the login-failure log.
    /// </summary>
    private LoginScreenFlags _flags;
    private Hashtable _data;

    private bool _isLoggingIn;
    private bool _justLoggedIn;

    /// <summary>
    /// A screen counts as a login screen only if its name is listed here. That decides whether
    /// EnableInput shows the blocking overlay and which objects receive the saved email and
    /// password.
    /// </summary>
    private string[] loginScreenNames =
    {
        "ChangeNameUI",
        "LoginCreateUI",
        "LoginExistingUI",
        "LoginMergeUI",
        "LoginSelectUI",
        "CameraUI",
        "ConfirmationUI",
        "OptionsUI",
        "MotdPopupUI"
    };

    private void Awake()
    {
        // Existing is the default, so a request that reaches the default branch opens
        // LoginExistingUI unless LoginType is changed first.
        LoginType = LoginSelect.Existing;
    }

    public void Login(bool silent)
    {
        // Raising the flag shows the loading screen before the manager is called, and it stays up
        // until OnLoggedIn, OnLoginFailed or OnDisconnected clears the flag.
        IsLoggingIn = true;
        Hub.Instance.LoginManager.Login(false);
    }

    public void Logout()
    {
        IsLoggingIn = true;
        Hub.Instance.LoginManager.Logout();
    }

    public void ShowLoginScreen(LoginScreenFlags flags, Hashtable data, string error)
    {
        Debug.Log("Show LoginScreen with flags: " + flags);
        _flags = flags;
        _data = data;
        // The cases compare the whole flags value, so a value with several bits set matches none
        // of them and lands in default, where the AllowBackOut and AllowGuestLogin bits are tested
        // one by one.
        switch ( flags )
        {
            case LoginScreenFlags.TOS:
                GameObject tos = ScreenManager.Instance.GetPopup("LoginTosUI");
                // An already open popup is reused, so a repeated request only refreshes its data
                // and never opens a second copy.
                if ( tos == null ) tos =  ScreenManager.Instance.OpenPopup("LoginTosUI", true);
                tos.GetComponent<LoginTosUI>().SetData(data, false);
                break;
            case LoginScreenFlags.CreateUsername:
                GameObject create = ScreenManager.Instance.GetPopup("LoginCreateUI");
                if ( create == null ) create = ScreenManager.Instance.OpenPopup("LoginCreateUI", true);

                LoginCreateUI createUI = create.GetComponent<LoginCreateUI>();
                createUI.SetData(data);
                break;
            case LoginScreenFlags.EmailMerge:
                // Unlike the TOS and CreateUsername cases, an already open merge popup is left as
                // it is and does not receive the new data.
                if ( ScreenManager.Instance.GetPopup("LoginMergeUI") == null )
                {
                    GameObject merge =  ScreenManager.Instance.OpenPopup("LoginMergeUI", true);
                    merge.GetComponent<LoginMergeUI>().SetData(data);
                }
                break;
            case LoginScreenFlags.ChangeName:
                ScreenManager.Instance.OpenScreen("LoginNameUI", false);
                break;
            case LoginScreenFlags.InvalidCredentials:
                // With an error text, the existing-account popup opens only after the error popup
                // is dismissed; without one, it opens at once.
                if ( !string.IsNullOrEmpty(error) )
                {
                    ScreenManager.Instance.ShowError(error, EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (callbackButton) => { InvalidCredentialLogin(); }), true, 1.0f);
                }
                else
                {
                    InvalidCredentialLogin();
                }
                break;
            case LoginScreenFlags.SelectCreateOrExisting:

                // The create-or-existing choice is skipped here: this request goes straight to a
                // guest login.
                Hub.Instance.LoginManager.LoginGuest();
                
                
                break;
            default:
                Debug.Log("Showing login screen for type: " + LoginType);
                switch ( LoginType )
                {
                    case LoginSelect.Create:
                        LoginCreateUI login = ScreenManager.Instance.OpenPopup("LoginCreateUI", true).GetComponent<LoginCreateUI>();
                        if((flags & LoginScreenFlags.AllowBackOut) != 0)
                        {
                            login.SetAllowBackout(true);
                        }
                        break;
                    case LoginSelect.Existing:
                        LoginExistingUI existing = ScreenManager.Instance.OpenPopup("LoginExistingUI", true).GetComponent<LoginExistingUI>();
                        if((flags & LoginScreenFlags.AllowGuestLogin) != 0)
                        {
                            existing.ShowGuestLoginButton();
                        }
                        break;
                    default:
                        Debug.LogWarning("NOT IMPLEMENTED");
                        Hub.Instance.LoginManager.LoginGuest();
                        break;
                }

                // Every open login screen, not only the one just opened, receives the email and
                // password stored in PlayerPrefs. Screens without SetEmail or SetPassword ignore
                // the message, and missing keys give empty strings.
                List<GameObject> loginScreens = GetLoginScreens();
                foreach ( var loginScreen in loginScreens )
                {
                    loginScreen.SendMessage("SetEmail", PlayerPrefs.GetString("sparx-email", string.Empty), SendMessageOptions.DontRequireReceiver);
                    loginScreen.SendMessage("SetPassword", PlayerPrefs.GetString("sparx-password", string.Empty), SendMessageOptions.DontRequireReceiver);
                }
                break;
        }
    }

    private void InvalidCredentialLogin()
    {
        // Nothing opens while a merge screen exists or the existing-account popup is already open,
        // so repeated credential errors never stack popups.
        if ( ScreenManager.Instance.FindScreen("LoginMergeUI", false) == null && !ScreenManager.Instance.IsPopupOpen("LoginExistingUI") )
        {
            GameObject loginView =  ScreenManager.Instance.OpenPopup("LoginExistingUI", true);
            LoginExistingUI existing = loginView.GetComponent<LoginExistingUI>();
            // Closing this popup without logging in falls back to a guest login.
            existing.onCloseCallback = EB.SafeAction.Wrap(this, () =>
            {
                Hub.Instance.LoginManager.LoginGuest();
            });
        }
    }

    public void CloseLoginScreen()
    {
        Debug.Log("CloseLoginScreen");
    }

    public void EnableInput(bool enabled)
    {
        Debug.Log("Enable Input: " + enabled);
        // Disabling input shows the blocking "please wait" overlay only while a login screen is
        // open; otherwise it just logs the active screen name. Enabling always hides the overlay.
        if ( enabled == false )
        {
            List<GameObject> loginScreens = GetLoginScreens();
            if ( loginScreens.Count > 0 )
            {
                Debug.Log("This is a login screen, disabling input!");
                ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
            }
            else
            {
                GameObject active = ScreenManager.Instance.GetActiveScreen();
                string name = active != null ? active.name : "no screen";
                Debug.Log("Not a login screen: " + name);
            }
        }
        else
        {
            ScreenManager.Instance.HideBlockingOperationUI();
        }
    }

    public void OnLoggedIn()
    {
        Debug.Log("Logged In");
        // Tuning data is loaded and the OnLoggedIn broadcast is sent while IsLoggingIn is still
        // true. Setup.OnLoggedIn runs last, after JustLoggedIn has been set.
        Setup.Instance.LoadTuningData();
        ScreenManager.Instance.gameObject.BroadcastMessage("OnLoggedIn", SendMessageOptions.DontRequireReceiver);

        AchievementManager.OnLoggedInToPrivetor();

        IsLoggingIn = false;
        JustLoggedIn = true;
        Setup.Instance.OnLoggedIn();
    }

    /// <summary>
    /// Closes LoginNameUI if it is open, waits one fixed update, then asks the login manager to
    /// start a name change.
    /// </summary>
    private IEnumerator HandleNameError()
    {
        if ( ScreenManager.Instance.GetScreen("LoginNameUI") != null )
        {
            ScreenManager.Instance.CloseScreen("LoginNameUI");
        }
        yield return new WaitForFixedUpdate();
        Hub.Instance.LoginManager.ChangeName();
    }

    public void OnLoginFailed(string error, bool silent, bool fatal)
    {
        IsLoggingIn = false;
        Debug.Log("[" + Time.frameCount + "] Login failed " + error + " flags is " + _flags);

        // A paused game is resumed because HandleLoginFailed yields on WaitForFixedUpdate, which
        // never resumes while timeScale is 0.
        if ( Time.timeScale == 0 ) Time.timeScale = 1;

        // The "LoginFail" loading screen is keyed apart from "Login" and stays up until
        // HandleLoginFailed hides it on its last line.
        ScreenManager.Instance.DisplayLoadingScreen(true, "LoginFail");
        // Starting the coroutine by name passes error as its single argument.
        StartCoroutine("HandleLoginFailed", error);
    }

    private IEnumerator HandleLoginFailed(string error)
    {
        yield return new WaitForFixedUpdate();

        // An empty error is taken as a cue to fall back to a guest login, so IsLoggingIn is raised
        // again.
        if (string.IsNullOrEmpty(error))
        {
            Debug.Log("Login as guest");
            IsLoggingIn = true;
            Hub.Instance.LoginManager.LoginGuest();
        }
        else
        {
            ScreenManager.Instance.HideBlockingOperationUI();
            // The third ShowError argument is false when the text contains "email" and true
            // otherwise.
            bool showOops = !error.Contains("email");
            ScreenManager.Instance.ShowError(error, EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (callbackButton) =>
            {
                // The login is retried only if the manager is still logged out when the popup is
                // dismissed, so a login that finished in the meantime is not restarted.
                if ( Hub.Instance.LoginManager.LoginState == LoginState.OUT )
                {
                    Debug.Log("Attempt to relogin");
                    Login(false);
                }
            }), showOops);
        }

        ScreenManager.Instance.DisplayLoadingScreen(false, "LoginFail");
    }

    public void OnDisconnected(string error)
    {
        Debug.Log("OnDisconnected: " + error + ", IsLoggingIn = " + IsLoggingIn);

        if ( IsLoggingIn )
        {
            ScreenManager.Instance.gameObject.BroadcastMessage("OnLoggedOut", SendMessageOptions.DontRequireReceiver);
            // When we are first logging in and fail, send this event so that we can hide the loading
            // screen
        }
        else
        {
            // Outside a login attempt, a non-empty error gets a popup whose dismissal starts
            // HandleDisconnect; an empty error only clears the flag.
            if ( !string.IsNullOrEmpty(error) )
            {
                // The game is unpaused for the same reason as in OnLoginFailed: HandleDisconnect
                // yields on WaitForFixedUpdate.
                if ( Time.timeScale == 0 ) Time.timeScale = 1;
                ScreenManager.Instance.ShowError(error, EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (callbackButton) =>
                {
                    StartCoroutine(HandleDisconnect());
                }));
            }
        }
        IsLoggingIn = false;
    }

    /// <summary>
    /// Tears the game UI down before reconnecting: it broadcasts OnDisconnect, destroys sequences,
    /// closes all screens and popups, waits one fixed update, sets Setup.LoadMainSceneOnLogin and
    /// then logs in again.
    /// </summary>
    private IEnumerator HandleDisconnect()
    {
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_ERROR_DISCONNECT_TITLE", "ID_UI_ERROR_DISCONNECT_DESC", true, true);
        ScreenManager.Instance.DisplayLoadingScreen(true, "Disconnect");

        ScreenManager.Instance.gameObject.BroadcastMessage("OnDisconnect", SendMessageOptions.DontRequireReceiver);
        Setup.Instance.DestroyAllSequences();

        ScreenManager.Instance.CloseAllScreens();

        ScreenManager.Instance.CloseAllPopups();
        yield return new WaitForFixedUpdate();
        Setup.Instance.LoadMainSceneOnLogin = true;
        Login(false);
        ScreenManager.Instance.DisplayLoadingScreen(false, "Disconnect");
    }

    public void OnOfflineDataLoaded()
    {
    }

    /// <summary>
    /// When the confirmation callback runs, it opens storeUrl and starts a new login.
    /// </summary>
    public void OnNewVersionRequired( string storeUrl )
    {
        ScreenManager.Instance.ShowConfirmation("ID_UI_NEW_BUILD_TITLE", "ID_UI_NEW_BUILD_DESC", true, 
            ( callbackButton ) => {

            Application.OpenURL( storeUrl );
            Login(false);
        });
    }

    /// <summary>
    /// Popups are checked before screens for each name, so a name present as both is added once, as
    /// the popup. The result follows the order of loginScreenNames.
    /// </summary>
    private List<GameObject> GetLoginScreens()
    {
        List<GameObject> loginScreens = new List<GameObject>();

        for ( int i = 0; i < loginScreenNames.Length; ++i )
        {
            GameObject screen = ScreenManager.Instance.GetPopup(loginScreenNames[i]);
            if(screen != null)
            {
                loginScreens.Add(screen);
            }
            else
            {
                screen = ScreenManager.Instance.GetScreen(loginScreenNames[i]);
                if(screen != null)
                {
                    loginScreens.Add(screen);
                }
            }
        }

        return loginScreens;
    }

    /// <summary>
    /// Returns the first open popup in loginScreenNames order, ignoring screens that are not
    /// popups, or null when none is open.
    /// </summary>
    private GameObject GetTopLoginScreen()
    {
        for ( int i = 0; i < loginScreenNames.Length; ++i )
        {
            GameObject screen = ScreenManager.Instance.GetPopup(loginScreenNames[i]);
            if ( screen != null ) return screen;
        }
        return null;
    }
}
