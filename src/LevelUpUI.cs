/*
 * Shows the level-up popup: it works out which level to display, grants that level's rewards once,
 * and plays a timed intro animation that a tap can skip. Awake finds the child objects by name,
 * and Start reads the level and reward tuning. Start also reports the level and sends telemetry,
 * then calls SetupAnimations and GrantReward. SetupAnimations saves each animated object's resting
 * state in _originalTransformVectors and moves it to its starting pose. AnimateIn then animates
 * everything back to those saved values. The Claim and Share handlers guard each other through
 * _claimed and _doShare.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using EB;

public class LevelUpUI : MonoBehaviour
{
	#region EditorExposedVars
	public float fontScale3Digit = 50f;
	public float fontScale4Digit = 35f;
	
	public float BGAnimDuration = 0.3f;
	public float BGAnimDelay = 0f;
	
	public float TitleAnimDuration = 0.5f;
	
	public float LevelCircleAnimDuration = 0.5f;
	public float LevelCircleAnimDelay = 0;

	public float LevelBGGradientAnimation = 0.5f;
	
	public float LevelBGAnimDuration = 0.5f;
	public float LevelBGStripAnimationDuration = 0.5f;
	public float LevelBGStripStaggerTime = 0.2f;
	
	public int SubtitleTextTypingSpeed = 40;
	
	public float WhiteBarAnimDuration = 0.5f;
	public float WhiteBarTextAnimDuration = 0.5f;
	public float MessageTextAnimDuration = 0.5f;
	
	public float ButtonAnimDuration = 0.5f;
	public float ButtonAnimStaggerTime = 0.25f;
	#endregion
	
	#region PrivateVars
	/// <summary>
	/// Saved resting state of one animated object. Only the field its animation uses is filled; the
	/// others keep their default values.
	/// </summary>
	private struct AnimTargetState
	{
		public Vector3 position;
		public Vector3 scale;
		public Quaternion rotation;
		public float alpha;
	};
	/// <summary>
	/// Keyed by GameObject and filled with Dictionary.Add, so each object can be captured only
	/// once. A second capture of the same object throws. The animation targets and FinishAnimations
	/// read back from this map.
	/// </summary>
	private Dictionary<GameObject, AnimTargetState> _originalTransformVectors = new Dictionary<GameObject, AnimTargetState>();
	private List<EZAnimation> _screenAnims = new List<EZAnimation>();
	/// <summary>
	/// Tweens remove themselves from this list when they finish, so it holds only the fades that
	/// are still running.
	/// </summary>
	private List<TweenAlpha> _alphaTweens = new List<TweenAlpha>();
	
	int _rewardValue;
	int _tokenRewardValue;
	/// <summary>
	/// Set while a share post is pending. Claim is ignored during that time.
	/// </summary>
	bool _doShare = false;
	/// <summary>
	/// Becomes true only after AnimateIn has queued every animation. Until then, Update ignores
	/// taps.
	/// </summary>
	bool _animsRegistered = false;
	
	public int numOfLevels;
	
	private UILabel _title;
	private UILabel _subtitle;
	
	private GameObject _bg;
	
	private GameObject _whiteBar;
	
	private GameObject _levelCircleContainer;
	private UILabel _levelLabel;
	
	private GameObject _levelBGGradient;
	private GameObject _levelBG;
	private GameObject[] _levelBGStrips;
	
	private GameObject _rewardInfo;
	private UILabel _rewardValueLabel;
	private UILabel _tokenRewardValueLabel;
	
	private GameObject _buttonShare;
	private GameObject _buttonClaim;
	
	public AudioEvent _levelUpAudioEvent;
	private AudioEmitter _audioEmitter;
	
	bool _claimed;
	#endregion
	
	void Awake()
	{
		_title = EB.Util.GetObjectExactMatch(gameObject, "LabelPopupTitle").GetComponent<UILabel>();
		_subtitle = EB.Util.GetObjectExactMatch(gameObject, "LabelSubtitle").GetComponent<UILabel>();
		
		_bg = EB.Util.GetObjectExactMatch(gameObject, "bg_front");
		
		_whiteBar = EB.Util.GetObjectExactMatch(gameObject, "bg_strip");
		
		_levelCircleContainer = EB.Util.GetObjectExactMatch(gameObject, "LevelCircle");
		_levelLabel = _levelCircleContainer.GetComponentInChildren<UILabel>();
		
		_levelBGGradient = EB.Util.GetObjectExactMatch(gameObject, "Gradient");
		_levelBG = EB.Util.GetObjectExactMatch(gameObject, "levelBG");
		// The strips are sorted by name so that indices 0 to 3 always refer to the same strips,
		// whatever their order in the hierarchy. SetupAnimations and AnimateIn use exactly those
		// four indices.
		_levelBGStrips = EB.Util.GetObjects(EB.Util.GetObjectExactMatch(gameObject, "levelBGStrips"), "strip");
		Array.Sort(_levelBGStrips, delegate(GameObject go1, GameObject go2) { return go1.name.CompareTo(go2.name); });

		_rewardInfo = EB.Util.GetObjectExactMatch(gameObject, "RewardInfo");
		_rewardValueLabel = EB.Util.GetObjectExactMatch(_rewardInfo, "LabelRewardVal").GetComponent<UILabel>();
		_tokenRewardValueLabel = EB.Util.GetObjectExactMatch(_rewardInfo, "LabelTokenRewardVal").GetComponent<UILabel>();
		
		_buttonShare = EB.Util.GetObjectExactMatch(gameObject, "ButtonShare");
		_buttonClaim = EB.Util.GetObjectExactMatch(gameObject, "ButtonClaim");
		InitButtons();
		
		_audioEmitter = gameObject.GetComponent<AudioEmitter>();
	}

	void InitButtons()
	{
		NGUITools.SetActive(_buttonShare, true);
		NGUITools.SetActive(_buttonClaim, true);
		
		// Resize and reposition buttons to have the Claim button and Share button
		// side-by-side.
		
		_buttonShare.transform.localPosition = new Vector3(-237f, -170f, -1f);
		// The two buttons sit mirrored 474 units apart. The Claim background is widened to fill
		// its half.
		_buttonClaim.transform.localPosition = new Vector3(237f, -170f, -1f);
		GameObject claimBG = EB.Util.GetObjectExactMatch(_buttonClaim, "Background");
		claimBG.transform.localScale = new Vector3(490f, 95f, 1f);
	}

	void Start()
	{
		EB.UIUtils.ResizeLabelForText(_title);
		
		// Subtract one level to match the profile level after the level up (Issue #7010)
		int level = Profile.Instance.Level;
		// Several level-ups can queue several popups. The level shown is the current level minus
		// the remaining popups after this one. For example, at level 12 with 3 popups, 2 are
		// subtracted and level 10 is shown.
		numOfLevels = Profile.Instance.NumOfLevelUpPopups;
		numOfLevels--;
		level -= numOfLevels;
		
		_levelLabel.text = level.ToString();
		// Labels with 3 or 4 digits are scaled down to fit the circle. Levels below 100 keep their
		// authored scale.
		if (level >= 1000)
		{
			_levelLabel.gameObject.transform.localScale = new Vector3(fontScale4Digit, fontScale4Digit, 1f);
		}
		else if (level >= 100)
		{
			_levelLabel.gameObject.transform.localScale = new Vector3(fontScale3Digit, fontScale3Digit, 1f);
		}
		
		Tuning.LevelInfo[] levels = Tuning.Instance.Levels;
		int idx = level - 1; // levels[0] represents Level 1.
		// If the level has no tuning entry, both rewards stay at 0, and GrantReward still runs
		// with those zeros.
		if (idx >= 0 && idx < levels.Length)
		{
			_rewardValue = levels[idx].Reward;
			_rewardValueLabel.text = _rewardValue.ToString();
			
			_tokenRewardValue = levels[idx].CarTokenReward;
			_tokenRewardValueLabel.text = _tokenRewardValue.ToString();
		}
		
		EB.Sparx.Hub.Instance.LeaderboardManager.ReportScore(
			1,
			string.Empty,
			string.Empty,
			EB.Sparx.LeaderboardManager.UpdateType.Update, 
			level);
		GameCenterChallengeManager.Instance.OnScoreReported(1, level);
		
		Hashtable data = new Hashtable();
		data["car"] = Profile.Instance.Recipe.Name.Replace("car_attribute_", string.Empty);
		data["reward"] = _rewardValue;
		data["tokenReward"] = _tokenRewardValue;
	
		Telemetry.UserLevel = level;
		Telemetry.Event("levelup", 1, data);
		Telemetry.Flush();

		// GrantReward must come after the level label is set, because its unlock id and credit
		// reason are built from that text.
		SetupAnimations();
		GrantReward();
	}

	/// <summary>
	/// Grants the level's hard-currency credit, the token items and an energy refill. The unlock id
	/// "lvl" plus the level text marks the grant as done, so a level that is already unlocked
	/// grants nothing again.
	/// </summary>
	void GrantReward()
	{
		string id = "lvl" + _levelLabel.text;
		if (!UnlocksManager.Instance.IsUnlocked(id))
		{
			UnlocksManager.Instance.Unlock(id);
			
			EB.Sparx.Hub.Instance.WalletManager.Credit(_rewardValue, "reward_level_" + _levelLabel.text);

			Hashtable telemetry = new Hashtable();
			telemetry["value"] = _rewardValue;
			telemetry["source"] = "levelup";
			Telemetry.Event("grant_hard", _rewardValue, telemetry);

			EB.Sparx.Hub.Instance.InventoryManager.AddItem("ct", _tokenRewardValue);

			telemetry = new Hashtable();
			telemetry["value"] = _tokenRewardValue;
			telemetry["source"] = "levelup";
			Telemetry.Event("grant_tokens", _tokenRewardValue, telemetry);

			Profile.Instance.RefillEnergy();
		}
	}
	
	/// <summary>
	/// Captures each object's resting state and then moves it to its start pose. The background is
	/// collapsed vertically, the title is made transparent, and the circle is turned edge-on at 90
	/// degrees. The level bar is collapsed horizontally, the white bar is moved 3000 units left,
	/// and the buttons are moved 3000 units right. Every capture must happen before the object is
	/// changed, because AnimateIn animates back to the captured values.
	/// </summary>
	void SetupAnimations()
	{
		// BG anim
		_originalTransformVectors.Add(_bg, new AnimTargetState() { scale = _bg.transform.localScale });
		_bg.transform.localScale = new Vector3(_bg.transform.localScale.x, 0.0f, _bg.transform.localScale.z);

		// Title
		_originalTransformVectors.Add(_title.gameObject, new AnimTargetState() { alpha = _title.alpha });
		_title.alpha = 0.0f;
		
		// Level Circle animation start state
		_originalTransformVectors.Add(_levelCircleContainer, new AnimTargetState() { rotation = _levelCircleContainer.transform.localRotation } );
		_levelCircleContainer.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
		
		// Level BG animation start states
		_originalTransformVectors.Add(_levelBG, new AnimTargetState() { scale = _levelBG.transform.localScale });
		_levelBG.transform.localScale = new Vector3(0.0f, _levelBG.transform.localScale.y, _levelBG.transform.localScale.z);
		
		_originalTransformVectors.Add(_levelBGStrips[0], new AnimTargetState() { position = _levelBGStrips[0].transform.localPosition });
		// Strips 0 and 1 start at the centre and slide out. Strips 2 and 3 start where 0 and 1
		// will end up, so they appear to emerge from them.
		_levelBGStrips[0].transform.localPosition = Vector3.zero;
		_levelBGStrips[0].SetActive(false);
		
		_originalTransformVectors.Add(_levelBGStrips[1], new AnimTargetState() { position = _levelBGStrips[1].transform.localPosition });
		_levelBGStrips[1].transform.localPosition = Vector3.zero;
		_levelBGStrips[1].SetActive(false);
		
		_originalTransformVectors.Add(_levelBGStrips[2], new AnimTargetState() { position = _levelBGStrips[2].transform.localPosition });
		_levelBGStrips[2].transform.localPosition = _originalTransformVectors[_levelBGStrips[0]].position;
		_levelBGStrips[2].SetActive(false);

		_originalTransformVectors.Add(_levelBGStrips[3], new AnimTargetState() { position = _levelBGStrips[3].transform.localPosition });
		_levelBGStrips[3].transform.localPosition = _originalTransformVectors[_levelBGStrips[1]].position;
		_levelBGStrips[3].SetActive(false);
		
		// White Bar animation start state
		_originalTransformVectors.Add(_whiteBar, new AnimTargetState() { position = _whiteBar.transform.localPosition });
		_whiteBar.transform.localPosition = _whiteBar.transform.localPosition + new Vector3(-3000f, 0, 0);
		
		// Gradient animation start state
		_originalTransformVectors.Add(_levelBGGradient, new AnimTargetState() { alpha = _levelBGGradient.GetComponent<UISlicedSprite>().alpha } );
		_levelBGGradient.GetComponent<UISlicedSprite>().alpha = 0f;
		
		// Subtitle
		
		_subtitle.gameObject.SetActive(false);
		
		// message
		CaptureOriginalAndSetAlpha(_rewardInfo, 0f);
		
		// Buttons
		_originalTransformVectors.Add(_buttonShare, new AnimTargetState() { position = _buttonShare.transform.localPosition });
		_buttonShare.transform.localPosition = _buttonShare.transform.localPosition + new Vector3(3000f, 0, 0);
		
		_originalTransformVectors.Add(_buttonClaim, new AnimTargetState() { position = _buttonClaim.transform.localPosition });
		_buttonClaim.transform.localPosition = _buttonClaim.transform.localPosition + new Vector3(3000f, 0, 0);
		
		StartCoroutine(AnimateIn());
	}
	
	/// <summary>
	/// Waits 0.35 s, then polls every frame until this popup is the active one, and only then
	/// queues the timeline. With the default values, the background plays from 0 to 0.3 s. The
	/// title fade and the circle turn start at 0.3 s. The level bar starts at 0.8 s. The first pair
	/// of strips and the white bar start at 1.3 s, and the second pair of strips starts at 2.0 s.
	/// The gradient, subtitle, reward info and buttons all start at 2.0 s.
	/// </summary>
	IEnumerator AnimateIn()
	{
		yield return new WaitForSeconds(0.35f);
		
		while( ScreenManager.Instance.GetActivePopup() != gameObject )
			yield return 0;

		PlayAudioEvent(_levelUpAudioEvent);

        var curDelay = BGAnimDelay;
		_screenAnims.Add(AnimateScale.Do(_bg, EZAnimation.ANIM_MODE.To, _originalTransformVectors[_bg].scale, new EZAnimation.Interpolator(EZAnimation.linear), BGAnimDuration, curDelay));
		curDelay += BGAnimDuration;

		foreach (var item in DoAlphaAnimation(_title.gameObject, TitleAnimDuration, curDelay))
			_alphaTweens.Add(item);
		
        // Strips 0 and 1 are enabled only when the circle finishes turning. SafeAction.Wrap ties
        // the callback to this component.
        _screenAnims.Add(AnimateRotation.Do(_levelCircleContainer, EZAnimation.ANIM_MODE.To, _originalTransformVectors[_levelCircleContainer].rotation.eulerAngles, new EZAnimation.Interpolator(EZAnimation.sinusOut), LevelCircleAnimDuration, curDelay, null, SafeAction.Wrap(this, delegate(EZAnimation anim) {
            _levelBGStrips[0].SetActive(true);
            _levelBGStrips[1].SetActive(true);
        })));
		// The advance is LevelCircleAnimDuration + LevelCircleAnimDelay, or BGAnimDuration if that
		// is larger. With the defaults, max(0.3, 0.5) adds 0.5, giving 0.8.
		curDelay += Mathf.Max(BGAnimDuration, LevelCircleAnimDuration + LevelCircleAnimDelay);

		_screenAnims.Add(AnimateScale.Do(_levelBG, EZAnimation.ANIM_MODE.To, _originalTransformVectors[_levelBG].scale, new EZAnimation.Interpolator(EZAnimation.sinusOut), LevelBGAnimDuration, curDelay));
		curDelay += LevelBGAnimDuration;
		
		_screenAnims.Add(AnimatePosition.Do(_levelBGStrips[0], EZAnimation.ANIM_MODE.To, _originalTransformVectors[_levelBGStrips[0]].position, new EZAnimation.Interpolator(EZAnimation.sinusOut), LevelBGStripAnimationDuration, curDelay));
        _screenAnims.Add(AnimatePosition.Do(_levelBGStrips[1], EZAnimation.ANIM_MODE.To, _originalTransformVectors[_levelBGStrips[1]].position, new EZAnimation.Interpolator(EZAnimation.sinusOut), LevelBGStripAnimationDuration, curDelay, null, SafeAction.Wrap(this, delegate(EZAnimation anim) {
            _levelBGStrips[2].SetActive(true);
            _levelBGStrips[3].SetActive(true);
        })));
		// The second strip pair waits for the first pair to finish plus the stagger, and moves 2.5
		// times faster than it. With the defaults, they start at 1.3 + 0.5 + 0.2 = 2.0 s and take
		// 0.2 s.
		float staggeredDelay = curDelay + LevelBGStripAnimationDuration + LevelBGStripStaggerTime;
		_screenAnims.Add(AnimatePosition.Do(_levelBGStrips[2], EZAnimation.ANIM_MODE.To, _originalTransformVectors[_levelBGStrips[2]].position, new EZAnimation.Interpolator(EZAnimation.sinusOut), LevelBGStripAnimationDuration/2.5f, staggeredDelay));
		_screenAnims.Add(AnimatePosition.Do(_levelBGStrips[3], EZAnimation.ANIM_MODE.To, _originalTransformVectors[_levelBGStrips[3]].position, new EZAnimation.Interpolator(EZAnimation.sinusOut), LevelBGStripAnimationDuration/2.5f, staggeredDelay));
		
		_screenAnims.Add(AnimatePosition.Do(_whiteBar, EZAnimation.ANIM_MODE.To, _originalTransformVectors[_whiteBar].position, new EZAnimation.Interpolator(EZAnimation.sinusOut), WhiteBarAnimDuration, curDelay));
		curDelay += Mathf.Max(LevelBGStripAnimationDuration + LevelBGStripStaggerTime, WhiteBarAnimDuration);
		
		foreach (var item in DoAlphaAnimation(_levelBGGradient, LevelBGGradientAnimation, curDelay))
			_alphaTweens.Add(item);

		// This is started by name so that FinishAnimations can stop it with StopCoroutine using
		// the same string.
		StartCoroutine("DoSubtitleTypewriteEffect", curDelay);
		
		foreach (var item in DoAlphaAnimation(_rewardInfo, MessageTextAnimDuration, curDelay))
			_alphaTweens.Add(item);
		
		_screenAnims.Add(AnimatePosition.Do (_buttonShare, EZAnimation.ANIM_MODE.To, _originalTransformVectors[_buttonShare].position, new EZAnimation.Interpolator(EZAnimation.sinusOut), ButtonAnimDuration, curDelay));
		_screenAnims.Add(AnimatePosition.Do (_buttonClaim, EZAnimation.ANIM_MODE.To, _originalTransformVectors[_buttonClaim].position, new EZAnimation.Interpolator(EZAnimation.sinusOut), ButtonAnimDuration, curDelay));
		
		// Waiting one fixed update before enabling the skip input keeps a tap in the same frame
		// from ending the animations at once.
		yield return new WaitForFixedUpdate();
		_animsRegistered = true;
	}
	
	void OnOpenScreen()
	{
		// DontRequireReceiver lets the broadcast go out even when nothing under ScreenManager
		// handles it.
		ScreenManager.Instance.BroadcastMessage("OnOpenLevelUpUI", SendMessageOptions.DontRequireReceiver);
	}
	
	void OnCloseScreen()
	{
		ScreenManager.Instance.BroadcastMessage("OnCloseLevelUpUI", SendMessageOptions.DontRequireReceiver);
	}
	
	void Update()
	{
		if (_animsRegistered)
		{
			// touchCount stays above zero for the whole time a finger is down, so FinishAnimations
			// may run on many frames in a row. It only snaps objects to their final state, so
			// repeating it does no harm.
			if (Input.GetMouseButtonDown(0) || Input.touchCount > 0)
			{
				FinishAnimations();
			}
		}
	}
	
	/// <summary>
	/// Jumps every animation to its end. If the subtitle typewriter has already been added, it is
	/// completed. Otherwise the subtitle is simply shown. Each fade tween is disabled and its
	/// widget's alpha is set to the captured original.
	/// </summary>
	void FinishAnimations()
	{
		StopCoroutine("DoSubtitleTypewriteEffect");
		TypewriterEffect te = _subtitle.gameObject.GetComponent<TypewriterEffect>();
		if (null != te)
			te.Complete();
		else
			_subtitle.gameObject.SetActive(true);

		foreach (var anim in _screenAnims)
			anim.End();
		foreach (var anim in _alphaTweens)
		{
			anim.enabled = false;
			anim.alpha = _originalTransformVectors[anim.gameObject].alpha;
		}
	}
	
	/// <summary>
	/// The call is skipped silently when there is no emitter on this object or no event is
	/// assigned.
	/// </summary>
	private void PlayAudioEvent(AudioEvent audioEvent)
	{
		if (null != _audioEmitter && null != audioEvent)
		{
			_audioEmitter.Play(audioEvent);
		}
	}
	
	/// <summary>
	/// The subtitle stays hidden until its delay has passed. It is then enabled and given a new
	/// TypewriterEffect that types at SubtitleTextTypingSpeed characters per second.
	/// </summary>
	IEnumerator DoSubtitleTypewriteEffect(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		GameObject go = _subtitle.gameObject;
		go.SetActive(true);
		TypewriterEffect te = go.AddComponent<TypewriterEffect>();
		te.charsPerSecond = SubtitleTextTypingSpeed;
		te.enabled = true;
		
	}
	
	#region helpers
	
	void CaptureOriginalAndSetAlpha(GameObject obj, float newAlpha)
	{
		foreach (var widget in EB.Util.FindAllComponents<UIWidget>(obj))
		{
			_originalTransformVectors.Add(widget.gameObject, new AnimTargetState() { alpha = widget.alpha } );
			widget.alpha = newAlpha;
		}
	}
	
	/// <summary>
	/// Adds one TweenAlpha to every UIWidget under obj. Each tween fades from 0 to that widget's
	/// captured alpha. Every such widget must have an entry in _originalTransformVectors, or the
	/// indexer throws. Each tween destroys itself and removes itself from _alphaTweens when it
	/// finishes.
	/// </summary>
	List<TweenAlpha> DoAlphaAnimation(GameObject obj, float duration, float delay)
	{
		List<TweenAlpha> tweens = new List<TweenAlpha>();
		foreach (var widget in EB.Util.FindAllComponents<UIWidget>(obj))
		{
			TweenAlpha twa = widget.gameObject.AddComponent<TweenAlpha>();
			twa.duration = duration;
			twa.delay = delay;
			twa.from = 0f;
			twa.to = _originalTransformVectors[widget.gameObject].alpha;
			twa.enabled = true;
			twa.onFinished = delegate (UITweener tween) {
				GameObject.Destroy(tween);
				_alphaTweens.Remove(tween as TweenAlpha);
			};
			tweens.Add(twa);
		}
		return tweens;
	}
	
	#endregion

	/// <summary>
	/// The claim is ignored while a share is pending or after a claim has been made. TimesLeveledUp
	/// runs on Profile's own object, so it is not tied to this popup's lifetime.
	/// </summary>
	private void Claim(GameObject caller)
	{
		EB.Debug.Log("LevelUpUI: Claim " + _rewardValue);
		if (_doShare)
			return;
		if (_claimed)
			return;
		_claimed = true;
		Profile.Instance.StartCoroutine(Profile.Instance.TimesLeveledUp());
	}

	/// <summary>
	/// When the player is logged in, this blocks the UI and posts the share through DoShare.
	/// Otherwise it opens a confirmation popup asking the player to log in first. Sharing is
	/// refused once a claim has been made.
	/// </summary>
	private void Share(GameObject caller)
	{
		if (_claimed)
			return;
		
		if (EB.Sparx.Hub.Instance.FacebookManager.IsLoggedIn)
		{
			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
			_doShare = true;
			StartCoroutine(DoShare());
		}
		else
		{
			GameObject popup = ScreenManager.Instance.OpenPopup("ConfirmationUI", true);
			if (null != popup)
			{
				ConfirmationUI ui = popup.GetComponent<ConfirmationUI>();
				if (null != ui)
					ui.SetParametersFB("ID_UI_LOGIN_FACEBOOK_TITLE", "ID_UI_LOGIN_FACEBOOK_WARNING_LONG", PopupScript.POPUP_TYPE.OK_CANCEL, "ID_UI_COMMON_OK", "ID_UI_COMMON_CANCEL", null);
			}
		}
	}

	private void ComingSoon(GameObject caller)
	{
		ScreenManager.Instance.ShowComingSoon();
	}
	
	/// <summary>
	/// Polls every fixed update until the Facebook subsystem leaves the Tasking state. It then
	/// clears _doShare, so Claim works again, posts a localized story containing the player's first
	/// name and level, and removes the blocking UI.
	/// </summary>
	private IEnumerator DoShare()
	{
		while (EB.Sparx.Hub.Instance.FacebookManager.State == EB.Sparx.SubSystemState.Tasking)
			yield return new WaitForFixedUpdate();
					
		_doShare = false;
	
		string title = EB.Localizer.Format("ID_UI_LEVELUP_SHARE_TITLE");
		string subtitle = EB.Localizer.Format("ID_UI_LEVELUP_SHARE_SUB");
		string desc = EB.Localizer.Format("ID_UI_LEVELUP_SHARE_DESC", EB.Sparx.Hub.Instance.FacebookManager.LocalUser.FirstName , _levelLabel.text);
		string imageUrl = "https://cdn.example/levelup/fb_levelup_" + Misc.GetLocaleSuffix() + ".jpg";
		string linkUrl = "https://apps.example/racing-game";

		EB.Sparx.Hub.Instance.FacebookManager.SDK.StreamPost(title, subtitle, desc, imageUrl, linkUrl);
		ScreenManager.Instance.HideBlockingOperationUI();
	}
}
