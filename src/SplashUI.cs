/*
 * Runs the splash popup. On wake it loads a country-specific background through
 * TexturePoolManager, sets the tap prompt, decides whether tapping may continue yet, and hides the
 * login button for non-guest accounts. Update then polls, but only while this object is the active
 * popup, for a continue press or a gamepad activate. A press that comes before continuing is
 * allowed shows a wait prompt instead. OnCarLoaded later lifts that block, while OnLoggedIn and
 * OnLoginClicked hand off to the login flow and the main scene load.
 */
using UnityEngine;


public class SplashUI : MonoBehaviour
{
    //Widgets
    private UITexture _bgTexture = null;
    private GameObject _tapLabel;
    private GameObject _continueBtn;
    private GameObject _loginBtn;

    /// <summary>
    /// Gates the close path in Update. It is false after a finished tutorial until OnCarLoaded sets
    /// it, and true at once otherwise.
    /// </summary>
    private bool _allowContinue = false;      
    /// <summary>
    /// Latched by OnContinue and never cleared here. A press made while continuing is blocked is
    /// therefore acted on in the first Update after _allowContinue turns true.
    /// </summary>
    private bool _continuePressed = false;
    void Awake()
    {      
        _continueBtn = EB.Util.GetObjectExactMatch(this.gameObject, "Continue_btn");
        _loginBtn = EB.Util.GetObjectExactMatch(this.gameObject, "Login_btn");

        _bgTexture = EB.Util.GetObjectExactMatch(this.gameObject, "Logo_Fast").GetComponent<UITexture>();
        // The texture arrives later in OnTextureLoaded. The path is the folder plus the name
        // picked by GetScreenBGName, e.g. ui_splashscreen/SplashLogo_ENG for a country with no
        // case of its own.
        TexturePoolManager.Instance.LoadTexture("ui_splashscreen/" + GetScreenBGName(), this, new EB.Action<Texture2D>(this.OnTextureLoaded));

        _tapLabel = EB.Util.GetObjectExactMatch(this.gameObject, "Label_Tap");
        UILabel TapLabel = _tapLabel.GetComponent<UILabel>();
        // The label is set to the key string, and Update swaps it for the wait key when a press
        // comes too early.
        TapLabel.text = "ID_UI_TAP_TO_CONTINUE";

        // A player who has finished the tutorial must wait for OnCarLoaded before continuing; any
        // other player can continue straight away.
        if (TutorialManager.Instance.IsTutorialCompleted())
        {
            _allowContinue = false;
        }
        else
        {            
            _allowContinue = true;
        }

        
        // hide the login button if we are not in the guest state
        if (!EB.Sparx.Hub.Instance.LoginManager.IsGuestAccount)
        {
            NGUITools.SetActive(_loginBtn, false);
        }

        _continuePressed = false;
    }

    void OnCarLoaded()
    {
        _allowContinue = true;
    }

    void Update()
    {       
         // Close only if it's active     
        if (ScreenManager.Instance.GetActivePopup() != gameObject)
        {
            return;
        }
                
        if (_continuePressed || FastGamepad.ActivateButtonPressed())
        {           
            if (_allowContinue)
            {
                // Both the latched button flag and a gamepad press land here. The OnTapToSkip
                // event is raised on this object before the screen is closed.
                EB.Sequence.Component.Activate(this.gameObject, "OnTapToSkip", typeof(SequenceEvent_GameEvent));
                ScreenManager.Instance.CloseScreen();
            } 
            else if (_tapLabel != null)
            {
                UILabel label = _tapLabel.GetComponent<UILabel>();
                if (label != null) label.text = "ID_UI_PLEASE_WAIT";
            }
        }      
    }

    void OnContinue()
    {
        _continuePressed = true;
    }
        
    void OnLoggedIn()
    {
        // Flags the intro as done, closes the splash popup only when some popup is open, then
        // reports car loading complete and loads the main scene, in that order.
        Setup.Instance.introDone = true;

        if (ScreenManager.Instance.PopupOpen)
        {
            ScreenManager.Instance.ClosePopup("SplashUI");            
        }

        Setup.Instance.CarLoadComplete();
        Setup.Instance.LoadMainScene();
    }

    void OnLoginClicked()
    {
        LoginListener loginListener = Setup.Instance.loginListener;
        // Selects the existing-account path and turns off Setup's main scene load on login before
        // UpgradeWithGuestBtn is called.
        loginListener.LoginType = LoginListener.LoginSelect.Existing;

        Setup.Instance.LoadMainSceneOnLogin = false;

        EB.Sparx.Hub.Instance.LoginManager.UpgradeWithGuestBtn();

        // If the LoginExistingUI popup can be found, its play-as-guest callback is pointed at
        // closing this splash popup. If it cannot be found, no callback is set.
        GameObject loginUI = ScreenManager.Instance.GetPopup("LoginExistingUI");
        if (loginUI != null)
        {            
            loginUI.GetComponent<LoginExistingUI>().PlayAsGuestCallback = EB.SafeAction.Wrap(this, () =>
                {
                    ScreenManager.Instance.ClosePopup("SplashUI");
                });
        }
    }
                
    void OnBackClicked()
    {
        ScreenManager.Instance.OpenPopup("BackConfirmationUI", true);
    }

    void OnTextureLoaded(Texture2D texture)
    {
        // A null texture leaves the prefab's existing image untouched.
        if (texture != null)
        {
            // Replace texture and adjust aspect ratio.
            _bgTexture.mainTexture = texture;
            // Resizes the widget to the new texture's pixel size before the fade component is
            // handed the widget.
            _bgTexture.MakePixelPerfect();

            // With fade effect if applicable.
            _bgTexture.GetComponent<TextureFade>().SetTexture(_bgTexture);
        }
    }

    string GetScreenBGName()
    {
        // Chooses the splash art name by country. Every country without its own case falls through
        // to the English image.
        EB.Country country = EB.Version.GetCountry();

        switch (country)
        {   //LATAM
            case EB.Country.MX:
            case EB.Country.AR:
            case EB.Country.CL:
            case EB.Country.CO:
            case EB.Country.CR:
            case EB.Country.PE:
            case EB.Country.VE:
            case EB.Country.EC:
            case EB.Country.SG:
            case EB.Country.CA:

            case EB.Country.QA:
            case EB.Country.BH:
            case EB.Country.KW:
            case EB.Country.OM:
            case EB.Country.SA:
            case EB.Country.AE:
            case EB.Country.RO:
                return "SplashLogo_SP_LATAM";
            
             //ITALY
            case EB.Country.IT:
                return "SplashLogo_ITY";
            //RUSSIA
            case EB.Country.RU:
                return "SplashLogo_RUS";
            
            case EB.Country.ES:
                return "SplashLogo_SP_SPAIN";
            //JAPAN
            case EB.Country.JP:
                return "SplashLogo_JAP";
            //KOREA
            case EB.Country.KR:
                return "SplashLogo_KOR";
            //FRENCH
            case EB.Country.FR:
                return "SplashLogo_FR";
            //GERMAN
            case EB.Country.DE:
                return "SplashLogo_GER";
            //CHINA
            case EB.Country.CN:
                return "SplashLogo_SIM_CHN";
            case EB.Country.TW:
                return "SplashLogo_TRAD_CHN";
            //BRAZIL
            case EB.Country.BR:
                return "SplashLogo_BRZ"; 
            case EB.Country.PT:
                return "SplashLogo_POR"; 
            //HongKong
            case EB.Country.HK:
                return "SplashLogo_HK";
            case EB.Country.TR:
                return "SplashLogo_TR";
            //English worldwide.
            default:
                return "SplashLogo_ENG";
        }

    }
}
