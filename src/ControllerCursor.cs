using UnityEngine;

/// <summary>
/// Gamepad-driven cursor that feeds NGUI: moves with sticks or dpad, raycasts the UI and sends
/// press, click, drag and selection. Last created instance is the static Instance.
/// </summary>
public class ControllerCursor : MonoBehaviour
{
	void Awake()
	{
		Instance = this;
		
		// NGUI calls CustomInput each input update, so the cursor runs inside NGUI's own input
		// pass.
		UICamera.onCustomInput = CustomInput;
	}
	
	void Start()
	{
	 	_cursorPos = new Vector2((float)Screen.width/2f, (float)Screen.height/2.0f);
		
		_pointer = gameObject.GetComponentInChildren<UITexture>();
		if (_uiCamera == null)
			_uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		
		// Set true first so the following disable call sees a change and actually hides the
		// pointer.
		_bEnable = true;
		_Enable(false,true);
		
	    EBGamepad.Instance.OnControllerConnectionChanged += HandleOnControllerConnectionChanged;	
	}
	
void HandleOnControllerConnectionChanged ()
	{
		EB.Debug.LogWarning("Got connection change!");
		// Extended gamepads and keyboards hide and disable the cursor whenever connections change.
		if( EBGamepad.Instance.GamepadType == EBGamepad.GAMEPAD_TYPE.EXTENDED_GAMEPAD || EBGamepad.Instance.GamepadType == EBGamepad.GAMEPAD_TYPE.KEYBOARD )
			_Enable(false, true);
	}


	void CustomInput()
	{
		if( !_bEnable )
			return;
		
		// Skips the frame while the gamepad instance is missing or destroyed.
		if ((bool)EBGamepad.Instance == false)
			return;
		
		// While locked, _delta is not refreshed; it is cleared on lock so the cursor stays put.
		if( !_bPosLock )
		{
			switch( EBGamepad.Instance.GamepadType )
			{
				//XBOX/PS3 - Gamepad
				case EBGamepad.GAMEPAD_TYPE.EXTENDED_GAMEPAD:
				{
					Vector2 pos;
					_delta = Vector2.zero;
		
					//left
					if (_useLeftStick) {
						pos = EBGamepad.Instance.LeftStick();

						//make it sensitive
						pos.x *= pos.x*pos.x;
						pos.y *= pos.y*pos.y;
						_delta = pos;
					}

					//right
					if (_useRightStick) {
						pos = EBGamepad.Instance.RightStick();

						//make it sensitive
						pos.x *= pos.x*pos.x;
						pos.y *= pos.y*pos.y;
						// Added to the left stick value, so both sticks together move faster.
						_delta += pos;
					}
				} break;
				
				//Other - dpad
				case EBGamepad.GAMEPAD_TYPE.GAMEPAD:
				{
					_delta = EBGamepad.Instance.DPad();
				} break;
			}
		}
		
		// Speed scales with screen height relative to 640: at 1280 high the step doubles.
		_cursorPos += (_delta*_pointerSpeed*(float)Screen.height/640f);

		_cursorPos.x = Mathf.Clamp(_cursorPos.x, 0.0f, Screen.width);
		_cursorPos.y = Mathf.Clamp(_cursorPos.y, 0.0f, Screen.height);
		
		{
			RaycastHit hit;
			hit = new RaycastHit();
			
			bool bDoRayCast = true;
			bool bInputInUse = false;
			
			// While a text input holds focus the cursor sends nothing, so typing is not
			// interrupted.
			if (UICamera.selectedObject != null)
			{
				if (UICamera.selectedObject.GetComponent<UIInput>() != null)
				{
					//temporary - do not do the notify
					bInputInUse = true;
					bDoRayCast = false;
				}
			}
		
			if (bInputInUse == false)
			{
				if (bDoRayCast && UICamera.Raycast(_cursorPos,ref hit))
				{
					GameObject hitObj = hit.collider.gameObject;
					// Items carrying drag-panel contents belong to a scroll list and get drag
					// handling.
					bool bIsScrollOption = (((bool)hitObj.GetComponent<UIDragPanelContents>()) == true);
					_scrolly = bIsScrollOption;
			
					if (hitObj.GetComponent<UIInput>() == null)
					{
						//XBOX A has been pressed, so issue a press and then click event
						if( EBGamepad.Instance.ButtonReleased(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_A) )
						{
							// Press then click mirrors a touch tap; they fire on release of A.
							UICamera.Notify(hitObj, "OnPress", true);
							UICamera.Notify(hitObj, "OnClick", null);
						}
						//scrolly menu option - so scroll the list
						else
						if( bIsScrollOption )
						{
							// Touch 1 is reused as the cursor's touch so NGUI's drag handling has
							// a current position and target.
							UICamera.currentTouch = UICamera.GetTouch(1);
							UICamera.currentTouch.pos = _cursorPos;
	
							UICamera.hoveredObject = UICamera.Raycast(UICamera.currentTouch.pos, ref UICamera.lastHit) ? UICamera.lastHit.collider.gameObject : null;
							UICamera.currentTouch.current = hitObj;

							//left pad pressed a bit, so start the drag
							if( EBGamepad.Instance.ButtonPressed(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_Y) )
							{
								_cursorDownAt = _cursorPos;
							 	UICamera.Notify(hitObj, "OnPress", true);
							}
							//left stick moving, so send through a drag
							if( EBGamepad.Instance.ButtonDown(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_Y) )
							{
								// Delta is multiplied by 10 to turn stick movement into drag
								// distance.
								UICamera.Notify(hitObj, "OnDrag", _delta*10.0f);
							}
						}
					}
					else
					{
						//on other options, help to select an option that does not have focus but can be selected
						if( EBGamepad.Instance.ButtonPressed(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_A) )
						{
							UICamera.selectedObject = hitObj;
						}
					}
				}
				else
				{
					//the controller moved away from ui section, so we make the ui not selected
					UICamera.selectedObject = null;
				}
			}
			else
			{
				//can return back to using controller to proceed
				if( EBGamepad.Instance.ButtonPressed(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_A) )
				{
					UICamera.selectedObject = null;
				}
			}
			
		}
		
		//set the 3d pointer
		if( _pointer != null )
		{
			Vector3 viewport = Vector3.zero;
			if( _uiCamera != null )
			{
				// Screen position is turned into 0..1 viewport coordinates for the UI camera, then
				// pushed along local z by _zBias.
				viewport.x = Mathf.Clamp01(_cursorPos.x/Screen.width);
				viewport.y = Mathf.Clamp01(_cursorPos.y/Screen.height);
				
				gameObject.transform.position = _uiCamera.ViewportToWorldPoint(viewport);
				
				Vector3 pos = new Vector3(0.0f,0.0f,_zBias);
				gameObject.transform.localPosition += pos;
			}
		}
	}
	
	public static void LockToPos(Vector2 worldPos)
	{
		if( (bool)Instance )
			Instance._LockToPos(worldPos);
	}
	
	public static void UnlockPos()
	{
		if( (bool)Instance )
			Instance._UnlockPos();
	}
	
	/// <summary>
	/// The cursor snaps to the screen position of a world point and stops taking stick input until
	/// unlocked.
	/// </summary>
	void _LockToPos(Vector3 worldPos)
	{
		Vector3 pos = _uiCamera.WorldToScreenPoint(worldPos);
		_cursorPos.x = pos.x;
		_cursorPos.y = pos.y;
		_delta = Vector2.zero;
		
		_bPosLock = true;
	}
	
	void _UnlockPos()
	{
		_bPosLock = false;
	}
	
	void _Enable(bool enable, bool hide)
	{
		// Disabling always goes through; enabling is applied only for a gamepad that is neither
		// extended nor keyboard.
		if( (enable==false) || ((bool)EBGamepad.Instance && EBGamepad.Instance.GamepadType != EBGamepad.GAMEPAD_TYPE.EXTENDED_GAMEPAD && 
			EBGamepad.Instance.GamepadType != EBGamepad.GAMEPAD_TYPE.KEYBOARD) )
		{
			if( _bEnable != enable )
			{
				// Enabling with hide set leaves the pointer invisible while input stays active.
				if( hide || enable==false )
					_Hide(true);
				else
					_Hide(false);
				
				_bEnable = enable;
			}
		}
	}
	
	void _Hide(bool hide)
	{
		if( _pointer != null )
			_pointer.enabled = !hide;
	}
	
	public static void Enable(bool enable, bool hide)
	{
		if( (bool)Instance )
			Instance._Enable(enable, hide);
	}
	
	public static void Hide(bool hide)
	{
		if( (bool)Instance )
			Instance._Hide(hide);
	}
	
	public static Vector2 CursorPosition
	{
		get 
		{
			if((bool)Instance)
				return Instance._cursorPos;
			else
				return new Vector2(float.MaxValue, float.MaxValue);
		}
	}
	
	public static ControllerCursor Instance
	{
	    get;
	    private set;
	}
	
	void OnDestroy() 
	{
		if((bool)EBGamepad.Instance) 
		{
			// Unsubscribed so the gamepad does not call back into a destroyed cursor.
			EBGamepad.Instance.OnControllerConnectionChanged -= HandleOnControllerConnectionChanged;	
		}
	}
	
	public UnityEngine.Camera	_uiCamera = null;
	public float				_zBias = 0.0f;
	
	private Vector2				_cursorPos = new Vector2();
	private Vector2				_cursorDownAt = new Vector2();
	private Vector2				_delta = new Vector2();
	
	private Texture2D			_cursorTex = null;
	private UITexture			_pointer = null;

	private bool				_bEnable = false;
	private bool				_bPosLock = false;
	private bool				_scrolly = false;

	//useful stuff
	public bool				_useLeftStick = true;
	public bool				_useRightStick = true;
	public float			_pointerSpeed = 10.0f;
}
