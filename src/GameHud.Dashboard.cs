/*
 * Drives the race HUD's dashboard from values pushed in by other code. Write-only properties turn
 * speed, torque, acceleration, time and distances into label text and bar scales, and coroutines
 * animate the speed needle, the gear label carousel and the start countdown. The distance setters
 * pick a bar for each race type. For LAP and DRIFT_LAP they split that bar into a first-lap share
 * and a share for the remaining laps. PlayerDistance compares the player's progress with the
 * opponent value last stored by OpponentDistance and swaps Position between 1 and 2. The toggle
 * methods pair an enabled flag with ShowButton, and the NOS toggles refuse to enable unless the
 * car can use NOS.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class GameHud : MonoBehaviour 
{
    /// <summary>
    /// Moves the needle from _prevSpeedNeedleAngle toward _curSpeedNeedleAngle by one fixed step
    /// per frame, rotating only around z and keeping the original x and y angles.
    /// </summary>
    IEnumerator AnimateNeedle()
    {
        int direction = 1;

        // The step is computed once from the first frame's deltaTime and reused every frame, so
        // later frame times don't change the needle's pace for this run.
        float incrementValue = SPEED_NEEDLE_ANIMATION_SPEED * Time.deltaTime;

        // Direction is fixed at start, so a target that later moves to the other side is not
        // followed within this run.
        if (_prevSpeedNeedleAngle > _curSpeedNeedleAngle) 
        {
            direction = -1;
        }

        // Stops once the gap is within one step, so the needle can rest up to one step short of
        // the target; _prevSpeedNeedleAngle keeps that value for the next run.
        while (Mathf.Abs(_curSpeedNeedleAngle - _prevSpeedNeedleAngle) > incrementValue) 
        {
            _prevSpeedNeedleAngle += incrementValue * direction;

            // MAX_SPEED_NEEDLE_ANGLE is passed as Clamp's lower bound and MIN_SPEED_NEEDLE_ANGLE
            // as its upper bound.
            _prevSpeedNeedleAngle = Mathf.Clamp(_prevSpeedNeedleAngle, MAX_SPEED_NEEDLE_ANGLE, MIN_SPEED_NEEDLE_ANGLE);

            _speedNeedle.transform.localRotation = Quaternion.Euler(new Vector3(_speedNeedleOrigAngle.x, _speedNeedleOrigAngle.y, _prevSpeedNeedleAngle));

            yield return null;
        }

        // Clears the flag only on exit; this coroutine never sets it.
        _speedNeedleAnimating = false;
    }

    /// <summary>
    /// Blinks the full shift-up arrow between opaque red and transparent red. It advances only when
    /// called, so it must be called every frame while the warning shows. Each half of the blink
    /// lasts halfBlinkTime, so 0.25 would give a 0.5 s cycle.
    /// </summary>
    public void UpdateShiftArrowWarning ()
    {
        _shiftArrowWarningTimer += Time.deltaTime;

        if (_turningRed)
        {
            if (_shiftArrowWarningTimer < halfBlinkTime)
            {
                // Lerp starts from the arrow's current colour on each call, so the fade eases in
                // rather than running linearly while t climbs toward 1.
                _shiftUpArrowFull.color = Color.Lerp(_shiftUpArrowFull.color, new Color(1, 0, 0, 1), _shiftArrowWarningTimer / halfBlinkTime);
            }
            else
            {
                // Resetting the timer and flipping _turningRed hands over to the other half; the
                // frame that flips applies no colour change.
                _shiftArrowWarningTimer = 0;
                _turningRed = false;
            }
        }
        else
        {
            if (_shiftArrowWarningTimer < halfBlinkTime)
            {
                _shiftUpArrowFull.color = Color.Lerp(_shiftUpArrowFull.color, new Color(1, 0, 0, 0), _shiftArrowWarningTimer / halfBlinkTime);
            }
            else
            {
                _shiftArrowWarningTimer = 0;
                _turningRed = true;
            }
        }
    }

    #region GETTERS/SETTERS
    /// <summary>
    /// "{0:0}" rounds to a whole number, so 87.6 shows as 88. The debug label pads to two digits,
    /// so 7.2 shows as Speed: 07.
    /// </summary>
    public float Speed
    {
        set
        {
            _speedLbl.text = string.Format("{0:0}", value);
            _speedDebugLbl.text = string.Format("Speed: {0:00}", value);
        }
    }

    /// <summary>
    /// Does nothing until the HUD is both initialized and enabled; then it scales the race type's
    /// player bar and re-checks race position.
    /// </summary>
    public float PlayerDistance
    {
        set
        {
			if (_initialized && _enabled) {
                if (_raceType == RaceDB.RACE_TYPE.DRAG || _raceType == RaceDB.RACE_TYPE.DRIFT) 
				{
					// Bar length is the fraction of _totalTrackDistance covered, times the
					// background width plus 13, clamped to that full length. With a background
					// x-scale of 300 and 500 of 1000 covered, x becomes 0.5 × 313 = 156.5.
					_youDistance.transform.localScale = new Vector3 (Mathf.Clamp(value / _totalTrackDistance * (_distanceBarBG.transform.localScale.x + 13), 0, (_distanceBarBG.transform.localScale.x + 13)), _youDistance.transform.localScale.y, _youDistance.transform.localScale.z);
				} else if (_raceType == RaceDB.RACE_TYPE.HEIST || _raceType == RaceDB.RACE_TYPE.SPEED_TRAP) 
				{
                    _youDistance_Heist.transform.localScale = new Vector3(Mathf.Clamp(value / _totalTrackDistance * (_distanceBarBG_Heist.transform.localScale.x + 13), 0, _distanceBarBG_Heist.transform.localScale.x + 13), _youDistance_Heist.transform.localScale.y, _youDistance_Heist.transform.localScale.z);
				} else if (_raceType == RaceDB.RACE_TYPE.WAREHOUSE)
                {
                    _youDistance_Solo.transform.localScale = new Vector3(Mathf.Clamp(value / _totalTrackDistance * (_distanceBarBG_Solo.transform.localScale.x + 13), 0, _distanceBarBG_Solo.transform.localScale.x + 13), _youDistance_Solo.transform.localScale.y, _youDistance_Solo.transform.localScale.z);
                } else if (_raceType == RaceDB.RACE_TYPE.LAP)
                {
                    // Lap races split the bar. Lap 0 fills a share of 1/_numLaps + 0.02 over the
                    // first _totalTrackDistance − 66 units, and later laps fill the rest over
                    // _totalTrackDistance × (_numLaps − 1) units.
                    if (_callBackHudManager._localPlayerController.CurrentLap == 0)
                    {
                        // With 3 laps the first share is 0.3533, reached when value equals
                        // _totalTrackDistance − 66; the bar's y scale is forced to 24.
                        float determinedDistance = (Mathf.Clamp01(value / (_totalTrackDistance - 66 )) * ((1f / (float)_numLaps) + 0.02f));

                        _youDistance_Heist.transform.localScale = new Vector3(determinedDistance * (_distanceBarBG_Heist.transform.localScale.x + 13), 24, _youDistance_Heist.transform.localScale.z);
                    }
                    else
                    {
                        // Continues from the first-lap share. With 3 laps, covering one full lap
                        // beyond the first segment gives 0.3533 + 0.5 × 0.6467 ≈ 0.677 of the bar.
                        float determinedDistance = ((1f / (float)_numLaps) + 0.02f) + (Mathf.Clamp01((value - (_totalTrackDistance - 66)) / (_totalTrackDistance * (_numLaps - 1))) * (1f - ((1f / (float)_numLaps) + 0.02f)));

                        _youDistance_Heist.transform.localScale = new Vector3(determinedDistance * (_distanceBarBG_Heist.transform.localScale.x + 13), 24, _youDistance_Heist.transform.localScale.z);
                    }
                } else if (_raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
                {
                    // Same split as the LAP case, but drawn on the drag bar objects.
                    if (_callBackHudManager._localPlayerController.CurrentLap == 0)
                    {
                        float determinedDistance = (Mathf.Clamp01(value / (_totalTrackDistance - 66)) * ((1f / (float)_numLaps) + 0.02f));

                        _youDistance.transform.localScale = new Vector3(determinedDistance * (_distanceBarBG.transform.localScale.x + 13), 24, _youDistance.transform.localScale.z);
                    }
                    else
                    {
                        float determinedDistance = ((1f / (float)_numLaps) + 0.02f) + (Mathf.Clamp01((value - (_totalTrackDistance - 66)) / (_totalTrackDistance * (_numLaps - 1))) * (1f - ((1f / (float)_numLaps) + 0.02f)));

                        _youDistance.transform.localScale = new Vector3(determinedDistance * (_distanceBarBG.transform.localScale.x + 13), 24, _youDistance.transform.localScale.z);
                    }
                }

				// Progress is compared as fractions of each racer's own track length, using the
				// opponent value last stored by OpponentDistance. Only positions 1 and 2 are
				// swapped; any other value is left as it is.
				if(_position == 1 && (value / RaceManager.Instance.RaceTrackInfo._totalTrackLength) < (_opponentDistanceValue / RaceManager.Instance.RaceTrackInfo._totalTrackLengthAI))
				{
                    // Assigning through the property updates the position labels as well as
                    // _position.
                    Position = 2;
				}else if(_position == 2 && (value / RaceManager.Instance.RaceTrackInfo._totalTrackLength) > (_opponentDistanceValue / RaceManager.Instance.RaceTrackInfo._totalTrackLengthAI))
				{
					Position = 1;
				}
            }
        }
    }
	
    /// <summary>
    /// Skipped unless the HUD is initialized and enabled and the opponent bar exists. When skipped,
    /// _opponentDistanceValue is not updated, so PlayerDistance keeps comparing against the older
    /// value.
    /// </summary>
    public float OpponentDistance 
    {
        set 
        { 
            if (_initialized && _enabled && _opponentDistance != null) 
            {
                if (_raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
                {
                    // Uses the AI controller's lap count, so each racer's bar switches segment on
                    // its own lap.
                    if (_callBackHudManager._aiPlayerController.CurrentLap == 0)
                    {
                        float determinedDistance = (Mathf.Clamp01(value / (_totalTrackDistance - 66)) * ((1f / (float)_numLaps) + 0.02f));

                        _opponentDistance.transform.localScale = new Vector3(determinedDistance * (_distanceBarBG.transform.localScale.x + 13), 24, _opponentDistance.transform.localScale.z);
                    }
                    else
                    {
                        float determinedDistance = ((1f / (float)_numLaps) + 0.02f) + (Mathf.Clamp01((value - (_totalTrackDistance - 66)) / (_totalTrackDistance * (_numLaps - 1))) * (1f - ((1f / (float)_numLaps) + 0.02f)));

                        _opponentDistance.transform.localScale = new Vector3(determinedDistance * (_distanceBarBG.transform.localScale.x + 13), 24, _opponentDistance.transform.localScale.z);
                    }
                }
                else
                {
                    // Every race type except DRIFT_LAP draws on the drag bar and divides by
                    // _totalTrackDistanceAI rather than the player's track distance.
                    _opponentDistance.transform.localScale = new Vector3(Mathf.Clamp(value / _totalTrackDistanceAI * (_distanceBarBG.transform.localScale.x + 13), 0, (_distanceBarBG.transform.localScale.x + 13)), _opponentDistance.transform.localScale.y, _opponentDistance.transform.localScale.z);
                }

                _opponentDistanceValue = value;
            }
        }
    }

    /// <summary>
    /// Setting is ignored while disabled, leaving _position unchanged. Only 1 and 2 change the
    /// labels; other values are stored with the labels left as they were.
    /// </summary>
    public int Position
    {
        get
        {
            return _position;
        }
        set
        {
            if (!_enabled) 
            {
                return;
            }

            if (value == 1) 
            {
                _positionNumberLbl.text = "1";
                // The suffix label gets a key string rather than display text.
                _positionSuffixLbl.text = "ID_UI_HUD_POSITION_SUFFIX_1";
            }
            else if (value == 2)
            {
                _positionNumberLbl.text = "2";
                _positionSuffixLbl.text = "ID_UI_HUD_POSITION_SUFFIX_2";
            }
            _position = value; 
        }
    }

    /// <summary>
    /// Shows torque with two decimals; ignored while disabled.
    /// </summary>
    public float Torque
    {
        set
        {
            if (_enabled)
            {
                _torqueLbl.text = string.Format("Torque Lb-ft: {0:0.00}", value);
            }
        }
    }

	/// <summary>
	/// Only a gear different from _lastGear does anything, and a new animation starts only when
	/// none is running.
	/// </summary>
	public int Gear
	{
		set
		{
			if (value != _lastGear)
			{
                if (!_changingGearLabel)
                {
                    StartCoroutine(AnimateGearLabel(value));
                }
                else
                {
                    WaitToChangeGearLabel(value);
                }
			}
		}
	}
	
    /// <summary>
    /// Polls at each end of frame until the running gear animation clears its flag, then starts one
    /// for newGear.
    /// </summary>
    IEnumerator WaitToChangeGearLabel (int newGear)
    {
        while (_changingGearLabel)
        {
            yield return new WaitForEndOfFrame();
        }

        StartCoroutine(AnimateGearLabel(newGear));
    }

	/// <summary>
	/// Shifts the gear label carousel by one gear per frame until _lastGear equals target. Slot i
	/// shows gear _lastGear + i − 2, so the middle of five slots holds the current gear.
	/// </summary>
	IEnumerator AnimateGearLabel(int target)
	{
        // Set synchronously when the coroutine starts, so a Gear set in the same frame already
        // sees it.
        _changingGearLabel = true;
		
		while(target != _lastGear)
		{
			if(target > _lastGear)
			{
				// Shifting up: each label from slot 1 onward tweens to the size and position of
				// the slot before it over 0.25 s, and takes that slot's colour at once.
				for(int j = 1; j < _gearLabels.Length; j ++)
				{
					AnimateScale.Do(_gearLabels[j].gameObject, EZAnimation.ANIM_MODE.To, _gearLabelSizes[j-1], EZAnimation.linear, 0.25f);
					AnimatePosition.Do(_gearLabels[j].gameObject, EZAnimation.ANIM_MODE.To, _gearLabelPositions[j-1], EZAnimation.linear, 0.25f);
				}

				for (int i = 1; i < _gearLabels.Length; i++)
				{
					_gearLabels[i].color = _gearLabelColors[i - 1];
				}

				// The label leaving slot 0 jumps to the last slot's position. The array is then
				// rotated left so indices match slots again.
				_gearLabels[0].transform.localPosition = _gearLabelPositions[_gearLabels.Length - 1];

				// Successful
				_lastGear ++;

				// tempLabels has a fixed length of 5, so _gearLabels must hold exactly five
				// labels. More would index past it, and fewer would leave null entries.
				UILabel[] tempLabels = new UILabel[5];

				for(int i = 0; i < _gearLabels.Length - 1; i ++)
				{
					tempLabels[i] = _gearLabels[i + 1];
				}

				// Move the number to the end
				tempLabels[_gearLabels.Length - 1] = _gearLabels[0];

				_gearLabels = tempLabels;
			}
			else if (target < _lastGear)
			{
				// Shifting down: the label about to wrap to slot 0 shows _lastGear − 1, or a blank
				// when _lastGear is below 2.
				if(_lastGear - 2 >= 0)
				{
					_gearLabels[0].text = (_lastGear - 1).ToString();
					_gearLabels[0].color = _gearLabelColors[1];
				}else{
					_gearLabels[0].text = " ";
				}

				// Each label except the last tweens one slot later; the last jumps to slot 0's
				// position, and the array rotates right.
				for(int j = 0; j < _gearLabels.Length - 1; j ++)
				{
					AnimateScale.Do(_gearLabels[j].gameObject, EZAnimation.ANIM_MODE.To, _gearLabelSizes[j+1], EZAnimation.linear, 0.25f);
					AnimatePosition.Do(_gearLabels[j].gameObject, EZAnimation.ANIM_MODE.To, _gearLabelPositions[j+1], EZAnimation.linear, 0.25f);
				}

				for (int i = 1; i < _gearLabels.Length - 1; i++)
				{
					_gearLabels[i].color = _gearLabelColors[i + 1];
				}

				_gearLabels[_gearLabels.Length - 1].transform.localPosition = _gearLabelPositions[0];

				// Successful
				_lastGear --;

				UILabel[] tempLabels = new UILabel[5];

				for(int i = 1; i < _gearLabels.Length; i ++)
				{
					tempLabels[i] = _gearLabels[i - 1];
				}

				// Move the number to the begining
				tempLabels[0] = _gearLabels[_gearLabels.Length - 1];

				_gearLabels = tempLabels;
			}

			// Relabels every slot after the shift. With _lastGear 3 the slots read 1, 2, 3, 4, 5;
			// with _lastGear 0 they read blank, blank, 0, 1, 2.
			for(int i = 0; i < _gearLabels.Length; i ++)
			{
				string newLabel = string.Empty;
				
				if(_lastGear + i - 2 < 0)
				{
					newLabel = string.Empty;
				}else if( (_lastGear + i - 2) <= _callBackHudManager._localPlayerCar.CarTorque._perfectShiftRPM.Length - 1){
					newLabel = (_lastGear + i - 2).ToString ();
				}
				
				_gearLabels[i].text = newLabel;
			}
			
			// Waits one frame per gear step, so a jump from 1 to 4 takes three frames while the
			// 0.25 s tweens overlap.
			yield return 0;
		}

        _changingGearLabel = false;
	}
	
	public float Acceleration
	{
		set
		{
			_accelerationLbl.text = string.Format("Accel: {0:0.00}", value);
		}
	}
	
    /// <summary>
    /// Writes the time to the race type's own time label; SPEED_TRAP updates none.
    /// </summary>
    public float TotalTime 
    { 
        set 
        {
            if (_raceType == RaceDB.RACE_TYPE.DRAG || _raceType == RaceDB.RACE_TYPE.DRIFT) 
			{
				// The colon is a literal between digit placeholders, not a minutes separator:
				// 125.5 shows as 1:25.500 and 65.4321 as 0:65.432.
				_totalTimeLbl.text = value.ToString ("0:00.000");
			}else if (_raceType == RaceDB.RACE_TYPE.HEIST || _raceType == RaceDB.RACE_TYPE.LAP)
            {
                _totalTimeLbl_Heist.text = value.ToString("0:00.000");
            }else if (_raceType == RaceDB.RACE_TYPE.WAREHOUSE)
            {
                _totalTimeLbl_Solo.text = value.ToString("0:00.000");
            } else if (_raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
            {

            } else if (_raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
            {
                _totalTimeLbl_Heist.text = value.ToString("0:00.000");
            }
        } 
    }

    public bool TiresSkidding 
    {
        set
        {
            if (value)
            {
                _wheelSpin.spriteName = "wheelspin_on";
            }
            else
            {
                _wheelSpin.spriteName = "wheelspin_off";
            }
        }
    }

    /// <summary>
    /// Forwards the fill to the NOS button. Only an amount of exactly 1f, not a near value, then
    /// disables the button.
    /// </summary>
    public void SetNOSMask(float amount) 
    {
        _nosButton.GetComponent<NOSButton>().SetFillBarAmount(amount);
        if (amount == 1f) 
        {
            ToggleEnableNOS(false);
        }
    }

    public void SetDoubleNOSMask(float amount)  
    {
        _doubleNosButton.GetComponent<NOSButton>().SetFillBarAmount(amount);
        if (amount == 1f) 
        {
            ToggleEnableDoubleNOS(false);
        }
    }

    /// <summary>
    /// Only enqueues the message; displaying it is left to whatever drains _messageQueue.
    /// </summary>
    public void SetFeedback(string message, Color color, float displayTime, int bonusAmt, bool isDrift, AudioEvent audioFeedback = null) 
    {
        FeedbackMessage messageInfo = new FeedbackMessage(message, color, displayTime, bonusAmt, isDrift, audioFeedback);

		_messageQueue.Enqueue(messageInfo);
    }

    public void SetStartFeedback3(float timeDiff) 
    {
		StartCoroutine(AnimateCountdown3(timeDiff));
    }

    public void SetStartFeedback2(float timeDiff) 
	{
		StartCoroutine(AnimateCountdown2(timeDiff));
	}

    public void SetStartFeedback1(float timeDiff) 
	{
		StartCoroutine(AnimateCountdown1(timeDiff));
	}

    public void SetStartFeedbackGO(float timeDiff) 
	{
		StartCoroutine(AnimateCountdownGO(timeDiff));
	}

    /// <summary>
    /// Shows GO in green with the text at half scale and flashes the additive overlay five times
    /// over 0.7 s. It then fades background, glow and text to transparent over 0.2 s. timeDiff is
    /// not used.
    /// </summary>
    IEnumerator AnimateCountdownGO(float timeDiff)
	{
		StopCoroutine("AnimateCountdown1");
		
        _audioEmitter.Play(_raceGO);

		_countdownText.text = "ID_UI_HUD_FEEDBACK_GO";
        _countdownText.color = Color.green;

        _countdownGlow.color = Color.green;

        _countdownBG.color = Color.white;

        _countdownFlare.renderer.material.color = new Color(0.6f, 1, 0, 1);
		_countdownAdditive.renderer.material.color = new Color(0.5f, 1, 0.5f, 1);
		
        _countdownBG.transform.localScale = _countdownBGOrigScale;
        _countdownGlow.transform.localScale = _countdownGlowOrigScale;
		_countdownText.transform.localScale = Vector3.Scale(_countdownTextOrigScale, new Vector3(0.5f, 0.5f, 0.5f));
        _countdownText.transform.localPosition = new Vector3(0, 8, 0);
		
		// The flare scale arguments are in the opposite order to the 3, 2 and 1 steps.
		AnimateScale.Do(_countdownFlare, EZAnimation.ANIM_MODE.By, _countdownFlareOrigScale, _countdownAdditiveOrigScale, EZAnimation.sinusOut, 0.3f, 0f);
		// Reuses the flare colour set just above, with alpha fading from 1 to 0 over 0.3 s.
		FadeRenderer.Do(_countdownFlare, new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 1), new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 0), 0.3f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(0.5f, 1, 0.5f, 1), new Color(0.5f, 1, 0.5f, 0), .1f);
		
		yield return new WaitForSeconds(.1f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(0.5f, 1, 0.5f, 0), new Color(0.5f, 1, 0.5f, 0.5f), .1f);
		
		yield return new WaitForSeconds(.1f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(0.5f, 1, 0.5f, 1), new Color(0.5f, 1, 0.5f, 0), .1f);
		
		yield return new WaitForSeconds(.1f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(0.5f, 1, 0.5f, 0), new Color(0.5f, 1, 0.5f, 0.5f), .1f);
		
		yield return new WaitForSeconds(.1f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(0.5f, 1, 0.5f, 1), new Color(0.5f, 1, 0.5f, 0), .3f);
		
		yield return new WaitForSeconds(.3f);

        TweenColor.Begin(_countdownBG.gameObject, 0.2f, new Color(_countdownBG.color.r, _countdownBG.color.g, _countdownBG.color.b, 0));
		TweenColor.Begin(_countdownGlow.gameObject, 0.2f, new Color(_countdownGlow.color.r, _countdownGlow.color.g, _countdownGlow.color.b, 0));
		TweenColor.Begin(_countdownText.gameObject, 0.2f, new Color(_countdownText.color.r, _countdownText.color.g, _countdownText.color.b, 0));
	}
	
    /// <summary>
    /// Resets the countdown art to full scale and red, plays the countdown sound, and pulses the
    /// flare and overlay over 0.3 s. After a hold it fades to transparent over 0.2 s.
    /// </summary>
    IEnumerator AnimateCountdown3(float timeDiff)
	{	
        _audioEmitter.Play(_raceCountdown);

		_countdownText.text = "3";
        _countdownText.color = Color.red;

        _countdownGlow.color = Color.red;

        _countdownBG.color = Color.white;

		_countdownFlare.renderer.material.color = Color.red;
		_countdownAdditive.renderer.material.color = new Color(1, 1, 1, 1);
		
		_countdownBG.transform.localScale = _countdownBGOrigScale;
        _countdownGlow.transform.localScale = _countdownGlowOrigScale;
        _countdownText.transform.localScale = _countdownTextOrigScale;
        _countdownText.transform.localPosition = new Vector3(-1, 14, 0);

        AnimateScale.Do(_countdownFlare, EZAnimation.ANIM_MODE.By, _countdownAdditiveOrigScale, _countdownFlareOrigScale, EZAnimation.sinusOut, 0.3f, 0f);
		FadeRenderer.Do(_countdownFlare, new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 1), new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 0), 0.3f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(1, 1, 1, 1), new Color(1, 1, 1, 0), 0.3f);
		
        // timeDiff shortens the hold: a timeDiff of 0.1 leaves 0.4 s.
        yield return new WaitForSeconds(0.5f - timeDiff);

        TweenColor.Begin(_countdownBG.gameObject, 0.2f, new Color(_countdownBG.color.r, _countdownBG.color.g, _countdownBG.color.b, 0));
		TweenColor.Begin(_countdownGlow.gameObject, 0.2f, new Color(_countdownGlow.color.r, _countdownGlow.color.g, _countdownGlow.color.b, 0));
		TweenColor.Begin(_countdownText.gameObject, 0.2f, new Color(_countdownText.color.r, _countdownText.color.g, _countdownText.color.b, 0));
	}
	
    /// <summary>
    /// Same sequence as the 3 step, showing 2.
    /// </summary>
    IEnumerator AnimateCountdown2(float timeDiff)
	{
        StopCoroutine("AnimateCountdown3");

        _audioEmitter.Play(_raceCountdown);

        _countdownText.text = "2";
        _countdownText.color = Color.red;

        _countdownGlow.color = Color.red;

        _countdownBG.color = Color.white;

        _countdownFlare.renderer.material.color = Color.red;
        _countdownAdditive.renderer.material.color = new Color(1, 1, 1, 1);

        _countdownBG.transform.localScale = _countdownBGOrigScale;
        _countdownGlow.transform.localScale = _countdownGlowOrigScale;
        _countdownText.transform.localScale = _countdownTextOrigScale;
        _countdownText.transform.localPosition = new Vector3(-1, 14, 0);

        AnimateScale.Do(_countdownFlare, EZAnimation.ANIM_MODE.By, _countdownAdditiveOrigScale, _countdownFlareOrigScale, EZAnimation.sinusOut, 0.3f, 0f);
        FadeRenderer.Do(_countdownFlare, new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 1), new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 0), 0.3f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(1, 1, 1, 1), new Color(1, 1, 1, 0), 0.3f);
		
        yield return new WaitForSeconds(0.5f - timeDiff);

        TweenColor.Begin(_countdownBG.gameObject, 0.2f, new Color(_countdownBG.color.r, _countdownBG.color.g, _countdownBG.color.b, 0));
        TweenColor.Begin(_countdownGlow.gameObject, 0.2f, new Color(_countdownGlow.color.r, _countdownGlow.color.g, _countdownGlow.color.b, 0));
        TweenColor.Begin(_countdownText.gameObject, 0.2f, new Color(_countdownText.color.r, _countdownText.color.g, _countdownText.color.b, 0));
	}
	
    /// <summary>
    /// Same sequence as the 3 step, showing 1.
    /// </summary>
    IEnumerator AnimateCountdown1(float timeDiff)
	{
        StopCoroutine("AnimateCountdown2");

        _audioEmitter.Play(_raceCountdown);

		_countdownText.text = "1";
        _countdownText.color = Color.red;

        _countdownGlow.color = Color.red;

        _countdownBG.color = Color.white;

		_countdownFlare.renderer.material.color = Color.red;
		_countdownAdditive.renderer.material.color = new Color(1, 1, 1, 1);
		
		_countdownBG.transform.localScale = _countdownBGOrigScale;
        _countdownGlow.transform.localScale = _countdownGlowOrigScale;
        _countdownText.transform.localScale = _countdownTextOrigScale;
        _countdownText.transform.localPosition = new Vector3(-1, 14, 0);

        AnimateScale.Do(_countdownFlare, EZAnimation.ANIM_MODE.By, _countdownAdditiveOrigScale, _countdownFlareOrigScale, EZAnimation.sinusOut, 0.3f, 0f);
		FadeRenderer.Do(_countdownFlare, new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 1), new Color(_countdownFlare.renderer.material.color.r, _countdownFlare.renderer.material.color.g, _countdownFlare.renderer.material.color.b, 0), 0.3f);
		
		FadeRenderer.Do(_countdownAdditive, new Color(1, 1, 1, 1), new Color(1, 1, 1, 0), 0.3f);
		
        yield return new WaitForSeconds(0.5f - timeDiff);

        TweenColor.Begin(_countdownBG.gameObject, 0.2f, new Color(_countdownBG.color.r, _countdownBG.color.g, _countdownBG.color.b, 0));
		TweenColor.Begin(_countdownGlow.gameObject, 0.2f, new Color(_countdownGlow.color.r, _countdownGlow.color.g, _countdownGlow.color.b, 0));
		TweenColor.Begin(_countdownText.gameObject, 0.2f, new Color(_countdownText.color.r, _countdownText.color.g, _countdownText.color.b, 0));
	}

	/// <summary>
	/// Forwards directly; unlike SetFeedback, nothing is queued.
	/// </summary>
	public void SetFeedbackSmall(string message, Color color) 
    {
         AnimateFeedbackSmallLbl(message, color);
    }

    /// <summary>
    /// Besides showing or hiding the button, sets the drift light to opaque white or fully
    /// transparent white.
    /// </summary>
    public void ToggleEnableBrake(bool enabled) 
    {
        if (enabled)
        {
            _driftButtonLight.color = Color.white;
        }
        else
        {
            _driftButtonLight.color = new Color(1, 1, 1, 0);
        }	

        _driftBtnEnabled = enabled;

        ShowButton(_eBrake, enabled, false);
    }

    /// <summary>
    /// Also hides both full shift arrows, wiping any colour left by UpdateShiftArrowWarning.
    /// </summary>
    public void ToggleEnableGear(bool enableGear) 
    { 
        _shiftingEnabled = enableGear;

        ShowButton(_shifter, enableGear, false);

        _shiftUpArrowFull.color = new Color(1, 1, 1, 0);
        _shiftDownArrowFull.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// Changes only visibility; _launchBtnEnabled stays as it was.
    /// </summary>
    public void FadeLaunchBtn(bool enable) 
    {
        ShowButton(_launchBtn, enable, false);
    }

    /// <summary>
    /// Showing is immediate, while hiding goes through ShowButton with its last argument true.
    /// </summary>
    public void ToggleEnableLaunchBtn(bool enable) 
    {
        _launchBtnEnabled = enable;

        if (enable) 
        {
            ShowButtonImmediate(_launchBtn, enable);
        }
        else 
        {
            ShowButton(_launchBtn, enable, true);
        }
    }

    /// <summary>
    /// Enabling needs the car to have NOS or super NOS to be usable; otherwise the call is ignored
    /// and _nosEnabled keeps its value. Disabling always applies.
    /// </summary>
    public void ToggleEnableNOS(bool enabled) 
    {
		if(enabled){
			if(_callBackHudManager._localPlayerCar.CarNOS.HasNOS() || _callBackHudManager.CanUseSuperNOS())
			{
				_nosEnabled = enabled;			

				ShowButton(_nosButton, enabled, false);
			}
		}else{
			_nosEnabled = enabled;			

			ShowButton(_nosButton, enabled, false);
		}
			
    }

    /// <summary>
    /// Enabling needs double NOS to be usable and NOS to be present; disabling always applies.
    /// </summary>
    public void ToggleEnableDoubleNOS(bool enabled) 
    {
        if (enabled)
        {
            if (_callBackHudManager._localPlayerCar.CarNOS.CanUseDoubleNOS() && _callBackHudManager._localPlayerCar.CarNOS.HasNOS())
            {
                _doubleNosEnabled = enabled;

                ShowButton(_doubleNosButton, enabled, false);
            }
        }
        else
        {
            _doubleNosEnabled = enabled;

            ShowButton(_doubleNosButton, enabled, false);
        }
    }
	
	#endregion
}
