/*
 * Drives the results screen shown after a test-track race: a six-step streak bar, the event points
 * just earned and the new total, and panels that slide in and out. Awake finds the widgets,
 * records each panel's resting position and parks every panel 3000 units to the left. Start
 * computes the reward from the race class and the car's progress, then starts DoAnimations, which
 * runs AnimateIn and the streak, count and point animations as one timed chain. A click, touch or
 * gamepad press during that chain calls FinishAllAnimations, which sets _animFinished once; after
 * that only the gamepad press acts, as Next. When the car is complete the chain ends in
 * AnimateOut, whose first finished slide calls OnAnimOutComplete to open the payout screen or fire
 * Callback with NEXT.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sequence;

public class TestTrackResultsUI : ResultsUI
{
    public enum TEST_TRACK_RESULT_ACTION
    {
        NEXT,
        SHARE
    }

    /// <summary>
    /// Set by the owner through Callback; OnNextClicked invokes it only when it is non-null.
    /// </summary>
    private EB.Action<TEST_TRACK_RESULT_ACTION> _callback;
    private StreakProgress _streakProgress;

    /// <summary>
    /// Filled once in Start by calculateRewards and read by both point animations and by the
    /// starting total label.
    /// </summary>
    private int _newEventPointsReward;
    private bool _animationStarted;
    /// <summary>
    /// Set by StartBonusStampAnimation; DoAnimations and FinishAllAnimations both check it so the
    /// stamp coroutine is started at most once from either path.
    /// </summary>
    private bool _bonusAnimationStarted;
    /// <summary>
    /// Set at the start of AnimateOut so DoAnimations does not start a second slide-out.
    /// </summary>
    private bool _animateTransitionStarted;

    // bottom
    private UILabel _rankLabel;
    private UILabel _epLabel;
    private UILabel _epTotalLabel;
    private GameObject _gachaGlow;
    private GameObject _gachaGlowLarge;
    private UITexture _gachaBoxTexture;
    private GameObject _classFlag;
    private GameObject _classTitle;

    // Animation Settings
    public float _animationDuration = 1.0f;
    /// <summary>
    /// Rewritten by each AnimateIn run to the total stagger of its slides, which DoAnimations then
    /// waits out.
    /// </summary>
    public float _animateInDelay;
    /// <summary>
    /// Lets AnimateIn tell its first run, where the buttons must stay hidden for a complete car,
    /// from later runs, where it shows them again.
    /// </summary>
    private bool _firstAnimateIn = true;

    // middle
    private UILabel _completeRacesLabel;

    public EB.Action<TEST_TRACK_RESULT_ACTION> Callback { set { _callback = value; } get { return _callback; } }

    /// <summary>
    /// Keyed by GameObject name; AnimateIn looks positions up with obj.name, so the names in Awake
    /// and AnimateIn must match these keys exactly.
    /// </summary>
    private Dictionary<string, UnityEngine.Vector3> _originalPositions = new Dictionary<string, UnityEngine.Vector3>();
    private List<GameObject> _newPositions = new List<GameObject>(); // these new positions are set so that all gameobjects to be animated can be let offscreen at start.

    private void Awake()
    {
        _emitter = GetComponent<AudioEmitter>();

        _generalEmitter = gameObject.AddComponent<AudioEmitter>();
        _generalEmitter.m_PlayMode = AudioEmitter.PlayMode.PersistInScene;

        _rankLabel = EB.Util.GetObjectExactMatch(gameObject, "LabelRankVal").GetComponent<UILabel>() as UILabel;
        _epLabel = EB.Util.GetObjectExactMatch(gameObject, "LabelEPVal").GetComponent<UILabel>() as UILabel;
        _epTotalLabel = EB.Util.GetObjectExactMatch(gameObject, "LabelTotalEPVal").GetComponent<UILabel>() as UILabel;
        _gachaGlowLarge = EB.Util.GetObjectExactMatch(gameObject, "GachaGlowLarge");
        _gachaGlow = EB.Util.GetObjectExactMatch(gameObject, "GachaGlow");
        _gachaBoxTexture = EB.Util.GetObjectExactMatch(gameObject, "GachaBox").GetComponent<UITexture>();
        _classFlag = EB.Util.GetObjectExactMatch(gameObject, "FLAG");
        _classTitle = EB.Util.GetObjectExactMatch(gameObject, "FLAG_title");

        NGUITools.SetActive(_gachaGlowLarge, false);
        NGUITools.SetActive(_gachaGlow, false);

        _completeRacesLabel = EB.Util.GetObjectExactMatch(gameObject, "CompletedRacesLabel").GetComponent<UILabel>() as UILabel;

        _streakProgress = EB.Util.GetObjectExactMatch(gameObject, "StreakProgress").GetComponent<StreakProgress>();
        _streakProgress.InitAudio(_emitter, _generalEmitter, _textFlash);
        // The streak is drawn one step behind the car's progress so that DoAnimations can animate
        // the current step with AnimateCurrentArrow and AnimateCurrentCircle.
        _streakProgress.Init(6, TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId) - 1, null, false, false, true);

        GameObject shareBtn = EB.Util.GetObjectExactMatch(gameObject, "Share_btn");
        {
            NGUITools.SetActive(shareBtn, true);
        }

        // for animations
        _originalPositions["MiddleBox"] = EB.Util.GetObjectExactMatch(gameObject, "MiddleBox").transform.localPosition;
        _originalPositions["TopInfo"] = EB.Util.GetObjectExactMatch(gameObject, "TopInfo").transform.localPosition;
        _originalPositions["BottomBox"] = EB.Util.GetObjectExactMatch(gameObject, "BottomBox").transform.localPosition;
        _originalPositions["Share_btn"] = EB.Util.GetObjectExactMatch(gameObject, "Share_btn").transform.localPosition;
        _originalPositions["Next_btn"] = EB.Util.GetObjectExactMatch(gameObject, "Next_btn").transform.localPosition;
        _newPositions.Add(EB.Util.GetObjectExactMatch(gameObject, "MiddleBox"));
        _newPositions.Add(EB.Util.GetObjectExactMatch(gameObject, "TopInfo"));
        _newPositions.Add(EB.Util.GetObjectExactMatch(gameObject, "BottomBox"));
        _newPositions.Add(EB.Util.GetObjectExactMatch(gameObject, "Share_btn"));
        _newPositions.Add(EB.Util.GetObjectExactMatch(gameObject, "Next_btn"));
        foreach (GameObject animObj in _newPositions)
        {
            // Parks every panel and button 3000 units left of its resting position, so nothing
            // shows before AnimateIn slides them back.
            animObj.transform.localPosition = animObj.transform.localPosition + UnityEngine.Vector3.left * 3000f;
        }

        // Load gacha box texture
        MapManager.Class raceClass = RaceDB.GetClass(Profile.Instance.CurrentRaceId);
        string gachaBoxTexturePath = GetGachaBoxTexture(raceClass);

        // The load reports back through OnGachaBoxLoaded; if it yields null, the box keeps
        // whatever texture it already had.
        TexturePoolManager.Instance.LoadTexture("ui_misc/" + gachaBoxTexturePath, this, OnGachaBoxLoaded);

        // Set colors
        Color tierColor = Tuning.Instance.TierColors[Mathf.Clamp((int)raceClass - 1, 0, 10)];
        _classFlag.GetComponent<UISprite>().color = tierColor;
        _classTitle.GetComponent<UILabel>().text = ((int)raceClass).ToString();
        EB.Util.GetObjectExactMatch(gameObject, "FreeSpinLabel").GetComponent<UILabel>().color = tierColor;

        // With photo share off, the button stays visible but cannot be clicked, and every widget
        // under it is dimmed to 20% alpha.
        if (Tuning.Instance.EnableFacebookPhotoShare == false)
        {
            shareBtn.collider.enabled = false;

            UIWidget[] widgets = shareBtn.GetComponentsInChildren<UIWidget>();
            foreach (UIWidget widget in widgets)
            {
                widget.alpha = 0.2f;
            }
        }

        // Hidden on the first show of a complete car; AnimateIn only turns them back on in later
        // runs, once _firstAnimateIn is false.
        if (TournamentCarUseTracker.Instance.IsCarComplete(Profile.Instance.ActiveCarId))
        {
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Share_btn"), false);
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Next_btn"), false);
        }
    }

    private void Start()
    {
        calculateRewards();

        _menuIsSkippable = true;
        // Clamped at zero so the starting total never shows a negative number; AnimateTotalEP
        // later counts from the same total minus the reward.
        int oldEventPoints = System.Math.Max(0, TournamentManager.Instance.GetTestEventTotalEP() - _newEventPointsReward);

        _epLabel.text = "0";
        _epTotalLabel.text = EB.Localizer.FormatNumber((float)oldEventPoints, true);
        // Shows the count before this race; DoAnimations later counts it up by one to the current
        // progress.
        _completeRacesLabel.text = (TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId) - 1).ToString();

        EB.Sequence.Component.Activate(gameObject, "OnTestTrackResultsUIOpened", typeof(SequenceEvent_GameEvent));
        StartCoroutine("DoAnimations");
    }

    public IEnumerator AnimateIn()
    {
        // The loop has no yield before it ends, so StartCoroutine("AnimateIn") finishes this whole
        // loop before it returns. DoAnimations therefore reads the final stagger: five slides at
        // delays 0, 0.2, 0.4, 0.6 and 0.8 leave it at 1.0.
        _animateInDelay = 0;
        float delaySpacer = 0.2f;
        List<GameObject> animateObjects = new List<GameObject>();
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "TopInfo"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "MiddleBox"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "BottomBox"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "Next_btn"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "Share_btn"));

        if (TournamentCarUseTracker.Instance.IsCarComplete(Profile.Instance.ActiveCarId) && !_firstAnimateIn)
        {
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Share_btn"), true);
            NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "Next_btn"), true);
        }
        _firstAnimateIn = false;
        foreach (GameObject obj in animateObjects)
        {
            // Each slide starts 3000 units left of where the object currently sits and ends at the
            // resting position recorded in Awake.
            UnityEngine.Vector3 currentPos = obj.transform.localPosition + UnityEngine.Vector3.left * 3000f;
            UnityEngine.Vector3 nextPos = _originalPositions[obj.name];
            AnimatePosition.Do(obj, EZAnimation.ANIM_MODE.FromTo, currentPos, nextPos, EZAnimation.sinusOut, 0.4f, _animateInDelay);
            _animateInDelay += delaySpacer;
        }
        yield break;
    }

    public IEnumerator AnimateOut()
    {
        // Waits a single frame, not until the flag turns true.
        if (_xpAnimFinished == false)
        {
            yield return null;
        }
        _animateTransitionStarted = true;
        float curDelay = 0;
        float delaySpacer = 0.2f;
        List<GameObject> animateObjects = new List<GameObject>();
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "MiddleBox"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "TopInfo"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "BottomBox"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "Share_btn"));
        animateObjects.Add(EB.Util.GetObjectExactMatch(gameObject, "Next_btn"));

        // Attached only to the first slide (MiddleBox), because cb is cleared after the first
        // pass; OnAnimOutComplete therefore runs once, when that slide ends.
        EB.Action<EZAnimation> cb = OnAnimOutComplete;

        yield return new WaitForSeconds(delaySpacer);

        foreach (GameObject obj in animateObjects)
        {
            UnityEngine.Vector3 currentPos = obj.transform.localPosition;
            UnityEngine.Vector3 newPos = currentPos + UnityEngine.Vector3.left * 3000f;
            AnimatePosition.Do(obj, EZAnimation.ANIM_MODE.FromTo, currentPos, newPos, EZAnimation.sinusIn, 0.4f, curDelay, null, cb);
            curDelay += delaySpacer;
            cb = null;
        }

    }

    private void OnAnimOutComplete(EZAnimation anim)
    {
        // While the car's progress is still being saved, the method re-schedules itself through
        // SetTimeout with 1000, passing a null animation. The SafeAction wrapper ties the retry to
        // this component.
        if (TournamentCarUseTracker.Instance.IsSetCarProgressInProgress(Profile.Instance.ActiveCarId))
        {
            EB.Coroutines.SetTimeout(EB.SafeAction.Wrap(this, () => OnAnimOutComplete(null)), 1000);
            return;
        }

        // A non-empty prize string opens the payout screen; otherwise it moves on exactly as if
        // Next had been pressed.
        string option = TournamentCarUseTracker.Instance.GetPrizeForCarProgress(Profile.Instance.ActiveCarId, false);
        if (string.IsNullOrEmpty(option) == false)
        {
            ScreenManager.Instance.OpenScreen("TestTrackPayoutUI", true);
        }
        else OnNextClicked();
    }

    private void calculateRewards()
    {
        int circuitTrackPosition = TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId);
        MapManager.Class raceClass = RaceDB.GetClass(Profile.Instance.CurrentRaceId);
        // Progress is taken minus one, the same offset used for the streak bar and the race count
        // label.
        _newEventPointsReward = TournamentManager.Instance.GetEPForTestTrack(raceClass, circuitTrackPosition - 1);
    }

    /// <summary>
    /// The waits build on each other because delay keeps growing. With _animationDuration 1 the
    /// pauses are 1.0 for AnimateIn, then 1.5, 2.5, 1.75 and 3.5, so the slide-out for a complete
    /// car starts about 10.25 s after Start.
    /// </summary>
    private IEnumerator DoAnimations()
    {
        _animationStarted = true;
        float delay = 0.5f;

        int currentProgress = TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId);

        StartCoroutine("AnimateIn");
        yield return new WaitForSeconds(_animateInDelay);

        _streakProgress.AnimateCurrentArrow(_animationDuration, delay);
        delay += _animationDuration;
        yield return new WaitForSeconds(delay);

        AnimateText.TextAnimation testTrackCountAnimation = AnimateText.Do(_completeRacesLabel, currentProgress - 1, currentProgress, null, null, AnimateText.Formatting.Int, _animationDuration);
        testTrackCountAnimation.OnAnimationFinishedDelegate = EB.SafeAction.Wrap(this, delegate(UILabel label)
            {
                GlowText(_completeRacesLabel);
            });

        _streakProgress.AnimateCurrentCircle(_streakProgress.WinColor);

        // Reaching the sixth race brings the DrawInFront object forward and starts the glow pulse
        // around the gacha box.
        if (currentProgress >= 6)
        {
            GameObject drawCircle = EB.Util.GetObjectExactMatch(gameObject, "DrawInFront");
            NGUITools.SetActive(drawCircle, true);
            StartCoroutine("AnimateGachaShine");
        }

        delay += _animationDuration;

        yield return new WaitForSeconds(delay);
        AnimateCurrentEP();

        delay += _animationDuration;
        yield return new WaitForSeconds(delay / 2);
        AnimateTotalEP();

        if (_bonusAnimationStarted == false)
        {
            StartCoroutine("StartBonusStampAnimation");
        }

        yield return new WaitForSeconds(delay);

        // Only transition if car is complete
        if (TournamentCarUseTracker.Instance.IsCarComplete(Profile.Instance.ActiveCarId) && _animateTransitionStarted == false)
        {
            StartCoroutine("AnimateOut");
        }
    }

    private void AnimateCurrentEP()
    {
        // Counts from 0 up to the reward with a "+" prefix, then glows the label.
        AnimateText.TextAnimation xpAnimation = AnimateText.Do(_epLabel, 0, _newEventPointsReward, "+", null, AnimateText.Formatting.Int, _animationDuration);
        xpAnimation.OnAnimationFinishedDelegate = EB.SafeAction.Wrap(this, delegate(UILabel label) { GlowText(_epLabel); });
    }

    private void AnimateTotalEP()
    {
        // Counts from the total minus this race's reward up to the current total.
        int xpPostAnim = TournamentManager.Instance.GetTestEventTotalEP();
        int xpPreAnim = xpPostAnim - _newEventPointsReward;
        AnimateText.TextAnimation epTotalAnimation = AnimateText.Do(_epTotalLabel, xpPreAnim, xpPostAnim, null, null, AnimateText.Formatting.Int, _animationDuration);
        epTotalAnimation.OnAnimationFinishedDelegate = EB.SafeAction.Wrap(this, delegate(UILabel label) { GlowText(_epTotalLabel); });
    }

    private IEnumerator AnimateGachaShine()
    {
        Vector3 fullScale = _gachaGlowLarge.transform.localScale;
        float xScale = _gachaGlowLarge.transform.localScale.x;
        float yScale = _gachaGlowLarge.transform.localScale.y;

        float timer = 0;
        float _pulseTime = 1f;
        float newXScale = 0;
        float newYScale = 0;

        NGUITools.SetActive(_gachaGlow, true);
        NGUITools.SetActive(_gachaGlowLarge, true);
        // Starts the large glow collapsed to zero width and height so the pulse grows from
        // nothing.
        _gachaGlowLarge.transform.localScale = Vector3.forward;

        while (true)
        {
            // Advances by the fixed step once per fixed update; timer wraps within 0 to 2 pulses
            // and visTimer within 0 to 1 pulse.
            timer += Time.fixedDeltaTime;
            float visTimer = timer % _pulseTime;
            timer = timer % (_pulseTime * 2);

            if (_gachaGlowLarge != null)
            {
                // Shrink
                if (timer > _pulseTime)
                {
                    newXScale = xScale - xScale * visTimer;
                    newYScale = yScale - yScale * visTimer;
                    _gachaGlowLarge.transform.localScale = new Vector3(newXScale, newYScale, 1);

                    if (newXScale <= 10 || newYScale <= 10)
                    {
                        yield break;
                    }
                }
                // Grow
                else
                {
                    newXScale = xScale * visTimer;
                    newYScale = yScale * visTimer;
                    _gachaGlowLarge.transform.localScale = new Vector3(newXScale, newYScale, 1);
                }
            }
            else yield break;

            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator StartBonusStampAnimation()
    {
        // Both callers check _bonusAnimationStarted before starting this coroutine, so its only
        // lasting effect is to set that flag.
        if (_bonusAnimationStarted)
        {
            yield return null;
        }

        _bonusAnimationStarted = true;
    }

    private void FinishAllAnimations()
    {
        // Does nothing until DoAnimations has begun, and does nothing a second time once
        // _animFinished is set.
        if (_animationStarted == false)
        {
            return;
        }

        if (_animFinished == true)
        {
            return;
        }

        CalculateNewXpAndLevel();
        _streakProgress.ForceFinishAnimations();

        if (_bonusAnimationStarted == false)
        {
            StartCoroutine("StartBonusStampAnimation");
        }

        // Cached rewards are granted here, when the player skips the animations.
        Profile.Instance.GrantCachedRewards("result");

        _animFinished = true;
    }
    
    private void OnGachaBoxLoaded(Texture2D texture)
    {
        if(texture != null)
        {
            _gachaBoxTexture.mainTexture = texture;
            _gachaBoxTexture.MakePixelPerfect();
        }
    }

    private string GetGachaBoxTexture(MapManager.Class raceClass)
    {
        switch(raceClass)
        {
            case MapManager.Class.ONE:
                return "RaceWars_Bonusbox_T1";

            case MapManager.Class.TWO:
                return "RaceWars_Bonusbox_T2";

            case MapManager.Class.THREE:
                return "RaceWars_Bonusbox_T3";

            case MapManager.Class.FOUR:
                return "RaceWars_Bonusbox_T4";

            case MapManager.Class.FIVE:
                return "RaceWars_Bonusbox_T5";

            case MapManager.Class.SIX:
                return "RaceWars_Bonusbox_T6";

            default:
                return "RaceWars_Bonusbox_T1";
        }
    }
    
    #region Update

    private void Update()
    {
        if (_animFinished == false)
        {
            // Any click, any touch or the gamepad activate button skips the animations; the early
            // return keeps that same press from also counting as Next.
            if (Input.GetMouseButtonDown(0) || Input.touchCount > 0 || FastGamepad.ActivateButtonPressed())
            {
                FinishAllAnimations();
                return;
            }
        }
        // After the animations finish, only the gamepad button navigates, and only when no popup
        // is open and the Next button exists and is enabled.
        if (_animFinished == true && FastGamepad.ActivateButtonPressed() == true && _nextButton != null)
        {
            if (ScreenManager.Instance.GetActivePopup() != null)
            {
                //Don't navigate at the underlying screen
                return;
            }

            UIButton uiButton = _nextButton.GetComponent<UIButton>();
            if (uiButton != null && uiButton.isEnabled)
            {
                OnNextClicked();
            }
        }
    }

    #endregion

    #region ResultsUI

    /// <summary>
    /// Left empty, so Back does nothing on this screen.
    /// </summary>
    protected override void OnBackClicked()
    {
    }

    #endregion

    #region OnClicked

    void OnNextClicked()
    {
        if (Callback != null)
            Callback(TEST_TRACK_RESULT_ACTION.NEXT);
    }

    void OnShareClicked()
    {
        ScreenManager.Instance.OpenScreen("PhotoShareUI", false);
    }

    #endregion
}
