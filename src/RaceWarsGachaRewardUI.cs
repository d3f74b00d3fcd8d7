/*
 * Runs the reward sequence for a race wars streak prize. Awake picks the box art from the player's
 * current streak, blocks input and sends one gacha pick request. GachaResultCallback then either
 * reports an error and slides out, or stores the result and starts the chain DoAnimations,
 * AnimateIn, SpinToResult and OnGachaSpinComplete, which ends with the Next button sliding in.
 * OnNextClicked runs AnimateOut, and the Next button's slide-out closes the screen. The streak
 * values 6, 12, 18 and 21 are switched on in three places, and each picks a matching box set,
 * payout box name and lid offset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;

/// <summary>
/// This script handles the gacha reward given for a streak.
/// It picks the reward and plays the box opening and spin animations.
/// </summary>
public class RaceWarsGachaRewardUI : MonoBehaviour
{
	private GameObject _middleBox;
	private GameObject _nextButton;
	private GameObject _wonGlow;


	private UILabel _wonLabel;

	private GachaIcon _gachaIcon;
	private UITexture _gachaBoxTexture;

	/// <summary>
	/// Null until the server answers. Update only acts once it is set, and the spin path reads it
	/// after GachaResultCallback has stored it.
	/// </summary>
	private FastGachaManager.GachaResult _reward;
	private Animation _gachaBoxAnim;
	private UITexture _questionTexture;
	
	// Opening gift box animation additions
	private GameObject _openBoxHolder;
	private UITexture _boxTopTexture;
	private UITexture _boxBottomTexture;
	
	/// <summary>
	/// Local position the question mark is reset to in AnimateIn, just before its lerp and scale
	/// animations start.
	/// </summary>
	private Vector3 _questionTextureOriginalPosition = new Vector3(0.0f, -128.0f, 0.0f);
	
	private bool _isHeroReward;
	
	public string GachaBoxTextureName;

	public float flareAnimDelay = 0.8f;
	public float resultsPopUpDelay = 0.5f;
	
	private TopBarUI _topBarUi;
	
	/// <summary>
	/// Set by DoAnimations; FinishAllAnimations does nothing until this is true.
	/// </summary>
	private bool _animationStarted = false;
	private bool _animFinished = false;
	/// <summary>
	/// Set when AnimateOut begins, so OnNextClicked starts the slide-out at most once.
	/// </summary>
	private bool _animateTransitionStarted = false;

	private string _questionTexturePath = string.Empty;
	private string _boxTopTexturePath = string.Empty;
	private string _boxBottomTexturePath = string.Empty;

	void Awake()
	{
		// Streaks 6, 12, 18 and 21 map to Gacha_Box_0 through Gacha_Box_3, and any other streak
		// falls back to Gacha_Box_0. For example, a streak of 18 loads ui_gacha/Gacha_Box_2.
		switch (RaceWarsManager.Instance.PlayerInfo.currentStreak)
		{
			case 6:
				GachaBoxTextureName = "Gacha_Box_0";
				break;
			
			case 12:
				GachaBoxTextureName = "Gacha_Box_1";
				break;
			
			case 18:
				GachaBoxTextureName = "Gacha_Box_2";
				break;
			
			case 21:
				GachaBoxTextureName = "Gacha_Box_3";
				break;
			
			default:
				GachaBoxTextureName = "Gacha_Box_0";
				break;
		}

		_middleBox = Util.GetObjectExactMatch(gameObject, "MiddleBox");
		_nextButton = Util.GetObjectExactMatch(gameObject, "Next_btn");
		_wonLabel = Util.GetObjectExactMatch(_middleBox, "WonLabel").GetComponent<UILabel>();
		_wonGlow = Util.GetObjectExactMatch(gameObject, "WonGlow");
		
		_wonLabel.text = string.Empty;

		
		_gachaIcon = Util.GetObjectExactMatch(gameObject, "GachaIcon").GetComponentInChildren<GachaIcon>();
		
		_topBarUi = Util.FindComponent<TopBarUI>(ScreenManager.Instance.gameObject);
		
		_gachaBoxTexture = Util.GetObjectExactMatch(gameObject, "GachaBox").GetComponent<UITexture>();
		_gachaBoxAnim = Util.GetObjectExactMatch(gameObject, "GachaBox").GetComponent<Animation>();
		// Stopped here so the box animation waits until AnimateIn plays it, after the middle box
		// has started sliding in.
		_gachaBoxAnim.Stop();
		
		NGUITools.SetActive(_wonGlow, false);

		_questionTexture = Util.FindComponent<UITexture>(Util.GetObjectExactMatch(gameObject, "QuestionTexture"));
		_questionTexturePath = "ui_misc/question_mark_glow";

		_openBoxHolder = Util.GetObjectExactMatch(gameObject, "BoxHolder");
		_boxTopTexture = Util.FindComponent<UITexture>(Util.GetObjectExactMatch(gameObject, "BoxTopTexture"));
		_boxBottomTexture = Util.FindComponent<UITexture>(Util.GetObjectExactMatch(gameObject, "BoxBottomTexture"));

		GameObject rewardTextureObj = Util.GetObjectExactMatch(_middleBox, "RewardIcon");

		TexturePoolManager.Instance.LoadTexture("ui_gacha/" + GachaBoxTextureName, this, delegate(Texture2D t) 
		{ 
			_gachaBoxTexture.mainTexture = t;
		});
		

		// The blocking UI and the disabled queue stay on until the server answers; both are undone
		// in GachaResultCallback.
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
		ScreenManager.Instance.EnableQueue = false;
		// The pick uses the racewars zone and the payout box for the current streak. The callback
		// is wrapped with this component before it is handed to the manager.
		FastGachaManager.Instance.DoGachaPick("racewars", GetCurrentPayoutBox(), 0, "token", SafeAction.Wrap<FastGachaManager.GachaResult>(this, GachaResultCallback));
		
		// Both stay hidden until a result arrives; GachaResultCallback activates them only on
		// success.
		_middleBox.SetActive(false);
		_nextButton.SetActive(false);
		
		// The top bar's soft currency and car token checks stay off for the whole sequence and are
		// turned back on only in OnNextClicked.
		_topBarUi.checkSoftCurrency = false;
		_topBarUi.checkCarTokenCurrency = false;
	}

	private void GachaResultCallback(FastGachaManager.GachaResult result)
	{
		// A null result means the pick failed. The error is shown and AnimateOut runs, and the
		// completion of the Next button's slide closes the screen.
		if (result == null)
		{
			// The queue is enabled again on this path, as in the success path below.
			ScreenManager.Instance.EnableQueue = true;
			ScreenManager.Instance.HideBlockingOperationUI();
			ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", null);
			EB.Debug.LogError("Error did not get a result");
			StartCoroutine("AnimateOut");
			
			return;
		}

		_reward = result;
		
		ScreenManager.Instance.EnableQueue = true;
		ScreenManager.Instance.HideBlockingOperationUI();
		_middleBox.SetActive(true);
		_nextButton.SetActive(true);
		
		EB.Debug.Log("My result is: " + result.rewardName + "; And my path is: " + result.GetGachaIconPath());
		
		// Started by name so the coroutine runs on this component and chains into AnimateIn.
		StartCoroutine("DoAnimations");
	}
	
	void Update()
	{
		// Any click or touch after a result has arrived is passed on; FinishAllAnimations ignores
		// it until the animations have started.
		if(Input.GetMouseButtonDown(0) || Input.touchCount > 0)
		{
			if(_reward != null)
			{
				FinishAllAnimations();
			}
		}
	}
	
	void FinishAllAnimations()
	{
		if (!_animationStarted)
		{
			return;
		}
		
		if (_animFinished)
		{
			return;
		}
		
		_animFinished = true;
	}

	/// <summary>
	/// The lid and question textures are requested before AnimateIn, so they load while the middle
	/// box slides in.
	/// </summary>
	private IEnumerator DoAnimations()
	{
		_animationStarted = true;
		
		this.SetBoxTextures();
		StartCoroutine("AnimateIn");
		yield return null;
	}
	
	/// <summary>
	/// The middle box leaves with no delay and the Next button 0.2 seconds later, each over 0.4
	/// seconds and 4000 units to the right. Only the Next button gets OnAnimOutComplete, so the
	/// screen closes after the later of the two slides.
	/// </summary>
	private IEnumerator AnimateOut()
	{
		_animateTransitionStarted = true;
		float curDelay = 0.0f;
		float delaySpacer = 0.2f;
		
		List<GameObject> animateObjects = new List<GameObject>();
		animateObjects.Add(_middleBox);
		animateObjects.Add(_nextButton);
		
		foreach(GameObject obj in animateObjects)
		{
			EB.Action<EZAnimation> cb = (obj == _nextButton) ? new EB.Action<EZAnimation>(OnAnimOutComplete) : null;
			
			Vector3 currentPos = obj.transform.localPosition;
			Vector3 newPos =  currentPos + Vector3.right * 4000.0f;
			
			AnimatePosition.Do(obj, EZAnimation.ANIM_MODE.By, currentPos, newPos, EZAnimation.sinusIn, 0.4f, curDelay, null, cb);
			
			curDelay += delaySpacer;
		}
		
		yield break;		
	}

	/// <summary>
	/// Each object is first moved 4000 units to the right. The Next button is left there for
	/// AnimateNextBtnIn to bring back. Only the middle box animates home, so curDelay ends at 0.2
	/// and the box animation starts 0.2 seconds into the middle box's 0.4 second slide.
	/// </summary>
	private IEnumerator AnimateIn()
	{
		float curDelay = 0.0f;
		float delaySpacer = 0.2f;
		
		// Setup the animation objects 
		List<GameObject> animateObjects = new List<GameObject>();
		animateObjects.Add(_middleBox);
		animateObjects.Add(_nextButton);
		
		foreach(GameObject obj in animateObjects)
		{
			Vector3 currentPos = obj.transform.localPosition;
			Vector3 startPos = currentPos + Vector3.right * 4000.0f;
			
			obj.transform.localPosition = startPos;
			
			if(obj == _nextButton)
				continue;
			
			EB.Action<EZAnimation> cb = (obj == _middleBox) ? SafeAction.Wrap<EZAnimation>(this, OnAnimInComplete) : null;
			
			AnimatePosition.Do(obj, EZAnimation.ANIM_MODE.By, startPos, 
			                   currentPos, EZAnimation.sinusOut, 0.4f, curDelay, 
			                   null, cb);
			
			curDelay += delaySpacer;
		}
		
		yield return new WaitForSeconds(curDelay);
		
		_gachaBoxAnim.Play();
		// Waits the clip length first, then polls isPlaying in case the animation is still running
		// after that time.
		yield return new WaitForSeconds(_gachaBoxAnim.clip.length);
		while (_gachaBoxAnim.isPlaying)
		{
			yield return null;
		}
		
		// Once this animation finishes we hide the box texture.
		// And then move the box top and bottom textures down and into position.
		NGUITools.SetActive(_gachaBoxTexture.gameObject, false);
		GameObject iconTextureHolder = Util.GetObjectExactMatch(gameObject, "TextureAnim");
		
		// Do the flare animation once, to give the effect that the gift box opened automatically as the flare animation happened.
		EB.Coroutines.Run(AnimateFlare());
		
		// The opened box holder is placed at the origin with a z of -3 for the question mark
		// animation.
		_openBoxHolder.transform.localPosition = new Vector3(0.0f, 0.0f, -3.0f);
		NGUITools.SetActive(iconTextureHolder, false);
		
		NGUITools.SetActive(_questionTexture.gameObject, true);
		_questionTexture.transform.localPosition = _questionTextureOriginalPosition;
		LerpAnimation questionAnim = Util.FindComponent<LerpAnimation>(_questionTexture.gameObject);
		LerpScaleAnimation questionScaleAnim = Util.FindComponent<LerpScaleAnimation>(_questionTexture.gameObject);
		
		questionAnim.BeginAnimation();
		questionScaleAnim.BeginAnimation();
		
		// Waits on the position lerp only; the scale animation is not waited on.
		while (questionAnim.IsAnimating())
		{
			yield return null;
		}
		
		// Do the flare animation second, to give the effect that the gift box opened and the gift popped out.
		EB.Coroutines.Run(AnimateFlare());

		// The box and question mark are hidden right after the second flare starts. That flare
		// runs on its own and is not awaited.
		NGUITools.SetActive(_openBoxHolder, false);
		NGUITools.SetActive(_questionTexture.gameObject, false);
		
		// Add a delay before spinning happens.
		yield return new WaitForSeconds(0.5f);
		
		// Hands over to the gacha icon, which calls OnGachaSpinComplete when its animation ends.
		SpinToResult(Tuning.Instance.GachaSpinAnimFastTickIcons, SafeAction.Wrap(this, OnGachaSpinComplete));
	}
	/// <summary>
	/// Moves the Next button back by 4000 units from the right-hand spot where AnimateIn parked it.
	/// </summary>
	private IEnumerator AnimateNextBtnIn()
	{
		// Begin animating the next button.
		Vector3 startPos = _nextButton.gameObject.transform.localPosition;
		Vector3 nextPos = startPos - Vector3.right * 4000.0f;
			
		AnimatePosition.Do(_nextButton, EZAnimation.ANIM_MODE.By, startPos, 
			                   nextPos, EZAnimation.sinusOut, 0.4f, 0.0f, 
			                   null, null);
		
		yield break;
	}
	
	// Plays the flare animation once, then restores the flare's scale.
	private IEnumerator AnimateFlare()
	{
		GameObject flare = Util.GetObjectExactMatch(gameObject, "Flare");
		
		// The scale is saved so it can be put back once the clip stops, whatever the animation
		// left it at.
		Vector3 flareOriginalScale = flare.transform.localScale;
		
		Animation flareAnim = Util.FindComponent<Animation>(flare);

		flareAnim.Play();
		while(flareAnim.isPlaying)
		{
			yield return null;
		}
		
		flare.transform.localScale = flareOriginalScale;
		
		yield break;
	}
	
	void OnAnimInComplete(EZAnimation a)
	{		
	}
	
	/// <summary>
	/// Runs after the spin. It builds the won text from the stored result, shows the glow and
	/// brings in the Next button.
	/// </summary>
	void OnGachaSpinComplete()
	{
		string rewardMessage;
		string rewardName = _reward.rewardName;
		
		// If the reward is a license change it's name to generic "License".
		if (_reward.rewardType.Contains("ecl_"))
		{
			rewardName = "ID_UI_RACEWARS_PROMO_LICENSE";
		}
		
		// A count above 1 uses the plural string with the count. For example, 3 of a reward
		// formats ID_UI_GACHA_RESULTS_DESC_MULTIPLE with 3 and the name, while 1 or less uses the
		// single string.
		if (_reward.rewardCount > 1)
		{
			rewardMessage = Localizer.Format("ID_UI_GACHA_RESULTS_DESC_MULTIPLE", _reward.rewardCount, rewardName);
		}
		else
		{
			rewardMessage = Localizer.Format("ID_UI_GACHA_RESULTS_DESC_SINGLE", rewardName);
		}
		
		_wonLabel.text = rewardMessage;
		
		NGUITools.SetActive(_wonGlow, true);
		StartCoroutine("AnimateNextBtnIn");
	}
	
	void OnAnimOutComplete(EZAnimation anim)
	{
		ScreenManager.Instance.CloseScreen("RaceWarsGachaRewardUI");
	}
	
	void OnNextClicked()
	{
		_topBarUi.checkSoftCurrency = true;
		_topBarUi.checkCarTokenCurrency = true;
		
		// Once this animation ends, it closes the screen.
		if (!_animateTransitionStarted)
		{
			StartCoroutine("AnimateOut");
		}
	}
	
	/// <summary>
	/// Maps streaks 6, 12, 18 and 21 to their payout box names; any other streak returns
	/// racewars_streak6.
	/// </summary>
	string GetCurrentPayoutBox()
	{
		switch (RaceWarsManager.Instance.PlayerInfo.currentStreak)
		{
			case 6:
				return "racewars_streak06";
			
			case 12:
				return "racewars_streak12";
			
			case 18:
				return "racewars_streak18";
			
			case 21:
				return "racewars_streak21";
		}
		
		return "racewars_streak6";
	}
	
	/// <summary>
	/// Builds an icon list holding only the reward's icon. It passes the fast tick time, that time
	/// multiplied by the fade ratio, the car name and whether that name is non-empty. The
	/// completion callback is wrapped with this component before the icon gets it.
	/// </summary>
	void SpinToResult(int spinCount, EB.Action animationCompleteCb)
	{
		// Grab all available icons for the zone.
		List<string> iconPaths = GachaSpinner.GenerateAllIconPaths("racewars");
		
		// List of icons to pass to the gacha icon.
		List<GachaIcon.Icon> icons = new List<GachaIcon.Icon>();
		
		int fastTickCount = Tuning.Instance.GachaSpinAnimFastTickIcons;
		int slowTickCount = Tuning.Instance.GachaSpinAnimSlowingTickIcons;
		float fastTickTime = Tuning.Instance.GachaSpinFastTickTime;
		float fadeTimeRatio = Tuning.Instance.GachaSpinFadeTimeRatio;
		
		float repeatInitialSpeedRatio = Tuning.Instance.GachaSpinAnimSlowdownRatio;
		
		// Randomize the available icons to be patterned into the gacha results.
		List<string> randomizedIcons = GachaSpinner.RandomizeIcons(iconPaths, fastTickCount + slowTickCount);
		
		// Create an icon for the result, and push it to the gacha icon.
		string resultIconPath = _reward.GetGachaIconPath();
		string carName = GachaSpinner.GetCarName(resultIconPath, false);
		
		icons.Add(new GachaIcon.Icon(resultIconPath, fastTickTime, fastTickTime * fadeTimeRatio, carName, !string.IsNullOrEmpty(carName), false));
		
		// Pass the icons to the spinner
		_gachaIcon.DisplayIcons("racewars", icons, GachaIcon.Type.Spinner);
		_gachaIcon.fadeOutLast = false;
		_gachaIcon.playTickSounds = true;
		
		_gachaIcon.animationCompleteCb = SafeAction.Wrap(this, animationCompleteCb);
	}
	
	/// <summary>
	/// Chooses the lid and base textures and the lid offset from the streak. For example, streak 18
	/// uses Gacha_Box_2_Top and Gacha_Box_2_Bottom with the lid at x 18, y 42, keeping its z. Any
	/// unlisted streak uses the Gacha_Box_3 set. The stored paths are released later in OnDestroy.
	/// </summary>
	private void SetBoxTextures()
	{
		string boxPath = "ui_gacha/";
		
		NGUITools.SetActive(_openBoxHolder, true);
		
		float spriteHeightOffset = 0.0f;
		float spriteXOffset = 0.0f;
		
		// Determine the texture paths for the boxes.
		switch (RaceWarsManager.Instance.PlayerInfo.currentStreak)
		{
			case 6:
				spriteXOffset = 0.0f;
				spriteHeightOffset = 44.0f;
				_boxTopTexturePath = boxPath + "Gacha_Box_0_Top";
				_boxBottomTexturePath = boxPath + "Gacha_Box_0_Bottom";
				break;
			
			case 12:
				spriteXOffset = 0.0f;
				spriteHeightOffset = 54.0f;
				_boxTopTexturePath = boxPath + "Gacha_Box_1_Top";
				_boxBottomTexturePath = boxPath + "Gacha_Box_1_Bottom";
				break;
			
			case 18:
				spriteXOffset = 18.0f;
				spriteHeightOffset = 42.0f;
				_boxTopTexturePath = boxPath + "Gacha_Box_2_Top";
				_boxBottomTexturePath = boxPath + "Gacha_Box_2_Bottom";
				break;
			
			case 21:
				spriteXOffset = 8.0f;
				spriteHeightOffset = 75.0f;
				_boxTopTexturePath = boxPath + "Gacha_Box_3_Top";
				_boxBottomTexturePath = boxPath + "Gacha_Box_3_Bottom";
				break;
			
			default:
				spriteXOffset = 8.0f;
				spriteHeightOffset = 75.0f;
				_boxTopTexturePath = boxPath + "Gacha_Box_3_Top";
				_boxBottomTexturePath = boxPath + "Gacha_Box_3_Bottom";
				break;
		}
		
		_boxTopTexture.alpha = 1.0f;
		_boxBottomTexture.alpha = 1.0f;
		
		_boxTopTexture.transform.localPosition = new Vector3(spriteXOffset, spriteHeightOffset, _boxTopTexture.transform.localPosition.z);
		
		if (_questionTexture != null)
		{
			// Load up the question texture.
			TexturePoolManager.Instance.LoadTexture(_questionTexturePath, this, OnQuestionTextureLoaded);
		}
		
		TexturePoolManager.Instance.LoadTexture(_boxTopTexturePath, this, OnBoxTopTextureLoaded);
		TexturePoolManager.Instance.LoadTexture(_boxBottomTexturePath, this, OnBottomTextureLoaded);
	}
	
	void OnBoxTopTextureLoaded(Texture2D texture)
	{
		if(texture != null)
		{
			_boxTopTexture.mainTexture = texture;
		}
	}

	void OnBottomTextureLoaded(Texture2D texture)
	{
		if(texture != null)
		{
			_boxBottomTexture.mainTexture = texture;
		}
	}
	
	void OnQuestionTextureLoaded(Texture2D texture)
	{
		if(texture != null)
		{
			_questionTexture.mainTexture = texture;
		}
	}
	
	/// <summary>
	/// Releases the lid, base and question texture paths that SetBoxTextures and Awake stored.
	/// </summary>
	void OnDestroy()
	{
		TexturePoolManager.Instance.ReleaseTexture(_boxTopTexturePath);
		TexturePoolManager.Instance.ReleaseTexture(_boxBottomTexturePath);
		TexturePoolManager.Instance.ReleaseTexture(_questionTexturePath);
	}
}
