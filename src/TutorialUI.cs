/*
 * Runs a tutorial overlay. Awake finds a fixed set of named child objects and keeps an active flag
 * for each one, while ToggleTutorialElement shows, hides and places them. SetMessage fills a queue
 * of localized messages. Each tap, click or gamepad press goes to DisplayNextItem, which first
 * finishes any typing text, then shows the next queued message, and fires a close sequence event
 * once the queue is empty. A message plays a chain of animation callbacks: the background slides
 * in, a flare sweeps, the background scales up, and then the strip, portrait and typewriter text
 * appear. The welcome element has its own chain that slides, fades and stamps three labels. Start
 * disables main-camera input and OnDestroy can re-enable it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class TutorialUI : MonoBehaviour
{	
	/// <summary>
	/// These references start out pointing into the MESSAGE element. DisplayNextMessage re-points
	/// most of them to whichever of MESSAGE or INSTRUCTION is active, so the animation callbacks
	/// act on the current one.
	/// </summary>
	private UILabel _messageLabel;
	private UILabel _promptLabel;
	private UILabel _nameLabel;
	private UITexture _portraitTexture;
	/// <summary>
	/// Texture-pool path of the current speaker portrait. It is null when the message names no
	/// speaker, and OnScaleSmallBg then skips showing the portrait.
	/// </summary>
	private string _portraitTextureName;
	private GameObject _promptObject;
	private GameObject _dialogueObject;
	private GameObject _portraitObject;
	private GameObject _stripObject;
	private GameObject _messageBgObject;
	private GameObject _flareObject;
	/// <summary>
	/// Resting position captured just before a slide-in, so the FromTo slide ends exactly where the
	/// background was laid out.
	/// </summary>
	private Vector3 _bgOrigPosition;
    /// <summary>
    /// Target scale for the background scale-up. Awake takes it from the prefab, and
    /// DisplayNextMessage enlarges it for long messages.
    /// </summary>
    private Vector3 _origBgScale;
	/// <summary>
	/// Awake's defaults, restored by DisplayNextMessage whenever a message fits in the normal
	/// height.
	/// </summary>
	private Vector3 _defaultBgScale;
	private Vector3 _defaultBgPosition;
	/// <summary>
	/// Same as the original scale but at 20% height. For example, a y of 300 becomes 60, and the
	/// background grows from there back to _origBgScale.
	/// </summary>
	private Vector3 _startingBgScale;
	/// <summary>
	/// Inspector timings in seconds for the slide-in, flare and scale-up steps of both animation
	/// chains.
	/// </summary>
	public float _slideInDuration = 0.3f;
	public float _slideInDelay = 0.0f;
	
	public float _flareDuration = 0.75f;
	public float _flareDelay = 0.0f;
	
	/// <summary>
	/// Also used as the duration and delay of the strip slide in OnScaleSmallBg.
	/// </summary>
	public float _scaleUpDuraton = 0.3f;
	public float _scaleUpDelay = 0.0f;
	
	// Welcome Labels
	private GameObject _welcomeDialogueObj;
	private GameObject _welcomeFlareObj;
	private GameObject _welcomeBgObj;
	private GameObject _welcomeLabel1;
	private GameObject _welcomeLabel2;
	private GameObject _welcomeLabel3;
	public float _welcomeLabelTranslationDuration = 0.5f;
	public float _welcomeLabelTranslationDelay = 0.0f;
	/// <summary>
	/// Outro multipliers applied to label 2's current scale. With the defaults it grows to 1.3
	/// times its size while it and label 1 fade from alpha 1 to 0 over 0.2 s.
	/// </summary>
	public float _welcomeLabelOutroScaleStart = 1.0f;
	public float _welcomeLabelOutroScaleEnd = 1.3f;
	public float _welcomeLabelOutroDuration = 0.2f;
	public float _welcomeLabelOutroAlphaStart = 1f;
	public float _welcomeLabelOutroAlphaEnd = 0f;
	/// <summary>
	/// Wait after label 2 finishes sliding in before the outro begins.
	/// </summary>
	public float _welcomeLabel2FadeScaleDelay = 1.5f;
	public float _welcomeLabel3Delay = 0.5f;
	private GameObject _msgTapLabel;
	private GameObject _welcomeTapLabel;
	/// <summary>
	/// Tap hints are shown only when their flag is set, after the given delay in seconds.
	/// </summary>
	public bool _tapMsgEnabled = false;
	public float _tapMsgDelay = 3f;
	public bool _tapWelcomeEnabled = false;
	public float _tapWelcomeDelay = 1f;
	/// <summary>
	/// Settings for the glow clone in GlowText. With the defaults the clone doubles in scale and
	/// fades to alpha 0 over 0.3 s.
	/// </summary>
	public float textGlowDurationSecs = 0.3f;
	public float textGlowScaleStart = 1f;
	public float textGlowScaleEnd = 2f;
	public float textGlowAlphaStart = 1f;
	public float textGlowAlphaEnd = 0f;
	
	private Color LabelColor = new Color();
	
	/// <summary>
	/// Holds one entry per element, filled in Awake. HideAll looks up every enum value from 0 up to
	/// MAX, so any value below MAX without an entry here makes that lookup throw
	/// KeyNotFoundException.
	/// </summary>
	private Dictionary<TutorialManager.TUTORIAL_UI_ELEMENTS, TutorialElement> _tutorialElementList = new Dictionary<TutorialManager.TUTORIAL_UI_ELEMENTS, TutorialElement>();
	/// <summary>
	/// Pending raw entries, each of the form "key" or "key|actor". Index 0 is the entry to show
	/// next and is removed once it is displayed.
	/// </summary>
	private List<string> _messageList = new List<string>();
	private string[] _webPlayerSpecificMessages = new string[] {
		"ID_UI_TUTORIAL_MESSAGE_INTRODUCTION",
		"ID_UI_TUTORIAL_MESSAGE_SHIFT_TO_START",
		"ID_UI_TUTORIAL_MESSAGE_SHIFT_INSTRUCTIONS",
		"ID_UI_TUTORIAL_MESSAGE_NOS_INSTRUCTIONS",
		"ID_UI_TUTORIAL_MESSAGE_TRY_AGAIN",
		"ID_UI_TUTORIAL_MESSAGE_TAP_TO_RACE",
		"ID_UI_TUTORIAL_MESSAGE_TAP_TO_OPEN_MAP",
		"ID_UI_TUTORIAL_MESSAGE_DRIFT_WARNING",
		"ID_UI_TUTORIAl_MESSAGE_DRIFT_ENTER",
		"ID_UI_TUTORIAL_MESSAGE_TAP_TO_OPEN_UPGRADES",
		"ID_UI_TUTORIAL_MESSAGE_TAP_TO_BUY_UPGRADE",
		"ID_UI_TUTORIAL_MESSAGE_TAP_TO_GO_BACK",
		"ID_UI_TUTORIAL_MESSAGE_TAP_TO_CONTINUE",
		"ID_UI_GACHA_DIALOGUE_01",
		"ID_UI_RACEWARS_TRIAL_TUT_01B",
	};
	
	//Audio
	private AudioEmitter _emitter;
	/// <summary>
	/// _whooshIn plays at the start of the welcome chain and at several of its later steps;
	/// _standardIn plays when a regular message starts animating.
	/// </summary>
	public AudioEvent _whooshIn;	
	public AudioEvent _standardIn;
	public AudioEvent _out;
	/// <summary>
	/// False from the moment a message starts animating until OnScaleSmallBg finishes. While it is
	/// false, DisplayNextItem ignores input on MESSAGE or INSTRUCTION, so a tap cannot skip a
	/// half-built animation.
	/// </summary>
	bool _animateInMsgComplete = false;

	/// <summary>
	/// A value type, so changing a copy does nothing to the dictionary. ToggleTutorialElement and
	/// HideAll copy an entry, change it and write it back.
	/// </summary>
	private struct TutorialElement
	{
		public GameObject _gameObject;
		public bool _active;
		public TutorialElement(GameObject gameObject)
		{
			_gameObject = gameObject;
			_active = false;
		}
	}
	
	/// <summary>
	/// Looks up each element by its exact child name, then the sub-objects the animations use,
	/// assuming the prefab hierarchy contains all these names. The MESSAGE background's scale and
	/// position are saved as defaults before any message can resize it. The method ends with
	/// HideAll, so every element starts inactive.
	/// </summary>
	void Awake()
	{
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.BG, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "BlackBG")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.PERFECT_RPM_ARROW, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "Perfect_RPM_Arrow")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.PERFECT_SHIFT_RPM_ARROW, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "Perfect_Shift_RPM_Arrow")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "Tutorial_Message")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.GEAR_ARROW, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "Gear_Arrow")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.NOS_ARROW, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "NOS_Arrow")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.PROMPT, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "Prompt_Message")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "Tutorial_Welcome")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.INSTRUCTION, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "Tutorial_Instruction")));
		_tutorialElementList.Add(TutorialManager.TUTORIAL_UI_ELEMENTS.BLOCKER_BG, new TutorialElement(EB.Util.GetObjectExactMatch(gameObject, "BlockerBG")));
		
		// All sub-objects come from the MESSAGE element except the prompt label and the prompt
		// object, which come from PROMPT.
		_messageLabel = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "Dialogue_MSG").GetComponent<UILabel>();
		_promptLabel = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.PROMPT]._gameObject, "text").GetComponent<UILabel>();
		_nameLabel = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "Name").GetComponent<UILabel>();
		_portraitTexture = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "Portrait_Image").GetComponent<UITexture>();
		_promptObject = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.PROMPT]._gameObject, "Prompt_Message");
		_dialogueObject = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "Dialogue");
		_portraitObject = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "Portrait");
		_stripObject = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "bg_strip");
		_messageBgObject = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "bg_front");
		_flareObject = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "flare_texture");
		_msgTapLabel = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject, "Label_Tap");

		_welcomeDialogueObj = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject, "Dialogue");
		_welcomeBgObj = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject, "bg_front");
		_welcomeFlareObj = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject, "flare_texture");
		_welcomeLabel1 = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject, "Label_01");
		_welcomeLabel2 = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject, "Label_02");
		_welcomeLabel3 = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject, "Label_03");
		_welcomeTapLabel = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject, "Label_Tap");
		_origBgScale = _messageBgObject.transform.localScale;
		_defaultBgScale = _origBgScale;
		_defaultBgPosition = _messageBgObject.transform.localPosition;
		// Builds the squashed starting scale from the saved defaults.
		_startingBgScale = new Vector3(_origBgScale.x, _origBgScale.y*0.2f, _origBgScale.z);
		
		_emitter = GetComponent<AudioEmitter>();
		
		_animateInMsgComplete = false;

		// Starts with every element hidden and flagged inactive; callers then enable elements
		// through ToggleTutorialElement.
		HideAll();
	}
	
	/// <summary>
	/// Sends DisableInput to the main camera's components and pauses audio through AudioControl
	/// while the tutorial is up. OnDestroy sends the matching EnableInput.
	/// </summary>
	void Start()
	{
		if (Camera.mainCamera != null)
		{
			Camera.mainCamera.SendMessage("DisableInput");	  
		}

		AudioControl.Pause(true);
	}

	/// <summary>
	/// A gamepad activate press counts as a tap, but only when TutorialManager allows gamepad
	/// skipping.
	/// </summary>
	void Update()
	{
		if(TutorialManager.Instance.GamePadSkippingAllowed && FastGamepad.ActivateButtonPressed())
		{
			DisplayNextItem();
		}
	}

	/// <summary>
	/// Replaces the queue with the '&amp;'-separated entries and shows the first one. For example,
	/// "A|guide&amp;B" queues "A|guide" and then "B". An empty id returns early and keeps the old
	/// queue. stringId must not be null, because Equals is called on it.
	/// </summary>
	public void SetMessage(string stringId)
	{
		if(stringId.Equals(string.Empty))
		{
			return;
		}
		
		string[] strArray = stringId.Split(new char[]{'&'});
		_messageList.Clear();
		foreach(string message in strArray)
		{
			_messageList.Add(message);
		}
		
		// Label_Launch is enabled only when the whole id string matches exactly. Any other id,
		// including one that merely contains this entry, disables it.
		if(stringId == "ID_UI_TUTORIAL_MESSAGE_INTRODUCTION|how_to_launch")
		{
			EB.Util.GetObjectExactMatch(gameObject, "Label_Launch").GetComponent<UILabel>().enabled = true;
		}
		else
		{
			EB.Util.GetObjectExactMatch(gameObject, "Label_Launch").GetComponent<UILabel>().enabled = false;
		}

		DisplayNextMessage();
	}
	/// <summary>
	/// NGUI click on this object. It advances only when a backdrop (BG or BLOCKER_BG) is active, so
	/// clicks without one are ignored.
	/// </summary>
	void OnClick()
	{
		if(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.BG]._active ||
		   _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.BLOCKER_BG]._active)
		{
			DisplayNextItem();
		}
	}
	
	/// <summary>
	/// Returns true when it handled the input, either by finishing typing text or by showing the
	/// next entry, and false when the queue is empty. DisplayNextItem treats false as the signal to
	/// close.
	/// </summary>
	bool DisplayNextMessage()
	{
		// While any TypewriterEffect is found under the element (OnScaleSmallBg adds them), this
		// call only completes those effects and returns true without advancing. The first tap
		// therefore finishes the text and a later tap moves on.
		TypewriterEffect[] msgTypewriter = _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject.GetComponentsInChildren<TypewriterEffect>();
		if(msgTypewriter != null && msgTypewriter.Length > 0)
		{
			foreach(TypewriterEffect typewriter in msgTypewriter)
			{
				typewriter.Complete();
			}

			return true;
		}
		
		TypewriterEffect[] instTypewriter = _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.INSTRUCTION]._gameObject.GetComponentsInChildren<TypewriterEffect>();
		if(instTypewriter != null && instTypewriter.Length > 0)
		{
			foreach(TypewriterEffect typewriter in instTypewriter)
			{
				typewriter.Complete();
			}

			return true;
		}
		

		if(_messageList.Count == 0)
		{
			return false;
		}
		
		// Part 0 is the localization key and the optional part 1 is the actor name used for the
		// portrait and title.
		string[] parsedMessage = _messageList[0].Split(new char[]{'|'});
		
		if(parsedMessage.Length == 0)
		{
			return false;
		}
		else
		{
			// Formats the localized text with the local user's name as its argument.
			string message = EB.Localizer.Format(parsedMessage[0], EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name);
			
			if(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._active ||
			   _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.INSTRUCTION]._active)
			{
				// When both MESSAGE and INSTRUCTION are active, MESSAGE wins.
				GameObject tutorialObj = _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._active ? 
				_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject : 
				_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.INSTRUCTION]._gameObject;

				// Re-points the shared references so the text and the animation chain started
				// below target the element being shown.
				_dialogueObject = EB.Util.GetObjectExactMatch(tutorialObj, "Dialogue");
				_portraitObject = EB.Util.GetObjectExactMatch(tutorialObj, "Portrait");
				_stripObject = EB.Util.GetObjectExactMatch(tutorialObj, "bg_strip");
				_messageBgObject = EB.Util.GetObjectExactMatch(tutorialObj, "bg_front");
				_flareObject = EB.Util.GetObjectExactMatch(tutorialObj, "flare_texture");
				_msgTapLabel = EB.Util.GetObjectExactMatch(tutorialObj, "Label_Tap");

				_messageLabel = EB.Util.GetObjectExactMatch(tutorialObj, "Dialogue_MSG").GetComponent<UILabel>();
				_nameLabel = EB.Util.GetObjectExactMatch(tutorialObj, "Name").GetComponent<UILabel>();
				_portraitTexture = EB.Util.GetObjectExactMatch(tutorialObj, "Portrait_Image").GetComponent<UITexture>();
				
				_messageLabel.text = message;

				if(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._active)
				{
					// The label's relative height is treated here as a line count. For 8 lines,
					// extraLines is 2, the background becomes 300+60=360 tall at width 1368, and
					// it moves to y -60 so it grows downward.
					float messageSize = _messageLabel.relativeSize.y;
					int expectedMax = 6;
					
					if(messageSize > expectedMax)
					{
						float extraLines = messageSize - expectedMax;
						float extraBgSize = 300f + (extraLines*30f);
						float bgPos = -30f*extraLines;
						
						_origBgScale = new Vector3(1368, extraBgSize, 0f);
						_messageBgObject.transform.localPosition = new Vector3(0f, bgPos, 1f);
					}
					else
					{
						// A message of 6 lines or fewer resets both scale and position, so an
						// enlargement from an earlier long message does not carry over.
						_origBgScale = _defaultBgScale;
						_messageBgObject.transform.localPosition = _defaultBgPosition;
					}
				}
			}
			else if(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.PROMPT]._active)
			{
				// In the prompt path only the tap label and the text change; the animation
				// references keep their previous targets.
				_msgTapLabel = EB.Util.GetObjectExactMatch(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.PROMPT]._gameObject, "Label_Tap");
				_promptLabel.text = message;
			}
			
			if(parsedMessage.Length > 1)
			{
				// For "key|race_guide", the title key is
				// ID_UI_TUTORIAL_INSTRUCTION_TITLE_RACE_GUIDE, the portrait path ends in
				// _race_guide, and if the key is not found the name shows "RACE GUIDE".
				string instructionTitleKey = "ID_UI_TUTORIAL_INSTRUCTION_TITLE_" + parsedMessage[1].ToUpper();
				string outString;
				bool bFound = EB.Localizer.GetString(instructionTitleKey, out outString);
				
				_portraitTextureName = "ui_portraits/story_actorpopup_small_"+parsedMessage[1];
				_nameLabel.text = bFound ? outString : parsedMessage[1].Replace("_", " ").ToUpper();
				LoadPortraitTexture();
			}
			else
			{
				// No actor: the name is cleared, the portrait is hidden, and the previous texture
				// is released before the name is nulled, because ReleaseTexture uses
				// _portraitTextureName.
				_nameLabel.text = string.Empty;
				NGUITools.SetActive(_portraitObject, false);
				ReleaseTexture();
				_portraitTextureName = null;
			}

			// The entry is removed only after it has been applied.
			_messageList.RemoveAt(0);

			// Blocks advancing until this message's animation chain reaches OnScaleSmallBg.
			_animateInMsgComplete = false;

			// An active WELCOME element takes priority over the regular message animation.
			if(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._active)
			{
				StartCoroutine(AnimateInWelcome(0f));
			}
			else
			{
				StartCoroutine(AnimateInMsg(0f));
			}
			return true;
		}
	}
	
	/// <summary>
	/// NONE is ignored. Otherwise the element is shown or hidden, its flag is recorded, and it is
	/// placed at the offset plus the local position of the named parent when GameObject.Find
	/// locates it. For example, offset (0,50,0) with a parent at (100,0,0) gives (100,50,0). The
	/// position is set even when disabling.
	/// </summary>
	public void ToggleTutorialElement(TutorialManager.TUTORIAL_UI_ELEMENTS elementType, Vector3 offset, string parentName, bool enable)
	{
		if(elementType == TutorialManager.TUTORIAL_UI_ELEMENTS.NONE)
		{
			return;
		}

		TutorialElement tutorialElement = _tutorialElementList[elementType];
		
		NGUITools.SetActive(tutorialElement._gameObject, enable);
		tutorialElement._active = enable;
		
		Vector3 newOffset = offset;
		if(!string.IsNullOrEmpty(parentName))
		{
			GameObject parentObj = GameObject.Find(parentName);
			if(parentObj != null)
			{
				newOffset += parentObj.transform.localPosition;
			}
		}
		tutorialElement._gameObject.transform.localPosition = newOffset;
		
		// Writes the changed struct copy back into the dictionary; without this the _active flag
		// would not be kept.
		_tutorialElementList[elementType] = tutorialElement;
	}
	
	/// <summary>
	/// Deactivates every element and clears its flag by casting each integer from 0 up to MAX to
	/// the enum.
	/// </summary>
	void HideAll()
	{
		for(int i = 0; i < (int)TutorialManager.TUTORIAL_UI_ELEMENTS.MAX; ++i)
		{
			TutorialElement tutorialElement = _tutorialElementList[(TutorialManager.TUTORIAL_UI_ELEMENTS)i];
			NGUITools.SetActive(tutorialElement._gameObject, false);
			tutorialElement._active = false;
			_tutorialElementList[(TutorialManager.TUTORIAL_UI_ELEMENTS)i] = tutorialElement;
		}
	}
	
	/// <summary>
	/// While MESSAGE or INSTRUCTION is active, input does nothing until the current animation is
	/// complete. It then advances, and fires the close event only when nothing is left to show. Any
	/// other state, such as a prompt, the welcome element or backdrops alone, closes on the first
	/// input.
	/// </summary>
	void DisplayNextItem()
	{
		if(_tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._active ||
		   _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.INSTRUCTION]._active)
		{
			// The && short-circuits, so before the animation completes DisplayNextMessage is not
			// called at all, not even to finish typing text.
			if(_animateInMsgComplete && (!DisplayNextMessage()))
			{
				EB.Sequence.Component.Activate(this.gameObject, "OnTutorialScreenTouchedToClose", typeof(SequenceEvent_GameEvent));	
			}
		}
		else
		{
			EB.Sequence.Component.Activate(this.gameObject, "OnTutorialScreenTouchedToClose", typeof(SequenceEvent_GameEvent));
		}
	}
	
	private void LoadPortraitTexture()
	{		
		// Loads asynchronously through the pool with this component as owner. The texture arrives
		// later in OnTextureLoaded.
		TexturePoolManager.Instance.LoadTexture(_portraitTextureName, this, OnTextureLoaded);		
	}
	
	private void ReleaseTexture()
	{				
		TexturePoolManager.Instance.ReleaseTexture(_portraitTextureName);		
	}
	
	/// <summary>
	/// A null texture leaves whatever portrait texture was shown before.
	/// </summary>
	private void OnTextureLoaded(Texture2D texture) 
	{			
		if(texture != null)			
		{				
			_portraitTexture.mainTexture = texture;			
		}		
	}
	
	/// <summary>
	/// Camera input is re-enabled only when _enableInputOnDestroy is set, and the current portrait
	/// is returned to the pool.
	/// </summary>
	void OnDestroy()
	{
		if(Camera.mainCamera != null && _enableInputOnDestroy)
		{
			Camera.mainCamera.SendMessage("EnableInput");	  
		}
		
		ReleaseTexture();
		
		
	}
	
	/// <summary>
	/// Set to false to keep main-camera input disabled after this object is destroyed.
	/// </summary>
	public bool _enableInputOnDestroy = true;
	
	#region Animations
		/// <summary>
		/// Starts the welcome chain. Each step's completion callback starts the next:
		/// OnSlideWelcomeBg, OnWelcomeFlare, OnScaleWelcomeBg, OnWelcomeLabel1, OnWelcomeLabel2,
		/// DoFadeScaleWelcomeLabel, StampWelcomeLabel, DoStampWelcomeLabel and GlowText. This step
		/// hides the parts, waits 0.2 s plus the delay, and slides the squashed background in from
		/// one screen width to the right.
		/// </summary>
		private IEnumerator AnimateInWelcome(float delay)
		{
			EB.Debug.LogWarning("AnimateInWelcome");

			_emitter.Play(_whooshIn);

			// hide stuff
			NGUITools.SetActive(_welcomeBgObj,false);
			NGUITools.SetActive(_welcomeDialogueObj,false);
			NGUITools.SetActive(_welcomeFlareObj,false);
			NGUITools.SetActive(_welcomeLabel1,false);
			NGUITools.SetActive(_welcomeLabel2,false);
			NGUITools.SetActive(_welcomeLabel3,false);
			NGUITools.SetActive(_welcomeTapLabel,false);
			
			yield return new WaitForSeconds(0.2f + delay);

			GameObject tutorialObj = _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.WELCOME]._gameObject;
			if(tutorialObj != null)
			{
				// UIAnchor positions its object relative to the screen. Disabling it stops it from
				// moving the element away from the animated positions.
				UIAnchor uiAnchor = tutorialObj.GetComponent<UIAnchor>();
				if(uiAnchor != null && uiAnchor.enabled)
				{
					uiAnchor.enabled = false;
				}
			}
			
			_welcomeBgObj.transform.localScale = _startingBgScale;
			NGUITools.SetActive(_welcomeBgObj,true);
			
			_bgOrigPosition = _welcomeBgObj.transform.localPosition;

			EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnSlideWelcomeBg);
			AnimatePosition.Do(_welcomeBgObj, EZAnimation.ANIM_MODE.FromTo, _bgOrigPosition + new Vector3((float)Screen.width,0f,0f), 
			                         _bgOrigPosition, new EZAnimation.Interpolator(EZAnimation.linear), _slideInDuration, _slideInDelay,
			                         null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
		}
		
		/// <summary>
		/// Starts the message chain: OnSlideBg, then OnFlare, then OnScaleSmallBg. It hides the
		/// current element's parts, waits 0.2 s plus the delay, and slides the squashed background
		/// in from one screen width to the right. The anchor disabled here is always the MESSAGE
		/// element's, even when INSTRUCTION is shown.
		/// </summary>
		private IEnumerator AnimateInMsg(float delay)
		{
			EB.Debug.LogWarning("AnimateInMsg");
			_emitter.Play(_standardIn);
			
			// hide stuff
			NGUITools.SetActive(_dialogueObject,false);
			NGUITools.SetActive(_portraitObject,false);
			NGUITools.SetActive(_stripObject,false);
			NGUITools.SetActive(_messageBgObject,false);
			NGUITools.SetActive(_flareObject,false);
			NGUITools.SetActive(_msgTapLabel,false);
			
			yield return new WaitForSeconds(0.2f + delay);

			GameObject tutorialObj = _tutorialElementList[TutorialManager.TUTORIAL_UI_ELEMENTS.MESSAGE]._gameObject;
			if(tutorialObj != null)
			{
				UIAnchor uiAnchor = tutorialObj.GetComponent<UIAnchor>();
				if(uiAnchor != null && uiAnchor.enabled)
				{
					uiAnchor.enabled = false;
				}
			}
			
			_messageBgObject.transform.localScale = _startingBgScale;
			NGUITools.SetActive(_messageBgObject,true);
			
			_bgOrigPosition = _messageBgObject.transform.localPosition;

			EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnSlideBg);
			AnimatePosition.Do(_messageBgObject, EZAnimation.ANIM_MODE.FromTo, _bgOrigPosition + new Vector3((float)Screen.width,0f,0f), 
			                         _bgOrigPosition, new EZAnimation.Interpolator(EZAnimation.linear), _slideInDuration, _slideInDelay,
			                         null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
		}

		/// <summary>
		/// Shows the flare and stretches it to 100 times its width and zero height while its
		/// LerpAlphaAnimation fades it over the same duration. The scale tween's completion
		/// continues the chain. The flare object must carry a LerpAlphaAnimation.
		/// </summary>
		private void OnSlideWelcomeBg(EZAnimation anim)
		{
			EB.Debug.Log("Slide WelcomeBG!");

			if(_welcomeFlareObj!=null)
			{
				NGUITools.SetActive(_welcomeFlareObj, true);
				
				EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnWelcomeFlare);
				AnimateScale.Do(_welcomeFlareObj, EZAnimation.ANIM_MODE.To, new Vector3(_welcomeFlareObj.transform.localScale.x * 100f, 0, _welcomeFlareObj.transform.localScale.z), new EZAnimation.Interpolator(EZAnimation.linear), _flareDuration, _flareDelay, 
				                     null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
				
				LerpAlphaAnimation welcomeLerpAnim = _welcomeFlareObj.GetComponent<LerpAlphaAnimation>();
				welcomeLerpAnim.animationDuration = _flareDuration;
				welcomeLerpAnim.BeginAnimation();
			}

			if(_emitter!=null)
			{
				_emitter.Play(_whooshIn);
			}
		}
		
		/// <summary>
		/// Same flare sweep for the message element. If _flareObject is null the chain stops here,
		/// so the background never scales up and _animateInMsgComplete stays false.
		/// </summary>
		private void OnSlideBg(EZAnimation anim)
		{
			EB.Debug.Log("SlideBG!");
			if(_flareObject!=null)
			{
				NGUITools.SetActive(_flareObject, true);
				
				EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnFlare);
				AnimateScale.Do(_flareObject, EZAnimation.ANIM_MODE.To, new Vector3(_flareObject.transform.localScale.x * 100f, 0, _flareObject.transform.localScale.z), new EZAnimation.Interpolator(EZAnimation.linear), _flareDuration, _flareDelay, 
				                     null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
				
				LerpAlphaAnimation lerpAnim = _flareObject.GetComponent<LerpAlphaAnimation>();
				lerpAnim.animationDuration = _flareDuration;
				lerpAnim.BeginAnimation();
			}
		}
		
		/// <summary>
		/// Grows the welcome background from the squashed scale to _origBgScale, the message
		/// background's target, including any enlargement left by DisplayNextMessage.
		/// </summary>
		private void OnWelcomeFlare(EZAnimation anim)
		{
			if(_welcomeBgObj!=null)
			{
				EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnScaleWelcomeBg);
				AnimateScale.Do(_welcomeBgObj, EZAnimation.ANIM_MODE.FromTo, _startingBgScale, _origBgScale, new EZAnimation.Interpolator(EZAnimation.linear), _scaleUpDuraton, _scaleUpDelay, 
				                     null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
			}
		}
		
		private void OnFlare(EZAnimation anim)
		{
			if(_messageBgObject!=null)
			{
				EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnScaleSmallBg);
				AnimateScale.Do(_messageBgObject, EZAnimation.ANIM_MODE.FromTo, _startingBgScale, _origBgScale, new EZAnimation.Interpolator(EZAnimation.linear), _scaleUpDuraton, _scaleUpDelay, 
				                     null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
			}
		}

		/// <summary>
		/// Shows the dialogue, keeps labels 2 and 3 hidden, and slides label 1 in from one screen
		/// width to the right back to its layout position.
		/// </summary>
		private void OnScaleWelcomeBg(EZAnimation anim)
		{
			NGUITools.SetActive(_welcomeDialogueObj,true);
			NGUITools.SetActive(_welcomeLabel2,false);
			NGUITools.SetActive(_welcomeLabel3,false);

			Vector3 normalPos = _welcomeLabel1.transform.localPosition;
			Vector3 movedPos = normalPos + (Vector3.right * Screen.width);
			_welcomeLabel1.transform.localPosition = movedPos;
			NGUITools.SetActive(_welcomeLabel1, true);

			EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnWelcomeLabel1);
			AnimatePosition.Do(_welcomeLabel1, EZAnimation.ANIM_MODE.FromTo, movedPos,
							   normalPos, new EZAnimation.Interpolator(EZAnimation.linear), _welcomeLabelTranslationDuration, _welcomeLabelTranslationDelay,
							   null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
		}

		/// <summary>
		/// Slides label 2 in from one screen width to the left, mirroring label 1.
		/// </summary>
		private void OnWelcomeLabel1(EZAnimation anim)
		{
			_emitter.Play(_whooshIn);

			Vector3 normalPos = _welcomeLabel2.transform.localPosition;
			Vector3 movedPos = normalPos + (Vector3.left * Screen.width);
			_welcomeLabel2.transform.localPosition = movedPos;
			NGUITools.SetActive(_welcomeLabel2, true);
			
			EB.Action<EZAnimation> a1 = new EB.Action<EZAnimation>(this.OnWelcomeLabel2);
			AnimatePosition.Do(_welcomeLabel2, EZAnimation.ANIM_MODE.FromTo, movedPos,
			                   normalPos, new EZAnimation.Interpolator(EZAnimation.linear), _welcomeLabelTranslationDuration, _welcomeLabelTranslationDelay,
			                   null, EB.SafeAction.Wrap<EZAnimation>(this, a1));
		}

		private void OnWelcomeLabel2(EZAnimation anim)
		{
			StartCoroutine("DoFadeScaleWelcomeLabel");
		}
		/// <summary>
		/// After the configured delay, scales and fades label 2 and fades label 1. The scale tween
		/// names StampWelcomeLabel through eventReceiver and callWhenFinished, so that method name
		/// must stay as it is. The tweens are added as new components on each run.
		/// </summary>
		private IEnumerator DoFadeScaleWelcomeLabel()
		{
			yield return new WaitForSeconds(_welcomeLabel2FadeScaleDelay);
			TweenScale ts = _welcomeLabel2.AddComponent<TweenScale>();
			ts.from = _welcomeLabel2.transform.localScale * _welcomeLabelOutroScaleStart;
			ts.to = _welcomeLabel2.transform.localScale * _welcomeLabelOutroScaleEnd;
			ts.duration = _welcomeLabelOutroDuration;
			ts.eventReceiver = this.gameObject;
			ts.callWhenFinished = "StampWelcomeLabel";
			ts.enabled = true;

			TweenAlpha ta = _welcomeLabel2.AddComponent<TweenAlpha>();
			ta.from = _welcomeLabelOutroAlphaStart;
			ta.to = _welcomeLabelOutroAlphaEnd;
			ta.duration = _welcomeLabelOutroDuration;
			ta.enabled = true;

			ta = _welcomeLabel1.AddComponent<TweenAlpha>();
			ta.from = _welcomeLabelOutroAlphaStart;
			ta.to = _welcomeLabelOutroAlphaEnd;
			ta.duration = _welcomeLabelOutroDuration;
			ta.enabled = true;
		}

		private void StampWelcomeLabel()
		{
			StartCoroutine("DoStampWelcomeLabel");
		}

		/// <summary>
		/// Stamps label 3 in after a short delay. When enabled, it shows the tap hint once the
		/// stamp's shrink and bounce durations plus _tapWelcomeDelay have passed. After a further
		/// 0.6 s it plays the glow on label 3's UILabel.
		/// </summary>
		private IEnumerator DoStampWelcomeLabel()
		{
			EB.Debug.Log("Do Stamp Welcome label");
			_emitter.Play(_whooshIn);

			yield return new WaitForSeconds(_welcomeLabel3Delay);

			NGUITools.SetActive(_welcomeLabel3, true);
			StampAnimation stampAnim = _welcomeLabel3.GetComponent <StampAnimation> ();
			stampAnim.Begin(1, false);
			if (_tapWelcomeEnabled)
			{
				yield return new WaitForSeconds(stampAnim._downScaleDuration + stampAnim._bounceDuration + _tapWelcomeDelay);
				NGUITools.SetActive(_welcomeTapLabel, true);
			}
			yield return new WaitForSeconds(0.6f);
			UILabel label = EB.Util.FindComponent<UILabel>(_welcomeLabel3);
			GlowText (label);
		}

		/// <summary>
		/// Clones the label under the same parent with the same local transform. It removes the
		/// clone's copied tweeners so they cannot run against the new ones, then scales the clone
		/// up and fades it out on top of the original.
		/// </summary>
		private void GlowText(UILabel label)
		{
			// copy the label
			GameObject labelGO = label.gameObject;
			GameObject dupe = Instantiate(labelGO) as GameObject;
			dupe.name = labelGO.name + "GlowClone";
			
			dupe.transform.parent = labelGO.transform.parent;
			dupe.transform.localPosition = labelGO.transform.localPosition;
			dupe.transform.localScale = labelGO.transform.localScale;
			dupe.transform.localRotation = labelGO.transform.localRotation;
			
			UITweener[] tweeners = dupe.GetComponents<UITweener>();
			foreach(UITweener tween in tweeners)
				Destroy(tween);

			TweenScale ts = dupe.AddComponent<TweenScale>();
			ts.from = dupe.transform.localScale * textGlowScaleStart;
			ts.to = dupe.transform.localScale * textGlowScaleEnd;
			ts.duration = textGlowDurationSecs;

			ts.enabled = true;
			
			TweenAlpha ta = dupe.AddComponent<TweenAlpha>();
			ta.from = textGlowAlphaStart;
			ta.to = textGlowAlphaEnd;
			ta.duration = textGlowDurationSecs;
			ta.enabled = true;
		}
		
		/// <summary>
		/// Ends the message chain. The strip slides in from 1368 units to the right, the portrait
		/// stamps in only when a texture name is set, and the name and message get typewriter
		/// effects at 125 characters per second. Those effects are what DisplayNextMessage
		/// completes on the next tap. Input is then unblocked and the tap hint coroutine starts.
		/// </summary>
		private void OnScaleSmallBg(EZAnimation anim)
		{
			if(_stripObject!=null)
			{
				Vector3 normalPos = _stripObject.transform.localPosition;
				_stripObject.transform.localPosition += Vector3.right * Screen.width;
				NGUITools.SetActive(_stripObject, true);
				AnimatePosition.Do(_stripObject, EZAnimation.ANIM_MODE.FromTo, normalPos + (new Vector3(1368,0,0)), 
				                         normalPos, new EZAnimation.Interpolator(EZAnimation.linear), _scaleUpDuraton, _scaleUpDelay,
				                         null, null);
			}
			
			if(_portraitObject!=null && !string.IsNullOrEmpty(_portraitTextureName))
			{
				NGUITools.SetActive(_portraitObject, true);
				NGUITools.SetActive(_portraitTexture.gameObject, true);
				StampAnimation stampAnim = _portraitObject.GetComponent<StampAnimation>();
				if(stampAnim!=null)
				{
					stampAnim.Begin();
				}
			}
			
			if(_nameLabel!=null && _messageLabel!=null)
			{
				TypewriterEffect t = _nameLabel.gameObject.AddComponent<TypewriterEffect>();
				t.charsPerSecond = 125;
				
				t = _messageLabel.gameObject.AddComponent<TypewriterEffect>();
				t.charsPerSecond = 125;

				if(_dialogueObject!=null)
				{
					NGUITools.SetActive(_dialogueObject, true);
				}
			}
			
			_animateInMsgComplete = true;
			if(this != null)
			{
				StartCoroutine(DoShowTapMsgLabel());
			}
		}

		/// <summary>
		/// Shows the tap hint after _tapMsgDelay only when hints are enabled and BG or BLOCKER_BG
		/// is active, the same condition OnClick needs before a tap advances.
		/// </summary>
		private IEnumerator DoShowTapMsgLabel()
		{
			bool bgActive = TutorialElementIsActive(TutorialManager.TUTORIAL_UI_ELEMENTS.BG) || 
				TutorialElementIsActive(TutorialManager.TUTORIAL_UI_ELEMENTS.BLOCKER_BG);
				
			if (_tapMsgEnabled && bgActive)
			{
				yield return new WaitForSeconds(_tapMsgDelay);
				NGUITools.SetActive(_msgTapLabel, true);
			}
		}

		/// <summary>
		/// Returns false for an element with no dictionary entry instead of throwing. The
		/// placeholder value is always overwritten by TryGetValue.
		/// </summary>
		private bool TutorialElementIsActive(TutorialManager.TUTORIAL_UI_ELEMENTS element)
		{
			bool bRet = false;
			TutorialElement tutorialElement = new TutorialElement(this.gameObject);
		
			if(_tutorialElementList.TryGetValue(element, out tutorialElement) )
			{
				bRet = tutorialElement._active;
			}

			return bRet;
		}
	#endregion
}
