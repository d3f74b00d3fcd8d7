/*
 * Drives a progress bar for a win streak that is built from numbered child objects. Init finds the
 * children named circle, fill, arrow, BonusStreak, EventPoints and Streak, each followed by 0, 1,
 * 2 and so on. It colours past circles as wins, sets up the current circle, greys the circles
 * ahead and marks the personal best. It also stores the labels, arrow and circle at the current
 * and previous positions, which the Animate methods later fade in, count up and glow. Init must
 * run before any Animate call, and InitAudio before a count-up finishes, because GlowText plays
 * through the stored emitters. Label fade-ins and text count-ups are kept in lists so
 * ForceFinishAnimations can jump them to their end state.
 */
using UnityEngine;
using System.Collections.Generic;

public class StreakProgress : MonoBehaviour 
{
    /// <summary>
    /// Tints passed to StreakCircle for past wins, a loss, circles ahead, and the circle holding
    /// the personal best.
    /// </summary>
    public Color WinColor = Color.green;
    public Color LossColor = Color.red;
    public Color NeutralColor = Color.gray;
    public Color BestColor = Color.yellow;

    /// <summary>
    /// Sprite names for a fill segment; the segment at the current position gets LossFill when the
    /// current circle is shown as a loss.
    /// </summary>
    public string WinFill = "Progress_Fill";
    public string LossFill = "Progress_Fill_Fail";

    /// <summary>
    /// Filled by InitializeProgressBarObject; index n of each list is the object for bar position
    /// n.
    /// </summary>
    private List<GameObject> _progressCircles = new List<GameObject>();
    private List<GameObject> _progressFills = new List<GameObject>();
    private List<GameObject> _progressArrows = new List<GameObject>();
    private List<GameObject> _bonusStreaks = new List<GameObject>();
    private List<GameObject> _eventPoints = new List<GameObject>();
    private List<GameObject> _progressStreaks = new List<GameObject>();

    /// <summary>
    /// Set by Init only when the bonus streak is shown; the Animate methods return early while
    /// these are null.
    /// </summary>
    private UILabel _prevBonusStreakLabel, _curBonusStreakLabel;

    /// <summary>
    /// Arrow and circle at the current position, stored by Init only when the next circle is not
    /// shown as a loss.
    /// </summary>
    private GameObject _curArrow, _curCircle;

    /// <summary>
    /// Init sets the arrow to the small scale, and AnimateCurrentArrow grows it to the large one.
    /// </summary>
    private readonly Vector3 ARROW_SMALL_SCALE = new Vector3(50, 34, 1);
    private readonly Vector3 ARROW_LARGE_SCALE = new Vector3(97, 34, 1);

    private UILabel _prevStreakTitleLabel, _prevStreakValueLabel, _curStreakTitleLabel, _curStreakValueLabel;
    private UILabel _prevEventPointsLabel, _currentEventPointsLabel;

    /// <summary>
    /// Set by ForceFinishAnimations before it calls finish callbacks, so the fade-out in
    /// AnimatePrevBonusStreak then takes zero seconds instead of two.
    /// </summary>
    private bool _forceFinishAnimations = false;

    private AudioEmitter _audioEmitter;
    private AudioEmitter _generalEmitter;
    private AudioEvent _textFlashSFX;

    private List<AnimateText.TextAnimation> _textAnimations = new List<AnimateText.TextAnimation>();
    private List<EZAnimation> _ezAnimations = new List<EZAnimation>();
    private List<UITweener> _tweenAnimations = new List<UITweener>();

    public void InitAudio(AudioEmitter audioEmitter, AudioEmitter generalEmitter, AudioEvent textFlashSFX)
    {
        // _generalEmitter plays the flash in GlowText, and _audioEmitter is handed to the count-up
        // text animations.
        _audioEmitter = audioEmitter;
        _generalEmitter = generalEmitter;
        _textFlashSFX = textFlashSFX;
    }

    /// <summary>
    /// Lays out the bar for a streak of streakCount with the current position at most
    /// middleCircleIndex - 1, and caches the objects that the Animate methods need.
    /// </summary>
    public void Init(int middleCircleIndex, 
        int streakCount, 
        GameObject personalBest, 
        bool showNextCircleAsLoss, 
        bool showBonusStreak,
        bool showEventPoints)
    {
        // Each list is cleared and rebuilt, so calling Init again looks the children up anew.
        InitializeProgressBarObject(_progressCircles, "circle");
        InitializeProgressBarObject(_progressFills, "fill");
        InitializeProgressBarObject(_progressArrows, "arrow");
        InitializeProgressBarObject(_bonusStreaks, "BonusStreak");
        InitializeProgressBarObject(_eventPoints, "EventPoints");
        InitializeProgressBarObject(_progressStreaks, "Streak");

        // Without matching children, the bonus text and the event point text are turned off
        // whatever the caller asked.
        if (_bonusStreaks == null || _bonusStreaks.Count <= 0)
        {
            showBonusStreak = false;
        }

        if (_eventPoints == null || _eventPoints.Count <= 0)
        {
            showEventPoints = false;
        }

        int circle = middleCircleIndex;

        // All arrows and streak labels start hidden; only the current one and the previous one are
        // turned back on below.
        ToggleProgressBarObject(_progressArrows, false);
        ToggleProgressBarObject(_progressStreaks, false);

        int i;
        // Marks past wins and stops at the first index not below streakCount or at
        // middleCircleIndex - 1, whichever comes first. For example, middleCircleIndex 3 with
        // streakCount 5 stops at i = 2, while streakCount 1 stops at i = 1. From here on i is the
        // current position.
        for (i = 0; i < middleCircleIndex - 1; i++)
        {
            if (i < streakCount)
            {
                if (i < _progressCircles.Count)
                {
                    _progressCircles[i].GetComponent<StreakCircle>().Init(StreakCircle.State.Win, WinColor, false);
                }

                _progressFills[i].GetComponent<UISlicedSprite>().spriteName = WinFill;
                //all previous fills get green, except the first one when all 5 circles are displayed (first circle is zero)
                if (i == 0 && streakCount < middleCircleIndex)
                {
                    NGUITools.SetActive(_progressFills[i], false);
                }

            }
            else
            {
                break;
            }
        }

        // The current circle is shown as a loss, or as a win when the bar has no event point
        // children; otherwise Init leaves it unchanged here.
        if (i < _progressCircles.Count)
        {
            StreakCircle currentCircle = _progressCircles[i].GetComponent<StreakCircle>();
            if (showNextCircleAsLoss)
            {
                currentCircle.Init(StreakCircle.State.Loss, LossColor, true);
            }
            else if(_eventPoints == null || _eventPoints.Count <= 0)
            {
                currentCircle.Init(StreakCircle.State.Win, WinColor, true);
            }
        }

        //bonus streak text
        if (showBonusStreak)
        {
            // Bonus texts more than one position behind the current one are hidden. The previous
            // and current ones start at alpha 0 and are faded in by AnimatePrevBonusStreak and
            // AnimateCurrentBonusStreak.
            for (int j = 0; j < i - 1; j++)
            {
                NGUITools.SetActive(_bonusStreaks[j], false);
            }

            if( i > 0 )
            {
                _bonusStreaks[i - 1].GetComponent<BonusStreak>().Init( EB.Localizer.Format( "ID_UI_MAP_ONLINE_BONUS", 0 ), 
                                                                       BonusStreak.TEXT_SIZE.LARGE, 
                                                                       BonusStreak.TEXT_COLOR.BRIGHT );

                _prevBonusStreakLabel = _bonusStreaks[i - 1].GetComponent<UILabel>();
                _prevBonusStreakLabel.alpha = 0;

                // LabelStreak and LabelStreakVal are looked up by exact name under the Streak
                // object at the same position; the previous value shows the total streak minus
                // one.
                _prevStreakTitleLabel = EB.Util.GetObjectExactMatch( _progressStreaks[i - 1], "LabelStreak" ).GetComponent<UILabel>();
                _prevStreakValueLabel = EB.Util.GetObjectExactMatch( _progressStreaks[i - 1], "LabelStreakVal" ).GetComponent<UILabel>();

                _prevStreakTitleLabel.alpha = 0;
                _prevStreakValueLabel.alpha = 0;
                _prevStreakValueLabel.text = ( OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() - 1).ToString();

                NGUITools.SetActive( _progressStreaks[i - 1], true );
            }

            _bonusStreaks[i].GetComponent<BonusStreak>().Init( EB.Localizer.Format( "ID_UI_MAP_ONLINE_BONUS", 0 ), 
                                                               BonusStreak.TEXT_SIZE.LARGE, 
                                                               BonusStreak.TEXT_COLOR.BRIGHT );
            _curBonusStreakLabel = _bonusStreaks[i].GetComponent<UILabel>();
            _curBonusStreakLabel.alpha = 0;


            _curStreakTitleLabel = EB.Util.GetObjectExactMatch( _progressStreaks[i], "LabelStreak" ).GetComponent<UILabel>();
            _curStreakValueLabel = EB.Util.GetObjectExactMatch( _progressStreaks[i], "LabelStreakVal" ).GetComponent<UILabel>();

            _curStreakValueLabel.text = (OnlineRaceManager.Instance.GetOnlineRaceTotalStreak()).ToString();
            _curStreakTitleLabel.alpha = 0;
            _curStreakValueLabel.alpha = 0;

            NGUITools.SetActive(_progressStreaks[i], true);
            
            // Positions ahead show the bonus they would give, rising by a fixed step at each
            // position. For example, a current bonus of 10 with a step of 5 makes the next two
            // positions read 15 and 20.
            int bonusPerForwardCircle = OnlineRaceUIHelper.GetCurrentDisplayBonus();
            for (int k = i + 1; k < _bonusStreaks.Count; k++)
            {
                bonusPerForwardCircle += OnlineRaceUIHelper.GetDisplayBonusPerStreakIncrease();
                _bonusStreaks[k].GetComponent<BonusStreak>().Init( EB.Localizer.Format( "ID_UI_MAP_ONLINE_BONUS", bonusPerForwardCircle),
                                                                  BonusStreak.TEXT_SIZE.SMALL,
                                                                  BonusStreak.TEXT_COLOR.DARK);
            }
        }
        else
        {
            foreach( GameObject bonusStreak in _bonusStreaks )
            {
                NGUITools.SetActive( bonusStreak, false );
            }
        }

        //Event points text
        if(showEventPoints)
        {
            // The event point counter at the current position starts with i + 1 and alpha 0, and
            // AnimateCurrentEventPoints later sets its real value.
            _eventPoints[i].GetComponent<BonusStreak>().Init(EB.Localizer.Format( "ID_UI_SERIES_EP_COUNTER", (i+1).ToString()), 
                                                             BonusStreak.TEXT_SIZE.LARGE, 
                                                             BonusStreak.TEXT_COLOR.BRIGHT );
            _currentEventPointsLabel = _eventPoints[i].GetComponent<UILabel>();
            _currentEventPointsLabel.alpha = 0;
            NGUITools.SetActive(_eventPoints[i], true);
        }
        else
        {
            foreach(GameObject eventPoint in _eventPoints)
            {
                NGUITools.SetActive(eventPoint, false);
            }
        }

        // The fill segment at the current position is red or green to match how the current circle
        // was shown.
        if (i < _progressFills.Count)
        {
            UISlicedSprite fill = _progressFills[i].GetComponent<UISlicedSprite>();
            if (showNextCircleAsLoss)
            {
                fill.spriteName = LossFill;
            }
            else
            {
                fill.spriteName = WinFill;
            }
        }

        // The current arrow is made invisible and small so AnimateCurrentArrow can fade and grow
        // it. After a loss no arrow is stored, and AnimateCurrentArrow then does nothing.
        if (!showNextCircleAsLoss && i < _progressArrows.Count)
        {
            _curArrow = _progressArrows[i];
            _curArrow.GetComponent<UISlicedSprite>().alpha = 0;
            _curArrow.transform.localScale = ARROW_SMALL_SCALE;
            NGUITools.SetActive(_curArrow, true);
            _curCircle = _progressCircles[i];
        }

        // Fills after the current position, up to middleCircleIndex - 1, are hidden, and every
        // circle after the current position becomes neutral.
        i += 1;
        for (int j = i; j < circle; j++)
        {
            if (j < _progressFills.Count)
            {
                NGUITools.SetActive(_progressFills[j], false);
            }
        }

        for (; i < _progressCircles.Count; i++)
        {
            if (i < _progressCircles.Count)
            {
                _progressCircles[i].GetComponent<StreakCircle>().Init(StreakCircle.State.Neutral, NeutralColor, false);
            }
        }

        if (personalBest != null)
        {	// online race best
            int bestStreak = (int)StatManager.Instance.GetStat( StatManager.STAT_TYPE.ONLINE_RACE_BEST_STREAK );
            // The first circle stands for streak leftMostStreak, so index maps the best streak
            // onto a circle. For example, streakCount 5 gives leftMostStreak 3, and a best of 6
            // lands on circle 3. A best of 2 gives -1 and falls back to the label.
            int leftMostStreak = Mathf.Max(1, streakCount - 2);      // By default, bar displays 3 streaks to left most 
            int index = bestStreak - leftMostStreak;

            if (index < _progressCircles.Count && index >= 0) 
            {
                if( _progressCircles[index] != null )
                {
                    _progressCircles[index].GetComponent<StreakCircle>().ShowPersonalBest( true, BestColor );
                }
                NGUITools.SetActive( personalBest, false );
            }
            else
            {	// Best is NOT in bar range. Display in label.
                NGUITools.SetActive(personalBest, true);
                EB.UIUtils.SetLabelContents(personalBest, "LabelBestValue",
                    EB.Localizer.Format("ID_UI_STREAK_BEST_STREAK", bestStreak));
            }									
        }
    }

    /// <summary>
    /// Fades in the previous position's bonus text, set to bonusStreak, together with its streak
    /// labels; the title only reaches 0.39 alpha. When fadeOut is set, all three fade back to 0
    /// after the bonus text is in.
    /// </summary>
    public void AnimatePrevBonusStreak(int bonusStreak, float duration, float delay, bool fadeOut)
    {
        if (_prevBonusStreakLabel == null)
        {
            return;
        }

        _prevBonusStreakLabel.text = EB.Localizer.Format( "ID_UI_MAP_ONLINE_BONUS", bonusStreak );

        _tweenAnimations.Add (TweenAlphaLabel (_prevStreakTitleLabel.gameObject, 0.0f, 0.39f, duration, delay, null));
        _tweenAnimations.Add( TweenAlphaLabel( _prevStreakValueLabel.gameObject, 0, 1, duration, delay, null ) );

        _tweenAnimations.Add (TweenAlphaLabel (_prevBonusStreakLabel.gameObject, 0, 1, duration, delay,
            EB.SafeAction.Wrap<UITweener>(this, (UITweener tween) => {
                if (fadeOut)
                {
                    float fadeOutDuration = _forceFinishAnimations ? 0.0f : 2.0f;
                    TweenAlpha.Begin(_prevBonusStreakLabel.gameObject, fadeOutDuration, 0);
                    TweenAlpha.Begin(_prevStreakTitleLabel.gameObject, fadeOutDuration, 0 );
                    TweenAlpha.Begin(_prevStreakValueLabel.gameObject, fadeOutDuration, 0 );
                }
        })));
    }

    /// <summary>
    /// Fades in the current bonus text and streak labels, then counts the bonus up from
    /// previousStreak to bonusStreak with the same duration and delay. When the two values are
    /// equal, no audio emitter is passed, so an unchanged bonus counts silently.
    /// </summary>
    public void AnimateCurrentBonusStreak(int previousStreak, int bonusStreak, float duration, float delay)
    {
        if (_curBonusStreakLabel == null)
        {
            return;
        }

        _curBonusStreakLabel.text = EB.Localizer.Format( "ID_UI_MAP_ONLINE_BONUS", previousStreak );

        _tweenAnimations.Add( TweenAlphaLabel( _curBonusStreakLabel.gameObject, 0, 1, duration, delay, null ) );
        _tweenAnimations.Add( TweenAlphaLabel( _curStreakTitleLabel.gameObject, 0, 0.39f, duration, delay, null ) );
        _tweenAnimations.Add( TweenAlphaLabel( _curStreakValueLabel.gameObject, 0, 1, duration, delay, null ) );

        AnimateText.TextAnimation animation = AnimateText.Do(_curBonusStreakLabel, previousStreak, bonusStreak, "ID_UI_MAP_ONLINE_BONUS", AnimateText.Formatting.Int, duration,
            delay, null, previousStreak == bonusStreak ? null : _audioEmitter);
        // When the count finishes, the bonus text and the streak value each get a glow clone.
        animation.OnAnimationFinishedDelegate = EB.SafeAction.Wrap<UILabel>(this, (UILabel label) =>
        {
            GlowText(_curBonusStreakLabel, 0.5f, 1, 2, 1, 0);
            GlowText( _curStreakValueLabel, 0.5f, 1, 2, 1, 0 );
        });
        _textAnimations.Add(animation);

    }

    /// <summary>
    /// Sets the counter to currentEP, fades it in, counts it from previousEP to currentEP, then
    /// glows it.
    /// </summary>
    public void AnimateCurrentEventPoints(int previousEP, int currentEP, float duration, float delay)
    {
        if (_currentEventPointsLabel == null)
        {
            return;
        }

        _currentEventPointsLabel.text = EB.Localizer.Format( "ID_UI_SERIES_EP_COUNTER", currentEP );

        _tweenAnimations.Add(TweenAlphaLabel(_currentEventPointsLabel.gameObject, 0, 1, duration, delay, null));
        AnimateText.TextAnimation animation = AnimateText.Do(_currentEventPointsLabel, previousEP, currentEP, "ID_UI_SERIES_EP_COUNTER", AnimateText.Formatting.Int, duration,
            delay, null, _audioEmitter);
        animation.OnAnimationFinishedDelegate = EB.SafeAction.Wrap<UILabel>(this, (UILabel label) => {GlowText(_currentEventPointsLabel, 0.5f, 1, 2, 1, 0);});
        _textAnimations.Add(animation);
    }

    /// <summary>
    /// Fades the arrow in and grows it from its current scale to ARROW_LARGE_SCALE. Neither tween
    /// is added to _tweenAnimations, so ForceFinishAnimations does not snap them.
    /// </summary>
    public void AnimateCurrentArrow(float duration, float delay)
    {
        if (_curArrow == null)
        {
            return;
        }

        TweenAlphaLabel(_curArrow, 0, 1, duration, delay, null);

        TweenScale scale = _curArrow.AddComponent<TweenScale>();
        scale.from = _curArrow.transform.localScale;
        scale.to = ARROW_LARGE_SCALE;
        scale.duration = duration;
        scale.delay = delay;
        scale.enabled = true;
    }

    /// <summary>
    /// Recolours the current circle as a win. It relies on Init having stored _curCircle, which
    /// Init only does when the next circle was not shown as a loss.
    /// </summary>
    public void AnimateCurrentCircle(Color color)
    {
        _curCircle.GetComponent<StreakCircle>().Init(StreakCircle.State.Win, color, true);
    }

    /// <summary>
    /// Each call adds a new TweenAlpha component to the object rather than reusing one, and returns
    /// it so callers can track it.
    /// </summary>
    private TweenAlpha TweenAlphaLabel(GameObject gameObj, float fromAlpha, float toAlpha, float duration, float delay, EB.Action<UITweener> callback)
    {
        TweenAlpha tween = gameObj.AddComponent<TweenAlpha>();
        tween.from = fromAlpha;
        tween.to = toAlpha;
        tween.duration = duration;
        tween.delay = delay;
        tween.enabled = true;
        tween.onFinished = callback;
        return tween;
    }

    /// <summary>
    /// Jumps every tracked animation to its end, setting the flag first so the callbacks run below
    /// see it. Each tween is disabled, its end alpha, position or scale is written directly, and
    /// its onFinished is called by hand, because the disabled tween no longer updates itself.
    /// </summary>
    public void ForceFinishAnimations()
    {
        _forceFinishAnimations = true;

        foreach (EZAnimation ezAnim in _ezAnimations)
        {
            ezAnim.End();
        }

        foreach (AnimateText.TextAnimation textAnimation in _textAnimations)
        {
            textAnimation.End();
        }

        foreach (UITweener tweenAnim in _tweenAnimations)
        {
            tweenAnim.enabled = false;

            TweenAlpha alpha = tweenAnim as TweenAlpha;
            if (null != alpha)
            {
                // The end alpha is written through the object's UIWidget, so tracked alpha tweens
                // sit on widgets such as UILabel.
                UIWidget widget = tweenAnim.gameObject.GetComponent<UIWidget>();
                widget.alpha = alpha.to;

                if (alpha.onFinished != null)
                {
                    alpha.onFinished(alpha);
                }
            }

            TweenPosition position = tweenAnim as TweenPosition;
            if (null != position)
            {
                tweenAnim.gameObject.transform.localPosition = position.to;

                if (position.onFinished != null)
                {
                    position.onFinished(position);
                }
            }

            TweenScale scale = tweenAnim as TweenScale;
            if (null != scale)
            {
                tweenAnim.gameObject.transform.localScale = scale.to;

                if (scale.onFinished != null)
                {
                    scale.onFinished(scale);
                }
            }
        }
    }

    /// <summary>
    /// Collects children named gameObjectName0, gameObjectName1 and so on, in order, and stops at
    /// the first missing number. For example, circle0, circle1 and circle3 yield two entries.
    /// </summary>
    private void InitializeProgressBarObject(List<GameObject> gameObjList, string gameObjectName)
    {
        gameObjList.Clear();
        int index = 0;
        while (true)
        {
            GameObject gameObj = EB.Util.GetObjectExactMatch(gameObject, gameObjectName + index);
            if (gameObj != null)
            {
                gameObjList.Add(gameObj);
            }
            else
            {
                break;
            }
            index++;
        }
    }

    private void ToggleProgressBarObject(List<GameObject> gameObjList, bool enable)
    {
        foreach (GameObject currentObj in gameObjList)
        {
            NGUITools.SetActive(currentObj, enable);
        }
    }

    /// <summary>
    /// Plays the flash sound and spawns a copy of the label in the same place, which scales and
    /// fades by itself. With the arguments used here, the copy grows from 1x to 2x while fading
    /// from full to zero alpha over half a second.
    /// </summary>
    private void GlowText(UILabel label, float textGlowDurationSecs, float textGlowScaleStart, float textGlowScaleEnd, float textGlowAlphaStart, float textGlowAlphaEnd)
    {
        _generalEmitter.Play(_textFlashSFX);

        GameObject text = label.gameObject;

        GameObject goText = GameObject.Instantiate(text) as GameObject;
        goText.name = text.name + "GlowClone";

        goText.transform.parent = text.transform.parent;
        goText.transform.localPosition = text.transform.localPosition;
        goText.transform.localScale = text.transform.localScale;
        goText.transform.localRotation = text.transform.localRotation;

        // Tweens copied from the label are destroyed so they do not run on the clone alongside the
        // glow.
        UITweener[] tweens = goText.GetComponents<UITweener>();
        foreach (UITweener t in tweens)
        {
            Destroy(t);
        }

        TweenScale twScale = goText.AddComponent<TweenScale>();
        twScale.from = goText.transform.localScale * textGlowScaleStart;
        twScale.to = goText.transform.localScale * textGlowScaleEnd;
        twScale.duration = textGlowDurationSecs;
        twScale.enabled = true;

        TweenAlpha twAlpha = goText.AddComponent<TweenAlpha>();
        twAlpha.from = textGlowAlphaStart;
        twAlpha.to = textGlowAlphaEnd;
        twAlpha.duration = textGlowDurationSecs;
        twAlpha.enabled = true;
    }
}
