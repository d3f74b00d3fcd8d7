/*
 * Plays the prize reveal for a car's progress prize. Awake asks TournamentCarUseTracker for the
 * prize box of the active car, blocks input and requests a gacha pick for that box.
 * GachaResultCallback stores the result and starts DoAnimations, which sets up the tier's box
 * textures and runs AnimateIn. AnimateIn slides the panels in, spins the box, plays a flare and a
 * question mark, then hands the reward icon to the spinner. OnGachaSpinComplete fills in the won
 * text and slides the Next button in, and OnNextClicked slides everything out; the final slide's
 * callback closes this screen and starts the results screen's intro.
 */
using EB;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestTrackPayoutUI : MonoBehaviour
{
    public string GachaBoxTextureName;

    /// <summary>
    /// Set by DoAnimations; FinishAllAnimations does nothing until it is true.
    /// </summary>
    private bool _animationStarted = false;
    private bool _animFinished = false;
    /// <summary>
    /// Set on entry to AnimateOut, so OnNextClicked starts the slide-out at most once even if Next
    /// is pressed again.
    /// </summary>
    private bool _animateTransitionStarted = false;
    private GameObject _topInfo;
    private GameObject _middleBox;
    private GameObject _nextButton;
    private UILabel _wonLabel;
    private GameObject _wonGlow;
    private GachaIcon _gachaIcon;
	private UITexture _gachaBoxTexture;

    /// <summary>
    /// Stays null until the pick returns, which makes Update ignore taps while the request is
    /// pending or when there is no prize.
    /// </summary>
    private FastGachaManager.GachaResult _reward = null;
    private Animation _gachaBoxAnim;
    private TopBarUI _topBarUi;
    private UITexture _questionTexture;
    private GameObject _openBoxHolder;
    private UITexture _boxTopTexture;
    private UITexture _boxBottomTexture;

    private float flareAnimDelay = 0.8f;
    /// <summary>
    /// AnimateIn puts the question mark back at this position before each run of its lerp
    /// animations, because those animations move it.
    /// </summary>
    private Vector3 _questionTextureOriginalPosition = new Vector3(0, -128, 0);
    private bool _isHeroReward = false;
    private string _prizeBox = null;
    public float resultsPopUpDelay = 0.5f;

    private string _questionTexturePath = string.Empty;
    private string _boxTopTexturePath = string.Empty;
    private string _boxBottomTexturePath = string.Empty;

    void Awake()
    {
        // get gameobjects and components
        _topInfo = EB.Util.GetObjectExactMatch(this.gameObject, "TopInfo");
        _middleBox = EB.Util.GetObjectExactMatch(this.gameObject, "MiddleBox");
        _nextButton = EB.Util.GetObjectExactMatch(this.gameObject, "Next_btn");
        _wonLabel = EB.Util.GetObjectExactMatch(_middleBox, "WonLabel").GetComponent<UILabel>();
        _wonGlow = EB.Util.GetObjectExactMatch(this.gameObject, "WonGlow");
        // Stays empty until OnGachaSpinComplete writes the reward description.
        _wonLabel.text = string.Empty;
        _gachaIcon = EB.Util.FindComponent<GachaIcon>(this.gameObject);

        _topBarUi = EB.Util.FindComponent<TopBarUI>(ScreenManager.Instance.gameObject);

        _gachaBoxTexture = EB.Util.GetObjectExactMatch(this.gameObject, "GachaBox").GetComponent<UITexture>();
        _gachaBoxAnim = EB.Util.GetObjectExactMatch(this.gameObject, "GachaBox").GetComponent<Animation>();
        // The spin clip is held here and only played from AnimateIn, after the panels have slid
        // in.
        _gachaBoxAnim.Stop();
        // The glow is hidden until OnGachaSpinComplete shows it alongside the won text.
        NGUITools.SetActive(_wonGlow, false);

        _questionTexture = EB.Util.FindComponent<UITexture>(EB.Util.GetObjectExactMatch(this.gameObject, "QuestionTexture"));

        _questionTexturePath = "ui_misc/question_mark_glow";

        _openBoxHolder = EB.Util.GetObjectExactMatch(this.gameObject, "BoxHolder");
        _boxTopTexture = EB.Util.FindComponent<UITexture>(EB.Util.GetObjectExactMatch(this.gameObject, "BoxTopTexture"));
        _boxBottomTexture = EB.Util.FindComponent<UITexture>(EB.Util.GetObjectExactMatch(this.gameObject, "BoxBottomTexture"));

        // Input is blocked and the screen queue is held while the prize pick is outstanding; both
        // are restored in GachaResultCallback, or below when there is no prize, so every path out
        // of this wait has to undo them.
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
        ScreenManager.Instance.EnableQueue = false;
        // A null or empty result means there is no prize for this car, which takes the else branch
        // and skips the reveal.
        _prizeBox = TournamentCarUseTracker.Instance.GetPrizeForCarProgress(Profile.Instance.ActiveCarId, true);

        if (!String.IsNullOrEmpty(_prizeBox))
        {
            FastGachaManager.Instance.DoGachaPick("trials", _prizeBox, 0, "token", EB.SafeAction.Wrap<FastGachaManager.GachaResult>(this, GachaResultCallback));
        }
        else
        {
            ScreenManager.Instance.EnableQueue = true;
            ScreenManager.Instance.HideBlockingOperationUI();
            // Passing null is fine, since OnAnimOutComplete never reads its argument; this jumps
            // straight to the results screen.
            OnAnimOutComplete(null);
        }

        // Set the box tier for the fake selection ui
        switch (_prizeBox)
        {
            case "trials_tier1":
                GachaBoxTextureName = "Gacha_Box_0";
                break;
            case "trials_tier2":
                GachaBoxTextureName = "Gacha_Box_1";
                break;
            case "trials_tier3":
            case "trials_tier4":
                GachaBoxTextureName = "Gacha_Box_2";
                break;
            case "trials_tier5":
            case "trials_tier6":
                GachaBoxTextureName = "Gacha_Box_3";
                break;
            // A null _prizeBox, from the no-prize path, also lands here, because a C# switch on a
            // null string matches no case label.
            default:
                GachaBoxTextureName = "Gacha_Box_0";
                break;
        }

        // The loaded texture is assigned whenever it arrives, which may be after this method
        // returns.
        TexturePoolManager.Instance.LoadTexture("ui_gacha/" + GachaBoxTextureName, this, (Texture2D t) =>
        {
            _gachaBoxTexture.mainTexture = t;
        });

        // All three panels stay hidden until GachaResultCallback shows them, so nothing is visible
        // while the pick is outstanding.
        _topInfo.SetActive(false);
        _middleBox.SetActive(false);
        _nextButton.SetActive(false);

        // Currency checks on the top bar stay off for the whole reveal and are switched back on in
        // OnNextClicked.
        _topBarUi.checkSoftCurrency = false;
        _topBarUi.checkCarTokenCurrency = false;
    }

    /// <summary>
    /// When a prize is picked, this lifts the blocking UI and re-enables the queue, and it must run
    /// before any of the reveal animation starts.
    /// </summary>
    private void GachaResultCallback(FastGachaManager.GachaResult result)
    {
        _reward = result;
        ScreenManager.Instance.EnableQueue = true;
        ScreenManager.Instance.HideBlockingOperationUI();
        _topInfo.SetActive(true);
        _middleBox.SetActive(true);
        _nextButton.SetActive(true);
        StartCoroutine("DoAnimations");
    }

    void Update()
    {
        // Either a mouse press or any active touch counts, but only after the reward has arrived.
        if (Input.GetMouseButtonDown(0) || Input.touchCount > 0)
        {
            if (_reward != null)
            {
                FinishAllAnimations();
            }
        }
    }

    /// <summary>
    /// Only sets _animFinished, and only once, after DoAnimations has begun.
    /// </summary>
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

    private IEnumerator DoAnimations()
    {
        _animationStarted = true;
        // Box textures are chosen before AnimateIn starts, because its question-mark and open-box
        // steps show them.
        SetBoxTextures();
        // animate

        StartCoroutine("AnimateIn");
        yield return null;
    }

    IEnumerator AnimateOut()
    {
        _animateTransitionStarted = true;

        // Each panel starts 0.2 s after the previous one: top info at 0, middle box at 0.2, Next
        // button at 0.4.
        float curDelay = 0.0f;
        float delaySpacer = 0.2f;
        List<GameObject> animateObjects = new List<GameObject>();
        animateObjects.Add(_topInfo);
        animateObjects.Add(_middleBox);
        animateObjects.Add(_nextButton);

        foreach (GameObject obj in animateObjects)
        {
            // Only the Next button, which starts last, gets the completion callback, so the screen
            // switch waits for the final slide.
            EB.Action<EZAnimation> cb = (obj == _nextButton) ? new EB.Action<EZAnimation>(OnAnimOutComplete) : null;
            Vector3 currentPos = obj.transform.localPosition;
            Vector3 newPos = currentPos + Vector3.right * 4000f;
            AnimatePosition.Do(obj, EZAnimation.ANIM_MODE.By, currentPos, newPos, new EZAnimation.Interpolator(EZAnimation.sinusIn),
                               0.4f, curDelay, null, cb);
            curDelay = curDelay + delaySpacer;
        }
        yield break;
    }

    IEnumerator AnimateIn()
    {
        // The Next button is skipped before the delay is incremented, so the delays are 0 and 0.2
        // and the wait after the loop is 0.4 s.
        float curDelay = 0.0f;
        float delaySpacer = 0.2f;
        List<GameObject> animateObjects = new List<GameObject>();
        animateObjects.Add(_topInfo);
        animateObjects.Add(_middleBox);
        animateObjects.Add(_nextButton);

        foreach (GameObject obj in animateObjects)
        {
            Vector3 currentPos = obj.transform.localPosition;
            // Every panel is first pushed 4000 units to the right and then animated back to where
            // it was laid out.
            Vector3 startPos = currentPos + Vector3.right * 4000f;
            obj.transform.localPosition = startPos;
            // The Next button stays off to the right until AnimateNextBtnIn moves it back once the
            // spin has finished.
            if (obj == _nextButton)
            {
                continue;
            }
            EB.Action<EZAnimation> cb = (obj == _middleBox) ? EB.SafeAction.Wrap<EZAnimation>(this, OnAnimInComplete) : null;
            AnimatePosition.Do(obj, EZAnimation.ANIM_MODE.By, startPos, currentPos, new EZAnimation.Interpolator(EZAnimation.sinusOut),
                    0.4f, curDelay, null, cb);
            curDelay = curDelay + delaySpacer;
        }

        yield return new WaitForSeconds(curDelay);

        // Play the Gacha spin animation
        _gachaBoxAnim.Play();

        // Waits at least one clip length, then keeps waiting while Unity still reports the clip
        // playing.
        yield return new WaitForSeconds(_gachaBoxAnim.clip.length);
        while (_gachaBoxAnim.isPlaying)
        {
            yield return null;
        }

        // The closed spinning box is hidden at this point and replaced by the open box and
        // question mark.
        NGUITools.SetActive(_gachaBoxTexture.gameObject,false);
        GameObject iconTextureHolder = EB.Util.GetObjectExactMatch(this.gameObject, "TextureAnim");

        EB.Coroutines.Run(AnimateFlare());

        // Sets z to -3 for the open box holder.
        _openBoxHolder.transform.localPosition = new Vector3(0, 0, -3);
        NGUITools.SetActive(iconTextureHolder, false);
        NGUITools.SetActive(_questionTexture.gameObject, true);
        _questionTexture.transform.localPosition = _questionTextureOriginalPosition;
        LerpAnimation questionAnim = EB.Util.FindComponent<LerpAnimation>(_questionTexture.gameObject);
        LerpScaleAnimation questionScaleAnim = EB.Util.FindComponent<LerpScaleAnimation>(_questionTexture.gameObject);
        questionAnim.BeginAnimation();
        questionScaleAnim.BeginAnimation();

        // Only the position lerp is polled; the scale lerp is left to finish by itself.
        while (questionAnim.IsAnimating())
        {
            yield return null;
        }
        EB.Coroutines.Run(AnimateFlare());
        NGUITools.SetActive(_openBoxHolder, false);
        NGUITools.SetActive(_questionTexture.gameObject, false);
        yield return new WaitForSeconds(0.5f);

        // animate the gacha spin
        SpinToResult(Tuning.Instance.GachaSpinAnimFastTickIcons, EB.SafeAction.Wrap(this, OnGachaSpinComplete));
    }

    IEnumerator AnimateNextBtnIn()
    {
        Vector3 startPos = _nextButton.transform.localPosition;
        // Subtracts the same 4000 units AnimateIn added, returning the button to its layout
        // position.
        Vector3 nextPos = startPos - Vector3.right * 4000f;
        AnimatePosition.Do(_nextButton, EZAnimation.ANIM_MODE.By, startPos, nextPos,
                           new EZAnimation.Interpolator(EZAnimation.sinusOut), 0.4f, 0.0f);
        yield break;
    }

    IEnumerator AnimateFlare()
    {
        GameObject flare = EB.Util.GetObjectExactMatch(this.gameObject, "Flare");
        // The scale is saved before the clip plays and restored afterwards, so a clip that changes
        // the scale leaves no trace between the two flare runs.
        Vector3 flareOriginalScale = flare.transform.localScale;

        Animation flareAnim = EB.Util.FindComponent<Animation>(flare);

        flareAnim.Play();
        while (flareAnim.isPlaying)
        {
            yield return null;
        }

        flare.transform.localScale = flareOriginalScale;
        yield break;
    }

    void OnAnimInComplete(EZAnimation a)
    {
    }

    void OnGachaSpinComplete()
    {
        // set up the UI elements
        string rewardText = null;
        string name = _reward.rewardName;
        // Any reward type containing "ecl_" shows a fixed localisation key in place of the
        // reward's own name.
        if(_reward.rewardType.Contains("ecl_"))
        {
            name = "ID_UI_RACEWARS_PROMO_LICENSE";
        }

        // For example, a count of 3 uses the multiple-item format with 3 and the name, while a
        // count of 0 or 1 uses the single format.
        if (_reward.rewardCount > 1)
        {
            rewardText = EB.Localizer.Format("ID_UI_GACHA_RESULTS_DESC_MULTIPLE", _reward.rewardCount, name);
        }
        else
        {
            rewardText = EB.Localizer.Format("ID_UI_GACHA_RESULTS_DESC_SINGLE", name);
        }

        _wonLabel.text = rewardText;
        NGUITools.SetActive(_wonGlow, true);
        StartCoroutine("AnimateNextBtnIn");
    }

    void OnAnimOutComplete(EZAnimation anim)
    {
        //Load the results screen
        ScreenManager.Instance.CloseScreen();
        // The coroutine is started on this component, right after CloseScreen.
        StartCoroutine( ScreenManager.Instance.GetScreen("TestTrackResultsUI").GetComponent<TestTrackResultsUI>().AnimateIn() );
    }

    void OnNextClicked()
    {
        // Restores the top-bar currency checks that Awake switched off.
        _topBarUi.checkSoftCurrency = true;
        _topBarUi.checkCarTokenCurrency = true;
        if (!_animateTransitionStarted)
        {
            StartCoroutine("AnimateOut");
        }
    }

    void SpinToResult(int spinCount, EB.Action animationCompleteCb)
    {
        List<string> icons = null;
        List<GachaIcon.Icon> animIcons = new List<GachaIcon.Icon>();

        icons = GachaSpinner.GenerateAllIconPaths("trials");

        int numSpinTickIconsFast = Tuning.Instance.GachaSpinAnimFastTickIcons;
        int numSpinTickIconsSlowingDown = Tuning.Instance.GachaSpinAnimSlowingTickIcons;
        float fastSpinIconTickTime = Tuning.Instance.GachaSpinFastTickTime;
        float iconFadeOutToTickRatio = Tuning.Instance.GachaSpinFadeTimeRatio;
        float slowdownRatio = Tuning.Instance.GachaSpinAnimSlowdownRatio;
        string iconPath = _reward.GetGachaIconPath();
        string carName = GachaSpinner.GetCarName(iconPath, false);
        // Only the won reward's icon is passed to the spinner. Its fade time is the tick time
        // times the ratio, for example 0.1 s × 0.5 = 0.05 s. The car-name flag is true only when
        // GetCarName returns a non-empty name for the icon path.
        animIcons.Add(new GachaIcon.Icon(iconPath, fastSpinIconTickTime, fastSpinIconTickTime * iconFadeOutToTickRatio,
                                         carName, !String.IsNullOrEmpty(carName), false));

        _gachaIcon.DisplayIcons("trials", animIcons, GachaIcon.Type.Spinner);
        _gachaIcon.fadeOutLast = false;
        _gachaIcon.playTickSounds = true;
        // The spinner invokes this when it finishes, which for AnimateIn is OnGachaSpinComplete.
        _gachaIcon.animationCompleteCb = EB.SafeAction.Wrap(this, animationCompleteCb);
    }

    private void SetBoxTextures()
    {
        string path = "ui_gacha/";
        NGUITools.SetActive(_openBoxHolder, true);

        float boxBottomOffset = 0.0f;
        float boxXOffset = 0.0f;

        // Tiers 3 and 4 share one box and tiers 5 and 6 share another; unknown or null boxes use
        // the tier 1 art and offsets, matching the defaults in Awake.
        switch (_prizeBox)
        {
            case "trials_tier1":
                boxXOffset = 0.0f;
                boxBottomOffset = 44f;
                _boxTopTexturePath = path + "Gacha_Box_0_Top";
                _boxBottomTexturePath = path + "Gacha_Box_0_Bottom";
                break;
            case "trials_tier2":
                boxXOffset = 0.0f;
                boxBottomOffset = 54f;
                _boxTopTexturePath = path + "Gacha_Box_1_Top";
                _boxBottomTexturePath = path + "Gacha_Box_1_Bottom"; break;
            case "trials_tier3":
            case "trials_tier4":
                boxXOffset = 18.0f;
                boxBottomOffset = 42f;
                _boxTopTexturePath = path + "Gacha_Box_2_Top";
                _boxBottomTexturePath = path + "Gacha_Box_2_Bottom"; break;
            case "trials_tier5":
            case "trials_tier6":
                boxXOffset = 8.0f;
                boxBottomOffset = 75.0f;
                _boxTopTexturePath = path + "Gacha_Box_3_Top";
                _boxBottomTexturePath = path + "Gacha_Box_3_Bottom"; break;
            default:
                boxXOffset = 0.0f;
                boxBottomOffset = 44.0f;
                _boxTopTexturePath = path + "Gacha_Box_0_Top";
                _boxBottomTexturePath = path + "Gacha_Box_0_Bottom"; break;
        }

        _boxTopTexture.alpha = 1.0f;
        _boxBottomTexture.alpha = 1.0f;
        // Only the lid is repositioned, using the tier's x and y offsets and keeping its current
        // z.
        _boxTopTexture.transform.localPosition = new Vector3(boxXOffset, boxBottomOffset, _boxTopTexture.transform.localPosition.z);

        // Load textures from pool
        if (_questionTexture != null)
        {
            // The question mark is loaded here so it is ready by the time AnimateIn shows it.
            TexturePoolManager.Instance.LoadTexture(_questionTexturePath, this, OnQuestionTextureLoaded);
        }
        TexturePoolManager.Instance.LoadTexture(_boxTopTexturePath, this, OnBoxTopTextureLoaded);
        TexturePoolManager.Instance.LoadTexture(_boxBottomTexturePath, this, OnBottomTextureLoaded);
    }

    /// <summary>
    /// A null texture from the pool is ignored, so the widget keeps whatever texture it had; the
    /// other two callbacks follow the same rule.
    /// </summary>
    void OnBoxTopTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _boxTopTexture.mainTexture = texture;
        }
    }

    void OnBottomTextureLoaded(Texture2D texture)
    {
        if (null != texture)
        {
            _boxBottomTexture.mainTexture = texture;
        }
    }

    void OnQuestionTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _questionTexture.mainTexture = texture;
        }
    }

    /// <summary>
    /// Releases the pooled textures this screen requested, so the pool can free them once the
    /// screen is gone.
    /// </summary>
    void OnDestroy()
    {
        TexturePoolManager.Instance.ReleaseTexture(GachaBoxTextureName);
        TexturePoolManager.Instance.ReleaseTexture(_boxTopTexturePath);
        TexturePoolManager.Instance.ReleaseTexture(_boxBottomTexturePath);
        TexturePoolManager.Instance.ReleaseTexture(_questionTexturePath);
    }
}
