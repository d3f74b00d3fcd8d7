/*
 * Drives a password prompt used to merge accounts for an email supplied through SetData. Start
 * wires the login, forgot-password and close buttons and the password input. The password reaches
 * the object from the input's submit event and from Update, which reads the field every frame, and
 * each read re-evaluates whether the login button is enabled. OnLogin passes the stored email,
 * password and data hashtable to the login manager's MergeAccount, and the keyboard slides the
 * form up and back.
 */
using UnityEngine;
using System.Collections;

public class LoginMergeUI : MonoBehaviour
{
	public Color disabledButtonTint;
	
	
	private Color defaultLoginButtonTint;
	private UISlicedSprite loginButtonBackground;
	
	private string password = string.Empty;
	
	private string _email = string.Empty;
	private Hashtable _data;
	
	private GameObject _slider;
	private GameObject _sliderButton;
	private Vector3 _initialSliderPos;
	private Vector3 _initialButtonPos;
	
	private bool loginButtonEnabled = true;
	
	public float keyboardSlideValue = 155.0f;
	public float buttonSlideValue = 45.0f;
	
	private UIInput[] _textInputFields = new UIInput[0];
	
	public void SetData(Hashtable data)
	{
		_data = data;
		// The email comes from the data's "email" entry, or is empty if that entry is missing, and
		// is shown in LabelEmail. The hashtable is kept for MergeAccount.
		_email = EB.Dot.String("email", data, string.Empty);
		EB.UIUtils.SetLabelContents(gameObject, "LabelEmail", _email);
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
		buttonScript = EB.Util.FindComponent<ButtonScript>(buttonPwd);
		buttonScript.onButtonClick += OnForgotPassword;
		
		GameObject buttonBack = EB.Util.GetObjectExactMatch(gameObject, "ButtonClose");
		buttonScript = EB.Util.FindComponent<ButtonScript>(buttonBack);
		buttonScript.onButtonClick += Close;
		
        GameObject textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_Password");
    	UIInput textInputComp = EB.Util.FindComponent<UIInput> (textInput);
        // Only a submit fires this handler; Update keeps the password in step with typing in
        // between.
        textInputComp.onSubmit += OnSubmitPassword;
		textInputComp.validator = EB.UIUtils.TextValidatorForPassword;
        textInputComp.onKeyboardDisplay += OnKeyboardDisplay;
		
		// With no password yet, HasValidData is false, so the button starts with the disabled tint
		// and its collider off.
		UpdateLoginButton();
		
		_textInputFields = gameObject.GetComponentsInChildren<UIInput>();
	}
	
	void OnLogin(GameObject caller)
	{
		EB.Debug.Log("> LoginExistingUI > OnLogin > sending info to server ...");
		
		EB.Sparx.Hub.Instance.LoginManager.MergeAccount( _email, password, _data);
	}
	
	void OnForgotPassword(GameObject caller)
	{
		// Forgot-password sends nothing until SetData has supplied a non-empty email.
		if (!string.IsNullOrEmpty(_email))
		{
			EB.Sparx.Hub.Instance.LoginManager.ForgotPassword(_email);
		}
	}
	
	void Close(GameObject go)
	{
		EB.Debug.Log("> LoginMergeUI > OnBack");
		
		ScreenManager.Instance.ClosePopup();
	}
	
	void OnSubmitPassword(string text)
	{
		password = text;
		UpdateLoginButton();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Looks up the input by name every frame and copies its text, then re-evaluates the
		// button.
		GameObject textInput = EB.Util.GetObjectExactMatch(gameObject, "Input_Password");
    	UIInput textInputComp = EB.Util.FindComponent<UIInput> (textInput);
		password = textInputComp.text;
        UpdateLoginButton();
	}
	
	bool HasValidData()
	{
		return (
			!string.IsNullOrEmpty(password)
		);
	}
	
	void UpdateLoginButton()
	{
		bool validData = HasValidData();
		// Writes the tint and collider only when the state flips, unlike the other forms'
		// versions, which also rewrite while enabled.
		if (validData != loginButtonEnabled)
		{
			loginButtonEnabled = validData;
			loginButtonBackground.color = loginButtonEnabled ? defaultLoginButtonTint : disabledButtonTint;
			loginButtonBackground.collider.enabled = loginButtonEnabled;
		}
	}
	
	void ReportLoginError(string msg)
	{
		ScreenManager.Instance.ShowError( msg, null );
	}
	
	void OnLoggedIn()
	{	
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
			// accumulate.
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
