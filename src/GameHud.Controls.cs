/*
 * Animates the race HUD's lap-complete and mode-change banners and forwards button presses to the
 * HUD manager (_callBackHudManager). It also updates lap, heist-gate and timer displays and hides
 * the driving controls when a race ends. Most input handlers return early when the manager is null
 * or when their enable flag is off or _resuming is set. Both banner methods first close any
 * running feedback label, then queue timed EZAnimation tweens and start the BlinkDriftModeText
 * coroutine by name. LoadTextures records each path it requests in _texturesToPreLoad, and
 * OnDestroy walks the same list to release them.
 */
using System.Collections;
using System.Collections.Generic;
using EB;
using UnityEngine;
using Time = UnityEngine.Time;

public partial class GameHud : MonoBehaviour
{
    /// <summary>
    /// A queued feedback popup: its text, tint, how long it shows, whether it stays on screen, a
    /// bonus amount and the audio event to play with it.
    /// </summary>
    private struct FeedbackMessage
    {
        public string massage;
        public Color color;
        public float displayTime;
        public bool stayOn;
        public int bonusAmount;
        public AudioEvent audioEvent;

        /// <summary>
        /// The isDrift argument is stored as stayOn, so callers set the stay-on behaviour through
        /// that parameter.
        /// </summary>
        public FeedbackMessage(string messageContent, Color messageColor, float totalDisplayTime, int bonusAmt, bool isDrift, AudioEvent audioEvent)
        {
            this.massage = messageContent;
            this.color = messageColor;
            this.displayTime = totalDisplayTime;
            this.bonusAmount = bonusAmt;
            this.stayOn = isDrift;
            this.audioEvent = audioEvent;
        }
    }

    public enum Swipe
    {
        Null,
        Left,
        Right
    }

    /// <summary>
    /// Every tween is queued in this call, with its own delay, so the whole sequence runs without
    /// further calls. The bars open from zero height, both texts slide in from ±1800 to ±60 over
    /// 0.2s after 0.5s, drift across for 0.9s from 0.7s, leave toward ±1800 at 1.61s, and the bars
    /// collapse again at 1.7s and 1.9s.
    /// </summary>
    private void AnimateLapCompleteLbl()
    {
        // Closes an active feedback label first so it does not overlap the banner.
        if (_animatingFeedback)
        {
            CloseFeedbackLbl();
        }
        // The banner's parent may be inactive after an earlier run, and tweens on inactive objects
        // would not be visible.
        if (!_lapComplete_Color.transform.parent.gameObject.activeSelf)
        {
            _lapComplete_Color.transform.parent.gameObject.SetActive(true);
        }
        // Multiplying the rest scale by (1,0,1) collapses the bar to zero height while keeping its
        // width, which gives the open-from-a-line effect.
        _lapComplete_Color.transform.localScale = Vector3.Scale(new Vector3(1f, 0f, 1f), this._lapComplete_Color_OrigScale);
        _lapComplete_Grey.transform.localScale = Vector3.Scale(new Vector3(1f, 0f, 1f), this._lapComplete_Grey_OrigScale);
        // Starting the two texts on opposite sides (-1800 and +1800) makes them enter from
        // opposite edges.
        _lapComplete_Text.transform.localPosition = new Vector3(-1800f, _lapComplete_Text.transform.localPosition.y, _lapComplete_Text.transform.localPosition.z);
        _lapComplete_Text2.transform.localPosition = new Vector3(1800f, _lapComplete_Text2.transform.localPosition.y, _lapComplete_Text2.transform.localPosition.z);
        // In these DoRT calls the last two numbers are duration then delay, so the grey bar opens
        // over 0.1s right away and the coloured bar follows over 0.2s after 0.1s.
        AnimateScale.DoRT(_lapComplete_Color.gameObject, EZAnimation.ANIM_MODE.To, this._lapComplete_Color_OrigScale, new EZAnimation.Interpolator(EZAnimation.backOut), 0.2f, 0.1f);
        AnimateScale.DoRT(_lapComplete_Grey.gameObject, EZAnimation.ANIM_MODE.To, this._lapComplete_Grey_OrigScale, new EZAnimation.Interpolator(EZAnimation.backOut), 0.1f, 0f);
        AnimatePosition.DoRT(_lapComplete_Text.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(-60f, _lapComplete_Text.transform.localPosition.y, _lapComplete_Text.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.2f, 0.5f);
        AnimatePosition.DoRT(_lapComplete_Text2.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(60f, _lapComplete_Text2.transform.localPosition.y, _lapComplete_Text2.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.2f, 0.5f);
        base.StartCoroutine("BlinkDriftModeText");
        // The drift starts at 0.7s, which is 0.5s delay plus 0.2s slide-in, so the texts begin
        // moving right where the entry tween ends.
        AnimatePosition.DoRT(_lapComplete_Text.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(-60f, _lapComplete_Text.transform.localPosition.y, _lapComplete_Text.transform.localPosition.z), new Vector3(60f, _lapComplete_Text.transform.localPosition.y, _lapComplete_Text.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.linear), 0.9f, 0.7f);
        AnimatePosition.DoRT(_lapComplete_Text2.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(60f, _lapComplete_Text2.transform.localPosition.y, _lapComplete_Text2.transform.localPosition.z), new Vector3(-60f, _lapComplete_Text2.transform.localPosition.y, _lapComplete_Text2.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.linear), 0.9f, 0.7f);
        // The 1.61s delay is just after the drift ends (0.7 + 0.9 = 1.6s), and the texts keep
        // their drift direction as they leave the screen.
        AnimatePosition.DoRT(_lapComplete_Text.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(60f, _lapComplete_Text.transform.localPosition.y, _lapComplete_Text.transform.localPosition.z), new Vector3(1800f, _lapComplete_Text.transform.localPosition.y, _lapComplete_Text.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.linear), 0.3f, 1.61f);
        AnimatePosition.DoRT(_lapComplete_Text2.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(-60f, _lapComplete_Text2.transform.localPosition.y, _lapComplete_Text2.transform.localPosition.z), new Vector3(-1800f, _lapComplete_Text2.transform.localPosition.y, _lapComplete_Text2.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.linear), 0.3f, 1.61f);
        AnimateScale.DoRT(_lapComplete_Color.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, this._modeChange_Color_OrigScale, Vector3.Scale(this._modeChange_Color_OrigScale, new Vector3(1f, 0f, 1f)), new EZAnimation.Interpolator(EZAnimation.backIn), 0.4f, 1.7f);
        AnimateScale.DoRT(_lapComplete_Grey.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, this._modeChange_Grey_OrigScale, Vector3.Scale(this._modeChange_Grey_OrigScale, new Vector3(1f, 0f, 1f)), new EZAnimation.Interpolator(EZAnimation.backIn), 0.4f, 1.9f);
    }

    /// <summary>
    /// Runs the same kind of timeline as the lap banner, but with two stripes and one text label.
    /// The text slides in over 0.2s after 0.3s and leaves at 1.7s. The stripes reach ±200 by 0.7s,
    /// drift for 1.3s and leave at 2.0s (0.7 + 1.3).
    /// </summary>
    private void AnimateModeChangeLbl()
    {
        if (_animatingFeedback)
        {
            CloseFeedbackLbl();
        }
        _modeChange_Color.transform.localScale = Vector3.Scale(new Vector3(1f, 0f, 1f), this._modeChange_Color_OrigScale);
        _modeChange_Grey.transform.localScale = Vector3.Scale(new Vector3(1f, 0f, 1f), this._modeChange_Grey_OrigScale);
        _modeChange_Stripe1.transform.localPosition = new Vector3(-1800f, _modeChange_Stripe1.transform.localPosition.y, _modeChange_Stripe1.transform.localPosition.z);
        _modeChange_Stripe2.transform.localPosition = new Vector3(1800f, _modeChange_Stripe2.transform.localPosition.y, _modeChange_Stripe2.transform.localPosition.z);
        _modeChange_Text.transform.localPosition = new Vector3(-1800f, _modeChange_Text.transform.localPosition.y, _modeChange_Text.transform.localPosition.z);
        // The label text is reset on each call, so a caller that changes the text must do so after
        // this method.
        _modeChange_Text.text = "ID_UI_HUD_START_DRIFT_MODE";
        AnimateScale.DoRT(_modeChange_Color.gameObject, EZAnimation.ANIM_MODE.To, this._modeChange_Color_OrigScale, new EZAnimation.Interpolator(EZAnimation.backOut), 0.2f, 0.1f);
        AnimateScale.DoRT(_modeChange_Grey.gameObject, EZAnimation.ANIM_MODE.To, this._modeChange_Grey_OrigScale, new EZAnimation.Interpolator(EZAnimation.backOut), 0.1f, 0f);
        AnimatePosition.DoRT(_modeChange_Text.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0f, _modeChange_Text.transform.localPosition.y, _modeChange_Text.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quadraticOut), 0.2f, 0.3f);
        AnimatePosition.DoRT(_modeChange_Stripe1.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(-200f, _modeChange_Stripe1.transform.localPosition.y, _modeChange_Stripe1.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.2f, 0.5f);
        AnimatePosition.DoRT(_modeChange_Stripe2.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(200f, _modeChange_Stripe2.transform.localPosition.y, _modeChange_Stripe2.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.2f, 0.5f);
        // Started by name, so it can be stopped by name as well. It runs next to the tweens and
        // changes only the text colour, not its position.
        base.StartCoroutine("BlinkDriftModeText");
        AnimatePosition.DoRT(_modeChange_Stripe1.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(-200f, _modeChange_Stripe1.transform.localPosition.y, _modeChange_Stripe1.transform.localPosition.z), new Vector3(200f, _modeChange_Stripe1.transform.localPosition.y, _modeChange_Stripe1.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.linear), 1.3f, 0.7f);
        AnimatePosition.DoRT(_modeChange_Stripe2.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(200f, _modeChange_Stripe2.transform.localPosition.y, _modeChange_Stripe2.transform.localPosition.z), new Vector3(-200f, _modeChange_Stripe2.transform.localPosition.y, _modeChange_Stripe2.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.linear), 1.3f, 0.7f);
        AnimatePosition.DoRT(_modeChange_Stripe1.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(200f, _modeChange_Stripe1.transform.localPosition.y, _modeChange_Stripe1.transform.localPosition.z), new Vector3(1800f, _modeChange_Stripe1.transform.localPosition.y, _modeChange_Stripe1.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.3f, 2f);
        AnimatePosition.DoRT(_modeChange_Stripe2.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(-200f, _modeChange_Stripe2.transform.localPosition.y, _modeChange_Stripe2.transform.localPosition.z), new Vector3(-1800f, _modeChange_Stripe2.transform.localPosition.y, _modeChange_Stripe2.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quarticOut), 0.3f, 2f);
        AnimatePosition.DoRT(_modeChange_Text.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, new Vector3(0f, _modeChange_Text.transform.localPosition.y, _modeChange_Text.transform.localPosition.z), new Vector3(1800f, _modeChange_Text.transform.localPosition.y, _modeChange_Text.transform.localPosition.z), new EZAnimation.Interpolator(EZAnimation.quarticIn), 0.2f, 1.7f);
        AnimateScale.DoRT(_modeChange_Color.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, this._modeChange_Color_OrigScale, Vector3.Scale(this._modeChange_Color_OrigScale, new Vector3(1f, 0f, 1f)), new EZAnimation.Interpolator(EZAnimation.backIn), 0.4f, 1.7f);
        AnimateScale.DoRT(_modeChange_Grey.gameObject, EZAnimation.ANIM_MODE.ToAndFrom, this._modeChange_Grey_OrigScale, Vector3.Scale(this._modeChange_Grey_OrigScale, new Vector3(1f, 0f, 1f)), new EZAnimation.Interpolator(EZAnimation.backIn), 0.4f, 1.9f);
    }

    /// <summary>
    /// Swaps the mode-change label's colour between white and a fixed tint, ten times in total
    /// (numBlinks), each swap eased with a Lerp.
    /// </summary>
    private IEnumerator BlinkDriftModeText()
    {
        // Exits at once when there is no label to tint.
        if (_modeChange_Text == null)
        {
            yield break;
        }
        float timer = 0f;
        bool fadeIn = false;
        Color lastColor = _modeChange_Text.color;
        int blink = 0;
        int numBlinks = 10;
        bool initialDelayComplete = false;
        while (blink < numBlinks)
        {
            // A zero time scale (game paused) would make the division below divide by zero, so
            // while paused the coroutine only waits a frame and counts nothing.
            if (Time.timeScale > 0f)
            {
                // Dividing the scaled frame time by timeScale gives real elapsed seconds, so the
                // blink speed does not change in slow motion. For example, 0.008s at timeScale 0.5
                // counts as 0.016s.
                timer += Time.deltaTime / Time.timeScale;
                if (timer < 0.5f && !initialDelayComplete)
                {
                    yield return new WaitForEndOfFrame();
                }
                else if (!initialDelayComplete)
                {
                    initialDelayComplete = true;
                }
                // fadeIn starts false, so the first target is white and later targets alternate
                // between the tint and white.
                Color targetColor = fadeIn ? new Color(0.23137255f, 0.23529412f, 0.23529412f, 1f) : Color.white;
                // The label is checked again on every step because it can be destroyed while the
                // coroutine is suspended.
                if (_modeChange_Text != null)
                {
                    // The Lerp factor goes from 0 to 1 over 0.1s and is clamped past that. At
                    // timer 0.05 the colour is halfway to the target.
                    _modeChange_Text.color = Color.Lerp(lastColor, targetColor, timer / 0.1f);
                }
                // When a swap completes, the target colour becomes the next Lerp start point, the
                // timer resets and the blink count goes up. The loop ends after the tenth swap.
                if (timer > 0.1f)
                {
                    if (_modeChange_Text != null)
                    {
                        _modeChange_Text.color = targetColor;
                    }
                    lastColor = targetColor;
                    fadeIn = !fadeIn;
                    timer = 0f;
                    blink++;
                }
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Hides the drag/drift top bar, the tachometer and both NOS buttons, then waits 0.15s. Nothing
    /// runs after the wait.
    /// </summary>
    private IEnumerator AnimateClearHUD()
    {
        NGUITools.SetActive(_topBar_DragDrift, state: false);
        NGUITools.SetActive(_tachometer, state: false);
        NGUITools.SetActive(_nosButton, state: false);
        NGUITools.SetActive(_doubleNosButton, state: false);
        yield return new WaitForSeconds(0.15f);
    }

    public void OnBrakeTouched()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.OnBrakeTouched();
    }

    public void OnResetPosition()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.ResetCarPosition();
    }

    /// <summary>
    /// A fixed 0.5 engages the e-brake and 0 releases it. These two handlers are a press/release
    /// pair.
    /// </summary>
    public void OnDebugEbrake()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.EBrake(0.5f);
    }

    public void OnDebugStopEbrake()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.EBrake(0f);
    }

    public void OnEBrakeAndStop()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.EBrakeAndStop();
    }

    /// <summary>
    /// Guard order matters: the enable flag and _resuming are checked first, then the manager, then
    /// the car and its torque data, because the gear-limit test below reads all three.
    /// </summary>
    public void OnShiftUpTouched()
    {
        if (!_shiftingEnabled || _resuming)
        {
            return;
        }
        if (_callBackHudManager == null)
        {
            return;
        }
        if (_callBackHudManager._localPlayerCar == null)
        {
            return;
        }
        if (_callBackHudManager._localPlayerCar.CarTorque == null)
        {
            return;
        }
        // The arrow is set fully opaque and then fades to transparent over 0.2s, so every accepted
        // tap flashes it, even in top gear.
        _shiftUpArrowFull.color = new Color(1f, 1f, 1f, 1f);
        TweenColor.Begin(_shiftUpArrowFull.gameObject, 0.2f, new Color(1f, 1f, 1f, 0f));
        // The last index of _perfectShiftRPM is treated as top gear. With 6 entries, only gears
        // 0–4 may shift up, so in gear 5 there is no camera effect, no feedback and no shift.
        if (_callBackHudManager._localPlayerCar.Gear < _callBackHudManager._localPlayerCar.CarTorque._perfectShiftRPM.Length - 1)
        {
            // The camera is looked up by name on every shift. A missing container or controller
            // just skips the shake effect.
            GameObject gameObject = GameObject.Find("CameraContainer");
            if (gameObject != null)
            {
                DragCameraController componentInChildren = gameObject.GetComponentInChildren<DragCameraController>();
                if (componentInChildren != null)
                {
                    componentInChildren.ShiftEffect();
                }
            }
            ToggleShiftFeedback(0);
            _callBackHudManager.OnShiftUpTouched();
        }
        // The sequence event fires on every accepted tap, including at top gear where no shift
        // happened.
        EB.Sequence.Component.Activate(base.gameObject, "OnShiftUpTouched", typeof(SequenceEvent_GameEvent));
    }

    public void OnEBrakeTouched()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
    }

    /// <summary>
    /// Unlike shift-up, there is no car or gear check here, so lower-limit handling is left to the
    /// manager's OnShiftDownTouched.
    /// </summary>
    public void OnShiftDownTouched()
    {
        if (!_shiftingEnabled || _resuming)
        {
            return;
        }
        if (_callBackHudManager == null)
        {
            return;
        }
        _shiftDownArrowFull.color = new Color(1f, 1f, 1f, 1f);
        TweenColor.Begin(_shiftDownArrowFull.gameObject, 0.2f, new Color(1f, 1f, 1f, 0f));
        _callBackHudManager.OnShiftDownTouched();
    }

    public void OnNOSButtonPressed()
    {
        if (!_nosEnabled || _resuming)
        {
            return;
        }
        if (_callBackHudManager == null)
        {
            return;
        }
        // Asks the manager about super NOS only after the press has been passed on, and shows the
        // super flames only when it reports super NOS is available.
        _callBackHudManager.OnNOSButtonPressed();
        if (_callBackHudManager.CanUseSuperNOS())
        {
            _nosButton.GetComponent<NOSButton>().ShowSuperFlames();
        }
    }

    /// <summary>
    /// Works like OnNOSButtonPressed for the second NOS button, but each rejected case is logged as
    /// an error.
    /// </summary>
    public void OnDoubleNOSButtonPressed()
    {
        if (!_doubleNosEnabled || _resuming)
        {
            EB.Debug.LogError("doublenos not enabled");
            return;
        }
        if (_callBackHudManager == null)
        {
            EB.Debug.LogError("hudmanager is null");
            return;
        }
        _callBackHudManager.OnDoubleNOSButtonPressed();
        if (_callBackHudManager.CanUseSuperNOS())
        {
            _doubleNosButton.GetComponent<NOSButton>().ShowSuperFlames();
        }
    }

    /// <summary>
    /// The manager's return value decides whether the launch was accepted. If it returns false, the
    /// button stays enabled and nothing else changes.
    /// </summary>
    public void OnLaunchButtonPressed()
    {
        if (_callBackHudManager == null || !_launchBtnEnabled)
        {
            return;
        }
        if (_callBackHudManager.OnLaunchButtonPressed())
        {
            EB.Sequence.Component.Activate(base.gameObject, "OnLaunchButtonPressed", typeof(SequenceEvent_GameEvent));
            if (_launchBtn != null)
            {
                // The collider is turned off as well as calling ToggleEnableLaunchBtn, so the
                // button cannot take a second press. The off-stage background and glow objects are
                // activated before ShowButton is called on them.
                _launchBtn.collider.enabled = false;
                ToggleEnableLaunchBtn(false);
                offStageLaunchButtonBG.SetActive(value: true);
                offStageLaunchButtonGlow.SetActive(value: true);
                ShowButton(offStageLaunchButtonBG, false, true);
                ShowButton(offStageLaunchButtonGlow, false, true);
            }
            // Gear buttons are enabled after launch unless the shift or NOS tutorial is running.
            if (TutorialManager.Instance.CurrentTutorialId != TutorialManager.TUTORIAL_ID.SHIFT && TutorialManager.Instance.CurrentTutorialId != TutorialManager.TUTORIAL_ID.NOS)
            {
                ToggleEnableGear(true);
            }
        }
    }

    /// <summary>
    /// CurrentLap counts from zero, so the label shows it plus one. With CurrentLap 1 and _numLaps
    /// 3 it reads "2 / 3". Once CurrentLap reaches _numLaps, nothing is updated. It reads the
    /// manager without a null check, so the manager must be set before this is called.
    /// </summary>
    public void SetLapInfo()
    {
        if (_callBackHudManager._localPlayerController.CurrentLap < _numLaps)
        {
            _lapLabel.text = EB.Localizer.FormatNumber(_callBackHudManager._localPlayerController.CurrentLap + 1, true) + " / " + EB.Localizer.FormatNumber(_numLaps, true);
            if (_raceType == RaceDB.RACE_TYPE.LAP)
            {
                // In lap races the remaining time is the current lap's gate time minus the total
                // race time so far. With a gate time of 60 and 42.5s elapsed, TotalTime becomes
                // 17.5.
                TotalTime = RaceManager.Instance.RaceTrackInfo._heistGateTimeList[_callBackHudManager._localPlayerController.CurrentLap] - _callBackHudManager._localPlayerController.TotalRaceTime;
            }
        }
    }

    public void SetHeistTimer(float scale, float timeRemaining, bool isStart)
    {
        // scale goes straight into the sprite's fill amount, so callers pass the fraction of gate
        // time left.
        _gateTimerFilledSprite.fillAmount = scale;
        // The int cast truncates before CeilToInt, and the result is clamped to 0–99. So 4.7 shows
        // "4", -1.2 shows "0" and 150 shows "99".
        _gateTimer.text = Mathf.Clamp(Mathf.CeilToInt((int)timeRemaining), 0, 99).ToString();
        // The start call sets only the fill and text and keeps the current colours. After that,
        // under 3s is red, 3s up to 5s is yellow and anything else is white. For example, 4.7 is
        // yellow.
        if (!isStart)
        {
            if (timeRemaining < 3f)
            {
                _gateTimerFilledSprite.color = Color.red;
                _gateTimer.color = Color.red;
            }
            else if (timeRemaining < 5f)
            {
                _gateTimerFilledSprite.color = Color.yellow;
                _gateTimer.color = Color.yellow;
            }
            else
            {
                _gateTimerFilledSprite.color = Color.white;
                _gateTimer.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Colours the current gate marker green for cleared or red for missed, then moves on to the
    /// next gate. The index advances even when the marker is null, so markers stay in step with
    /// gates.
    /// </summary>
    public void CurrentGateCleared(bool isCleared)
    {
        EB.Debug.Log("GATE WAS CLEARED: " + isCleared);
        if (isCleared)
        {
            if (_gates[_currentGate] != null)
            {
                _gates[_currentGate].color = Color.green;
            }
        }
        else if (_gates[_currentGate] != null)
        {
            _gates[_currentGate].color = Color.red;
        }
        _currentGate++;
    }

    private void OnApplyPitchForceClicked()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.OnApplyPitchForceClicked();
    }

    private void OnApplyRollForceClicked()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.OnApplyRollForceClicked();
    }

    private void OnTurnRightTouched()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.TurnRight();
    }

    private void OnTurnLeftTouched()
    {
        if (_callBackHudManager == null)
        {
            return;
        }
        _callBackHudManager.TurnLeft();
    }

    /// <summary>
    /// Returns false while there is no manager, so callers see "not started" rather than an error.
    /// </summary>
    public bool RaceStarted()
    {
        if (_callBackHudManager == null)
        {
            return false;
        }
        return _callBackHudManager.RaceStarted;
    }

    /// <summary>
    /// Turns auto-shift off for the local car and then hides the controls. The car is read without
    /// its own null check once the manager is set.
    /// </summary>
    public void EndRace()
    {
        if (_callBackHudManager != null)
        {
            _callBackHudManager._localPlayerCar.AutoShift = false;
        }
        base.StartCoroutine("AnimateClearHUD");
    }

    /// <summary>
    /// Releases textures even when there is no manager, so every load from LoadTextures is matched
    /// on destroy.
    /// </summary>
    private void OnDestroy()
    {
        if (_callBackHudManager != null)
        {
            _callBackHudManager.UnloadHud();
        }
        UnloadTextures();
    }

    /// <summary>
    /// Each path goes into _texturesToPreLoad before its load request, with this component passed
    /// as the owner and an empty completion callback. A path listed twice is loaded twice.
    /// </summary>
    private void LoadTextures()
    {
        _texturesToPreLoad.Add("ui_gacha/Fuel_refill");
        _texturesToPreLoad.Add("ui_gacha/Gacha_Icons_Refill");
        _texturesToPreLoad.Add("ui_misc/Fuel_refill_medium");
        _texturesToPreLoad.Add("ui_misc/onlinefuel_refill_medium");
        _texturesToPreLoad.Add("ui_misc/Fuel_refill_large");
        _texturesToPreLoad.Add("ui_misc/onlinefuel_refill_large");
        _texturesToPreLoad.Add("ui_gacha/Gacha_Icons_Fuel");
        _texturesToPreLoad.Add("ui_gacha/Gacha_Icons_Jerrytank");
        _texturesToPreLoad.Add("ui_gacha/Gacha_Icons_Refill");
        foreach (string item in _texturesToPreLoad)
        {
            TexturePoolManager.Instance.LoadTexture(item, this, delegate
            {
            });
        }
    }

    /// <summary>
    /// Releases once per list entry, so a path that was added twice is released twice, matching its
    /// two loads.
    /// </summary>
    private void UnloadTextures()
    {
        foreach (string item in _texturesToPreLoad)
        {
            TexturePoolManager.Instance.ReleaseTexture(item);
        }
    }
}
