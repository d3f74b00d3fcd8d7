/*
 * Shows the Race Wars results screen after a race. It waits for the manager to finish reporting,
 * then reads the player's streak and event points, works out the points gained, and picks which
 * streak widgets to show. It animates the bar and the labels, then works out whether a streak
 * milestone was reached. If so, it slides the panel away and opens the reward popups one after
 * another. After that it slides back, may swap in the next streak widget or reward set, and
 * enables the buttons. Calls run in this order: Start, DoInit, Begin, DoAnimations,
 * FinishInitalAnimations, ShowRewardsScreens, ManageRewardScreens, ReopenScreen.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EB;

public class RaceWarsResultsUI : ResultsUI
{
    private const string NEXT_TEXTURE_NAME_ENABLED = "Button_Green";
    private const string NEXT_TEXTURE_NAME_DISABLED = "Button_Grey";
    
    // Enum Types:
    public enum RACEWARS_RESULT_ACTION
    {
        NEXT,
        SHARE
    }

    public float _animateInDelay = 0f;

    /// <summary>
    /// Invoked by OnNextClicked; when null, Next only performs the streak-cap reset.
    /// </summary>
    private EB.Action<RACEWARS_RESULT_ACTION> _callback = null;
    public EB.Action<RACEWARS_RESULT_ACTION> Callback { get { return _callback; } set { _callback = value; } }

    /// <summary>
    /// Controller on _streakProgressObj, the bar for the current streak. _newStreakProgressObj is
    /// the widget that AnimateNewStreak slides in after a big-streak milestone.
    /// </summary>
    private StreakProgress   _streakProgress;
    private GameObject       _timerObj;
    private GameObject       _streakProgressObj;
    private GameObject       _newStreakProgressObj;
    private GameObject       _rewardsHolder;
    private GameObject       _slider;
    private GameObject       _eliteStamp;

    /// <summary>
    /// Points from this race, with the elite multiplier applied. _eventPoints already includes
    /// them, so the pre-race total is _eventPoints minus _eventPointsGained.
    /// </summary>
    private int _eventPointsGained = 0;
    private int _eventPoints = 0;
    private int _streak      = 0;
    /// <summary>
    /// Number of reward slots, looked up as Reward0 to Reward2 under the holder; rewards past this
    /// count are not shown.
    /// </summary>
    private int _maxRewards = 3;

    private int _steps       = 0; // if a big streak the big streak steps, otherwise streak steps
    /// <summary>
    /// Copied from Tuning in DoInit. CheckMilestones, ReopenScreen and GetGachaBoxTexture read
    /// Tuning directly instead.
    /// </summary>
    private int _streakCap          = 0;
    private int _stepBeforeFinalStreak       = 0;
    private int _smallStreakSteps   = 0;
    private int _bigStreakSteps     = 0;

    /// <summary>
    /// Base time unit for label counts, slides and waits. Changing it rescales the whole results
    /// sequence.
    /// </summary>
    public float _animationDuration = 0.5f;
    /// <summary>
    /// Set by DoAnimations before its last wait. FinishInitalAnimations returns early until then,
    /// so taps during the opening animations cannot finish them.
    /// </summary>
    private bool _animationStarted = false;
    private bool _bonusAnimationStarted = false;

    private UILabel   _evPointsLabel;
    private UILabel   _totalEvPointsLabel;
    private UILabel   _currStreakLabel;

    /// <summary>
    /// Set by CheckMilestones. ManageRewardScreens clears each one once its popup or screen has
    /// closed.
    /// </summary>
    private bool _reachedStreakMStone = false;
    private bool _reachedGachaMStone = false;

    private UITexture _gachaBoxTexture;
    private UITexture _newGachaBoxTexture;

    private RaceWarsManager.RaceWarsPlayerInfo _playerInfo;
    private RaceWarsManager.ChallengeInfo _challengeInfo;

    /// <summary>
    /// SetRewards gives the in-game atlas to currency and component icons and the screen atlas to
    /// other sprite icons.
    /// </summary>
    public UIAtlas _screenAtlas;
    public UIAtlas _inGameAtlas;

    /// <summary>
    /// The blocking overlay appears before the first frame; DoInit hides it once reporting is over.
    /// </summary>
    private void Awake()
    {
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
    }

    private void Start()
    {
        StartCoroutine(DoInit());
    }

    /// <summary>
    /// Polls once per frame until the manager is no longer reporting. On a reporting error it shows
    /// an error whose button acts as Next and stops here, so no widgets are set up and Begin never
    /// runs.
    /// </summary>
    private IEnumerator DoInit()
    {
        while (RaceWarsManager.Instance.Reporting)
        {
            yield return null;
        }
        ScreenManager.Instance.HideBlockingOperationUI();

        if (RaceWarsManager.Instance.ErrorReporting)
        {
            ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", 
                SafeAction.Wrap(this, (PopupScript.CALLBACK_BUTTON callbackButton) =>
                {
                    OnNextClicked();
                }));
            yield break;
        }

        _streakCap = Tuning.Instance.RaceWarsStreakCap;
        _stepBeforeFinalStreak = Tuning.Instance.RaceWarsStepBeforeFinalStreak;
        _smallStreakSteps = Tuning.Instance.RaceWarsSmallStreakStep;
        _bigStreakSteps = Tuning.Instance.RaceWarsBigStreakStep;

        // The component's own emitter and a second emitter added at runtime, set to play till end,
        // are both handed to the streak bar in InitAudio.
        _emitter = GetComponent<AudioEmitter>();
        _generalEmitter = gameObject.AddComponent<AudioEmitter>();
        _generalEmitter.m_PlayMode = AudioEmitter.PlayMode.PlayTillEnd;

        _playerInfo = RaceWarsManager.Instance.PlayerInfo;
        _challengeInfo = RaceWarsManager.Instance.RWChallengeInfo;

        // The player info already reflects this race, which is why the total label below starts at
        // the total minus the points gained.
        _streak = (int)_playerInfo.currentStreak;
        _eventPoints = (int)_playerInfo.eventPoints;

        _slider                = Util.GetObjectExactMatch(gameObject, "Slider");

        // With no current opponent nothing is gained. The multiplier applies only when it is above
        // 1 and the current recipe is elite, and the result is rounded to the nearest integer; for
        // example, a score of 150 with a multiplier of 1.5 gives 225.
        if(RaceWarsManager.Instance.CurrentOpponent != null)
        {
            int opponentEp = RaceWarsManager.Instance.CurrentOpponent.eventPointScore;
            float eliteMulti = RaceWarsManager.Instance.EliteCarMulti;

            if(eliteMulti > 1.0f && Profile.Instance.Recipe.IsCurrentlyElite())
            {
                _eventPointsGained  = Mathf.RoundToInt(opponentEp * eliteMulti);
            }
            else
            {
                _eventPointsGained  = opponentEp;
            }
        }
        else
        {
            _eventPointsGained = 0;
        }
        
        // new progress
        if (_streak > _stepBeforeFinalStreak)
        {
            _steps = _smallStreakSteps; // 3 - streak capped at 9
            _streakProgressObj = Util.GetObjectExactMatch(gameObject, "FinalStreakProgress");
            _newStreakProgressObj = Util.GetObjectExactMatch(gameObject, "FinalStreak");
        }
        else if(_streak == _stepBeforeFinalStreak)
        {
            _steps = _bigStreakSteps;
            _streakProgressObj = Util.GetObjectExactMatch(gameObject, "StreakProgress");
            _newStreakProgressObj = Util.GetObjectExactMatch(gameObject, "FinalStreak");
        }
        else
        {
            _steps = _bigStreakSteps;
            _streakProgressObj = Util.GetObjectExactMatch(gameObject, "StreakProgress");
            _newStreakProgressObj = Util.GetObjectExactMatch(gameObject, "NormalStreak");
        }

        // streak bar
        NGUITools.SetActive(_streakProgressObj, true);
        // IndicatorPosition reads _steps, so _steps must be assigned before this call.
        _streakProgress = Util.FindComponent<StreakProgress>(_streakProgressObj);
        _streakProgress.InitAudio(_emitter, _generalEmitter, _textFlash);
        _streakProgress.Init(_steps , IndicatorPosition(_streak), null, false, false, false);

        _evPointsLabel         = Util.FindComponent <UILabel>(Util.GetObjectExactMatch(gameObject, "EvPointsVal_Label"));
        _totalEvPointsLabel    = Util.FindComponent <UILabel>(Util.GetObjectExactMatch(gameObject, "TotalEvPointsVal_Label"));
        _currStreakLabel        = Util.FindComponent <UILabel>(Util.GetObjectExactMatch(gameObject, "StreakVal_Label"));
        
        if (_evPointsLabel != null)
        {
            _evPointsLabel.text = _eventPointsGained.ToString();
        }

        if (_totalEvPointsLabel != null)
        {
            // Starts at the pre-race total so that AnimateTotalEP can count up from the same
            // number.
            _totalEvPointsLabel.text = (_eventPoints - _eventPointsGained).ToString();
        }

        // Both progress objects need a GachaBox child. Their textures are filled later by the load
        // callbacks.
        _gachaBoxTexture   = Util.GetObjectExactMatch(_streakProgressObj, "GachaBox").GetComponent<UITexture>();
        _newGachaBoxTexture = Util.GetObjectExactMatch(_newStreakProgressObj, "GachaBox").GetComponent<UITexture>();

        _rewardsHolder     = Util.GetObjectExactMatch(gameObject, "AlignNextRewards");

        _nextButton         = Util.GetObjectExactMatch(gameObject, "Next_btn");

        _eliteStamp         = Util.GetObjectExactMatch(gameObject, "BonusStamp");
        // Hidden at start; AnimateCurrentEP starts the stamp animation for elite cars.
        NGUITools.SetActive(_eliteStamp, false);

        StartCoroutine(Begin());
    }

    /// <summary>
    /// Maps a streak to a zero-based bar index: the value found here minus one. A streak of 0 gives
    /// -1. Any multiple of _bigStreakSteps gives 5. Streaks below three big steps give the
    /// remainder after dividing by _steps; with _steps 6, a streak of 7 gives 1 and returns 0.
    /// Streaks above three big steps give the amount over that mark. Integer division already
    /// floors, so Mathf.Floor has no effect.
    /// </summary>
    private int IndicatorPosition(int currentStreak)
    {
        int value = 0; 
        if (currentStreak == 0)
        {
            value = 0;
        }
        else if (currentStreak % _bigStreakSteps == 0)
        {
            value = 6;
        }
        else if (currentStreak < (_bigStreakSteps * 3))
        {
            value = currentStreak - (int)(Mathf.Floor((currentStreak / _steps) ) * _steps); // if streak is 7 then should be 1
        }
        else if(currentStreak > _bigStreakSteps * 3)
        {
            value = currentStreak - (_bigStreakSteps*3);
        }

        return value - 1;
    }

    /// <summary>
    /// The buttons stay disabled until the animations and any reward screens are done.
    /// CheckMilestones must run before the reward choice below, because its flags select the list.
    /// </summary>
    private IEnumerator Begin()
    {
        ToggleButton(_nextButton, false);
        ToggleButton(_shareButton, false);

        CheckMilestones();
        // STREAK ----------------------------
        SetMileStoneLabels(_streakProgressObj, _streak);

        // On a milestone, the list one index before the manager's current streak milestone index
        // is shown instead of nextStkRewards. AnimateNewStreak and AnimateNewRewardSet swap in
        // nextStkRewards later.
        if(_reachedStreakMStone)
        {
            int previousIndex = RaceWarsManager.Instance.GetCurrentMileStoneIndex(RaceWarsManager.REWARD_TYPE.STREAK) - 1;
            SetRewards(_rewardsHolder, RaceWarsManager.Instance.GetRewardListAtIndex(RaceWarsManager.REWARD_TYPE.STREAK, previousIndex));
        }
        else
        {
            SetRewards(_rewardsHolder, _playerInfo.nextStkRewards);
        }

        _menuIsSkippable = true;

        MapManager.Class raceClass = RaceDB.GetClass(Profile.Instance.CurrentRaceId);
        // must be a better way to get the right number of graphic!
        string gachaID = GetGachaBoxTexture(_streak);
        // Loads asynchronously; OnGachaBoxLoaded applies the texture when it arrives.
        TexturePoolManager.Instance.LoadTexture("ui_misc/" + gachaID, this, OnGachaBoxLoaded);

        _timerObj = Util.GetObjectExactMatch(gameObject, "ChallengeTimer");
        // Uses a literal 3, not a tuning value. A streak of 0 also hides the timer.
        if(_streak % 3 == 0)
        {
            NGUITools.SetActive(_timerObj, false);
        }
        yield return StartCoroutine(DoAnimations());
    }

    /// <summary>
    /// A nonzero multiple of the small step sets the streak milestone. If that streak is also the
    /// cap or a multiple of the big step, the gacha milestone is set too. For example, with steps
    /// of 3 and 6, a streak of 3 sets only the streak flag, 6 sets both, and 0 sets neither.
    /// </summary>
    private void CheckMilestones()
    {
        if (_streak % Tuning.Instance.RaceWarsSmallStreakStep == 0 && _streak != 0)
        {
            _reachedStreakMStone = true;
            if (_streak == Tuning.Instance.RaceWarsStreakCap || _streak % Tuning.Instance.RaceWarsBigStreakStep == 0)
            {
                _reachedGachaMStone = true;
            }
            else
            {
                _reachedGachaMStone = false;
            }
        }
        else
        {
            _reachedStreakMStone = false;
            _reachedGachaMStone = false;
        }
    }

    /// <summary>
    /// A null texture leaves the widget unchanged. The scale is fixed at 212 by 212 whatever the
    /// texture size.
    /// </summary>
    private void OnGachaBoxLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _gachaBoxTexture.mainTexture = texture;
            _gachaBoxTexture.transform.localScale = new Vector3(212f, 212f, 1f);
        }
    }

    private void OnNewGachaBoxLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _newGachaBoxTexture.mainTexture = texture;
            _newGachaBoxTexture.transform.localScale = new Vector3(212f, 212f, 1f);
        }
    }

    /// <summary>
    /// Only MileStone1 is set in the final band, so MileStone2 keeps whatever text it already had.
    /// In the other bands MileStone2 shows the band's upper milestone and MileStone1 shows that
    /// value minus a literal 3. Bounds are strict, so a streak equal to _bigStreakSteps stays in
    /// the first band; with _bigStreakSteps 3, a streak of 5 shows 3 and 6.
    /// </summary>
    private void SetMileStoneLabels(GameObject streakObj, int currentStreak)
    {
        // need to handle the use case of final streak + 1
        UILabel mLabel1 =  Util.FindComponent<UILabel>(Util.GetObjectExactMatch(streakObj, "MileStone1"));
        UILabel mLabel2 =  Util.FindComponent<UILabel>(Util.GetObjectExactMatch(streakObj, "MileStone2"));

        if (currentStreak > _stepBeforeFinalStreak)
        {
            mLabel1.text = Localizer.Format("ID_UI_RACEWARS_RESULTS_MILESTONE_FINAL");
        }
        else if (currentStreak > _bigStreakSteps * 2)
        {
            // greater than 6 less than 9
            int mStoneLabel2 = _stepBeforeFinalStreak;
            int mStoneLabel1 = _stepBeforeFinalStreak - 3;
            mLabel1.text = Localizer.Format("ID_UI_RACEWARS_RESULTS_MILESTONE", mStoneLabel1);
            mLabel2.text = Localizer.Format("ID_UI_RACEWARS_RESULTS_MILESTONE", mStoneLabel2);
        }
        else if (currentStreak > _bigStreakSteps)
        {
            int mStoneLabel2 = _bigStreakSteps * 2;
            int mStoneLabel1 = _bigStreakSteps * 2 - 3;
            mLabel1.text = Localizer.Format("ID_UI_RACEWARS_RESULTS_MILESTONE", mStoneLabel1);
            mLabel2.text = Localizer.Format("ID_UI_RACEWARS_RESULTS_MILESTONE", mStoneLabel2);
        }
        else // 0 - 3
        {
            int mStoneLabel2 = _bigStreakSteps;
            int mStoneLabel1 = _bigStreakSteps - 3;
            mLabel1.text = Localizer.Format("ID_UI_RACEWARS_RESULTS_MILESTONE", mStoneLabel1);
            mLabel2.text = Localizer.Format("ID_UI_RACEWARS_RESULTS_MILESTONE", mStoneLabel2);
        }
    }

    /// <summary>
    /// Fills the fixed slots from the list in order and hides the slots past its count. A null list
    /// hides every slot and is handled before the null check on the holder. The _BG child is
    /// optional.
    /// </summary>
    private void SetRewards(GameObject rewardsHolder, List<RaceWarsManager.MileStoneReward> rewards)
    {
        if (rewards == null)
        {
            for (int i = 0; i < _maxRewards; i++)
            {
                UILabel labelCount      = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_Label"));
                UISprite imgSprite      = Util.FindComponent<UISprite>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_Icon"));   
                UISprite bgImg          = Util.FindComponent<UISprite>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_BG"));   
                UITexture imgTexture    = Util.FindComponent<UITexture>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_Texture"));  
               
                NGUITools.SetActive(labelCount.gameObject, false);   
                NGUITools.SetActive(imgSprite.gameObject, false);   
                NGUITools.SetActive(imgTexture.gameObject, false);   
                if (bgImg != null)
                {
                    NGUITools.SetActive(bgImg.gameObject, false);   
                }
            }
            return;    
        }

        if (rewardsHolder != null)
        {
            for (int i = 0; i < _maxRewards; i++)
            {
                UILabel labelCount      = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_Label"));
                UISprite imgSprite      = Util.FindComponent<UISprite>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_Icon"));   
                UISprite bgImg          = Util.FindComponent<UISprite>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_BG"));   
                UITexture imgTexture    = Util.FindComponent<UITexture>(Util.GetObjectExactMatch(rewardsHolder, "Reward" + i.ToString() + "_Texture"));   
                if (i < rewards.Count)
                {
                    NGUITools.SetActive(labelCount.gameObject, true);
                    if (bgImg != null)
                    {
                        NGUITools.SetActive(bgImg.gameObject , true);
                    }
                    labelCount.text = rewards[i].quantity.ToString() ;

                    // These types use a texture loaded by RewardTextureHelper; currency and
                    // components use in-game atlas sprites; every other type uses a screen atlas
                    // sprite. Each route turns the other image kind off so that a reused slot
                    // never shows both.
                    if (rewards[i].type == (int)RaceWarsManager.RewardType.InterstitialAd 
                        || rewards[i].type == (int)RaceWarsManager.RewardType.Race 
                        || rewards[i].type == (int)RaceWarsManager.RewardType.ActivatableRepairKit
                        || rewards[i].type == (int)RaceWarsManager.RewardType.ActivatableEliteBonus)
                    {
                        NGUITools.SetActive(imgSprite.gameObject , false);
                        NGUITools.SetActive(imgTexture.gameObject , true);
                        RewardTextureHelper character = Util.FindComponent<RewardTextureHelper>(imgTexture.gameObject);
                        character.LoadTexture(rewards[i].GetRewardIconName());
                        imgTexture.transform.localScale = rewards[i].GetImgScale() ;
                    }
                    else if (rewards[i].type == (int)RaceWarsManager.RewardType.Currency 
                        || rewards[i].type == (int)RaceWarsManager.RewardType.Components) // load special ingame sprites
                    {
                        NGUITools.SetActive(imgSprite.gameObject , true);
                        NGUITools.SetActive(imgTexture.gameObject , false);
                        imgSprite.atlas = _inGameAtlas;
                        imgSprite.spriteName = rewards[i].GetRewardIconName();
                        imgSprite.transform.localScale = rewards[i].GetImgScale() ;
                    }
                    else
                    {
                        imgSprite.atlas = _screenAtlas;
                        NGUITools.SetActive(imgSprite.gameObject , true);
                        NGUITools.SetActive(imgTexture.gameObject , false);
                        imgSprite.spriteName = rewards[i].GetRewardIconName();
                        imgSprite.transform.localScale = rewards[i].GetImgScale() ;
                    }
                }
                else
                {
                    NGUITools.SetActive(labelCount.gameObject, false);   
                    NGUITools.SetActive(imgSprite.gameObject, false);   
                    NGUITools.SetActive(imgTexture.gameObject, false);   
                    if (bgImg != null)
                    {
                        NGUITools.SetActive(bgImg.gameObject , false);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Until the animations finish, a click, touch or gamepad press asks to finish them; this does
    /// nothing before _animationStarted. Afterwards the gamepad acts as Next, but only with no
    /// popup open and the button enabled, so it cannot skip the reward sequence.
    /// </summary>
    private void Update()
    {
        // FinishInitalAnimations
        if (!_animFinished)
        {
            if (Input.GetMouseButtonDown(0) || Input.touchCount > 0 || FastGamepad.ActivateButtonPressed())
            {
                FinishInitalAnimations();
            }
        }
        else // animation done
        {
            if (FastGamepad.ActivateButtonPressed() && _nextButton != null)
            {
                if (ScreenManager.Instance.GetActivePopup() == null)
                {
                    UIButton button = _nextButton.GetComponent<UIButton>();
                    if (button != null && button.isEnabled)
                    {
                        OnNextClicked();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Timeline: 1 s fade-in, 0.5 s previous bonus, 0.125 s arrow, 0.5 s current bonus. The three
    /// labels then count together, and the final wait is twice _animationDuration; at 0.5 that is 1
    /// s, about 3.1 s in all. LostRaceWarsChallenge returns false, so the last argument to the bar
    /// is true.
    /// </summary>
    private IEnumerator DoAnimations()
    {
        // This waited an extra second to account for the gap between the end of one animation and the start of the next.
        // However, now that the rewards transition in straight after the bonus animation, this is no longer needed
        float delay = 0.0f;

        // Wait for fade in.
        yield return new WaitForSeconds(1.0f);

        // animate the previous bonus
        _streakProgress.AnimatePrevBonusStreak(OnlineRaceUIHelper.GetPreviousDisplayBonus(), 0.5f, 0, (!LostRaceWarsChallenge()) );
        yield return new WaitForSeconds(0.5f);

        _streakProgress.AnimateCurrentArrow(0.125f, 0);
        yield return new WaitForSeconds(0.125f);

        _streakProgress.AnimateCurrentBonusStreak(OnlineRaceUIHelper.GetPreviousDisplayBonus(), OnlineRaceUIHelper.GetCurrentDisplayBonus(), 0.5f, 0 );

        yield return new WaitForSeconds(0.5f);

        AnimateCurrentEP();
        delay += _animationDuration;
        AnimateTotalEP();
        AnimateStreak();

        delay += _animationDuration;

        _animationStarted = true;

        yield return new WaitForSeconds(delay);
        FinishInitalAnimations();
    }

    /// <summary>
    /// Counts the points label with a "+" prefix over _animationDuration, then makes it glow when
    /// done. For an elite car the stamp label reads "X" followed by the multiplier, such as "X1.5",
    /// before the stamp animation starts.
    /// </summary>
    private void AnimateCurrentEP()
    {
        // Animate event points
        AnimateText.TextAnimation anim = AnimateText.Do(
            _evPointsLabel,
            _eventPointsGained,
            0.0f,
            "+",
            null,
            AnimateText.Formatting.Int,
            _animationDuration,
            0f
            );
        // show elite if necessary
        if (RaceWarsManager.Instance.EliteCarMulti > 1.0f && Profile.Instance.Recipe.IsCurrentlyElite() && _eliteStamp != null)
        {
            NGUITools.SetActive(_eliteStamp, false);
            UILabel multiLabel = Util.GetObjectExactMatch(_eliteStamp, "Label_multiplier").GetComponent<UILabel>();
            multiLabel.text = "X" + RaceWarsManager.Instance.EliteCarMulti.ToString() ;
            StampAnimation stampAnimation = _eliteStamp.GetComponent<StampAnimation>();
            stampAnimation.Begin(1.0f, true);
        }
        // SafeAction ties the callback to this component, so the glow is bound to the screen that
        // started it.
        anim.OnAnimationFinishedDelegate = SafeAction.Wrap<UILabel>(this, (UILabel label) => { GlowText(_evPointsLabel); });
    }

    /// <summary>
    /// Counts from the pre-race total up to the current total, the same start value DoInit put in
    /// the label.
    /// </summary>
    private void AnimateTotalEP()
    {
        // TOTAL
        int fromValueTotal  = (int)(_playerInfo.eventPoints - _eventPointsGained);
        EB.Debug.Log(fromValueTotal);
        int toValueTotal    = (int)_playerInfo.eventPoints;
        EB.Debug.Log(toValueTotal);

        AnimateText.TextAnimation animTotal = AnimateText.Do(
            _totalEvPointsLabel,
            fromValueTotal,
            toValueTotal,
            null,
            null,
            AnimateText.Formatting.Int,
            _animationDuration,
            0f
            );
        animTotal.OnAnimationFinishedDelegate = SafeAction.Wrap<UILabel>(this, (UILabel label) => { GlowText(_totalEvPointsLabel); });
    }

    /// <summary>
    /// Counts up by one from the previous streak; a streak of 0 would show -1 as its start value.
    /// </summary>
    private void AnimateStreak()
    {
        int streak  = (int)_playerInfo.currentStreak;
        int fromValueTotal = streak - 1;
        AnimateText.TextAnimation animTotal = AnimateText.Do(
            _currStreakLabel,
            fromValueTotal,
            streak,
            null,
            null,
            AnimateText.Formatting.Int,
            _animationDuration,
            0f);
        animTotal.OnAnimationFinishedDelegate = SafeAction.Wrap<UILabel>(this, (UILabel label) => { GlowText(_currStreakLabel); });
    }

    // new animation with new progression widget
    private IEnumerator AnimateNewStreak()
    {
        GameObject frameHolder = Util.GetObjectExactMatch(gameObject, "FrameHolder");

        TweenScale frameAnimation = Util.FindComponent<TweenScale>(frameHolder);
        if (frameAnimation != null)
        {
            frameAnimation.Play(true);
        }
        yield return new WaitForSeconds(frameAnimation.duration);

        NGUITools.SetActive(_newStreakProgressObj, true);
        SetMileStoneLabels(_newStreakProgressObj, _streak + 1);
        MapManager.Class raceClass = RaceDB.GetClass(Profile.Instance.CurrentRaceId);
        // must be a better way to get the right number of graphic!
        string gachaID = GetGachaBoxTexture(_streak+ 1);
        // The next widget's box uses the tier for streak + 1, so crossing a threshold shows the
        // next box.
        TexturePoolManager.Instance.LoadTexture("ui_misc/" + gachaID, this, OnNewGachaBoxLoaded);
        
        // new streak progress animation on
        StartCoroutine(SlideInOutAnimation(_newStreakProgressObj, _animationDuration, _newStreakProgressObj.transform.localPosition, _newStreakProgressObj.transform.localPosition - new Vector3(1000, 0,0)));
        yield return new WaitForSeconds(_animationDuration * 1.25f);
        
        GameObject bottomBox = _rewardsHolder.transform.parent.gameObject;
        StartCoroutine(SlideInOutAnimation(bottomBox, _animationDuration, bottomBox.transform.localPosition, bottomBox.transform.localPosition + new Vector3(2000, 0,0)));
        yield return new WaitForSeconds(_animationDuration * 0.5f);

        SetRewards(_rewardsHolder, _playerInfo.nextStkRewards);

        // old streak progress animation off
        StartCoroutine(SlideInOutAnimation(_newStreakProgressObj, _animationDuration, _newStreakProgressObj.transform.localPosition, _newStreakProgressObj.transform.localPosition - new Vector3(1000, 0,0)));
        StartCoroutine(SlideInOutAnimation(_streakProgressObj, _animationDuration * 2, _streakProgressObj.transform.localPosition, _streakProgressObj.transform.localPosition - new Vector3(2000, 0,0)));
        yield return new WaitForSeconds(_animationDuration);
        
        frameAnimation.Play(false);
        StartCoroutine(SlideInOutAnimation(bottomBox, _animationDuration, bottomBox.transform.localPosition, bottomBox.transform.localPosition - new Vector3(2000, 0,0)));
        yield return new WaitForSeconds(frameAnimation.duration);

        ToggleButton(_nextButton, true);
        ToggleButton(_shareButton, Tuning.Instance.EnableFacebookPhotoShare);
    }

    /// <summary>
    /// Slides the panel back to x 0, keeping y and z. A nonzero multiple of the big step is checked
    /// first, so a streak matching both steps runs only AnimateNewStreak. A small-step multiple
    /// below the cap runs AnimateNewRewardSet. The buttons are enabled here on every path.
    /// </summary>
    private IEnumerator ReopenScreen()
    {
        EB.Debug.Log("Reopening");

        Vector3 endPoint  = new Vector3(0, _slider.transform.localPosition.y, _slider.transform.localPosition.z);

        StartCoroutine(SlideInOutAnimation(_slider, _animationDuration, _slider.transform.localPosition, endPoint));

        yield return new WaitForSeconds(_animationDuration);

        if (_streak % Tuning.Instance.RaceWarsBigStreakStep == 0 && _streak != 0) // start new bonus streak animation after rewards are collected
        {
            yield return StartCoroutine(AnimateNewStreak());
        }
        else if (_streak % Tuning.Instance.RaceWarsSmallStreakStep == 0 && _streak != Tuning.Instance.RaceWarsStreakCap) // start new bonus streak animation after rewards are collected.
        {
            yield return StartCoroutine(AnimateNewRewardSet());
        }
        
        // reenable buttons
        ToggleButton(_nextButton, true);
        ToggleButton(_shareButton, Tuning.Instance.EnableFacebookPhotoShare);

        NGUITools.SetActive(_eliteStamp, false);
    }

    /// <summary>
    /// Moves the rewards box off to the right, swaps in nextStkRewards while it is hidden, and
    /// moves it back. It does not wait for the return slide, so the buttons are enabled while the
    /// box is still moving.
    /// </summary>
    private IEnumerator AnimateNewRewardSet()
    {
        GameObject bottomBox = _rewardsHolder.transform.parent.gameObject;
        StartCoroutine(SlideInOutAnimation(bottomBox, _animationDuration, bottomBox.transform.localPosition, bottomBox.transform.localPosition + new Vector3(2000, 0,0)));
        yield return new WaitForSeconds(_animationDuration);

        SetRewards(_rewardsHolder, _playerInfo.nextStkRewards);

        StartCoroutine(SlideInOutAnimation(bottomBox, _animationDuration, bottomBox.transform.localPosition, bottomBox.transform.localPosition - new Vector3(2000, 0,0)));
        
        ToggleButton(_nextButton, true);
        ToggleButton(_shareButton, Tuning.Instance.EnableFacebookPhotoShare);

        NGUITools.SetActive(_eliteStamp, false);
    }

    /// <summary>
    /// Reuses the object's LerpAlphaAnimation or adds one, starts it, and yields each frame until
    /// it stops animating.
    /// </summary>
    private IEnumerator AlphaAnimation(GameObject objectToAnimate, float duration, float startValue, float endValue)
    {
        LerpAlphaAnimation alphaAnim = Util.FindComponent<LerpAlphaAnimation>(objectToAnimate);
        if (alphaAnim == null)
        {
            alphaAnim = objectToAnimate.AddComponent<LerpAlphaAnimation>();
        }

        alphaAnim.animationDuration = duration;
        alphaAnim.startPoint = startValue;
        alphaAnim.endPoint = endValue;
        alphaAnim.BeginAnimation();
        while (alphaAnim.IsAnimating())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Adds a new TweenPosition on every call and waits for its duration. Callers pass positions
    /// read at call time, so a slide that starts mid-move begins from wherever the object is.
    /// </summary>
    private IEnumerator SlideInOutAnimation(GameObject objectToAnimate, float duration, Vector3 startPoint, Vector3 endPoint)
    {
        TweenPosition slideAnim = objectToAnimate.AddComponent<TweenPosition>();
        slideAnim.duration = duration;
        slideAnim.from = startPoint;
        slideAnim.to = endPoint;
        slideAnim.Play(true);

        yield return new WaitForSeconds(slideAnim.duration);
    }

    /// <summary>
    /// Can be reached both from Update and from the end of DoAnimations. The two guards make sure
    /// the bar is force-finished and the cached rewards are granted at most once, and only after
    /// the opening animations have begun. With no streak milestone the buttons are enabled
    /// directly; otherwise the reward screens take over.
    /// </summary>
    private void FinishInitalAnimations()
    {
        StopCoroutine("DoAnimations");
        // this ensures the animations do not play before resources are loaded
        if (!_animationStarted)
        {
            return;
        }
        if (_animFinished)
        {
            return;
        }

        _streakProgress.ForceFinishAnimations();

        Profile.Instance.GrantCachedRewards("result");

        _animFinished = true;
        if (ShouldShowRewards())
        {
            StartCoroutine(ShowRewardsScreens());
        }
        else
        {
            ToggleButton(_nextButton, true);
            ToggleButton(_shareButton, Tuning.Instance.EnableFacebookPhotoShare);
        }
    }

    /// <summary>
    /// Slides the whole panel 2000 units left, out of the way of the reward popups, then starts the
    /// popup sequence.
    /// </summary>
    private IEnumerator ShowRewardsScreens()
    {
        Vector3 endPoint = _slider.transform.localPosition - new Vector3(2000, 0, 0);

        StartCoroutine(SlideInOutAnimation(_slider, _animationDuration, _slider.transform.localPosition, endPoint));

        yield return new WaitForSeconds(_animationDuration);

        StartCoroutine(ManageRewardScreens());
    }

    private bool LostRaceWarsChallenge()
    {
        return false;
    }

    /// <summary>
    /// At or above the streak cap, the manager is told to reset before the callback is invoked.
    /// </summary>
    private void OnNextClicked()
    {
        if (_streak >= Tuning.Instance.RaceWarsStreakCap)
        {
            RaceWarsManager.Instance.ReportReset();
        }

        if (Callback != null)
        {
            Callback(RACEWARS_RESULT_ACTION.NEXT);
        }
    }

    /// <summary>
    /// Ignores a missing object or button. The color is refreshed only when enabling.
    /// </summary>
    private void ToggleButton(GameObject buttonObj, bool enable)
    {
        if (buttonObj == null)
            return;
        
        UIButton button = buttonObj.GetComponent<UIButton>();
        if (button != null)
        {
            button.isEnabled = enable;
            if (enable)
            { 
                button.UpdateColor(enable, true);
            }
        }
    }

    private void OnShareClicked()
    {
        ScreenManager.Instance.OpenScreen("PhotoShareUI", false);
    }

    /// <summary>
    /// Restarts the slide-back and follow-up animations, the same step that ManageRewardScreens
    /// ends with.
    /// </summary>
    private void OnRewardsCollected()
    {
        EB.Debug.Log("MessageReceived");
        StartCoroutine(ReopenScreen());
    }

    private bool ShouldShowRewards()
    {
        return _reachedStreakMStone;
    }

    /// <summary>
    /// Tiers by streak: above the step before the final streak gives T6, above two big steps T5,
    /// above one big step T4, and anything else T3. The bounds match the bands in
    /// SetMileStoneLabels. For example, with big steps of 3, a streak of 4 gives T4.
    /// </summary>
    private string GetGachaBoxTexture(int streak)
    {
        if (streak > Tuning.Instance.RaceWarsStepBeforeFinalStreak)
        {
            return "RaceWars_Bonusbox_T6";
        }
        if (streak > Tuning.Instance.RaceWarsBigStreakStep * 2)
        {
            return "RaceWars_Bonusbox_T5";
        }
        if (streak > Tuning.Instance.RaceWarsBigStreakStep)
        {
            return "RaceWars_Bonusbox_T4";
        }
        if (streak <= Tuning.Instance.RaceWarsBigStreakStep)
        {
            return "RaceWars_Bonusbox_T3";
        }

        return "RaceWars_Bonusbox_T3";
    }

    /// <summary>
    /// Left empty, so back input does nothing on this screen.
    /// </summary>
    protected override void OnBackClicked()
    {
    }

    /// <summary>
    /// Runs up to three screens in order: the final-streak popup at or above the cap, the streak
    /// rewards popup, then the gacha reward screen. Each one waits a frame after opening and then
    /// polls until it has closed. Milestone flags are cleared after their screen closes.
    /// </summary>
    private IEnumerator ManageRewardScreens()
    {
        if (_streak >= Tuning.Instance.RaceWarsStreakCap)
        {
            ScreenManager.Instance.OpenPopup("RaceWarsFinalStreakPopupUI", true);
            yield return new WaitForEndOfFrame();

            while (ScreenManager.Instance.IsPopupOpen("RaceWarsFinalStreakPopupUI"))
            {
                yield return null;
            }
            yield return new WaitForEndOfFrame();
        }

        if (_reachedStreakMStone)
        {
            // Static field set before the popup opens, so the rewards popup can read which reward
            // type to show.
            RaceWarsRewardsUI._rewardType = RaceWarsManager.REWARD_TYPE.STREAK;
            ScreenManager.Instance.OpenPopup("RaceWarsRewardsUI", false);
            yield return new WaitForEndOfFrame();

            while (ScreenManager.Instance.IsPopupOpen("RaceWarsRewardsUI"))
            {
                yield return null;
            }
            _reachedStreakMStone = false;
            yield return new WaitForEndOfFrame();
        }

        if (_reachedGachaMStone)
        {
            ScreenManager.Instance.OpenScreen("RaceWarsGachaRewardUI", true);
            yield return new WaitForEndOfFrame();

            while (ScreenManager.Instance.IsScreenOpen("RaceWarsGachaRewardUI"))
            {
                yield return null;
            }
            _reachedGachaMStone = false;
            yield return new WaitForEndOfFrame();
        }
        StartCoroutine(ReopenScreen());
    }
}
