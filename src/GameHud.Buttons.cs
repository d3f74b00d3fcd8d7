/*
 * Shows, dims, hides and tweens HUD widgets, slides the tachometer, turns shift-prompt states into
 * small feedback text, and plays queued feedback messages. Three helpers walk every label, sprite
 * type and collider under a GameObject: EnableButtonImmediate switches component enabled flags
 * (and renderers), ShowButtonImmediate sets alpha at once, and ShowButton tweens alpha over 0.25
 * seconds; the last two also switch colliders so faded widgets stop taking input.
 * ToggleShiftFeedback caches the last prompt state in _feedbackState and forwards to
 * SetFeedbackSmall through the prompt methods. AnimateFeedbackLbl takes one message from
 * _messageQueue, scales the widgets in, waits, scales them out, and shares the _animatingFeedback
 * and _canDisplayNewMessage flags with CloseFeedbackLbl.
 */
using System.Collections;
using UnityEngine;

public partial class GameHud : MonoBehaviour
{
    /// <summary>
    /// Hides or reveals go and all its descendants by flipping the enabled flag on each UILabel,
    /// Renderer, UISprite, UISlicedSprite, UIFilledSprite and Collider found; colors are not
    /// touched. GetComponentsInChildren includes go itself but, in its default form, skips
    /// components on inactive children, so those keep their old state. A null go only logs an
    /// error.
    /// </summary>
    private void EnableButtonImmediate(GameObject go, bool show)
    {
        if (go != null)
        {
            foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
            {
                if (label != null)
                {
                    label.enabled = show;
                }
            }

            // Renderer is the Unity base class, so this loop reaches every renderer type under go,
            // not just the NGUI widget types.
            foreach (Renderer mr in go.GetComponentsInChildren<Renderer>())
            {
                if (mr != null)
                {
                    mr.enabled = show;
                }
            }

            foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
            {
                if (sprite != null)
                {
                    sprite.enabled = show;
                }
            }

            foreach (UISlicedSprite sprite in go.GetComponentsInChildren<UISlicedSprite>())
            {
                if (sprite != null)
                {
                    sprite.enabled = show;
                }
            }

            foreach (UIFilledSprite sprite in go.GetComponentsInChildren<UIFilledSprite>())
            {
                if (sprite != null)
                {
                    sprite.enabled = show;
                }
            }

            foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
            {
                if (label != null)
                {
                    label.enabled = show;
                }
            }

            // Switching colliders together with visuals means a hidden widget also stops receiving
            // raycast input.
            foreach (Collider collider in go.GetComponentsInChildren<Collider>())
            {
                if (collider != null)
                {
                    collider.enabled = show;
                }
            }
        }
        else
        {
            EB.Debug.LogError("Cannot show button on hud. GameObject is null!");
        }
    }
	
    /// <summary>
    /// Leaves components enabled and changes only alpha, keeping each widget's RGB: alpha 1 when
    /// shown, 0.25 when not. Because colliders are turned off in the dimmed branch, a dimmed button
    /// stays visible but cannot be pressed.
    /// </summary>
    private void ShowButtonImmediate(GameObject go, bool show)
    {
        if (go != null)
        {
            if (show)
            {
                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        // Example: a label colored (1, 0.5, 0, 0.25) becomes (1, 0.5, 0, 1); only
                        // the fourth channel is replaced.
                        label.color = new Color(label.color.r, label.color.g, label.color.b, 1f);
                    }
                }

                foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
                {
                    if (sprite != null)
                    {
                        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
                    }
                }

                foreach (UISlicedSprite sprite in go.GetComponentsInChildren<UISlicedSprite>())
                {
                    if (sprite != null)
                    {
                        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
                    }
                }

                foreach (UIFilledSprite sprite in go.GetComponentsInChildren<UIFilledSprite>())
                {
                    if (sprite != null)
                    {
                        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f);
                    }
                }

                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        label.color = new Color(label.color.r, label.color.g, label.color.b, 1f);
                    }
                }

                // Turning colliders back on restores the input that the dimmed branch removed.
                foreach (Collider collider in go.GetComponentsInChildren<Collider>())
                {
                    if (collider != null)
                    {
                        collider.enabled = true;
                    }
                }
            }
            else
            {
                // Dimmed rather than hidden: 0.25 alpha keeps the widget readable as unavailable.
                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        label.color = new Color(label.color.r, label.color.g, label.color.b, 0.25f);
                    }
                }

                foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
                {
                    if (sprite != null)
                    {
                        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0.25f);
                    }
                }

                foreach (UISlicedSprite sprite in go.GetComponentsInChildren<UISlicedSprite>())
                {
                    if (sprite != null)
                    {
                        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0.25f);
                    }
                }

                foreach (UIFilledSprite sprite in go.GetComponentsInChildren<UIFilledSprite>())
                {
                    if (sprite != null)
                    {
                        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0.25f);
                    }
                }

                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        label.color = new Color(label.color.r, label.color.g, label.color.b, 0.25f);
                    }
                }

                foreach (Collider collider in go.GetComponentsInChildren<Collider>())
                {
                    if (collider != null)
                    {
                        collider.enabled = false;
                    }
                }
            }
        }
        else
        {
            EB.Debug.LogError("Cannot show button on hud. GameObject is null!");
        }
    }

    /// <summary>
    /// Animated form of ShowButtonImmediate: each widget's GameObject gets an NGUI TweenColor
    /// toward a target alpha over 0.25 seconds. The target is 1 when show is true, 0 when hiding
    /// with fadeOutCompletely, and 0.25 otherwise. Colliders switch at call time, not when the
    /// tween ends, so input is gained or lost before the fade finishes.
    /// </summary>
    private void ShowButton(GameObject go, bool show, bool fadeOutCompletely)
    {
        if (go != null)
        {
            if (show)
            {
                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        // RGB is read when the tween starts, so the tween keeps whatever hue the
                        // widget has at that moment and only moves alpha.
                        TweenColor.Begin(label.gameObject, 0.25f, new Color(label.color.r, label.color.g, label.color.b, 1f));
                    }
                }

                foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f));
                    }
                }

                foreach (UISlicedSprite sprite in go.GetComponentsInChildren<UISlicedSprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f));
                    }
                }

                foreach (UIFilledSprite sprite in go.GetComponentsInChildren<UIFilledSprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1f));
                    }
                }

                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        TweenColor.Begin(label.gameObject, 0.25f, new Color(label.color.r, label.color.g, label.color.b, 1f));
                    }
                }

                foreach (Collider collider in go.GetComponentsInChildren<Collider>())
                {
                    if (collider != null)
                    {
                        collider.enabled = true;
                    }
                }
            }
            else if (fadeOutCompletely)
            {
                // Alpha 0 makes the widgets fully transparent while leaving their GameObjects
                // active and components enabled.
                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        TweenColor.Begin(label.gameObject, 0.25f, new Color(label.color.r, label.color.g, label.color.b, 0f));
                    }
                }

                foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f));
                    }
                }

                foreach (UISlicedSprite sprite in go.GetComponentsInChildren<UISlicedSprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f));
                    }
                }

                foreach (UIFilledSprite sprite in go.GetComponentsInChildren<UIFilledSprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0f));
                    }
                }

                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        TweenColor.Begin(label.gameObject, 0.25f, new Color(label.color.r, label.color.g, label.color.b, 0f));
                    }
                }

                foreach (Collider collider in go.GetComponentsInChildren<Collider>())
                {
                    if (collider != null)
                    {
                        collider.enabled = false;
                    }
                }
            }
            else
            {
                // Neither show nor full fade: widgets tween to the same 0.25 dimmed alpha that
                // ShowButtonImmediate uses.
                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        TweenColor.Begin(label.gameObject, 0.25f, new Color(label.color.r, label.color.g, label.color.b, 0.25f));
                    }
                }

                foreach (UISprite sprite in go.GetComponentsInChildren<UISprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0.25f));
                    }
                }

                foreach (UISlicedSprite sprite in go.GetComponentsInChildren<UISlicedSprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0.25f));
                    }
                }

                foreach (UIFilledSprite sprite in go.GetComponentsInChildren<UIFilledSprite>())
                {
                    if (sprite != null)
                    {
                        TweenColor.Begin(sprite.gameObject, 0.25f, new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0.25f));
                    }
                }

                foreach (UILabel label in go.GetComponentsInChildren<UILabel>())
                {
                    if (label != null)
                    {
                        TweenColor.Begin(label.gameObject, 0.25f, new Color(label.color.r, label.color.g, label.color.b, 0.25f));
                    }
                }

                foreach (Collider collider in go.GetComponentsInChildren<Collider>())
                {
                    if (collider != null)
                    {
                        collider.enabled = false;
                    }
                }
            }
        }
        else
        {
            EB.Debug.LogError("Cannot show button on hud. GameObject is null!");
        }
    }

    /// <summary>
    /// Shows or hides the total-time label by switching its GameObject's active state through
    /// ToggleObject.
    /// </summary>
    public void ToggleTimer(bool visible)
    {
        ToggleObject(visible, _totalTimeLbl.gameObject, ref _timerOriginalLocation);
    }

    /// <summary>
    /// Same pattern as ToggleTimer, applied to the debug engine info object; the methods below
    /// follow it for their own objects.
    /// </summary>
    public void ToggleEngineInfo(bool visible)
    {
        ToggleObject(visible, _debugEngineInfo, ref _engineInfoOrigLoc);
    }

    public void TogglePitchBtns(bool visible)
    {
        ToggleObject(visible, _debugPitchBtns, ref _pitchBtnsOrigLoc);
    }

    public void ToggleShiftBtns(bool visible)
    {
        ToggleObject(visible, _debugShiftBtns, ref _shiftBtnsOrigLoc);
    }

    public void ToggleTurnBtns(bool visible)
    {
        ToggleObject(visible, _debugTurnBtns, ref _turnBtnsOrigLoc);
    }

    public void ToggleShifter(bool visible)
    {
        ToggleObject(visible, _shifter, ref _shifterOrigLoc);
    }

    /// <summary>
    /// Slides the tachometer instead of deactivating it: a 0.25 second sinusInOut move either to
    /// its stored location or to 500 units below it. Both targets derive from _tachometerOrigLoc,
    /// so repeated calls never drift; e.g. an origin of (100, 40, 0) gives a hidden target of (100,
    /// -460, 0).
    /// </summary>
    public void ToggleTach(bool visible)
    {
        if (visible)
        {
            AnimatePosition.Do(_tachometer, EZAnimation.ANIM_MODE.To, _tachometerOrigLoc, EZAnimation.sinusInOut,  0.25f, 0);
        }
        else
        {
            AnimatePosition.Do(_tachometer, EZAnimation.ANIM_MODE.To, _tachometerOrigLoc + new Vector3(0, -500, 0), EZAnimation.sinusInOut, 0.25f, 0);
        }
    }

    /// <summary>
    /// Waits delay seconds, then calls the method named message on every MonoBehaviour of this
    /// GameObject through SendMessage, passing flag. With the default SendMessage options, a
    /// missing receiver logs an error.
    /// </summary>
    private IEnumerator WaitAndTryAgain(string message, bool flag, float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SendMessage(message, flag);
    }
    
    /// <summary>
    /// Maps state to a prompt: 0 clears, 1 is get ready, 2 is shift now, 3 is late; any other value
    /// is cached in _feedbackState but shows nothing.
    /// </summary>
    public void ToggleShiftFeedback(int state)
    {
        // The clearing branch below returns without updating _feedbackState, so after it runs, a
        // later call with the previously cached state still returns here.
        if (state == _feedbackState)
            return; //block blinking for flow constency

        //Player ask not to see shift prompts. 
        if (_callBackHudManager._localPlayerCar.AutoShift || _callBackHudManager._localPlayerCar.Gear == _callBackHudManager._localPlayerCar.CarGear.GetTotalGears())
        {
            // Reached when auto-shift is on or the current gear equals the total gear count, e.g.
            // gear 6 of 6 where no upshift exists; the prompt is cleared on each such call.
            ToggleClearShiftPrompts();
            return;
        }

        // The state is cached only on this path, after both early exits.
        _feedbackState = state;
        switch (_feedbackState)
        {
            case 0:
                ToggleClearShiftPrompts();
                break;
            case 1:
                ToggleGetReady();
                break;
            case 2:
                ToggleShiftNow();
                break;
            case 3:
                ToggleLate();
                break;
        }
    }
    
    /// <summary>
    /// An empty key with Color.clear leaves nothing visible in the small feedback slot.
    /// </summary>
    public void ToggleClearShiftPrompts()
    {
        SetFeedbackSmall(string.Empty, Color.clear);
    }
    
    public void ToggleGetReady()
    {
        SetFeedbackSmall("ID_UI_HUD_FEEDBACK_SHIFT_GET_READY", _getReady);
    }
    
    public void ToggleShiftNow()
    {
        SetFeedbackSmall("ID_UI_HUD_FEEDBACK_SHIFT_NOW", _perfect);
    }

    /// <summary>
    /// Shares the shift-now text key; only the _miss color sets it apart from ToggleShiftNow.
    /// </summary>
    public void ToggleLate()
    {
        SetFeedbackSmall("ID_UI_HUD_FEEDBACK_SHIFT_NOW", _miss);
    }
    
    /// <summary>
    /// A null target returns silently; otherwise NGUITools.SetActive sets the active state of the
    /// object and its children. The parameter named gameObject shadows the component's own
    /// gameObject property inside this method.
    /// </summary>
    private void ToggleObject(bool visible, GameObject gameObject, ref Vector3 originalLocation)
    {
        if (gameObject == null)
        {
            return;
        }

        NGUITools.SetActive(gameObject, visible);
    }

    //////////////////////////////////////////
    /// FEEDBACK ANIMATIONS
    /////////////////////////////////////////

    private IEnumerator AnimateFeedbackLbl()
    {
        // Plays one queued message. If any of the three widgets is missing it exits before
        // dequeuing, so the message stays in _messageQueue.
        if (_feedbackText == null || _feedbackColorBar == null || _feedbackGreyBar == null)
        {
            yield break;
        }

        // The flag tells CloseFeedbackLbl that widgets are up and there is something to tear down.
        _animatingFeedback = true;

        _feedbackColorBar.gameObject.SetActive(true);
        _feedbackText.gameObject.SetActive(true);
        _feedbackGreyBar.gameObject.SetActive(true);

        // Dequeue throws on an empty queue, so a message must be queued before this coroutine
        // starts.
        FeedbackMessage message = _messageQueue.Dequeue();
        
        if (message.bonusAmount > 0)
        {
            // The bonus animation runs as its own coroutine in parallel; its handle goes into
            // _bonusFeedbackCoroutine.
            _bonusFeedbackCoroutine = StartCoroutine(AnimateBonusFeedbackCoroutine(message.bonusAmount, message.color, message.stayOn));
        }

        if (message.audioEvent != null)
        {
            _audioEmitter.Play(message.audioEvent);
        }

        _feedbackText.text = message.massage;
        _feedbackText.color = Color.white;

        _feedbackColorBar.color = message.color;
        // A message in the _perfect color swaps to the glow sprite with a white tint, so the
        // sprite shows its own colors; any other color tints the plain background sprite.
        if (_feedbackColorBar.color == _perfect)
        {
            _feedbackColorBar.color = Color.white;
            _feedbackColorBar.spriteName = "boost_glow_feedback";
        }
        else
        {
            _feedbackColorBar.spriteName = "feedback_bg_color";
        }

        _feedbackTotalDisplayTime = message.displayTime;
        // Scale-in is staggered: color bar over 0.2 s, text over 0.2 s after a 0.1 s delay, grey
        // bar over 0.15 s after a 0.2 s delay, so all three finish by 0.35 s. Each starts from
        // whatever scale the widget has now.
        _feedbackAnims[0] = AnimateScale.Do(_feedbackColorBar.gameObject, EZAnimation.ANIM_MODE.To, _feedbackColorBarOrigScale, EZAnimation.sinusIn,  0.2f, 0);
        _feedbackAnims[1] = AnimateScale.Do(_feedbackText.gameObject, EZAnimation.ANIM_MODE.To, _feedbackTextOrigScale, EZAnimation.sinusIn,  0.2f, 0.1f);
        _feedbackAnims[2] = AnimateScale.Do(_feedbackGreyBar.gameObject, EZAnimation.ANIM_MODE.To, _feedbackGreyBarOrigScale, EZAnimation.sinusIn,  0.15f, 0.2f);

        // The wait counts from the start of the scale-in, so the animation eats into display time;
        // with displayTime 1.5 the message sits fully shown for about 1.15 s.
        yield return new WaitForSeconds(_feedbackTotalDisplayTime);

        // Scale-out collapses both bars to zero height while keeping their current width, and
        // shrinks the text to nothing, each over 0.1 s.
        _feedbackAnims[0] = AnimateScale.Do(_feedbackColorBar.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(_feedbackColorBar.gameObject.transform.localScale.x, 0f, 0f), EZAnimation.sinusIn,  0.1f, 0);
        _feedbackAnims[1] = AnimateScale.Do(_feedbackText.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0f, 0f, 0f), EZAnimation.sinusIn, 0.1f, 0);
        _feedbackAnims[2] = AnimateScale.Do(_feedbackGreyBar.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(_feedbackGreyBar.gameObject.transform.localScale.x, 0f, 0f), EZAnimation.sinusIn,  0.1f, 0);
        
        // 0.25 s covers the 0.1 s collapse with margin before the flags are reset.
        yield return new WaitForSeconds(0.25f);

        // When a bonus was started, this coroutine does not reopen the queue;
        // _canDisplayNewMessage keeps its current value.
        if (message.bonusAmount == 0)
        {
            _canDisplayNewMessage = true;
        }
     
        _animatingFeedback = false;
    }

    /// <summary>
    /// Acts only while a message is animating: stops the bonus display and the message coroutine,
    /// deactivates the three widgets, and resets both flags so the next message can show. Widget
    /// scales stay wherever the animation left them, and the next message's scale-in starts from
    /// there.
    /// </summary>
    public void CloseFeedbackLbl()
    {
        if (_animatingFeedback)
        {
            CloseBonusFeedbackLbl();
            StopCoroutine("AnimateFeedbackLbl");
        
            _feedbackColorBar.gameObject.SetActive(false);
            _feedbackText.gameObject.SetActive(false);
            _feedbackGreyBar.gameObject.SetActive(false);

            _animatingFeedback = false;
            _canDisplayNewMessage = true;
        }
    }

    /// <summary>
    /// Starts the bonus animation directly, without a queued message; storing the handle replaces
    /// any earlier one, so the field refers only to the most recent bonus coroutine.
    /// </summary>
    public void AnimateBonusFeedback(float amt, Color color, bool stayOn)
    {
        _bonusFeedbackCoroutine = StartCoroutine(AnimateBonusFeedbackCoroutine(amt, color, stayOn));
    }
}
