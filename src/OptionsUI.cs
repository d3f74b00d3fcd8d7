/*
 * Drives the options screen: account buttons, audio sliders, unit toggle and links to legal,
 * support, forum and language screens. Awake finds child objects by exact name and lays out the
 * account buttons with Refresh. It then records each panel's resting position and parks it
 * off-screen. AnimateIn waits for the closing-background animation and slides the panels back in,
 * one after another. Refresh runs again after login, logout or Facebook disconnect so the button
 * visibility and layout follow the current Hub and user state. Camera rotation input is disabled
 * in Awake and re-enabled only when the back button is handled.
 */
using System.Collections;
using System.Collections.Specialized;
using UnityEngine;
using EB;
using EB.Sparx;

public class OptionsUI : MonoBehaviour 
{
	/// <summary>
	/// Instance of the ClosingBG prefab, parented to this screen; AnimateIn waits until its
	/// animation reports finished.
	/// </summary>
	private GameObject _animBG;
    /// <summary>
    /// Maps each animated panel to its resting local position. OrderedDictionary keeps insertion
    /// order, which sets the order of the staggered slide-in.
    /// </summary>
    private OrderedDictionary _originalPositions = new OrderedDictionary();
    /// <summary>
    /// Rebuilt by every Refresh with the three account-related buttons. AnimateInButtons reads it
    /// to stagger their slide-in.
    /// </summary>
    private OrderedDictionary _buttonPositions = new OrderedDictionary();

    private GameObject _title;
    private GameObject _topBox;

    private GameObject _gameBox;
    private GameObject _forumBox;
    private GameObject _supportBox;
    private GameObject _controls;

    private GameObject _accountButtons;
    private GameObject _login;
    private GameObject _logout;

    private GameObject _create;

    private GameObject _Legal;
    private GameObject _Privacy;

    private GameObject _fbLogin;
    private GameObject _termsOfService;

    private GameObject _username;

    private TopBarUI _topBarUI;

    private UITexture _flagDoubleIcon1;
    private UITexture _flagDoubleIcon2;
    private UITexture _flagSingleIcon;
    public UIFontBase smallerFontSelector;

    /// <summary>
    /// Camera controller whose input is blocked while this screen is open and restored in
    /// OnBackClicked.
    /// </summary>
    private CameraRotation cr;

    private UISlider _musicSlider;
    private UISlider _sfxSlider;
    private GameObject _unitToggle;
    private GameObject _locatorMetric;
    private GameObject _locatorImperial;

    private Id _playerId;

    // Account Anchors
    private GameObject _anchorFbLoginCreate;
    private GameObject _anchorLoginOnly;
    private GameObject _anchorLoginCreate;
    private GameObject _anchorFbLogin;

	/// <summary>
	/// Child lookups here use exact names, so renaming an object in the prefab leaves the matching
	/// field null.
	/// </summary>
	private void Awake()
	{
        cr = Util.FindComponent<CameraRotation>(Camera.mainCamera.gameObject);
        // Stops the world camera from rotating under the menu; OnBackClicked is the matching
        // EnableInput call.
        cr.DisableInput();
        _title = Util.GetObjectExactMatch(gameObject, "Title"); ;
        _topBox = Util.GetObjectExactMatch(gameObject, "TopBox"); ;
        _gameBox = Util.GetObjectExactMatch(gameObject, "GamesBox");
        _forumBox = Util.GetObjectExactMatch(gameObject, "ForumBox"); ;
        _supportBox = Util.GetObjectExactMatch(gameObject, "SupportBox"); ;
        _controls = Util.GetObjectExactMatch(gameObject, "ButtonControls");
        _username = Util.GetObjectExactMatch(gameObject, "PrivetorId");

        _topBarUI = Util.FindComponent<TopBarUI>(ScreenManager.Instance.gameObject);

        if (EBGamepad.Instance.GamepadType == EBGamepad.GAMEPAD_TYPE.KEYBOARD)
        {
            // The gamepad control-hints panel is hidden on keyboard. For the same reason it is
            // left out of the slide-in list below.
            NGUITools.SetActive(_controls, false);
        }

        _accountButtons = Util.GetObjectExactMatch(gameObject, "AccountButtons");
        _login = Util.GetObjectExactMatch(_accountButtons, "ButtonLogin");
        _logout = Util.GetObjectExactMatch(_accountButtons, "ButtonLogout");

        _create = Util.GetObjectExactMatch(gameObject, "ButtonCreate");

        _Legal = Util.GetObjectExactMatch(gameObject, "ButtonLegal");
        _Privacy = Util.GetObjectExactMatch(gameObject, "ButtonPrivacy");
        _fbLogin = Util.GetObjectExactMatch(gameObject, "ButtonFBLogout");
        _termsOfService = Util.GetObjectExactMatch(gameObject, "ButtonTos");

        _anchorFbLoginCreate = Util.GetObjectExactMatch(gameObject, "Anchor_FbLoginCreate");
        _anchorLoginOnly      = Util.GetObjectExactMatch(gameObject, "Anchor_LoginOnly");
        _anchorLoginCreate    = Util.GetObjectExactMatch(gameObject, "Anchor_LoginCreate");
        _anchorFbLogin        = Util.GetObjectExactMatch(gameObject, "Anchor_FbLogin");

        _unitToggle = Util.GetObjectExactMatch(gameObject, "ToggleIcon");
        _locatorMetric = Util.GetObjectExactMatch(gameObject, "LocatorMetric");
        _locatorImperial = Util.GetObjectExactMatch(gameObject, "LocatorImperial");
        // The toggle knob is placed directly, without animation, at the locator for the saved unit
        // setting. OnToggleUnit animates later changes.
        _unitToggle.transform.localPosition = EB.Options.UseImperial ? _locatorImperial.transform.localPosition : _locatorMetric.transform.localPosition;

		// add the animation close
		_animBG = GameObject.Instantiate( Resources.Load("UI/ClosingBG") ) as GameObject;
		_animBG.transform.parent = gameObject.transform;
		_animBG.transform.localScale = Vector3.one;
		_animBG.transform.localPosition = Vector3.zero;

        // Refresh must run before the positions are recorded, because it moves the account, create
        // and Facebook buttons to their anchors. The recorded values are therefore the anchored
        // layout the slide-in returns to.
        Refresh();
            
        // OrderedDictionary.Add rejects null and duplicate keys, so each of these lookups must
        // find a distinct object.
        _originalPositions.Add(_title, _title.transform.localPosition);
        _originalPositions.Add(_topBox, _topBox.transform.localPosition);
        _originalPositions.Add(_gameBox, _gameBox.transform.localPosition);
        _originalPositions.Add(_forumBox, _forumBox.transform.localPosition);
        _originalPositions.Add(_supportBox, _supportBox.transform.localPosition);
        _originalPositions.Add(_Legal, _Legal.transform.localPosition);
        _originalPositions.Add(_Privacy, _Privacy.transform.localPosition);
        _originalPositions.Add(_fbLogin, _fbLogin.transform.localPosition);
        _originalPositions.Add(_accountButtons, _accountButtons.transform.localPosition);
        _originalPositions.Add(_create, _create.transform.localPosition);
        _originalPositions.Add(_username, _username.transform.localPosition);
        _originalPositions.Add(_termsOfService, _termsOfService.transform.localPosition);
        
        if (EBGamepad.Instance.GamepadType != EBGamepad.GAMEPAD_TYPE.KEYBOARD)
        {
            _originalPositions.Add(_controls, _controls.transform.localPosition);
        }

        foreach(GameObject go in _originalPositions.Keys)
        {
            // Every recorded panel is parked far above the view so nothing shows before AnimateIn
            // slides it into place.
            go.transform.localPosition = new Vector3(0, 5000, 0);
        }

        _playerId = EB.Sparx.Hub.Instance.LoginManager.LocalUserId;

        _flagDoubleIcon1 = Util.GetObjectExactMatch(gameObject, "FlagDoubleIcon1").GetComponent<UITexture>();
        _flagDoubleIcon2 = Util.GetObjectExactMatch(gameObject, "FlagDoubleIcon2").GetComponent<UITexture>();
        _flagSingleIcon = Util.GetObjectExactMatch(gameObject, "FlagSingleIcon").GetComponent<UITexture>();

        // The games box collider is switched off when present, so clicks on that box are not
        // caught by it.
        GameObject gamesBoxCollider = Util.GetObjectExactMatch(_gameBox,  "Collider");
        if (gamesBoxCollider != null)
            NGUITools.SetActive(gamesBoxCollider, false);

        // hide the flags for now
        NGUITools.SetActive(_flagSingleIcon.transform.parent.parent.gameObject, false);
	}

    /// <summary>
    /// Slider values are read from AudioControl here rather than in Awake, so the sliders open at
    /// the current music and effects levels.
    /// </summary>
    private void Start()
    {
        _musicSlider = Util.FindComponent<UISlider>(Util.GetObjectExactMatch(gameObject, "MusicSlider"));
        _sfxSlider = Util.FindComponent<UISlider>(Util.GetObjectExactMatch(gameObject, "SFXSlider"));
        _musicSlider.sliderValue = AudioControl.MusicLevel;
        _sfxSlider.sliderValue = AudioControl.SFXLevel;

		// Runs as a coroutine because AnimateIn polls across frames until the background animation
		// ends.
		StartCoroutine(AnimateIn());
	}
	
	/// <summary>
	/// Each panel slides from 3000 units to the right of its resting position, over 0.4 seconds
	/// with a sine ease-out. Each start is delayed 0.08 seconds more than the one before. With the
	/// 13 panels recorded on gamepad, the last starts at 12 × 0.08 = 0.96 seconds and lands at 1.36
	/// seconds.
	/// </summary>
	private IEnumerator AnimateIn()
	{
		ClosingBG closingBG = _animBG.GetComponent<ClosingBG>();

		// wait
		while (!closingBG.AnimationFinished)
		{
			// Checks once per physics step until ClosingBG reports the animation finished.
			yield return new WaitForFixedUpdate();
		}
        
		const float duration = 0.4f;
		float curDelay = 0f;
		float delaySpacer = duration*0.2f;
        
        foreach (GameObject go in _originalPositions.Keys)
        {
            Vector3 origPos = (Vector3)_originalPositions[go];
            AnimatePosition.Do(go,
                                EZAnimation.ANIM_MODE.FromTo,
                                origPos + new Vector3(3000, 0, 0),
                                origPos,
                                new EZAnimation.Interpolator(EZAnimation.sinusOut),
                                (float)duration, curDelay);
            curDelay += delaySpacer;
        }
	}

    #region Async Loaded Images

    /// <summary>
    /// Uses the same offset, duration and stagger as AnimateIn, applied to the buttons recorded by
    /// Refresh. Three buttons start at 0, 0.08 and 0.16 seconds.
    /// </summary>
    private IEnumerator AnimateInButtons()
    {
        const float duration = 0.4f;
        float curDelay = 0f;
        float delaySpacer = duration * 0.2f;

        foreach (GameObject go in _buttonPositions.Keys)
        {
            Vector3 origPos = (Vector3)_buttonPositions[go];
            AnimatePosition.Do(go,
                                EZAnimation.ANIM_MODE.FromTo,
                                origPos + new Vector3(3000, 0, 0),
                                origPos,
                                new EZAnimation.Interpolator(EZAnimation.sinusOut),
                                (float)duration, curDelay); 
            curDelay += delaySpacer;
        }
        yield break;
    }

    /// <summary>
    /// English places the first texture in the first slot of the two-flag layout; other languages
    /// use the single-flag icon. A null texture leaves the current image unchanged.
    /// </summary>
    void OnTextureLoaded(Texture2D texture)
    {
        UITexture flagTxObj = (Profile.Instance.Language == EB.Language.ENGLISH) ? _flagDoubleIcon1 : _flagSingleIcon;

        if (texture != null)
        {
            flagTxObj.mainTexture = texture;
            flagTxObj.MakePixelPerfect();
            flagTxObj.GetComponent<TextureFade>().SetTexture(flagTxObj);
        }
    }
    
    /// <summary>
    /// Fills the second slot of the two-flag layout. As with the first texture, null is ignored.
    /// </summary>
    void OnSecondaryTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _flagDoubleIcon2.mainTexture = texture;
            _flagDoubleIcon2.MakePixelPerfect();
            _flagDoubleIcon2.GetComponent<TextureFade>().SetTexture(_flagDoubleIcon2);
        }
    }
    #endregion
    
    void OnOpenScreen()
    {
        
    }
    
    /// <summary>
    /// Refresh runs first so the button list is rebuilt from the new state before the buttons are
    /// animated.
    /// </summary>
    void OnLoggedIn()
    {
        Refresh();
        AnimateInButtons();
    }
    
    void OnLoggedOut()
    {
        Refresh();
        AnimateInButtons();
        if (_topBarUI != null)
        {
            // On logout the top bar's banners are switched off as well, when that bar was found in
            // Awake.
            _topBarUI.DisableBanners();
        }
    }
    
    /// <summary>
    /// Button layout depends on two facts: whether the Hub is READY, and whether the local user has
    /// an email. Not ready shows create and login. Ready with an email shows logout and the email
    /// address. Ready without an email shows create and login again.
    /// </summary>
    void Refresh()
    {
        bool persistent = Hub.Instance.State == HubState.READY;
        EB.Debug.Log("loggedIn: " + persistent);

        // emailOnly ends up true only when the Hub is ready and the user has an email; otherwise
        // it stays false.
        bool emailOnly = persistent;
        User user = Hub.Instance.LoginManager.LocalUser; // might be useful to see email or username
        // Label text defaults to the guest string id unless an email replaces it below.
        string userName = "ID_UI_OPTIONS_GUEST";
        
        if (persistent)
        {
            emailOnly = user.HasEmail;
            if (user.HasEmail)
            { 
                userName = user.Email;
                NGUITools.SetActive(_create, false);
                NGUITools.SetActive(_login, false);
                NGUITools.SetActive(_logout, true);
            }
            else
            {
                NGUITools.SetActive(_create, true);
                NGUITools.SetActive(_login, true);
                NGUITools.SetActive(_logout, false);
            }
        }
        else
        {
            NGUITools.SetActive(_create, true);
            NGUITools.SetActive(_login, true);
            NGUITools.SetActive(_logout, false);
        }
        
        // The terms-of-service button's visibility comes straight from tuning, whatever the login
        // state.
        NGUITools.SetActive(_termsOfService, Tuning.Instance.ToggleTermsOfServicesButton);
        
        UIUtils.SetLabelContents(_username, "PrivetorId", userName);
        
        // persistent is tested before user.HasEmail, so the user object is only read when the Hub
        // is ready. The Facebook button is offered only to a ready, emailed user who is not
        // already connected to Facebook.
        if (!Hub.Instance.FacebookManager.IsLoggedIn && persistent && user.HasEmail)
        {
            NGUITools.SetActive(_fbLogin, true);

            if (emailOnly)
            {
                EB.Debug.Log("FbLogout");
                GameObject nub = Util.GetObjectExactMatch(_anchorFbLogin, "Anchor_Fb");
                // Buttons are moved to world positions of child markers under the chosen anchor
                // object. This lets the prefab define each layout.
                _fbLogin.transform.position = nub.transform.position;
                GameObject nub2 = Util.GetObjectExactMatch(_anchorFbLogin, "Anchor_AccountButtons");
                _accountButtons.transform.position = nub2.transform.position;
            }
            else
            {
                EB.Debug.Log("FbLoginCreate");
                GameObject nub = Util.GetObjectExactMatch(_anchorFbLoginCreate, "Anchor_AccountButtons");
                _accountButtons.transform.position = nub.transform.position;
                GameObject nub2 = Util.GetObjectExactMatch(_anchorFbLoginCreate, "Anchor_Fb");
                _fbLogin.transform.position = nub2.transform.position;
                GameObject nub3 = Util.GetObjectExactMatch(_anchorFbLoginCreate, "Anchor_Create");
                _create.transform.position = nub3.transform.position;
            }
        }
        else
        {
            NGUITools.SetActive(_fbLogin, false);

            // In this branch emailOnly is true only for a ready, emailed user already connected to
            // Facebook. That user gets the single login-only anchor.
            if (emailOnly)
            {
                EB.Debug.Log("LoginOnly");
                _accountButtons.transform.position = _anchorLoginOnly.transform.position; 
            }
            else
            {
                EB.Debug.Log("LoginCreate");
                GameObject nub = Util.GetObjectExactMatch(_anchorLoginCreate, "Anchor_AccountButtons");
                _accountButtons.transform.position = nub.transform.position;
                GameObject nub2 = Util.GetObjectExactMatch(_anchorLoginCreate, "Anchor_Create");
                _create.transform.position = nub2.transform.position;
            }
        }

        // Cleared first because Add throws on a key that is already present, and Refresh runs on
        // every login change.
        _buttonPositions.Clear();

        _buttonPositions.Add(_fbLogin, _fbLogin.transform.localPosition);
        _buttonPositions.Add(_accountButtons, _accountButtons.transform.position);
        _buttonPositions.Add(_create, _fbLogin.transform.localPosition);
    }

    void OnChangeLanguage()
    {
        ScreenManager.Instance.OpenScreen("SelectLanguageUI", false);
    }

    void OnLogin()
    {
        LoginListener lis = Setup.Instance.loginListener;
        // The listener's login type is set before Upgrade so it knows this flow signs in to an
        // existing account; OnCreate sets Create instead.
        lis.LoginType = LoginListener.LoginSelect.Existing;
        EB.Sparx.Hub.Instance.LoginManager.Upgrade();
    }

    void OnCreate()
    {
        LoginListener lis = Setup.Instance.loginListener;
        lis.LoginType = LoginListener.LoginSelect.Create;
        EB.Sparx.Hub.Instance.LoginManager.Upgrade();
    }

    void OnControlsClicked()
    {
        if (EBGamepad.Instance.GamepadType == EBGamepad.GAMEPAD_TYPE.KEYBOARD)
            ScreenManager.Instance.OpenPopup("KeyboardControlsUI", true);
        else
            ScreenManager.Instance.OpenPopup("ControlsUI", true);
    }

    void OnTermsOfServiceClicked()
    {
        // An already-open terms popup is reused rather than opened a second time.
        GameObject tos = ScreenManager.Instance.GetPopup("LoginTosUI");
        if (tos == null)
            tos = ScreenManager.Instance.OpenPopup("LoginTosUI", true);

        // The blocking overlay stays up until the callback below hides it, on success and on
        // failure alike.
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        Hub.Instance.TosManager.GetToS((obj, obj1) =>
            {
                if (obj1 != null)
                {
                    // The popup's data is filled in only when the request returns data. With no
                    // data, an error is shown and the popup is closed instead.
                    tos.GetComponent<LoginTosUI>().SetData((Hashtable)obj1, true);
                }
                else
                {
                    ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN");
                    EB.Debug.LogError("Did not receive Terms of Service, closing Popup");
                    ScreenManager.Instance.ClosePopup("LoginTosUI");
                }
                ScreenManager.Instance.HideBlockingOperationUI();
            });
    }

    /// <summary>
    /// Handles the options back button press. Logic depends on whether the player is currently logged in or not.
    /// If they are currently logged in, simply remove the Options popup (This will leave the Main World up and ready to go).
    /// Otherwise trigger a post-login screen flow that will ultimately lead back to the Main World.
    /// </summary>
    /// <see cref="Setup.LoadMainSceneOnLogin"/>
    void OnBackClicked()
    {
        // Restores the camera input disabled in Awake, whichever branch follows.
        cr.EnableInput();
        
        ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", false);
               
        bool isLoggedIn = (Hub.Instance.LoginManager.LoginState == LoginState.Finished);

        if (!isLoggedIn)
        {
            // The flag is set before Login starts, so it is already in place when the login flow
            // reads it.
            Setup.Instance.LoadMainSceneOnLogin = true;

            Setup.Instance.Login(false);
        }
        else
        {
            // If player is currently logged in, just close the Options popup and return to where you were.
            ScreenManager.Instance.CloseScreen();
        }
    }

    /// <summary>
    /// Setup handles logout; this screen's layout is expected to update through OnLoggedOut.
    /// </summary>
    void OnLogout()
    {
        Setup.Instance.Logout();
    }

    /// <summary>
    /// The mute icon shows whenever the slider is at 0 or below and hides otherwise. Its active
    /// state is checked before hiding to skip a redundant call.
    /// </summary>
    void OnMusicSliderChange()
    {
        GameObject muteIcon = Util.GetObjectExactMatch(_musicSlider.gameObject, "NoSoundIcon");
        if (_musicSlider.sliderValue <= 0.0f)
        {
            muteIcon.SetActive(true);
        }
        else
        {
            if (muteIcon.activeSelf)
            {
                muteIcon.SetActive(false);
            }
        }

        float lastMusicLevel = AudioControl.MusicLevel;
        AudioControl.MusicLevel = _musicSlider.sliderValue;

        // The jukebox is enabled again only when music rises from exactly 0. For example, 0 to
        // 0.25 enables it, but 0.25 to 0.5 does not.
        if (lastMusicLevel == 0f && AudioControl.MusicLevel > 0f) { AudioControl.EnableJukebox(true); }
    }

    void OnSFXSliderChange()
    {
        GameObject muteIcon = Util.GetObjectExactMatch(_sfxSlider.gameObject, "NoSoundIcon");
        if (_sfxSlider.sliderValue <= 0.0f)
        {
            muteIcon.SetActive(true);
        }
        else
        {
            if (muteIcon.activeSelf)
            {
                muteIcon.SetActive(false);
            }
        }

        AudioControl.SFXLevel = _sfxSlider.sliderValue;
    }

	void OnSupport()
	{
        // The support address is fetched asynchronously, and the browser opens it when the
        // callback arrives.
        EB.Sparx.Hub.Instance.GetManager<LoginManagerPrivetor>().GetSupportUrl((err, url) =>
            {
                Application.OpenURL(url);
            });
	}
	
    void OnComingSoon()
    {
        ScreenManager.Instance.ShowComingSoon(true);
    }
    
	void OnLegal()
	{
		ScreenManager.Instance.OpenScreen("LegalTextUI", true);
	}

    void OnPrivacy()
    {
        var url = Tuning.Instance.URL_PRIVACY;
        Application.OpenURL(url);
    }

  void OnMoreGames()
  {
      MobileXPromoPlugin.ViewMoreGames();
  }

  void OnForum()
  {
	  string url = Tuning.Instance.ForumUrl;
      // The listed languages get their own forum address; every other language keeps the tuned
      // forum URL.
      switch (EB.Localizer.Current)
      {
      case EB.Language.NIHONGO:
          url = "http://community.example/forums/forumdisplay.php?944";
          break;
      case EB.Language.KOREAN:
          url = "http://community.example/forums/forumdisplay.php?986";
          break;
      case EB.Language.ITALIAN:
          url = "http://community.example/forums/forumdisplay.php?945";
          break;
      case EB.Language.FRENCH:
          url = "http://community.example/forums/forumdisplay.php?946";
          break;
      case EB.Language.SPANISH:
          url = "http://community.example/forums/forumdisplay.php?948";
          break;
      case EB.Language.GERMAN:
          url = "http://community.example/forums/forumdisplay.php?949";
          break;
      default:
          break;
      }
      
      EB.Debug.Log("OnForum url = " + url);
      // An empty result logs an error and falls back to the tuned forum URL before opening.
      if (string.IsNullOrEmpty(url))
      {
          EB.Debug.LogError("url for " + EB.Localizer.Current + " is null or empty!!!!");
          url = Tuning.Instance.ForumUrl;                  
      }
      Application.OpenURL(url);
  }

    void OnToggleUnit()
    {
        // The setting is flipped first, so the animation target below is the locator for the new
        // value.
        EB.Options.UseImperial = ! EB.Options.UseImperial;

        AnimatePosition.Do(_unitToggle, EZAnimation.ANIM_MODE.To,
                           EB.Options.UseImperial ? _locatorImperial.transform.localPosition : _locatorMetric.transform.localPosition, 
                           new EZAnimation.Interpolator(EZAnimation.sinusIn),
                           Tuning.Instance.ToggleDuration, Tuning.Instance.ToggleDelay);       
    }

    void OnLoginFacebook(GameObject caller)
    {
        Hub.Instance.LoginManager.LoginFacebook();
    }

    void OnFBLogout()
    {
        // After disconnecting, Refresh rebuilds the layout so the Facebook button and its anchor
        // reflect the new state.
        Hub.Instance.FacebookManager.Disconnect(true);
        Refresh();
        AnimateInButtons();
    }
}
