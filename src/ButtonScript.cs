/*
 * Drives a pressable button built from child objects found by exact name: Background, Outline,
 * Label, Glow and Icon. Awake caches those children and their rest positions. Start routes NGUI
 * press and click events from the background, or else from the icon, into ButtonPress and
 * ButtonClick. Those handlers tilt the background, nudge the other children, optionally swap
 * colors and pass the event to subscribers. Update fades the glow toward the pressed state every
 * frame.
 */
using UnityEngine;

using System;
using System.Collections;

public class ButtonScript : MonoBehaviour
{
	private GameObject background;
	private GameObject outline;
	private UILabel label;
	private UISlicedSprite glow;
	private GameObject icon;
    
    public string FXPrefab;
	
	// The X and Y rotations of the button background
	// when the button is pressed.
	public float xFlipOnClick = 180.0f;
	public float yFlipOnClick = 180.0f;
	private Vector3 originalLabelPosition;
	private Vector3 originalLabelScale;
	private Vector3 originalOutlinePosition;
	private Vector3 originalIconPosition;
	private GameObject glare;
	
	/// <summary>
	/// Runs from 0 to 1. Update raises it while the button is held and lowers it otherwise, at
	/// glowSpeed per second.
	/// </summary>
	float glowAlpha;
	bool glowActive;
	bool assigned = false;
	
	// Colors
	Color enabledColor = new Color(0.0f, 0.99607843f, 0.85490197f);
	Color disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f);
	
	Color enabledLabelColor = new Color(1.0f, 1.0f, 1.0f);
	Color disabledLabelColor = new Color(0.78431374f, 0.78431374f, 0.78431374f);
	
	/// <summary>
	/// Holds the background color from the moment of press, so that release can put it back.
	/// </summary>
	Color cachedUnClickColor;
	public Color clickColor = new Color(1.0f, 1.0f, 1.0f);
	
	public bool enableColorSwapOnClick = false;
	
	/// <summary>
	/// Subscribers are kept in these lists, not in plain delegates. The custom add accessors can
	/// then skip a handler that is already subscribed.
	/// </summary>
	System.Collections.ArrayList _onButtonClick = new System.Collections.ArrayList();
	System.Collections.ArrayList _onButtonPress = new System.Collections.ArrayList();

	bool _isEnabled;

	public delegate void buttonEventHandler(GameObject go);
	public event buttonEventHandler onButtonClick
	{
		add
		{
			// Adding the same handler twice leaves one entry, so it fires once per event.
			if(_onButtonClick.IndexOf(value) < 0) {
				_onButtonClick.Add(value);
			}
		}
		remove
		{
			_onButtonClick.Remove(value);
		}
	}
	
	public delegate void buttonPressHandler(GameObject go, bool isPressed);
	public event buttonPressHandler onButtonPress
	{
		add
		{
			if(_onButtonPress.IndexOf(value) < 0) {
				_onButtonPress.Add(value);
			}
		}
		remove
		{
			_onButtonPress.Remove(value);
		}
	}
	
	/// <summary>
	/// At 4 per second, the glow goes fully in or out in 0.25 s. After holding for 0.1 s, glowAlpha
	/// is 0.4.
	/// </summary>
	float glowSpeed = 4f;

	void Awake()
	{
		// Default the button to be enabled
		_isEnabled = true;
		
		// Search Background object
		background = EB.Util.GetObjectExactMatch(gameObject, "Background");
		// The background's editor color becomes the enabled color that SetEnabled later restores.
		if(background != null && background.GetComponent<UISlicedSprite>())
		{
			enabledColor = background.GetComponent<UISlicedSprite>().color;
		}
		
		// Search Outline object
		outline = EB.Util.GetObjectExactMatch(gameObject, "Outline");
		if(outline != null) {
			originalOutlinePosition = outline.transform.localPosition;
		}
		
		// Search Label object
		GameObject labelObject = EB.Util.GetObjectExactMatch( gameObject, "Label" );
		if( labelObject != null )
		{
			label = labelObject.GetComponent<UILabel>();
			originalLabelPosition = label.transform.localPosition;
			originalLabelScale = label.transform.localScale;
			// Passes the label's current text through SetText, so it is resized against the scale
			// that was just cached.
			SetText( label.text );
		}
		
		// Search Glow object
		GameObject glowObject = EB.Util.GetObjectExactMatch(gameObject, "Glow");
		if(glowObject != null)
		{
			glow = glowObject.GetComponent<UISlicedSprite>();
		}
		if(glow != null)
		{
			// The glow starts hidden, and Update brings it in only while the button is pressed.
			glow.alpha = 0;
		}
		
		// Search Icon object
		icon = EB.Util.GetObjectExactMatch(gameObject, "Icon");
		if(icon != null) {
			originalIconPosition = icon.transform.localPosition;
		}
		
		if(!string.IsNullOrEmpty(FXPrefab))
		{
	        glare = (GameObject)Instantiate(Resources.Load("NewUI/"+ FXPrefab, typeof(GameObject)));
	        glare.transform.parent = gameObject.transform;
	        // This uses background, so a button with FXPrefab set needs a Background child. The
	        // effect sits 2 units lower in z than the background.
	        glare.transform.localPosition = new Vector3(0f,0f,background.transform.localPosition.z - 2.0f);
	        glare.transform.localRotation = Quaternion.identity;
	        glare.transform.localScale = new Vector3(1f,1f,1f);
		}
	}

	/// <summary>
	/// _isEnabled only gates the click color swap. Presses still tilt the button and reach
	/// subscribers, and clicks still reach subscribers, while the button is disabled.
	/// </summary>
	public void SetEnabled(bool isEnabled)
	{
		_isEnabled = isEnabled;
		
		Color c = isEnabled ? enabledColor : disabledColor;
		if(background != null)
		{
			background.GetComponent<UISlicedSprite>().color = c;
			background.GetComponent<UISprite>().alpha = 1.0f;
		}
		
		if(glow != null)
		{
			glow.color = c;
			glow.alpha = 0;
		}
		
		if(label != null)
		{
			label.color = isEnabled ? enabledLabelColor : disabledLabelColor;
		}
	}

    /// <summary>
    /// Assigns the text to the UILabel and resizes it
    /// </summary>
    /// <param name="s"></param>
    public void SetText(string s)
    {
        if (label != null)
        {
            EB.UIUtils.AssignTextAndResize(label, s, originalLabelScale);
        }
    }
	
	void OnDestroy()
	{
		Destroy(glare);
	}

	// Use this for initialization
	void Start()
	{
		// If no Background exists, the icon receives input instead. Without either, the button
		// never fires.
		if(background != null) {
			UIEventListener.Get(background).onPress += ButtonPress;
			UIEventListener.Get(background).onClick += ButtonClick;
		} else if(icon != null) {
			UIEventListener.Get(icon).onPress += ButtonPress;
			UIEventListener.Get(icon).onClick += ButtonClick;
		} else {
			EB.Debug.LogError("Unable to add UIEventListener to ButtonScript " + name, this);
		}
	}
	
	void ButtonPress(GameObject go, bool isPressed)
	{
		// If the user is pressing the button, flip the background around to show the background's back texture.
		// Also, offset the label, outline and icon to indicate that the user is pressing the button
		// If the user releases the button, set them up to be normal again.

		float newRoll = 0.0f;
		float newPitch = 0.0f;
		float posOffset = 0.0f;
		float posOffset2 = 0.0f;

		// While held, the background tilts by the flip angles, and the label, outline and icon
		// move by (-1, +1) from their cached positions. Release returns them to rotation zero and
		// their original positions.
		if(isPressed == true)
		{
			newRoll = xFlipOnClick;
			newPitch = yFlipOnClick;

			posOffset = -1f;
			posOffset2 = 1f;

			glowActive = true;
			
			if(background != null)
			{
				// The press branch and the release branch check the same condition. The release
				// therefore restores cachedUnClickColor only if the press stored it, unless the
				// enabled state changed in between.
				if(_isEnabled && enableColorSwapOnClick)
		    	{
					UISlicedSprite bgColor = background.GetComponent<UISlicedSprite>();
					if(!(bgColor == null))
					{
						cachedUnClickColor = bgColor.color;
						background.GetComponent<UISlicedSprite>().color = clickColor;
					}
		    	}
			}
		}
		else
		{
			glowActive = false;
			
			if(background != null)
			{
                if (_isEnabled && enableColorSwapOnClick)
                {
					UISlicedSprite bgColor = background.GetComponent<UISlicedSprite>();
					if(!(bgColor == null))
					{
						bgColor.color = cachedUnClickColor;
					}
				}
			}
		}

		Quaternion buttonRotation = Quaternion.Euler(new Vector3(newRoll, newPitch, 0));

		if(background != null) background.transform.localRotation = buttonRotation;
		if(label != null) label.gameObject.transform.localPosition = originalLabelPosition + new Vector3(posOffset, posOffset2, 0.0f);
		if(outline != null) outline.gameObject.transform.localPosition = originalOutlinePosition + new Vector3(posOffset, posOffset2, 0.0f);
		if(icon != null) icon.gameObject.transform.localPosition = originalIconPosition + new Vector3(posOffset, posOffset2, 0.0f);

		// Handlers run from a copy, so a handler may subscribe or unsubscribe during dispatch
		// without disturbing the loop.
		var onButtonPressCopy = new System.Collections.ArrayList();
		foreach(var subscriber in _onButtonPress)
		{
			onButtonPressCopy.Add(subscriber);
		}

		foreach(buttonPressHandler handler in onButtonPressCopy)
		{
			handler(gameObject, isPressed);
		}
	}
	
	void ButtonClick(GameObject go)
	{
		// An AudioEmitter on the same object is optional. When one is present, it plays before the
		// subscribers are told.
		AudioEmitter emitter = GetComponent<AudioEmitter>();
        if (emitter != null)
		{
			emitter.Play();
		}

		var onButtonClickCopy = new System.Collections.ArrayList();
		foreach(var subscriber in _onButtonClick)
		{
			onButtonClickCopy.Add(subscriber);
		}

		foreach(buttonEventHandler handler in onButtonClickCopy)
		{
			handler(gameObject);
		}
	}

	void Update()
	{
		if(glowActive)
		{
			glowAlpha += Time.deltaTime * glowSpeed;
		}
		else
		{
			glowAlpha -= Time.deltaTime * glowSpeed;
		}
		
		// The clamp keeps glowAlpha from drifting past 0 or 1 while the state stays the same.
		glowAlpha = Mathf.Clamp(glowAlpha, 0, 1);
		
		if(glow != null) glow.alpha = glowAlpha;
	}
}
