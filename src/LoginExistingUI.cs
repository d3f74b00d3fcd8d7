/*
 * Drives the sign-in form for an existing account, with email and password inputs and login,
 * forgot-password, Facebook, create-new, play-as-guest and close buttons. Awake wires the guest,
 * create-new and Facebook buttons and hides the guest button until ShowGuestLoginButton turns it
 * on. Start wires the remaining buttons and the two inputs. Each input change stores its text and
 * recomputes whether the login and forgot-password buttons are enabled, comparing against the
 * values last sent by OnLogin. Close runs once, closing this popup and invoking onCloseCallback,
 * and keyboard display slides the form up and back.
 */
using UnityEngine;

public class LoginExistingUI : MonoBehaviour
{
	public Color disabledButtonTint;
	
	
	private Color defaultLoginButtonTint;
	private UISlicedSprite loginButtonBackground;
	private UISlicedSprite pwdButtonBackground;
	private UILabel pwdButtonQuestionMark;
	
	private string email = string.Empty;
	private string password = string.Empty;
	
	private string enteredEmail = string.Empty;
	private string enteredPassword = string.Empty;
	
	private GameObject _slider;
	private GameObject _sliderButton;
	private GameObject _buttonPlayAsGuest;
	private GameObject _noAccountLabel;
	private GameObject _buttonFacebook;
	private GameObject _buttonCreateNew;
	private Vector3 _initialSliderPos;
	private Vector3 _initialButtonPos;
	
	/// <summary>
	/// Set by Close so repeated closes are ignored. OnLoggedIn also closes the popup when it is
	/// set.
	/// </summary>
	private bool _closing = false;

	/// <summary>
	/// Invoked after the close request for this popup, and only on the first Close.
	/// </summary>
	public EB.Action onCloseCallback;
	
	public EB.Action PlayAsGuestCallback;
	public bool ShouldShowGuestButton;
	
	private bool loginButtonEnabled = true;
	private bool pwdResetButtonEnabled = true;
	
	public float keyboardSlideValue = 155.0f;
	public float buttonSlideValue = 45.0f;
	
	private UIInput[] _textInputFields = new UIInput[0];
	
	
	public void SetEmail(string email)
	{
		this.email = email;
	}
	
	public void SetPassword(string password)
	{
		this.password = password;
	}
	
	public void SetCanSkip(bool canSkip)
	{
		EB.Debug.Log("> LoginExistingUI > canSkip > " + canSkip);
	}
	
	public void ShowGuestLoginButton()
	{
		NGUITools.SetActive(_buttonPlayAsGuest, true);
		NGUITools.SetActive(_noAccountLabel, true);
	}
	
	void Awake()
	{
		_buttonPlayAsGuest = EB.Util.GetObjectExactMatch(gameObject, "ButtonPlayAsGuest");
		ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(_buttonPlayAsGuest);
		buttonScript.onButtonClick += OnPlayAsGuest;
		NGUITools.SetActive(_buttonPlayAsGuest, false);
		
		_buttonCreateNew = EB.Util.GetObjectExactMatch(gameObject, "ButtonCreateNew");
		ButtonScript creatBtnScript = EB.Util.FindComponent<ButtonScript>(_buttonCreateNew);
		creatBtnScript.onButtonClick += OnCreateNew;
		
		_noAccountLabel = EB.Util.GetObjectExactMatch(gameObject, "NoAccountLabel");
		
		_buttonFacebook = EB.Util.GetObjectExactMatch(gameObject, "ButtonFacebook");
		// The Facebook button is optional; without it, nothing is wired for Facebook login.
		if(_buttonFacebook != null)
		{  
			ButtonScript fbScript  = EB.Util.FindComponent<ButtonScript>(_buttonFacebook);
			fbScript.onButtonClick += OnLoginFacebook;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		_slider = EB.Util.GetObjectExactMatch(gameObject, "Slider");
		_initialSliderPos = _slider.transform.localPosition;
		
		_sliderButton = EB.Util.GetObjectExactMatch(gameObject, "SliderButtons");
		_initialButtonPos = _sliderButton.transform.localPosition;
		
		GameObject buttonLogin = EB.Util.GetObjectExactMatch(gameObject, "ButtonLogin");
		ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(buttonLogin);
		buttonScript.onButtonClick += OnLogin;
		
		GameObject buttonLoginBackgroundGO = EB.Util.GetObjectExactMatch(buttonLogin, "Background");
		loginButtonBackground = EB.Util.FindComponent<UISlicedSprite>(buttonLoginBackgroundGO);
		defaultLoginButtonTint = loginButtonBackground.color;
	
        GameObject buttonPwd = EB.Util.GetObjectExactMatch(gameObject, "ButtonForgotPassword");

		GameObject buttonPwdBackgroundGO = EB.Util.GetObjectExactMatch(buttonPwd, "Background");
		buttonScript = EB.Util.FindComponent<ButtonScript>(buttonPwd);
		pwdButtonBackground = EB.Util.FindComponent<UISlicedSprite>(buttonPwdBackgroundGO);
		// The label is tinted together with the background by UpdatePasswordResetButton.
		pwdButtonQuestionMark = EB.Util.GetObjectExactMatch(buttonPwd, "Label").GetComponent<UILabel>();
		buttonScript.onButtonClick += OnForgotPassword;
		
		GameObject buttonBack = EB.Util.GetObjectExactMatch(gameObject, "ButtonClose");
		buttonScript = EB.Util.FindComponent<ButtonScript>(buttonBack);
		buttonScript.onButtonClick += Close;
		
		GameObject textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_Email");
    	UIInput textInputComp = EB.Util.FindComponent<UIInput> (textInput);
        textInputComp.onChanged += OnSubmitEmail;
		textInputComp.validator = EB.UIUtils.TextValidatorForEmail;
        textInputComp.onKeyboardDisplay += OnKeyboardDisplay;
		
        textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_Password");
    	textInputComp = EB.Util.FindComponent<UIInput> (textInput);
        textInputComp.onChanged += OnSubmitPassword;
		textInputComp.validator = EB.UIUtils.TextValidatorForPassword;
        textInputComp.onKeyboardDisplay += OnKeyboardDisplay;
         	
		_closing = false;
		
		// With nothing entered, both checks are false, so both buttons start disabled. An email
		// set through SetEmail before Start enables only the forgot-password button.
		UpdateLoginButton();
		UpdatePasswordResetButton();
		
		_textInputFields = gameObject.GetComponentsInChildren<UIInput>();
	}
	
	void OnLogin(GameObject caller)
	{
		// The snapshot makes HasValidData false for these exact credentials until an input changes
		// them.
		enteredEmail = email;
		enteredPassword = password;
		
		EB.Debug.Log("> LoginExistingUI > OnLogin > sending info to server ...");
		
		EB.Sparx.Hub.Instance.LoginManager.LoginEmail(email, password);
	}
	
	void OnLoginFacebook(GameObject caller)
	{
		EB.Sparx.Hub.Instance.LoginManager.LoginFacebook();
	}
	
	void OnForgotPassword(GameObject caller)
	{
		if (!string.IsNullOrEmpty(email))
		{
			EB.Sparx.Hub.Instance.LoginManager.ForgotPassword(email);
		}
	}

	void OnPlayAsGuest(GameObject caller)
	{
		// Setup flags are set and the main scene load requested before the session is logged out
		// and replaced by a guest login. The callback and Close run last.
		Setup.Instance.introDone = true;
		Setup.Instance.LoadMainSceneOnLogin = true;
		Setup.Instance.CarLoadComplete();
		
		Setup.Instance.LoadMainScene();
		
		
		EB.Sparx.Hub.Instance.LoginManager.Logout();
		EB.Sparx.Hub.Instance.LoginManager.LoginGuest();
		
		if (PlayAsGuestCallback != null)
		{
			PlayAsGuestCallback();	
		}
		Close(gameObject);
	}
	
	void OnCreateNew(GameObject caller)
	{
		LoginListener ll = Setup.Instance.loginListener;
		ll.LoginType = LoginListener.LoginSelect.Create;
		EB.Sparx.Hub.Instance.LoginManager.UpgradeWithBackout();
	}
	
	void Close(GameObject go)
	{
		if (_closing)
		{
			return;
		}
		
		EB.Debug.Log("> LoginExistingUI > OnBack");
		
		_closing = true;

		ScreenManager.Instance.ClosePopup("LoginExistingUI"); 
	
		if (onCloseCallback != null)
			onCloseCallback();

	}
	
    void OnSubmitEmail(string text)
    {
		EB.Debug.Log("submitting email");
        this.email = text;
        UpdateLoginButton();
        UpdatePasswordResetButton();
    }
	
	void OnSubmitPassword(string text)
	{
		EB.Debug.Log("submitting password");
        this.password = text;
		UpdateLoginButton();
        UpdatePasswordResetButton();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/// <summary>
	/// Example: after OnLogin sends "a" and "p", typing the same values gives false. Changing only
	/// the password to "q" gives true, since both fields are non-empty.
	/// </summary>
	bool HasValidData()
	{
		
		bool valid = false;
		
		if (enteredEmail != email || password != enteredPassword)
		{
			valid = (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password));
		}
		
		return valid;
	}
	
	/// <summary>
	/// True when the email is non-empty and differs from the one last sent by OnLogin.
	/// </summary>
	bool HasEmailData()
	{
		
		bool valid = false;
		
		if (enteredEmail != email)
		{
			valid = (!string.IsNullOrEmpty(email));
		}
		
		return valid;
	}
	
	void UpdateLoginButton()
	{
		bool validData = HasValidData();
		// Skips only when the button is already disabled and stays disabled. Every other case
		// rewrites the tint and collider.
		if (validData != loginButtonEnabled || loginButtonEnabled == true)
		{
			loginButtonEnabled = validData;
			loginButtonBackground.color = loginButtonEnabled ? defaultLoginButtonTint : disabledButtonTint;
			loginButtonBackground.collider.enabled = loginButtonEnabled;
		}
	}
	
	void UpdatePasswordResetButton()
	{
		// Enabled by a new non-empty email alone, or by the full login check. It reuses the login
		// button's default tint for both its background and its label.
		bool validData = HasEmailData() || HasValidData();
		if (validData != pwdResetButtonEnabled || pwdResetButtonEnabled == true)
		{
			pwdResetButtonEnabled = validData;
			pwdButtonBackground.color = pwdResetButtonEnabled ? defaultLoginButtonTint : disabledButtonTint;
			pwdButtonQuestionMark.color = pwdResetButtonEnabled ? defaultLoginButtonTint : disabledButtonTint;
			pwdButtonBackground.collider.enabled = pwdResetButtonEnabled;
		}
	}
	
	void ReportLoginError(string msg)
	{
		ScreenManager.Instance.ShowError( msg, null );
	}

	void OnLoggedIn ()
	{
		EB.Sparx.Hub hub = EB.Sparx.Hub.Instance;
		EB.Sparx.User user = hub.LoginManager.LocalUser;
		bool emailChecks = user.HasEmail;
		
		// Closes when Close already ran or when the logged-in user has an email.
		if((_closing || emailChecks))
		  ScreenManager.Instance.ClosePopup();
	}
	
	void OnKeyboardDisplay(bool show)
	{
		// _slider is found in Start, so keyboard events before then are ignored.
		if (_slider == null)
			return;
		
		if (show)
		{
			// Targets are offsets from positions captured in Start, so repeated show events don't
			// accumulate. Each move is linear over 0.1 s.
			AnimatePosition.Do(
				_slider,
				EZAnimation.ANIM_MODE.To, 
				_initialSliderPos + (Vector3.up * keyboardSlideValue),
				EZAnimation.linear,
				0.1f,
				0f
				);
			
			AnimatePosition.Do(
				_sliderButton,
				EZAnimation.ANIM_MODE.To, 
				_initialButtonPos + (Vector3.up * buttonSlideValue),
				EZAnimation.linear,
				0.1f,
				0f
				);
		}
		else
		{
			
			AnimatePosition.Do(
				_slider,
				EZAnimation.ANIM_MODE.To, 
				_initialSliderPos,
				EZAnimation.linear,
				0.1f,
				0f
				);
			AnimatePosition.Do(
				_sliderButton,
				EZAnimation.ANIM_MODE.To, 
				_initialButtonPos,
				EZAnimation.linear,
				0.1f,
				0f
				);
		}
	}
}
