/*
 * Runs the short sequence shown after a race ends and before the results screen opens. Start reads
 * the race type and whether the player won. From these it picks which label shows, fail colouring,
 * win or lose audio and the results screen type, then starts AnimateFeedbackLbl. That coroutine
 * chains the letterbox slides, the stamp, the message scale-in, the flare glow and the box fade,
 * then AnimateOut, which calls OpenResultsUI. The real-time waits all read the shared
 * _waitStartTime and _waitTimeDuration fields. Input during the skippable window jumps straight to
 * AnimateOut.
 */
using System.Collections;

using EB.Sequence;
using UnityEngine;

public class PreResultsUI : MonoBehaviour
{
    /// <summary>
    /// AnimateLetterBox multiplies both letterbox values by TimeScale.
    /// </summary>
    public float _letterBoxSlideDuration = 2;
	public float _letterBoxSlideDelay;
    
    /// <summary>
    /// AnimateFeedbackLbl multiplies the two scale durations by TimeScale but passes the two delays
    /// unchanged.
    /// </summary>
    public float _animateScale1Delay = 2;
    public float _animateScale1Duration = 0.5f;
    public float _animateScale2Delay = 2.2f;
    public float _animateScale2Duration = 0.5f;
    /// <summary>
    /// DoStamp waits this long in real seconds, so Time.timeScale does not affect it.
    /// </summary>
    public float _stampDelay = 2;
	
	public float _flameDelay = 4;
	public float _flameDuration = 0.5f;
	
	/// <summary>
	/// DoGlowAnimation uses the delay twice: unscaled as a real-time wait, and multiplied by
	/// TimeScale as the start delay of the flare moves and fades.
	/// </summary>
	public float _glowTranslationDelay = 3;
	public float _glowTranslationDuration = 1;
	
	public GameObject _animateScale1;
	public GameObject _animateScale2;
	public GameObject _stampObj;
	
	public GameObject _outerFlare1;
	public GameObject _outerFlare2;

    public UILabel _dragDriftMessageLbl;
    public UILabel _targetTimelbl;
    public UILabel _WHlbl;
    public UISprite _greyBG;
    public UISprite _colorBG;
    public UISprite _stripeBG;
    public GameObject _discBG;
    public UISprite RColorBox0;
    public UISprite RColorBox1;
    public UISprite RGrayBox0;
    public UISprite LColorBox0;
    public UISprite LGrayBox0;
    public UISprite LGrayBox1;
    public UISlicedSprite _topBlur;
    public UISlicedSprite _bottomBlur;
    public UISlicedSprite _dropShadow;

    /// <summary>
    /// Boxes and OrigPos are parallel: OrigPos[i] is the layout position of Boxes[i]. Start fills
    /// OrigPos only when the player won, and only then does AnimateBoxes run and index it. Names
    /// starting with "L" count as left boxes; all others count as right.
    /// </summary>
    public GameObject[] Boxes;
    Vector3[] OrigPos;

    Vector3 _animateScale1OrigScale;
	Vector3 _animateScale2OrigScale;
    Vector3 _messageLblOrigScale;
    Vector3 _greyBGOrigScale;
	
    /// <summary>
    /// If the race type matches none of Start's branches, _resultsUIToOpen keeps its default value.
    /// </summary>
    RaceDB.RACE_TYPE _raceType;
    ResultsUI.ResultType _resultsUIToOpen;
    /// <summary>
    /// True only during the 7 second window in AnimateFeedbackLbl, and read by Update.
    /// </summary>
    bool _canSkip = false;

    public Color _failColor = Color.red;
	public AudioEvent _win;
	public AudioEvent _lose;
	public AudioEvent _winMusic;
	public AudioEvent _loseMusic;
	AudioEvent _toPlay;
	AudioEvent _toPlayMusic;
	AudioEmitter _audioEmitter;

    /// <summary>
    /// Zero means no override; TimeScale then falls back to Time.timeScale.
    /// </summary>
    private float _timeScaleOverride = 0;
    /// <summary>
    /// Set by OpenResultsUIImmediate so Update stops offering a skip after the results screen has
    /// been opened that way.
    /// </summary>
    bool _resultsUIFromSequence = false;

    void Awake()
    {
        // The stamp stays hidden until DoStamp enables it after _stampDelay.
        NGUITools.SetActive(_stampObj, false);
        _timeScaleOverride = 0;
	}
	
	// Use this for initialization
	void Start ()
    {
		_audioEmitter = GetComponent<AudioEmitter>();
        // SetupMessage has to run before AnimateFeedbackLbl starts, because that coroutine scales
        // the message objects back to the originals stored here.
        SetupMessage();
        _raceType = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType;
		// ToggleLabels branches on _raceType, so it must come after the assignment above.
		ToggleLabels();

		// Win audio is the default; each losing branch below replaces both clips.
		_toPlay = _win;
		_toPlayMusic = _winMusic;

            // A loss hides the six side boxes and skips the box animation, which leaves OrigPos
            // null.
            if (!RaceManager.Instance.HasPlayerWon())
            {
                LColorBox0.gameObject.SetActive(false);
                LGrayBox0.gameObject.SetActive(false);
                LGrayBox1.gameObject.SetActive(false);
                RColorBox0.gameObject.SetActive(false);
                RColorBox1.gameObject.SetActive(false);
                RGrayBox0.gameObject.SetActive(false);
            }
            else
            {
                OrigPos = new Vector3[Boxes.Length];
                int i = 0;
                foreach (GameObject box in Boxes)
                {
                    OrigPos[i] = box.transform.localPosition;

                    // Example: a box named "Lx" laid out at (120, 40, 0) starts at (-300, 40, 0),
                    // and a right box starts at (300, 40, 0). y and z are kept, so AnimateBoxes
                    // slides the box horizontally back to OrigPos.
                    if (box.name.StartsWith("L"))
                        box.transform.localPosition = new Vector3(-300, box.transform.localPosition.y, box.transform.localPosition.z);
                    else
                        box.transform.localPosition = new Vector3(300, box.transform.localPosition.y, box.transform.localPosition.z);

                    i++;
                }

                // Started by name so that Update's StopCoroutine with the same string can end it;
                // it otherwise loops forever.
                StartCoroutine("AnimateBoxes");
            }

		// Each race branch chooses the results type and label text. On a loss, every branch gives
		// the same background, stripe, blurs, shadow and active label _failColor and switches to
		// the lose audio.
		if(_raceType == RaceDB.RACE_TYPE.DRAG)
		{
            _resultsUIToOpen = ResultsUI.ResultType.DRAG;
            if (RaceManager.Instance.HasPlayerWon())
            {
                _dragDriftMessageLbl.text = "ID_UI_PRERESULT_WIN";
            }
            else
            {
                _dragDriftMessageLbl.text = "ID_UI_PRERESULT_LOSE";
                _colorBG.color = _failColor;
                _dragDriftMessageLbl.color = _failColor;
                _stripeBG.color = _failColor;
                _topBlur.color = _failColor;
                _bottomBlur.color = _failColor;
                _dropShadow.color = _failColor;

                _toPlay = _lose;
                _toPlayMusic = _loseMusic;
            }
		}
		else if(_raceType == RaceDB.RACE_TYPE.DRIFT || _raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
		{
            // DRIFT maps to ResultType.DRIFT; DRIFT_LAP maps to ResultType.DRIFT_LAP.
            _resultsUIToOpen = _raceType.Equals(RaceDB.RACE_TYPE.DRIFT) ? ResultsUI.ResultType.DRIFT : ResultsUI.ResultType.DRIFT_LAP;
            if (RaceManager.Instance.HasPlayerWon())
            {
                _dragDriftMessageLbl.text = "ID_UI_PRERESULT_WIN";
            }
            else
            {
                _dragDriftMessageLbl.text = "ID_UI_PRERESULT_LOSE";
                _colorBG.color = _failColor;
                _dragDriftMessageLbl.color = _failColor;
                _stripeBG.color = _failColor;
                _topBlur.color = _failColor;
                _bottomBlur.color = _failColor;
                _dropShadow.color = _failColor;

                _toPlay = _lose;
                _toPlayMusic = _loseMusic;
            }
        }
        else if (_raceType == RaceDB.RACE_TYPE.HEIST)
        {
            _resultsUIToOpen = ResultsUI.ResultType.HEIST;
            if (RaceManager.Instance.HasPlayerWon())
            {
                _dragDriftMessageLbl.text = "ID_UI_PRERESULT_HEIST_WIN";
            }
            else
            {
                _dragDriftMessageLbl.text = "ID_UI_PRERESULT_HEIST_LOSE";
                _colorBG.color = _failColor;
                _dragDriftMessageLbl.color = _failColor;
                _stripeBG.color = _failColor;
                _topBlur.color = _failColor;
                _bottomBlur.color = _failColor;
                _dropShadow.color = _failColor;

                _toPlay = _lose;
                _toPlayMusic = _loseMusic;
            }
        }
        else if (_raceType == RaceDB.RACE_TYPE.WAREHOUSE || _raceType == RaceDB.RACE_TYPE.LAP)
        {
            // Warehouse and lap races use _targetTimelbl and _WHlbl; ToggleLabels has already
            // hidden _dragDriftMessageLbl for them.
            if (_raceType == RaceDB.RACE_TYPE.WAREHOUSE) { _resultsUIToOpen = ResultsUI.ResultType.WAREHOUSE; }
            else { _resultsUIToOpen = ResultsUI.ResultType.LAP; }
            _targetTimelbl.text = "ID_UI_PRERESULT_WH_TT";
            if (RaceManager.Instance.HasPlayerWon())
            {
                _WHlbl.text = "ID_UI_PRERESULT_WH_WIN";
            }
            else
            {
                _WHlbl.text = "ID_UI_PRERESULT_WH_LOSE";
                _colorBG.color = _failColor;
                _WHlbl.color = _failColor;
                _stripeBG.color = _failColor;
                _topBlur.color = _failColor;
                _bottomBlur.color = _failColor;
                _dropShadow.color = _failColor;

                _toPlay = _lose;
                _toPlayMusic = _loseMusic;
            }
        }
        else if (_raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
        {
            // Speed trap adds a camera flash: the sprite is activated and given an AnimatedAlpha
            // from 1 to 0 over 0.0025 with no delay. AnimateFeedbackLbl then waits 0.05 s before
            // playing audio for this race type.
            GameObject cameraFlash = EB.Util.GetObjectExactMatch(gameObject, "camera_flash_sprite");
            cameraFlash.SetActive(true);
            AnimatedAlpha cameraFlashAA = cameraFlash.AddComponent<AnimatedAlpha>();
            cameraFlashAA._fromAlpha = 1;
            cameraFlashAA._toAlpha = 0;
            cameraFlashAA._duration = 0.0025f;
            cameraFlashAA._startDelay = 0f;
            cameraFlashAA.enabled = true;

            _resultsUIToOpen = ResultsUI.ResultType.SPEED_TRAP;
            _targetTimelbl.text = "ID_UI_PRERESULT_ST_TT";
            if (RaceManager.Instance.HasPlayerWon())
            {
                _WHlbl.text = "ID_UI_PRERESULT_WH_WIN";
            }
            else
            {
                _WHlbl.text = "ID_UI_PRERESULT_WH_LOSE";
                _colorBG.color = _failColor;
                _WHlbl.color = _failColor;
                _stripeBG.color = _failColor;
                _topBlur.color = _failColor;
                _bottomBlur.color = _failColor;
                _dropShadow.color = _failColor;

                _toPlay = _lose;
                _toPlayMusic = _loseMusic;
            }
        }

        // Started by string so Update can stop it by name during a skip.
        StartCoroutine("AnimateFeedbackLbl");
	}

    private void ToggleLabels()
    {
        // Target-time races show the target time and result labels. Every other type shows only
        // the drag/drift message label.
        if (_raceType == RaceDB.RACE_TYPE.WAREHOUSE || _raceType == RaceDB.RACE_TYPE.LAP || _raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
        {
            _dragDriftMessageLbl.gameObject.SetActive(false);

            _targetTimelbl.gameObject.SetActive(true);
            _WHlbl.gameObject.SetActive(true);
        }
        else
        {
            _dragDriftMessageLbl.gameObject.SetActive(true);
            _targetTimelbl.gameObject.SetActive(false);
            _WHlbl.gameObject.SetActive(false);
        }
    }
	
	private void AnimateLetterBox(GameObject letterBoxObj, Vector3 slideDirection)
	{
        Vector3 start = letterBoxObj.transform.localPosition;
		// Example: slideDirection is down, localScale.y is 100 and start is (0, 300, 0). Then end
		// = (0, 300, 0) + (0, -1, 0) * 100 * -1 = (0, 400, 0). The bar is shifted by its own
		// height against slideDirection.
		Vector3 end = start + (slideDirection * letterBoxObj.transform.localScale.y * -1);

        // In FromTo mode the first position is the origin, so the bar animates from the shifted
        // "end" back to its layout position, moving along slideDirection.
        AnimatePosition.DoRT(letterBoxObj,
        	EZAnimation.ANIM_MODE.FromTo,
        	end,
        	start,
        	new EZAnimation.Interpolator(EZAnimation.linear),
        	_letterBoxSlideDuration * TimeScale,
        	_letterBoxSlideDelay * TimeScale,
        	null, null);
    }

	private void SetupMessage()
	{
		// Store original scales
		_animateScale1OrigScale = _animateScale1.transform.localScale;
		// Both original scales are stored before being collapsed, because AnimateFeedbackLbl
		// scales back to them.
		_animateScale2OrigScale = _animateScale2.transform.localScale;

		// Hide initially
		_animateScale1.transform.localScale = new Vector3(_animateScale1.transform.localScale.x, 0, 1);
		// y becomes 0 and z becomes 1 while x is kept, so both objects are flat until
		// AnimateScale.DoRT restores them.
		_animateScale2.transform.localScale = new Vector3(_animateScale2.transform.localScale.x, 0, 1);
	}

    IEnumerator DoStamp()
    {
    	// Wait for some time until stamp moment
    	_waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = _stampDelay;
        // Polls real time each frame so that the wait ignores Time.timeScale.
        while(Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
            yield return new WaitForEndOfFrame();
    	
    	// Enable stamp visually
    	NGUITools.SetActive(_stampObj, true);
    	
    	// Without a StampAnimation the stamp simply appears, with no animation.
    	StampAnimation stampAnim = _stampObj.GetComponent<StampAnimation>();
        if (stampAnim != null)
        {
            stampAnim.Begin(TimeScale, false);
        }
    	
    	// Wait until the end of the stamp animation
        yield return new WaitForSeconds (TimeScale);

        // Both labels get a glow. GlowObject returns early only when the object is null.
        GlowObject(_dragDriftMessageLbl.gameObject);
        GlowObject(_WHlbl.gameObject);
    }

    /// <summary>
    /// Clones the object as a sibling with the same local transform, removes any copied UITweeners,
    /// then tweens the clone's scale from 1x to 1.5x and its alpha from 1 to 0 over 0.4 s. The
    /// alpha tween's finish callback destroys the clone.
    /// </summary>
    void GlowObject(GameObject obj)
    {
        if (obj == null) { return; }

        float glowDuration = 0.4f;
        float startScale = 1f;
        float endScale = 1.5f;
        float alphaStart = 1f;
        float alphaEnd = 0f;

        GameObject orig = obj;
        GameObject glow = Instantiate(orig) as GameObject;
        glow.name = orig.name + "GlowClone";

        glow.transform.parent = orig.transform.parent;
        glow.transform.localPosition = orig.transform.localPosition;
        glow.transform.localScale = orig.transform.localScale;
        glow.transform.localRotation = orig.transform.localRotation;

        UITweener[] oldTweens = glow.GetComponents<UITweener>();
        // The copied tweens are stripped so they cannot drive the clone alongside the new scale
        // and alpha tweens.
        foreach (UITweener oldTween in oldTweens) { Destroy(oldTween); }

        TweenScale ts = glow.AddComponent<TweenScale>();
        ts.from = glow.transform.localScale * startScale;
        ts.to = glow.transform.localScale * endScale;
        ts.duration = glowDuration;
        ts.enabled = true;
        TweenAlpha taG = glow.AddComponent<TweenAlpha>();
        taG.from = alphaStart;
        taG.to = alphaEnd;
        taG.duration = glowDuration;
        taG.enabled = true;
        taG.onFinished = delegate (UITweener tween)
        {
            Destroy(tween.gameObject);
        };
    }

    IEnumerator DoGlowAnimation() 
    {
		EB.Debug.Log("DoGlowAnimation");
		// The material's current _Color is the fade target, and the start colour is the same RGB
		// with alpha 0. Both flares are set transparent before the win check, so on a loss they
		// stay hidden.
		Color colEnd = _outerFlare1.renderer.material.GetColor("_Color");
		Color colStart = new Color(colEnd.r, colEnd.g, colEnd.b, 0);
		
		EB.Debug.Log("Setting glow colors to "+colStart.ToString());
		_outerFlare1.renderer.material.SetColor("_Color", colStart);
		_outerFlare2.renderer.material.SetColor("_Color", colStart);

        if (RaceManager.Instance.HasPlayerWon())
        {
            // Wait for some time
            _waitStartTime = Time.realtimeSinceStartup;
            _waitTimeDuration = _glowTranslationDelay;
            // Real-time wait of _glowTranslationDelay seconds before the flares move.
            while (Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
            
                yield return new WaitForEndOfFrame();
			
			// Start animation
			AnimatePosition.DoRT(_outerFlare1,
	            EZAnimation.ANIM_MODE.By,
	            Vector3.left * 1500,
	            new EZAnimation.Interpolator(EZAnimation.linear),
	            _glowTranslationDuration * TimeScale,
				_glowTranslationDelay*TimeScale - 0.75f,
	            null, null);
			// With the defaults (delay 3, duration 1, TimeScale 1), each flare moves 1500 units
			// outward in opposite directions over 1 s, with a 2.25 s start delay.
			AnimatePosition.DoRT(_outerFlare2,
	            EZAnimation.ANIM_MODE.By,
	            Vector3.right * 1500,
	            new EZAnimation.Interpolator(EZAnimation.linear),
	            _glowTranslationDuration * TimeScale,
				_glowTranslationDelay*TimeScale - 0.75f,
	            null, null);
			
			// Worked defaults: halfDuration = 0.5. The fade-in then lasts 0.5 - 0.5 = 0 s after a
			// 2.5 s delay, and the later fade-out lasts 0.5 - 0.3 = 0.2 s.
			float halfDuration = _glowTranslationDuration*TimeScale/2f;
			
			FadeRenderer.Do(_outerFlare1, colStart, colEnd, halfDuration - 0.5f, _glowTranslationDelay*TimeScale - 0.5f, true);
			FadeRenderer.Do(_outerFlare2, colStart, colEnd, halfDuration - 0.5f, _glowTranslationDelay*TimeScale - 0.5f, true);
			
			// Wait for some time
			_waitStartTime = Time.realtimeSinceStartup;
			_waitTimeDuration = _glowTranslationDuration;
			while (Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
				yield return new WaitForEndOfFrame();
			
			// After waiting _glowTranslationDuration real seconds, the flares fade back to alpha 0
			// with no delay.
			FadeRenderer.Do(_outerFlare1, colEnd, colStart, halfDuration - 0.3f, 0, true);
			FadeRenderer.Do(_outerFlare2, colEnd, colStart, halfDuration - 0.3f, 0, true);
		}
    }

    IEnumerator AnimateFeedbackLbl()
    {
        EB.Debug.Log("TIME TO AnimateFeedbackLbl UI: " + Time.time);
        // Gives the speed-trap camera flash time to play before the result audio starts.
        if (_raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
        {
            yield return new WaitForSeconds(0.05f);
        }
		_audioEmitter.Play(_toPlay);
		_audioEmitter.Play(_toPlayMusic);
		
		// TimeScale is read once here, so changing the override afterwards does not alter this
		// run's durations.
		float timeMultiplier = TimeScale;
		
		// Animate letter boxes
		GameObject letterBox = EB.Util.GetObjectExactMatch(gameObject, "letterbox_up");
		
		AnimateLetterBox(letterBox, Vector3.down);
		
		letterBox = EB.Util.GetObjectExactMatch(gameObject, "letterbox_down");

		AnimateLetterBox(letterBox, Vector3.up);
		
		// A flip-car failure adds a 3 second pause after the letterboxes start sliding.
		if(RaceManager.Instance.FlipCarFail) // wait a little longer
        {
            float timer = 0f;
            float lastRealTime = Time.realtimeSinceStartup;
            while (timer < 3f)
            {
                if (Time.timeScale != 0f)
                {
                    // Divides out the time scale to count unscaled seconds, so the 3 second
                    // flip-fail pause lasts about as long at any game speed. At timeScale 0
                    // the real time elapsed since the previous frame is counted instead.
                    timer += Time.deltaTime / Time.timeScale;
                }
                else
                {
                    timer += Time.realtimeSinceStartup - lastRealTime;
                }
                // Updated in both branches, so the zero-timescale branch counts only the gap since
                // the previous frame.
                lastRealTime = Time.realtimeSinceStartup;
                yield return new WaitForEndOfFrame();
            }
		}
		
        // Prepare stamp
        StartCoroutine("DoStamp");
        
		// Start feedback message animation
		AnimateScale.DoRT(_animateScale1,
            EZAnimation.ANIM_MODE.To,
            _animateScale1OrigScale,
            new EZAnimation.Interpolator(EZAnimation.sinusIn),
            _animateScale1Duration * timeMultiplier,
            _animateScale1Delay,
            null, null);
        // With the defaults the second object starts 0.2 s after the first, so they reveal in
        // sequence.
        AnimateScale.DoRT(_animateScale2,
            EZAnimation.ANIM_MODE.To,
            _animateScale2OrigScale,
            new EZAnimation.Interpolator(EZAnimation.sinusIn),
            _animateScale2Duration * timeMultiplier,
            _animateScale2Delay,
            null, null);
	
        // The glow runs at the same time as this coroutine rather than being waited on.
        StartCoroutine("DoGlowAnimation");
			
        // Wait until animation of message has finished
        _waitStartTime = Time.realtimeSinceStartup;
        // Two real seconds pass before skipping is allowed.
        _waitTimeDuration = 2f;
        
        while(Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
        
            yield return new WaitForEndOfFrame();
        
        _canSkip = true;
        // These shared fields must be set before AnimateBoxesOut starts, because it reads this 7
        // second window. DoStamp, DoGlowAnimation and AnimateOut also assign them, and each
        // assignment moves the window every waiting loop reads.
        _waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = 7f;
        StartCoroutine("AnimateBoxesOut");
        // Wait for some time
        while(Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
            yield return new WaitForEndOfFrame();
        
        // The skip window closes before AnimateOut so that Update cannot start AnimateOut a second
        // time.
        _canSkip = false;

		StartCoroutine("AnimateOut");
    }
	
	/// <summary>
	/// Slides each box from its ±300 start to OrigPos over 0.5 s, each after a random delay of 2 to
	/// 2.75 s. It then waits 3.15 scaled seconds and drifts the boxes every frame without end,
	/// until Update's skip or StopAllCoroutines stops it.
	/// </summary>
	IEnumerator AnimateBoxes()
	{
		// wait 1 frame so no null
		yield return new WaitForEndOfFrame();

        int i = 0;
        foreach (GameObject box in Boxes)
        {
            AnimatePosition.Do(box,
            EZAnimation.ANIM_MODE.FromTo,
            OrigPos[i],
            new EZAnimation.Interpolator(EZAnimation.sinusIn),
            0.5f,
            UnityEngine.Random.Range(2f, 2.75f),
            null, null);

            i++;
        }
        yield return new WaitForSeconds(3.15f);

        // Each step grows by a quarter for every consecutive box on the same side and resets to
        // ±0.1 when a box of the other side is met; the values carry across frames. Example order
        // L, L, R: the first frame moves them -0.1, -0.125 and +0.1. The next frame's first L box
        // resets R to 0.1 and keeps that same pattern.
        float LmovementDifference = -0.1f;
        float LOrigDifference = LmovementDifference;
        float RmovementDifference = 0.1f;
        float ROrigDifference = RmovementDifference;
        while (true)
        {
            foreach (GameObject box in Boxes)
            {
                if (box.name.StartsWith("L"))
                {
                    RmovementDifference = ROrigDifference;
                    box.transform.localPosition += new Vector3(LmovementDifference, 0, 0);
                    LmovementDifference += LmovementDifference / 4f;
                }
                else
                {
                    LmovementDifference = LOrigDifference;
                    box.transform.localPosition += new Vector3(RmovementDifference, 0, 0);
                    RmovementDifference += RmovementDifference / 4f;
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Waits until 0.5 s before the end of the shared wait window. Then each box gets an
    /// AnimatedAlpha from the current alpha of the UISlicedSprite found in it to 0, over 0.5 s.
    /// </summary>
    IEnumerator AnimateBoxesOut()
    {
        while (Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration - 0.5f)
            yield return new WaitForEndOfFrame();

        foreach (GameObject box in Boxes)
        {
            UISlicedSprite sp = EB.Util.FindComponent<UISlicedSprite>(box);
            float alpha = sp.color.a; // starting alpha

            AnimatedAlpha aa = box.AddComponent<AnimatedAlpha>();
            aa._fromAlpha = alpha;
            aa._toAlpha = 0f;
            aa._duration = 0.5f;
            aa._startDelay = 0f;
            aa.enabled = true;
        }
    }
	
	/// <summary>
	/// Collapses the y scale of both message objects, the stamp and the grey background. They use
	/// staggered scaled delays of 0, 0.1, 0.2 and 0, with durations of 0.2 s (0.1 s for the
	/// background). It then waits 0.4 + 1 real seconds and opens the results screen.
	/// </summary>
	IEnumerator AnimateOut()
	{
		float timeMultiplier = TimeScale;
		
		// Animate in resul elements out
		AnimateScale.DoRT(_animateScale1,
            EZAnimation.ANIM_MODE.To,
            new Vector3(_animateScale1.transform.localScale.x, 0f, 0),
            new EZAnimation.Interpolator(EZAnimation.sinusIn),
            0.2f * timeMultiplier,
            0,
            null, null);
        AnimateScale.DoRT(_animateScale2,
            EZAnimation.ANIM_MODE.To,
            new Vector3(_animateScale2.transform.localScale.x, 0f, 0),
            new EZAnimation.Interpolator(EZAnimation.sinusIn),
            0.2f * timeMultiplier,
            0.1f * timeMultiplier,
            null, null);
        AnimateScale.DoRT(_stampObj,
            EZAnimation.ANIM_MODE.To,
            new Vector3(_stampObj.transform.localScale.x, 0f, 0),
            new EZAnimation.Interpolator(EZAnimation.sinusIn),
            0.2f * timeMultiplier,
            0.2f * timeMultiplier,
            null, null);
        AnimateScale.DoRT(_greyBG.gameObject,
            EZAnimation.ANIM_MODE.To,
            new Vector3(_greyBG.gameObject.transform.localScale.x, 0f, 0),
            new EZAnimation.Interpolator(EZAnimation.sinusIn),
            0.1f * timeMultiplier,
            0,
            null, null);
        
        // Wait until that animation is finished
        _waitStartTime = Time.realtimeSinceStartup;
        // After a skip, this reassignment also moves AnimateBoxesOut's window: 0.4 - 0.5 is
        // already past, so any pending box fade starts on its next frame.
        _waitTimeDuration = 0.4f;
        while(Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
            yield return new WaitForEndOfFrame();
        

        // Wait a second
        _waitStartTime = Time.realtimeSinceStartup;
        _waitTimeDuration = 1;
        while (Time.realtimeSinceStartup < _waitStartTime + _waitTimeDuration)
            yield return new WaitForEndOfFrame();

        // Open next UI
        EB.Debug.Log("TIME TO BRING IN RESULTS UI: " + Time.time);
        OpenResultsUI();
	}
	
	void OpenResultsUI()
	{
        // Opens the screen by name, hands it the race-specific result type, then fires the
        // OnOpenResultsUI sequence event on this object.
        GameObject go = ScreenManager.Instance.OpenScreen("ResultsUI", false);
        go.GetComponent<ResultsUI>().SetParameters(_resultsUIToOpen);

        EB.Sequence.Component.Activate(gameObject, "OnOpenResultsUI", typeof(SequenceEvent_GameEvent));
	}

    void OpenResultsUIImmediate()
    {
        // This guard keeps a second call from opening the results screen twice. StopAllCoroutines
        // also ends the endless AnimateBoxes loop and the pending AnimateOut.
        if ((!ScreenManager.Instance.IsScreenOpen("ResultsUI")))
        {
            StopAllCoroutines();
            _resultsUIFromSequence = true;
            OpenResultsUI();
        }
    }

    void SetTimeScaleOverride(float timeScale)
    {
        // Any nonzero value replaces Time.timeScale in every duration and delay read through
        // TimeScale afterwards; zero restores the normal scale.
        _timeScaleOverride = timeScale;
    }

    void Update()
    {
        // touchCount counts touches held on any frame, while the mouse counts only on the frame
        // the button goes down.
        if (Input.touchCount > 0 || Input.GetMouseButtonDown(0) || FastGamepad.ActivateButtonPressed())
        {
            // Skip animation
            if (_canSkip && !_resultsUIFromSequence && ScreenManager.Instance.GetScreen("PauseUI") == null)
            {
                // Stopped by name, which only ends coroutines started with a string.
                // AnimateBoxesOut keeps running and fades the boxes once AnimateOut resets the
                // shared window.
                StopCoroutine("AnimateFeedbackLbl");
                StopCoroutine("DoStamp");
                StopCoroutine("DoGlowAnimation");
				StopCoroutine("AnimateBoxes");
                _canSkip = false;
                StartCoroutine("AnimateOut");
            }
        }
    }

    /// <summary>
    /// Shared by every real-time wait loop in this class; see the note on AnimateFeedbackLbl's 7
    /// second window.
    /// </summary>
    private float _waitStartTime;
    private float _waitTimeDuration;
    private float TimeScale
    {
        // Example: an override of 0.5 yields 0.5 whatever Time.timeScale is; an override of 0
        // yields Time.timeScale.
        get { return _timeScaleOverride != 0.0f ? _timeScaleOverride : Time.timeScale; }
    }
}
