/*
 * Drives an account-creation form with email, password and repeat-password inputs. Start looks up
 * child objects by exact name and wires the login and close buttons and the three inputs. Each
 * input change stores its text and re-evaluates whether the login button is enabled. OnLogin sends
 * the stored values, with any hashtable given to SetData, to the login manager's CreateAccount.
 * SetData can prefill the email and lock its field, and while the on-screen keyboard shows, the
 * slider and login button slide up by the configurable amounts and slide back when it hides.
 */
using UnityEngine;
using System.Collections;

public class LoginCreateUI : MonoBehaviour
{
	public Color disabledButtonTint;
	
	
	private Color defaultLoginButtonTint;
	private UISlicedSprite loginButtonBackground;
	
	private string email = string.Empty;
	private string password = string.Empty;
	private string passwordRepeat = string.Empty;
	
	/// <summary>
	/// Values captured by OnLogin. HasValidData compares against them, so the exact email and
	/// password just sent don't count as new input.
	/// </summary>
	private string enteredEmail = string.Empty;
	private string enteredPassword = string.Empty;
	private string enteredPasswordRepeat = string.Empty;
	
	private Hashtable _loginData;
	/// <summary>
	/// Decides what Close does: false starts a guest login, true only closes this popup by name.
	/// </summary>
	private bool _canBackout = false;
	
	private GameObject _slider;
	private GameObject _loginButton;
	private Vector3 _initialSliderPos;
	private Vector3 _initialLoginButtonPos;
	
	public float keyboardSlideValue = 155.0f;
	public float buttonSlideValue = 45.0f;
	
	private UIInput[] _textInputFields = new UIInput[0];
	private bool loginButtonEnabled = true;
	
	
	public void SetEmail(string email)
	{
		
		// The stored email is always replaced, but the input text only changes for a non-empty
		// email, so an empty value leaves the field showing whatever it had.
		GameObject textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_Email");
	
    	UIInput textInputComp = EB.Util.FindComponent<UIInput> (textInput);
            
        this.email = email;

		if (!string.IsNullOrEmpty(email))
			textInputComp.text = email;
	}
	
	public void SetPassword(string password)
	{
		this.password = password;
	}
	
	public void SetCanSkip(bool canSkip)
	{
		EB.Debug.Log("> LoginCreateUI > canSkip > " + canSkip);
	}
	
	public void SetAllowBackout(bool allow)
	{
		_canBackout = allow;
	}

	public void SetData(Hashtable data)
	{
		_loginData = data;
	
		GameObject textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_Email");
    	UIInput textInputComp = EB.Util.FindComponent<UIInput> (textInput);

		// An email present in the data is put in the field and the input component is disabled.
		// Without one, the field is cleared and re-enabled.
		string fbEmail = EB.Dot.String("email", _loginData, string.Empty);
		if (!string.IsNullOrEmpty(fbEmail))
		{
			email = fbEmail;
			textInputComp.text = fbEmail;
			textInputComp.enabled = false;
		}
		else
		{
			email = string.Empty;
            textInputComp.text = email;
			textInputComp.enabled = true;
		}
	}
	
	void Awake()
	{
		GameObject textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_Email");
    	UIInput textInputComp = EB.Util.FindComponent<UIInput> (textInput);
		
		string defaultEmailText = EB.Localizer.Format("ID_UI_LOGIN_INPUT");
		textInputComp.defaultText = defaultEmailText;
	}
	
	// Use this for initialization
	void Start ()
	{
		_slider = EB.Util.GetObjectExactMatch(gameObject, "Slider");
		_initialSliderPos = _slider.transform.localPosition;
		
		GameObject buttonLogin = EB.Util.GetObjectExactMatch(gameObject, "ButtonLogin");
		ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(buttonLogin);
		buttonScript.onButtonClick += OnLogin;
		
		_loginButton = buttonLogin;
		_initialLoginButtonPos = _loginButton.transform.localPosition;
		
		GameObject buttonLoginBackgroundGO = EB.Util.GetObjectExactMatch(buttonLogin, "Background");
		loginButtonBackground = EB.Util.FindComponent<UISlicedSprite>(buttonLoginBackgroundGO);
		// Kept as the enabled tint that UpdateLoginButton restores.
		defaultLoginButtonTint = loginButtonBackground.color;
		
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
		
        textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_PasswordRepeat");
    	textInputComp = EB.Util.FindComponent<UIInput> (textInput);
        textInputComp.onChanged += OnSubmitPasswordRepeat;
		textInputComp.validator = EB.UIUtils.TextValidatorForPassword;
        textInputComp.onKeyboardDisplay += OnKeyboardDisplay;
		
		// Sets the starting state: with nothing typed, HasValidData is false, so the button starts
		// with the disabled tint and its collider off.
		UpdateLoginButton();
		
		_textInputFields = gameObject.GetComponentsInChildren<UIInput>();
	}
	
	void OnLogin(GameObject caller)
	{
		enteredEmail = email;
		enteredPassword = password;
		enteredPasswordRepeat = passwordRepeat;
		
		EB.Debug.Log("> LoginCreateUI > OnLogin > sending info to server ...");
		
		// _loginData stays null unless SetData ran first.
		EB.Sparx.Hub.Instance.LoginManager.CreateAccount(email, password, passwordRepeat, _loginData);
	}
	
	void Close(GameObject go)
	{
		EB.Debug.Log("> LoginCreateUI > OnBack");
		
		if (!_canBackout)
		{
			EB.Sparx.Hub.Instance.LoginManager.LoginGuest();
		}
		else
		{
			ScreenManager.Instance.ClosePopup("LoginCreateUI");
		}
	}
	
	bool HasValidData()
	{
		bool valid = false;
		
		// Example: nothing sent yet, email "a", password "p", repeat "q". The email differs from
		// the empty snapshot, so the result is true even though the passwords differ. After
		// OnLogin sends those, only a new email, or a new password matching the repeat, can make
		// it true.
		if (enteredEmail != email || (enteredPassword != password && passwordRepeat == password) )
		{
			valid = (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(passwordRepeat));
		}
		
		return valid;
	}
	
	void ReportLoginError(string msg)
	{
		ScreenManager.Instance.ShowError( msg, null );
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
    void OnSubmitEmail(string text)
    {
        this.email = text;
		UpdateLoginButton();
    }
	
	void OnSubmitPassword(string text)
	{
        this.password = text;
		UpdateLoginButton();
	}
	
	void OnSubmitPasswordRepeat(string text)
	{
        this.passwordRepeat = text;
		UpdateLoginButton();
	}
	
	void OnKeyboardDisplay(bool show)
	{
		// _slider is found in Start, so keyboard events before Start do nothing.
		if (_slider == null)
			return;
		
		if (show)
		{
			// Targets are absolute offsets from positions captured in Start, so repeated show
			// events don't push the form further. Each move is linear over 0.1 s.
			AnimatePosition.Do(
				_slider,
				EZAnimation.ANIM_MODE.To, 
				_initialSliderPos + (Vector3.up * keyboardSlideValue),
				EZAnimation.linear,
				0.1f,
				0f
				);
			
			AnimatePosition.Do(
				_loginButton,
				EZAnimation.ANIM_MODE.To, 
				_initialLoginButtonPos + (Vector3.up * buttonSlideValue),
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
				_loginButton,
				EZAnimation.ANIM_MODE.To, 
				_initialLoginButtonPos,
				EZAnimation.linear,
				0.1f,
				0f
				);
		}
	}
	
	void UpdateLoginButton()
	{
		bool validData = HasValidData();
		// Skips only when the button is already disabled and the data is still invalid. Every
		// other case rewrites the tint and collider.
		if (validData != loginButtonEnabled || validData == true)
		{
			loginButtonEnabled = validData;
			loginButtonBackground.color = loginButtonEnabled ? defaultLoginButtonTint : disabledButtonTint;
			loginButtonBackground.collider.enabled = loginButtonEnabled;
		}
	}
	
	void OnLoggedIn()
	{
		ScreenManager.Instance.ClosePopup();
	}
}
