/*
 * Base behaviour for popups. Unity's Awake, Start and Update are forwarded to virtual hooks so
 * subclasses can extend them. SetParameters fills labels found by child name, lays out the buttons
 * for the popup type and loads an optional image from the texture pool. Closing runs Close or
 * ClosePopup into OnClose and then OnTransitionOutComplete, which asks ScreenManager to close the
 * popup and then hands the pressed button to _callback. Opening completes at once through
 * HandleOpenPopup. The texture name is kept so OnDestroy can release what was loaded.
 */
using UnityEngine;

public class PopupScript : MonoBehaviour
{
    public enum POPUP_TYPE
    {
        OK,
        OK_CANCEL,
        LEAVE_SOFT_HARD
    };

    public enum CALLBACK_BUTTON
    {
        OK,
        CANCEL,
        CLOSE,
        SOFT_PURCHASE,
        HARD_PURCHASE
    }

	public EB.Action<CALLBACK_BUTTON> _callback = null;
 
    public GameObject parentScreen;

    public GameObject _okGameObject;
    public GameObject _cancelGameObject;
	public GameObject _leaveGameObject = null;

    /// <summary>
    /// In this class it is only set, to CLOSE, by Close.
    /// </summary>
    protected CALLBACK_BUTTON _pressedButton;

    protected bool _disableBackButton = false;
	
	private string texName;
    protected POPUP_TYPE _popupType = POPUP_TYPE.OK;

    /// <summary>
    /// Only x and z of these presets are used; each button keeps its own current y.
    /// </summary>
    public Vector3 _rightButtonPosition = new Vector3(194, -76, -1);
    public Vector3 _leftButtonPosition = new Vector3(-229, -76, -1);
    public Vector3 _centerButtonPosition = new Vector3(0, -76, -1);
    
    public bool showCloseButton = true;

    public void SetParentScreen(GameObject parentScreen)
    {
        this.parentScreen = parentScreen;
    }

    public void ClosePopup()
    {
        OnClose();
    }

    protected virtual void OnAwake()
    {
    }

    protected virtual void OnStart()
    {
		// The close button is looked up by child name and its visibility follows showCloseButton;
		// a button that is found must carry a ButtonScript.
		GameObject closeButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
        if (closeButton != null)
		{
			NGUITools.SetActive(closeButton, showCloseButton);
			ButtonScript closeButtonScript = EB.Util.FindComponent<ButtonScript>(closeButton);
            // Clicking the close button goes through Close, which reports CLOSE, and then OnClose, as ClosePopup does.
            closeButtonScript.onButtonClick += Close;
        }

        GameObject titleObj = EB.Util.GetObjectExactMatch(gameObject, "LabelPopupTitle");
        UILabel title = EB.Util.FindComponent<UILabel>(titleObj);
        EB.UIUtils.ResizeLabelForText(title);
    }
	
	protected virtual void SetParameters(string title, string subtitle, string desc, POPUP_TYPE popupType, string textureName)
	{
		// The shorter overloads pass default label strings for the button labels they leave out,
		// and all of them end in the eight-argument version.
		SetParameters (title, subtitle, desc, popupType, textureName, "ID_UI_COMMON_OK", "ID_UI_COMMON_CANCEL", "ID_UI_VISUALCONFIRM_LEAVE");
	}

    protected virtual void SetParameters(string title, string subtitle, string desc, POPUP_TYPE popupType, string textureName, string okLabel, string cancelLabel)
    {
		SetParameters (title, subtitle, desc, popupType, textureName, okLabel, cancelLabel, "ID_UI_VISUALCONFIRM_LEAVE");
	}

    protected virtual void SetParameters(string title, string subtitle, string desc, POPUP_TYPE popupType, string textureName, string okLabel, string cancelLabel, string leaveLabel)
    {
        // Subclasses reading _popupType see the last type passed here; it defaults to OK.
        _popupType = popupType;
        
        texName = textureName;

        EB.UIUtils.SetLabelContents(gameObject, "LabelPopupTitle", title);
		EB.UIUtils.SetLabelContents(gameObject, "LabelSubtitle", subtitle);
        EB.UIUtils.SetLabelContents(gameObject, "LabelDesc", desc);
		EB.UIUtils.SetLabelContents(gameObject, "LabelBtnOk", okLabel);
		EB.UIUtils.SetLabelContents(gameObject, "LabelBtnCancel", cancelLabel);
		EB.UIUtils.SetLabelContents(gameObject, "LabelBtnLeave", leaveLabel);

        // OK centres the OK button and hides cancel and leave. OK_CANCEL puts OK on the right and
        // cancel on the left. LEAVE_SOFT_HARD puts OK on the right, cancel in the centre and leave
        // on the left. Any button field left null is skipped.
        switch (popupType)
        {
            case (POPUP_TYPE.OK): 
                if (_okGameObject != null)
                {
                    NGUITools.SetActive(_okGameObject, true);
                    _okGameObject.transform.localPosition = new Vector3(_centerButtonPosition.x, _okGameObject.transform.localPosition.y, _centerButtonPosition.z);
                }
                if (_cancelGameObject != null){NGUITools.SetActive(_cancelGameObject, false);}
			if (_leaveGameObject != null){
					NGUITools.SetActive(_leaveGameObject, false);
				}
                break;
            case (POPUP_TYPE.OK_CANCEL):
                if (_okGameObject != null)
                {
                    NGUITools.SetActive(_okGameObject, true);
                    _okGameObject.transform.localPosition = new Vector3(_rightButtonPosition.x, _okGameObject.transform.localPosition.y, _rightButtonPosition.z);
                }
                if (_cancelGameObject != null)
                {
                    NGUITools.SetActive(_cancelGameObject, true);
                    _cancelGameObject.transform.localPosition = new Vector3(_leftButtonPosition.x, _cancelGameObject.transform.localPosition.y, _leftButtonPosition.z);
                }
			if (_leaveGameObject != null){
					NGUITools.SetActive(_leaveGameObject, false);
				}
                break;
		case (POPUP_TYPE.LEAVE_SOFT_HARD):
			if (_okGameObject != null)
			{
				NGUITools.SetActive(_okGameObject, true);
				_okGameObject.transform.localPosition = new Vector3(_rightButtonPosition.x, _okGameObject.transform.localPosition.y, _rightButtonPosition.z);
			}
			if (_cancelGameObject != null)
			{
				NGUITools.SetActive(_cancelGameObject, true);
				_cancelGameObject.transform.localPosition = new Vector3(_centerButtonPosition.x, _cancelGameObject.transform.localPosition.y, _centerButtonPosition.z);
			}
			if (_leaveGameObject != null){
				NGUITools.SetActive(_leaveGameObject, true);
				_leaveGameObject.transform.localPosition = new Vector3(_leftButtonPosition.x, _cancelGameObject.transform.localPosition.y, _leftButtonPosition.z);
			}
			break;
        }

        // With no texture name the PopupImage child is hidden, and OnDestroy then has nothing to
        // release.
        if (!string.IsNullOrEmpty(textureName))
        {
            TexturePoolManager.Instance.LoadTexture(textureName, this, OnTextureLoaded);
        }
        else
        {
            GameObject go = EB.Util.GetObjectExactMatch(gameObject, "PopupImage");
            NGUITools.SetActive(go, false);
        }
    }

    void OnTextureLoaded(Texture2D tex)
    {
        // A failed load is ignored and leaves the image as it was; a loaded texture goes on the
        // child named Texture.
        if (tex == null)
        {
            return;
        }
        EB.Debug.Log("OnTextureLoaded: " + tex.name);

        GameObject texture = EB.Util.GetObjectExactMatch(gameObject, "Texture");
        UITexture component = texture.GetComponent<UITexture>();
        component.mainTexture = tex;
    }

    protected virtual void OnDestroy()
    {
        if (!string.IsNullOrEmpty(texName))
        {
            TexturePoolManager.Instance.ReleaseTexture(texName);
        }
    }

    protected virtual void OnUpdate()
    {        
    }

    protected virtual void HandleOpenPopup()
    {
        OnTransitionInComplete();
    }

    protected virtual void OnClose()
    {
        OnTransitionOutComplete();
    }

    protected virtual void OnTransitionInComplete()
    {
        
    }

    protected virtual void OnTransitionOutComplete()
    {
		string typeName = GetType ().ToString();
		// Subclasses close by their type name; the base class uses the parameterless ClosePopup.
		if (typeName != "PopupScript") {
			ScreenManager.Instance.ClosePopup(typeName);
		} else {
			ScreenManager.Instance.ClosePopup();			
		}
		
        // The callback runs after the popup has been closed. _pressedButton keeps its default, OK,
        // unless a subclass or the close button sets it.
        if (_callback != null)
        {
            _callback(_pressedButton);
        }
    }


    void Start()
    {
        OnStart();
    }

    void Awake()
    {
        OnAwake();
    }

    void Update()
    {
		string typeName = GetType ().ToString();
        OnUpdate();
    }

    void OnOpenPopup()
    {
        HandleOpenPopup();
    }

	protected virtual void Close(GameObject caller)
	{
		// Recording CLOSE before OnClose lets the callback tell the close button apart from other
		// buttons.
		_pressedButton = CALLBACK_BUTTON.CLOSE;
		OnClose();
	}

    void UpdateLabelContents()
    {
    }

    protected virtual void OnBackClicked()
    {
    }
}
