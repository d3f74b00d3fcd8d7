/*
 * Plays a timed lose banner. Start flattens two bars, tints widgets with the fail colour and
 * launches AnimateFeedbackLbl. That coroutine brings in the letterboxes, may hold three real
 * seconds, then starts DoStamp and regrows the bars. DoStamp reveals the stamp and sends a fading,
 * growing copy of the message label. A skip window opens two real seconds later. A tap in it makes
 * Update switch to AnimateOut; otherwise AnimateOut follows after seven more seconds. All polling
 * waits share one pair of start and length fields, and animation lengths are scaled by TimeScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlownManifoldUILose : MonoBehaviour
{
    public float _letterBoxSlideDuration = 2f;
    public float _letterBoxSlideDelay = 0f;
    public float _animateScale1Delay = 2f;
    public float _animateScale1Duration = 0.5f;
    public float _animateScale2Delay = 2.2f;
    public float _animateScale2Duration = 0.5f;
    public float _stampDelay = 2f;
    public float _flameDelay = 4f;
    public float _flameDuration = 0.5f;
    public float _glowTranslationDelay = 3f;
    public float _glowTranslationDuration = 1f;

    public GameObject _animateScale1;
    public GameObject _animateScale2;
    public GameObject _stampObj;
    public UILabel _dragDriftMessageLbl;    
    public UISprite _greyBG;    
    public UISprite _colorBG;    
    public UISprite _stripeBG;  
    public UISlicedSprite _topBlur;
    public UISlicedSprite _bottomBlur;
    public UISlicedSprite _dropShadow;
    public GameObject _discBG;
    public Color _failColor = Color.red;   

    private Vector3 _animateScale1OrigScale;
    private Vector3 _animateScale2OrigScale;
    private Vector3 _messageLblOrigScale;
    private Vector3 _greyBGOrigScale;
    /// <summary>
    /// Opened after the first two-second wait and closed after the next seven seconds, or when a
    /// tap consumes it in Update.
    /// </summary>
    private bool _canSkip = false;

    /// <summary>
    /// Stays 0 unless SetTimeScaleOverride sets it; 0 makes TimeScale use Time.timeScale.
    /// </summary>
    float _timeScaleOverride;

    /// <summary>
    /// Real-time start stamp reused by each wait loop in this class.
    /// </summary>
    float _waitStartTime;
    float _waitTimeDuration;

    void Awake()
    {        
        // Kept hidden until DoStamp's delay has passed.
        NGUITools.SetActive(_stampObj, false);
        _timeScaleOverride = 0f;
    }

    void Start()
    {
        // Records the full bar scales before anything animates them; AnimateFeedbackLbl grows the
        // bars back to these values.
        SetupMessage();              
        ToggleLabels();

        _dragDriftMessageLbl.text = "ID_UI_PRERESULT_LOSE";

        // Each tinted widget takes the fail colour; _greyBG is not recoloured.
        _colorBG.color = _failColor;
        _dragDriftMessageLbl.color = _failColor;
        _stripeBG.color = _failColor;
        _topBlur.color = _failColor;
        _bottomBlur.color = _failColor;
        _dropShadow.color = _failColor;
        // Launched by name because Update stops it by name, and the string StopCoroutine only
        // reaches coroutines started that way.
        StartCoroutine("AnimateFeedbackLbl");
    }

    void ToggleLabels()
    {        
        _dragDriftMessageLbl.gameObject.SetActive(true);
    }

    void AnimateLetterBox(GameObject letterBoxObj, Vector3 slideDirection)
    {
        EZAnimation.ANIM_MODE mode = EZAnimation.ANIM_MODE.FromTo;    
     
        Vector3 origPos = letterBoxObj.transform.localPosition;
        // The start point is the object's own height opposite to slideDirection. Example: height
        // 80 at y -300 with direction up starts at y -380, so the bottom box rises into place.
        Vector3 originalOffScreen = origPos + (slideDirection * letterBoxObj.transform.localScale.y) * -1;
        
        // With no override and Time.timeScale 0.5, the 2-second slide becomes 1 second.
        AnimatePosition.DoRT(letterBoxObj, mode, originalOffScreen, origPos, new EZAnimation.Interpolator(EZAnimation.linear), _letterBoxSlideDuration * TimeScale, _letterBoxSlideDelay * TimeScale,
             null, null);
    }

    void SetupMessage()
    {             
        _animateScale1OrigScale = _animateScale1.transform.localScale;
        _animateScale2OrigScale = _animateScale2.transform.localScale;
        // A zero y scale makes each bar invisible until it grows; z is set to 1.
        _animateScale1.transform.localScale = new Vector3(_animateScale1.transform.localScale.x, 0, 1);
        _animateScale2.transform.localScale = new Vector3(_animateScale2.transform.localScale.x, 0, 1);
    }

    IEnumerator DoStamp()
    {
        _waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = _stampDelay;

        // Compares against realtimeSinceStartup, so slow motion or a zero timeScale does not
        // stretch the stamp delay.
        while(Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
        {
            yield return new WaitForEndOfFrame();
        }

        NGUITools.SetActive(_stampObj, true);
        StampAnimation stampAnim = _stampObj.GetComponent<StampAnimation>();
        if (stampAnim != null)
        {
            stampAnim.Begin(TimeScale, false);
        }
        
        // This pause runs on scaled time; with Time.timeScale 0.5 and no override it lasts 0.5
        // game seconds, about one real second.
        yield return new WaitForSeconds(TimeScale);
        GlowObject(_dragDriftMessageLbl.gameObject);
    }

    void GlowObject(GameObject obj)
    {
        if (obj == null)
            return;

        // The copy expands to 1.5 times its scale and fades to alpha 0 over 0.4 seconds.
        float duration = 0.4f;
        float from = 1f;
        float to = 1.5f;
        float fromAlpha = 1f;
        float toAlpha = 0f;

        GameObject origGO = obj;
        GameObject goClone = Instantiate(origGO) as GameObject;
        goClone.name = origGO.name + "GlowClone";
        // Matching parent and local transform make the copy sit exactly on top of the label.
        goClone.transform.parent = origGO.transform.parent;
        goClone.transform.localPosition = origGO.transform.localPosition;
        goClone.transform.localScale = origGO.transform.localScale;
        goClone.transform.localRotation = origGO.transform.localRotation;
        // Any tweens the clone inherited are removed so they cannot fight the two tweens added
        // next.
        UITweener[] otherTweens = goClone.GetComponents<UITweener>();  
        foreach(UITweener tween in otherTweens)
        {
            Destroy(tween);
        }
        
        TweenScale tweenScale = goClone.AddComponent<TweenScale>();
        tweenScale.from = goClone.transform.localScale * from;
        tweenScale.to = goClone.transform.localScale * to;
        tweenScale.duration = duration;
        tweenScale.enabled = true;

        TweenAlpha tweenAlpha = goClone.AddComponent<TweenAlpha>();
        tweenAlpha.from = fromAlpha;
        tweenAlpha.to = toAlpha;
        tweenAlpha.duration = duration;
        tweenAlpha.enabled = true;
        // The clone removes itself once faded, so repeated glows leave no copies behind.
        tweenAlpha.onFinished = delegate(UITweener tween) 
        {
            Destroy(tween.gameObject);
        };
    }

    IEnumerator AnimateFeedbackLbl()
    {              
        EB.Debug.Log("TIME TO AnimateFeedbackLbl UI: " + Time.time);
        // Captured once, so the bar durations below ignore any later override change.
        float timeMultiplier = TimeScale;

        //show box
        GameObject letterBox = EB.Util.GetObjectExactMatch(this.gameObject, "letterbox_up");
        AnimateLetterBox(letterBox, Vector3.down);

        letterBox = EB.Util.GetObjectExactMatch(this.gameObject, "letterbox_down");
        AnimateLetterBox(letterBox, Vector3.up);

        if(RaceManager.Instance.FlipCarFail)
        {
            float timer = 0f;
            float lastRealTime = Time.realtimeSinceStartup;
            while (timer < 3f)
            {
                // Adds real elapsed time per frame. Dividing by timeScale turns scaled delta back
                // into real time, e.g. 0.01 at 0.25 adds 0.04. A zero timeScale gives no delta, so
                // the real-time difference is used.
                if (Time.timeScale != 0)
                    timer += Time.deltaTime / Time.timeScale;
                else
                    timer += Time.realtimeSinceStartup - lastRealTime;
                lastRealTime = Time.realtimeSinceStartup;

                yield return new WaitForEndOfFrame();
            }
        }

        // Started by name so a skip in Update can halt it; it runs in parallel with the bar
        // animations.
        StartCoroutine("DoStamp");
        // The bars return to their stored scales; default delays 2 and 2.2 stagger them by 0.2
        // seconds.
        AnimateScale.DoRT(_animateScale1, EZAnimation.ANIM_MODE.To,
            _animateScale1OrigScale, new EZAnimation.Interpolator(EZAnimation.sinusIn),
            _animateScale1Duration * timeMultiplier, _animateScale1Delay, null, null);

        AnimateScale.DoRT(_animateScale2, EZAnimation.ANIM_MODE.To,
            _animateScale2OrigScale, new EZAnimation.Interpolator(EZAnimation.sinusIn),
            _animateScale2Duration * timeMultiplier, _animateScale2Delay, null, null);

        _waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = 2f;
        while(Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
        {
            yield return new WaitForEndOfFrame();
        }

        _canSkip = true;

        _waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = 7f;
        while (Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
        {
            yield return new WaitForEndOfFrame();
        }

        // Cleared first so no tap can launch a second exit while AnimateOut runs.
        _canSkip = false;
        StartCoroutine("AnimateOut");
    }

    IEnumerator AnimateOut()
    {
        float timeMultiplier = TimeScale;
        
        // Bars and stamp collapse to zero height and depth over 0.2 scaled seconds, starting 0,
        // 0.1 and 0.2 apart; the grey background collapses over 0.1.
        AnimateScale.DoRT(_animateScale1, EZAnimation.ANIM_MODE.To,
           new Vector3(_animateScale1.transform.localScale.x, 0, 0), new EZAnimation.Interpolator(EZAnimation.sinusIn),
           0.2f * timeMultiplier, 0, null, null);

        AnimateScale.DoRT(_animateScale2, EZAnimation.ANIM_MODE.To,
           new Vector3(_animateScale2.transform.localScale.x, 0, 0), new EZAnimation.Interpolator(EZAnimation.sinusIn),
           0.2f * timeMultiplier, 0.1f * timeMultiplier, null, null);

        AnimateScale.DoRT(_stampObj, EZAnimation.ANIM_MODE.To,
           new Vector3(_stampObj.transform.localScale.x, 0, 0), new EZAnimation.Interpolator(EZAnimation.sinusIn),
           0.2f * timeMultiplier, 0.2f * timeMultiplier, null, null);

        AnimateScale.DoRT(_greyBG.gameObject, EZAnimation.ANIM_MODE.To,
           new Vector3(_greyBG.gameObject.transform.localScale.x, 0, 0), new EZAnimation.Interpolator(EZAnimation.sinusIn),
           0.1f * timeMultiplier, 0, null, null);        
                
        _waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = 0.4f;
        // The finish event fires immediately as the exit starts, not after the waits.
        EB.Sequence.Component.Activate(this.gameObject, "OnBlowManifoldFinished", typeof(SequenceEvent_GameEvent));
        
        while (Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
        {
            yield return new WaitForEndOfFrame();
        }

        _waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = 1f;
        while (Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    void SetTimeScaleOverride(float timeScale)
    {
        // Passing 0 removes the override; only durations read after this call change.
        _timeScaleOverride = timeScale;
    }

    void Update()
    {
        if ((Input.touchCount > 0 || Input.GetMouseButtonDown(0)))
        {                      
            // No skip while the pause screen is open, so pause-menu taps do not end the banner.
            if (_canSkip && ScreenManager.Instance.GetScreen("PauseUI") == null)
            {
                StopCoroutine("AnimateFeedbackLbl");
                StopCoroutine("DoStamp");
                StopCoroutine("DoGlowAnimation");                
                StopCoroutine("AnimateBoxes");
                // A held finger keeps touchCount above zero each frame; dropping the flag prevents
                // AnimateOut from starting again on every one of them.
                _canSkip = false;
                StartCoroutine("AnimateOut");
            }
        }
    }

    float TimeScale
    {
        // Example: with no override and Time.timeScale 0.4 this is 0.4; an override of 1.5 wins
        // over Time.timeScale.
        get { return _timeScaleOverride != 0f ? _timeScaleOverride : Time.timeScale; }
    }
}
