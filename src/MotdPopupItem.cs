/*
 * Builds one message card in the message-of-the-day popup from its template. Awake caches the
 * optional image widgets. Init then wires the OK button, styles it, fills the title and starts any
 * texture loads. Subclasses add their own labels and main image after calling base.Init. OnDisplay
 * makes this card's URL handler the global web-view callback, and that handler closes the popup
 * and opens a game screen chosen by the URL's first path segment. OnDestroy returns to the texture
 * pool each texture URL that was recorded.
 */
using UnityEngine;
using EB.Sparx;

public class MotdPopupItem : MonoBehaviour {

    /// <summary>
    /// Subclasses set this to the main image URL; when it is non-empty, OnDestroy releases it from
    /// the texture pool.
    /// </summary>
    public string _imageUrl = string.Empty;
    /// <summary>
    /// Stays empty unless an action image load was started, so OnDestroy releases only textures
    /// that were requested.
    /// </summary>
    public string _actionUrl = string.Empty;
    private MOTDTemplate _template;
    protected UITexture _texture;
    private MotdPopupUI _parent;
    private UITexture _actionTexture;

    /// <summary>
    /// Each widget stays null when its child object or its UITexture component is missing, and
    /// later code checks for that before loading into it.
    /// </summary>
    private void Awake() {
        GameObject go = EB.Util.GetObjectExactMatch(gameObject, "MOTD_Texture");
        if (go != null) {
            UITexture tex = go.GetComponent<UITexture>();
            if (tex != null) {
                _texture = tex;
            }
        }
        GameObject go2 = EB.Util.GetObjectExactMatch(gameObject, "Action_Texture");
        if (go2 != null) {
            UITexture tex = go2.GetComponent<UITexture>();
            if (tex != null) {
                _actionTexture = tex;
            }
        }
    }

    /// <summary>
    /// The button gets exactly one click handler: OnClose when the template has no call-to-action,
    /// otherwise OnAction.
    /// </summary>
    public virtual void Init(MOTDTemplate template, MotdPopupUI parent) {
        _template = template;
        _parent = parent;
        
        GameObject buttonOk = EB.Util.GetObjectExactMatch(gameObject, "ButtonOK");
        if (buttonOk != null) {
            ButtonScript button = EB.Util.FindComponent<ButtonScript>(buttonOk);            
            if (string.IsNullOrEmpty(template.CallToAction)) {
                // When the template gives no button text, a fixed label key is used.
                string btnText = string.IsNullOrEmpty(template.ActionButton) ? "ID_UI_COMMON_OK" : template.ActionButton;
                EB.UIUtils.SetLabelContents(buttonOk, "Label", btnText);
                button.onButtonClick += OnClose;
            }
            else {
                string btnText2 = string.IsNullOrEmpty(template.ActionButton) ? "ID_UI_MAP_GO" : template.ActionButton;
                EB.UIUtils.SetLabelContents(buttonOk, "Label", btnText2);
                button.onButtonClick += OnAction;
            }
            // White means no custom colour; any other ActionColour replaces the background sprite
            // and is used as the normal, pressed and hover colour.
            if (_template.ActionColour != Color.white) {
                GameObject bg = EB.Util.GetObjectExactMatch(buttonOk, "Background");
                UISlicedSprite sprite = bg.GetComponent<UISlicedSprite>();
                if (sprite != null) {
                    sprite.spriteName = "Button_Grey";
                    sprite.color = _template.ActionColour;
                }
                UIButton uiButton = bg.GetComponent<UIButton>();
                if (uiButton != null) {
                    uiButton.pressed = _template.ActionColour;
                    uiButton.hover = _template.ActionColour;
                }
            }
            // Loads only when the template names an image and the widget exists, so _actionUrl is
            // set exactly when a load was requested.
            if (!string.IsNullOrEmpty(_template.ActionImage) && _actionTexture != null) {
                _actionUrl = template.ActionImage;
                if (!string.IsNullOrEmpty(_actionUrl)) {
                    TexturePoolManager.Instance.LoadTexture(_actionUrl, this, OnActionTextureLoaded);
                }
            }
            // These colour overrides sit inside the button check, so a card without "ButtonOK"
            // keeps its default strip and subtitle colours.
            SetColourFromParam("subject_bg_colour", "bg_strip");
            SetColourFromParam("subject_colour", "LabelSubtitle");
        }
        GameObject go = EB.Util.GetObjectExactMatch(gameObject, "LabelPopupTitle");
        if (go != null) {
            UILabel label = EB.Util.FindComponent<UILabel>(go);
            // The title is always shown upper-cased.
            label.text = template.Title.ToUpper();
            label.enabled = true;
        }
    }

    /// <summary>
    /// The param string is parsed with the widget's current colour as the fallback, and the widget
    /// is written only when the result differs from it.
    /// </summary>
    private void SetColourFromParam(string key, string gameObjectName) {
        if (_template.Params.ContainsKey(key)) {
            GameObject panel = EB.Util.GetObjectExactMatch(gameObject, gameObjectName);
            if (panel != null) {
                UIWidget widget = panel.GetComponent<UIWidget>();
                if (widget != null) {
                    Color original = widget.color;
                    Color newColour = EB.Util.ColourFromString(_template.Params[key], original);
                    if (newColour != original) {
                        widget.color = newColour;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the exact spellings "&lt;br&gt;" and "&lt;BR&gt;" become newlines, and this happens
    /// before upper-casing: "Big&lt;br&gt;Sale" with toUpper gives "BIG\nSALE". A missing param
    /// clears the label instead of leaving its default text.
    /// </summary>
    protected void InitLabel(string labelName, string param, bool toUpper) {
        GameObject go = EB.Util.GetObjectExactMatch(gameObject, labelName);
        if (go != null) {
            UILabel label = go.GetComponent<UILabel>();
            if (label != null) {
                if (_template.Params.ContainsKey(param)) {
                    string text = _template.Params[param];
                    text = text.Replace("<br>", "\n");
                    text = text.Replace("<BR>", "\n");
                    label.text = (toUpper ? text.ToUpper() : text);
                }
                else {
                    label.text = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Only one handler can be registered, so the card most recently displayed owns web-view URL
    /// callbacks until another card replaces it or the popup clears it on destroy.
    /// </summary>
    public void OnDisplay() {
        WebViewCallbacks.ExecuteOnURL = OnCallToAction;
    }

    private void OnCallToAction(string url) {
        // The popup is closed before routing, so even an unknown URL dismisses it.
        _parent.ClosePopup();
        string source = url;
        // The search starts at index 1 to skip the leading slash: "/car/3" routes as "/car", while
        // "/store" has no second slash and is used whole.
        if (url.IndexOf("/",1) != -1) {
            source = url.Substring(0, url.IndexOf("/",1));
        }
        switch (source) {
            case "/store":
            ScreenManager.Instance.OpenPopup("StoreCurrencyUI");
            break;
            case "/gacha":
            ScreenManager.Instance.OpenScreen("NewGachaUI");
            ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
            break;
            case "/pu":
            ScreenManager.Instance.OpenScreen("PerformanceUpgradeUI");
            UICameraController.Instance.SelectionMade("PERFORMANCE");
            ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);      
            break;
            case "/vu":
            ScreenManager.Instance.OpenScreen("VisualUpgradeUI");
            UICameraController.Instance.SelectionMade("VISUAL");
            ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
            break;
            case "/car":
            GameObject go = ScreenManager.Instance.OpenScreen("MyCarsUI");
            if (go != null) {
                MyCarsUI cars = go.GetComponent<MyCarsUI>();
                if (cars != null) {
                    // The tier is read from the URL's last character only, one-based, and clamped
                    // to the enum's range: "/car/3" selects value 2, "/car/0" becomes 0. A
                    // non-digit leaves the tier unset, but the screen still opens.
                    string carString = url.Substring(url.Length - 1, 1);
                    int carTierNumber = 0;
                    EB.Debug.LogWarning("carString is " + carString);
                    if (int.TryParse(carString, out carTierNumber)) {
                        carTierNumber -= 1;
                        if (carTierNumber < 0) {
                            carTierNumber = 0;
                        }
                        else if (carTierNumber >= System.Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length) {
                            carTierNumber = System.Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length - 1;
                        }
                        cars.SetInitialCarTier((CarClass.CAR_CLASS)carTierNumber);
                    }
                    UICameraController.Instance.SelectionMade("MY_CARS");
                    ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);    
                }
            }
            break;
            case "/facebook":
            Hub.Instance.LoginManager.LoginFacebook();
            break;
            case "/map":
            // When the current car class is not unlocked on the map, nothing opens and the popup
            // is simply closed.
            if (MapManager.Instance.IsUnlocked(Profile.Instance.Recipe.CarClass)) {
                ScreenManager.Instance.OpenScreen("MapUI");
                UICameraController.Instance.SendMessage("NextSelected");
                ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);    
            }
            break;
            default:
            break;
        }
    }

    /// <summary>
    /// When CallToAction is empty, nothing happens and the popup stays open.
    /// </summary>
    protected virtual void OnAction(GameObject caller) {
        EB.Debug.LogWarning("OnAction!");
        if (!string.IsNullOrEmpty(_template.CallToAction)) {
            WebViewCallbacks.ForceExecuteOnUrl(_template.CallToAction);
        }
    }

    protected virtual void OnClose(GameObject caller) {
        _parent.ClosePopup();
    }

    /// <summary>
    /// The widget is activated before its texture is set, and a TextureFade component must sit on
    /// the same object.
    /// </summary>
    protected virtual void OnTextureLoaded(Texture2D texture) {
        EB.Debug.LogWarning("OnTextureLoaded");
        NGUITools.SetActive(_texture.gameObject, true);
        _texture.mainTexture = texture;
        _texture.GetComponent<TextureFade>().SetTexture(_texture);   
    }

    private void OnActionTextureLoaded(Texture2D texture) {
        EB.Debug.LogWarning("OnActionTextureLoaded");
        NGUITools.SetActive(_actionTexture.gameObject, true);
        _actionTexture.mainTexture = texture;
        _actionTexture.GetComponent<TextureFade>().SetTexture(_actionTexture);   
    }

    /// <summary>
    /// Releases happen per URL, matching the one LoadTexture call made for each.
    /// </summary>
    protected virtual void OnDestroy() {        
        if (!string.IsNullOrEmpty(_imageUrl)) {
            TexturePoolManager.Instance.ReleaseTexture(_imageUrl);
        }
        if (!string.IsNullOrEmpty(_actionUrl)) {
            TexturePoolManager.Instance.ReleaseTexture(_actionUrl);
        }
    }
}
