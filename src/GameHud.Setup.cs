/*
 * Builds and drives the in-race HUD: the RPM setter turns engine RPM into shift-timing feedback
 * and a speed-needle angle. AnimateIn starts DoAnimateIn only once; that coroutine records each
 * control's resting position, enables the controls, slides them in from off-screen and starts
 * SetUpTachometer. SetUpTachometer builds the tachometer teeth and numbers at run time into
 * _tachometerTeeth and _tachometerNumbers, reveals the numbers and then fills the red line while
 * retinting both lists. Initialize sets up the top bar for the current race type and ends by
 * starting WaitToEnableSkipping. SetupLapMarkers is called from both DoAnimateIn and Initialize
 * for lap races.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sequence;
using EB.Sparx;
using UnityEngine;
using Time = UnityEngine.Time;

//
// This class is for controlling hud elements during the game.  shows and hides depending on race
// type and such. THIS DOES NOT DEAL WITH MENU STUFF like in carshop
//
public partial class GameHud : MonoBehaviour
{
	/// <summary>
	/// One label per big tooth, added in creation order so the reveal loop in SetUpTachometer fades
	/// the numbers in from the lowest to the highest.
	/// </summary>
	private List<UILabel>	_tachometerNumbers = new List<UILabel>();
	/// <summary>
	/// Holds both big and small tooth sprites; each frame of the red-line fill walks this list to
	/// retint them.
	/// </summary>
	private List<UISprite>	_tachometerTeeth = new List<UISprite>();
	
	/// <summary>
	/// Write-only: each write updates the shift feedback, the debug RPM label and the speed needle.
	/// </summary>
	public float RPM
	{
        set
        {
            // A disabled HUD, a missing manager or an engine that is off returns before any
            // update, so the needle and the label also stay frozen.
            if (!_enabled || _callBackHudManager == null || _callBackHudManager._localPlayerCar.EngineOn == false)
            {
                return;
            }
            // Shift timing is judged only when not drifting, not approaching a drift, not skidding
            // and moving faster than 5. Every other case forces Waiting.
            if (_callBackHudManager._localPlayerController.DriftState == PlayerController.DRIFT_STATE.NONE)
            {
                if (_approachingDrift == false)
                {
                    if (!_callBackHudManager.Skidding)
                    {
                        if (_callBackHudManager._localPlayerCar.Speed > 5.0f)
                        {
                            // First gear uses wider bands. With PerfectShiftRPM 6000: up to 4500
                            // is Waiting, up to 5700 is Charging, up to 6000 is Ready and up to
                            // 6120 is LateShift.
                            if (_callBackHudManager._localPlayerCar.Gear == 1)
                            {
                                if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 0.75f)
                                {
                                    ToggleShiftFeedback(ShiftProgressType.Waiting);
                                }
                                else if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 0.95f)
                                {
                                    ToggleShiftFeedback(ShiftProgressType.Charging);
                                }
                                else if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 1.0f)
                                {
                                    ToggleShiftFeedback(ShiftProgressType.Ready);
                                }
                                else if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 1.02f)
                                {
                                    // While RPM is in the LateShift band, every write also fires
                                    // the OnRedlining sequence event.
                                    ToggleShiftFeedback(ShiftProgressType.LateShift);
                                    
                                    UpdateShiftArrowWarning();
                                    EB.Sequence.Component.Activate(this.gameObject, "OnRedlining", typeof(SequenceEvent_GameEvent));
                                    
                                }
                                else
                                {
                                    // Beyond 102% no feedback state is set, so the previous state
                                    // stays shown and only the arrow warning is updated.
                                    UpdateShiftArrowWarning();
                                }

                            }
                            else
                            {
                                // Higher gears use narrower bands. With PerfectShiftRPM 6000:
                                // Waiting up to 5550, Charging up to 5850, Ready up to 6000 and
                                // LateShift up to 6120.
                                if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 0.925f)
                                {
                                    ToggleShiftFeedback(ShiftProgressType.Waiting);
                                }
                                else if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 0.975f)
                                {
                                    ToggleShiftFeedback(ShiftProgressType.Charging);
                                }
                                else if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 1.0f)
                                {
                                    ToggleShiftFeedback(ShiftProgressType.Ready);
                                }
                                else if (value <= _callBackHudManager._localPlayerCar.PerfectShiftRPM * 1.02f)
                                {
                                    ToggleShiftFeedback(ShiftProgressType.LateShift);
                                    
                                    UpdateShiftArrowWarning();
                                    EB.Sequence.Component.Activate(this.gameObject, "OnRedlining", typeof(SequenceEvent_GameEvent));
                                    
                                }
                                else
                                {
                                    UpdateShiftArrowWarning();
                                }
    				        
                            }
                        }
                        else
                        {
                            // Below speed 5 the car is treated as not yet ready to shift.
                            ToggleShiftFeedback(ShiftProgressType.Waiting);
                        }
                    }
                    else
                    {
                        ToggleShiftFeedback(ShiftProgressType.Waiting);
                    }
                }
                else
                {
                    ToggleShiftFeedback(ShiftProgressType.Waiting);
                }
            }
            else
            {
                ToggleShiftFeedback(ShiftProgressType.Waiting);
            }
		
		    // Shows the raw value with two decimals, for example "RPM: 5432.10".
		    if (_rpmLbl != null)
		    {	
			    _rpmLbl.text = string.Format("RPM: {0:0.00}", value);
		    }
		
    		// The angle is not recomputed while _speedNeedleAnimating is set; it is set below just
    		// before AnimateNeedle starts.
    		if(_speedNeedleAnimating == false)
    		{
	    		// The angle falls from MIN_SPEED_NEEDLE_ANGLE as RPM rises. Mathf.Clamp takes
	    		// (value, min, max), so MAX_SPEED_NEEDLE_ANGLE acts as the lower bound and MIN as
	    		// the upper.
	    		_curSpeedNeedleAngle = Mathf.Clamp(MIN_SPEED_NEEDLE_ANGLE - (_speedNeedleAngleMultiplier * value), 
		    									   MAX_SPEED_NEEDLE_ANGLE, 
		    									   MIN_SPEED_NEEDLE_ANGLE);	
		    	
		    	// A jump larger than MIN_DELTA_RPM_TO_ANIMATE is animated only once the race has
		    	// started. Before that, the needle always snaps.
		    	if(Mathf.Abs(_prevSpeedNeedleAngle - _curSpeedNeedleAngle) > MIN_DELTA_RPM_TO_ANIMATE &&
		    	   RaceStarted())
		    	{
		    		_speedNeedleAnimating = true;
		    		// Stopping by name matches the string-started coroutine, so a running needle
		    		// animation is restarted rather than doubled.
		    		StopCoroutine("AnimateNeedle");
		    		StartCoroutine("AnimateNeedle");
		    	}
		    	else
		    	{
		    		// Stores the snapped angle so that the next write measures its jump from here.
		    		_prevSpeedNeedleAngle = _curSpeedNeedleAngle;
		    		if(_speedNeedle!=null)
		    		{
		    			// Only the z rotation changes; x and y keep the needle's original
		    			// rotation.
		    			_speedNeedle.transform.localRotation = Quaternion.Euler( new Vector3( _speedNeedleOrigAngle.x, _speedNeedleOrigAngle.y, _curSpeedNeedleAngle ) );
		    		}
		    	}
		    }
        }
	}
	
	/// <summary>
	/// Started at the end of Initialize, so the intro can be skipped no earlier than one second
	/// after it.
	/// </summary>
	IEnumerator WaitToEnableSkipping()
	{
		yield return new WaitForSeconds(1.0f);
		
		_canSkipIntro = true;
	}
	
	/// <summary>
	/// _animateIn holds the started Coroutine and is not reset here, so later calls do nothing.
	/// </summary>
	public void AnimateIn()
	{
		if(_animateIn == null)
		{
			_animateIn = StartCoroutine("DoAnimateIn");
		}
	}
	
	IEnumerator DoAnimateIn()
	{
		// Positions are read after a frame end and controls are enabled after another. The
		// recorded origins are the targets the slide-in animations below return to.
		yield return new WaitForEndOfFrame();
		
		_launchOrigLoc = _launchBtn.transform.localPosition;	
		_nosOrigLoc = _nosButton.transform.localPosition;
		_doubleNosOrigLoc = _doubleNosButton.transform.localPosition;
		_eBrakeOrigLoc = _eBrake.transform.localPosition;	
		_shifterOrigLoc = _shifter.transform.localPosition;
		_shiftArrowsOrigLoc = _shiftArrows.transform.localPosition;
		
		yield return new WaitForEndOfFrame();
		
		
		EnableButtonImmediate(_launchBtn, true);
		EnableButtonImmediate(_shiftArrows, true);
		EnableButtonImmediate(_activeTopBar, true);
		EnableButtonImmediate(_tachometer, true);
		EnableButtonImmediate(_shifter, true);
		
		// Without NOS, the button is not enabled; ToggleNOSButton(true) is called on its NOSButton
		// instead.
		if (RaceManager.Instance.LocalPlayerCarEngine.CarNOS.HasNOS())
		{
			EnableButtonImmediate(_nosButton, true);
		}
		else
		{
			_nosButton.GetComponent<NOSButton>().ToggleNOSButton(true);
		}
		
		if (RaceManager.Instance.LocalPlayerCarEngine.CarNOS.CanUseDoubleNOS())
		{
			EnableButtonImmediate(_doubleNosButton, true);
		}
		
		// For drift laps, _distanceBarBG and _opponentDistance must be bound before
		// SetupLapMarkers, which reads them for this race type.
		if(_raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
		{
			GameObject driftLapProgressBars = Util.GetObjectExactMatch(_topBar_Heist, "Drift_Lap_Progress_Bars");
			driftLapProgressBars.SetActive(true);
			_youDistance 		= Util.GetObjectExactMatch(driftLapProgressBars, 	"You_bar_DLP");
			_opponentDistance 	= Util.GetObjectExactMatch(driftLapProgressBars, 	"Opponent_bar_DLP");
			_distanceBarBG 		= Util.GetObjectExactMatch(driftLapProgressBars, 	"You_bg_DLP");
			SetupLapMarkers();	
		}
		else if (_raceType == RaceDB.RACE_TYPE.LAP)
		{
			SetupLapMarkers();
		}
		
		// Every UIAnchor except those on objects whose name contains "Gate" is disabled, so
		// anchors do not reposition the sliding widgets. Gate markers keep the offsets set by
		// SetupLapMarkers and Initialize.
		UIAnchor[] uiAnchors = gameObject.GetComponentsInChildren<UIAnchor>();
		foreach(UIAnchor anchor in uiAnchors)
		{
			if(anchor != null)
			{
				if(!anchor.gameObject.name.Contains("Gate"))
				{
					anchor.enabled = false;
				}
			}
		}
		
        if (_activeTopBar != null)
        {
            Vector3 topBarOrigLoc = this._activeTopBar.transform.localPosition;

            // The top bar drops in from 200 units above over 1 second; its completion callback,
            // wrapped against this component, sets _hasCompletedIntroAnim.
            AnimatePosition.Do(_activeTopBar, EZAnimation.ANIM_MODE.FromTo, topBarOrigLoc + new Vector3(0, 200, 0),
                                topBarOrigLoc, EZAnimation.sinusInOut, 1.0f, 0, null,
                                SafeAction.Wrap<EZAnimation>(this, (anim) => _hasCompletedIntroAnim = true));
        }
		
		_tachometerOrigLoc = _tachometer.transform.localPosition;
		// The tachometer rises from 500 below and the NOS button comes from the left; the other
		// controls come from 250 to the right, each over 1 second.
		AnimatePosition.Do(_tachometer, EZAnimation.ANIM_MODE.FromTo, 	_tachometerOrigLoc + new Vector3(0, -500, 0), 	_tachometerOrigLoc, 	EZAnimation.sinusInOut, 1.0f, 0);
		AnimatePosition.Do(_launchBtn, 	EZAnimation.ANIM_MODE.FromTo,	_launchOrigLoc + 		 new Vector3(250, 0, 0), 		_launchOrigLoc, 		EZAnimation.sinusInOut, 1.0f, 0);
		AnimatePosition.Do(_shifter, 	EZAnimation.ANIM_MODE.FromTo,	_shifterOrigLoc + 		 new Vector3(250, 0, 0), 		_shifterOrigLoc, 		EZAnimation.sinusInOut, 1.0f, 0);
		AnimatePosition.Do(_nosButton, 	EZAnimation.ANIM_MODE.FromTo,	_nosOrigLoc +			 new Vector3(-250, 0, 0), 		_nosOrigLoc, 			EZAnimation.sinusInOut, 1.0f, 0);
		AnimatePosition.Do(_doubleNosButton, EZAnimation.ANIM_MODE.FromTo,	_doubleNosOrigLoc +		 new Vector3(250, 0, 0), 	_doubleNosOrigLoc, 		EZAnimation.sinusInOut, 1.0f, 0);
		AnimatePosition.Do(_eBrake, 	EZAnimation.ANIM_MODE.FromTo, 	_eBrakeOrigLoc + 		 new Vector3(250, 0, 0), 		_eBrakeOrigLoc, 		EZAnimation.sinusInOut, 1.0f, 0);
		AnimatePosition.Do(_shiftArrows,EZAnimation.ANIM_MODE.FromTo,	_shiftArrowsOrigLoc + 	 new Vector3(250, 0, 0), 		_shiftArrowsOrigLoc,	EZAnimation.sinusInOut, 1.0f, 0);		
		// The tachometer build runs alongside the slide-in animations rather than after them.
		StartCoroutine("SetUpTachometer");
		
		if(RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.LAP ||
		   RaceManager.Instance.RaceData.RaceType == RaceDB.RACE_TYPE.DRIFT_LAP)
		{
			_lapsLabel.SetActive(true);
			_lapsDivider.SetActive(true);
			_lapLabel.gameObject.SetActive(true);
		}
		
		// Controls become visible but start disabled; enabling them is left to other code.
		ToggleEnableGear(false);
		ToggleEnableBrake(false);
		ToggleEnableNOS(false);
		ToggleEnableDoubleNOS(false);
		
		EB.Sequence.Component.Activate(this.gameObject, "OnHudDisplayed", typeof(SequenceEvent_GameEvent));
	}
	
	IEnumerator SetUpTachometer()
	{
		// The needle and background start dark grey and then tween to white one after the other,
		// taking 0.15 seconds each.
		_tachBG.		GetComponent<UISprite>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
		_speedNeedle.	GetComponent<UISprite>().color = new Color(0.25f, 0.25f, 0.25f, 1f);
		
		// The red line starts empty, at depth 0, below the teeth at depth 5.
		_redLineFill.fillAmount = 0;
		_redLineFill.depth = 0;		// reset so it's behind each tooth
		
		yield return new WaitForSeconds(0.5f);
		
		TweenColor.Begin(_speedNeedle, 0.15f, Color.white);
		yield return new WaitForSeconds(0.15f);
		
		TweenColor.Begin(_tachBG, 0.15f, Color.white);
		yield return new WaitForSeconds(0.15f);
		
		// There is one big tooth per whole 1000 RPM, a small tooth between each pair, and one
		// extra. For example, _maxDisplayedRPM 8500 truncates to 8, giving 17 teeth with big teeth
		// labelled 0 to 8.
		int 		numTeeth = (int)(_callBackHudManager._localPlayerCar.CarTorque._maxDisplayedRPM / 1000) * 2 + 1;
		
		// teeth (every other tooth has number)
		for(int i = 0; i < numTeeth; ++i)
		{
			float 	angle = 0;
			GameObject newTooth;
			
			// Even indices get a big tooth with the number i / 2; odd indices get only a small
			// tooth.
			if(i % 2 == 0)		// idcs of 0, 2, 4, ... are the big teeth
			{
				// create new 'big' tooth
				newTooth = new GameObject(i.ToString("00") + "_tooth_big");
				newTooth.transform.parent = _tachometer.transform;
				newTooth.transform.localPosition = Vector3.zero;
				newTooth.transform.localScale = Vector3.one;
		
				GameObject bigTooth = new GameObject("BigTooth");
				bigTooth.transform.parent = newTooth.transform;
				bigTooth.transform.localPosition = new Vector3(0, 126, 0);
				bigTooth.transform.localScale = new Vector3(23, 27, 1);
				bigTooth.layer = LayerMask.NameToLayer("GUI");

				UISprite sprite = bigTooth.AddComponent<UISprite>();
				sprite.atlas = _hudAtlas;
				sprite.spriteName = "blue_pin";
				sprite.pivot = UIWidget.Pivot.Top;
				sprite.depth = 5;
				_tachometerTeeth.Add(sprite);

				// Number
				GameObject number = new GameObject("Number");
				number.transform.parent = newTooth.transform;
				number.transform.localPosition = new Vector3(0, 105, -1);
				number.transform.localScale = new Vector3(_rpmNumberSize, _rpmNumberSize, 1);
				number.layer = LayerMask.NameToLayer("GUI");

				UILabel label = number.AddComponent<UILabel>();
				label.font = _rpmNumberFontBase;
				label.text = (i / 2).ToString();
				// Alpha 0 keeps the number hidden until the reveal loop below gives it an opaque
				// colour.
				label.color = new Color(1, 1, 1, 0);
				label.depth = 5;
				_tachometerNumbers.Add(label);

				// Angle and color
				angle = (float)i / (float)(numTeeth - 1) * 208;

				// Number's color change script
				TachometerColorChanger tcc = number.AddComponent<TachometerColorChanger>();
				// The angle spreads the teeth evenly over 208 degrees. With 17 teeth, index 4 gets
				// 4 / 16 * 208 = 52.
				tcc.Angle = angle;
				TachometerColorChanger tcc2 = bigTooth.AddComponent<TachometerColorChanger>();
				tcc2.Angle = angle;
		
			}
			else				// all other teeth
			{
                newTooth = new GameObject(i.ToString("00") + "_tooth_small");
                newTooth.transform.parent = _tachometer.transform;
                newTooth.transform.localPosition = Vector3.zero;
                newTooth.transform.localScale = Vector3.one;

                GameObject smallTooth = new GameObject("SmallTooth");
                smallTooth.transform.parent = newTooth.transform;
                smallTooth.transform.localPosition = new Vector3(0, 126, 0);
                smallTooth.transform.localScale = new Vector3(25, 27, 1);
                smallTooth.layer = LayerMask.NameToLayer("GUI");

                UISprite sprite = smallTooth.AddComponent<UISprite>();
                sprite.atlas = _hudAtlas;
                sprite.spriteName = "blue_pin_long";
                sprite.pivot = UIWidget.Pivot.Top;
                sprite.depth = 5;
                _tachometerTeeth.Add(sprite);

                angle = (float)i / (float)(numTeeth - 1) * 208;

                TachometerColorChanger tcc = smallTooth.AddComponent<TachometerColorChanger>();
                tcc.Angle = angle;
			}	// end if tooth has number
			
			// Tooth angling
			newTooth.transform.localEulerAngles = new Vector3(0, 0, 180);
			// Each tooth starts at 180 and turns to 104 - angle, so the teeth span +104 to -104.
			// The per-index value i * 0.04 staggers them into a sweep.
			AnimateRotation.Do(newTooth, EZAnimation.ANIM_MODE.To, new Vector3(0, 0, 104 - angle), EZAnimation.sinusInOut, 
								0, i * 0.04f);
			
		}	// end tooth loop
			
		// Delay to allow last rpm number to appear before remaining numbers colors are changed to 'cool'
		yield return new WaitForSeconds(0.4f);
		
		// Numbers are revealed 0.08 seconds apart. Each one's world rotation is zeroed so the text
		// stays upright on its rotated parent, and its new colour is stored as OriginalColor for
		// the colour changer.
		foreach (UILabel lab in _tachometerNumbers)
		{
            if (lab != null)
            {
                lab.transform.eulerAngles = Vector3.zero;
                lab.color = new Color(0.7411765f, 0.98039216f, 1, 1);
                TachometerColorChanger tcc = lab.GetComponent<TachometerColorChanger>();
                if (tcc != null) tcc.OriginalColor = lab.color;
				
                yield return new WaitForSeconds(0.08f);
            }
					
		}
        
		// Red Line Fill up
		float		redLineFillValue = (1.0f - _callBackHudManager._localPlayerCar.CarTorque.RedZone / _callBackHudManager._localPlayerCar.CarTorque.MaxDisplayedRPM) * 
									    208.0f / 90.0f + 0.1f;
		// The fill target is (1 - RedZone / MaxDisplayedRPM) * 208 / 90 + 0.1. With RedZone 7000
		// and MaxDisplayedRPM 8000 this is 0.125 * 2.311 + 0.1 ≈ 0.389. Timer adds frame time, so
		// the fill takes about that many seconds.
		float timer = 0;
		while (timer < redLineFillValue)
		{
			timer += Time.deltaTime;
			
			// On the last frame the fill is set to the exact target instead of the overshooting
			// timer.
			if (timer > redLineFillValue)
			{
				_redLineFill.fillAmount = redLineFillValue;
			}
			else
			{
				_redLineFill.fillAmount = timer;
			}
			//red line filling up feedback
			foreach (UISprite tooth in _tachometerTeeth)
			{
				if (tooth != null)
				{
					TachometerColorChanger tcc = tooth.GetComponent<TachometerColorChanger>();
					if (tcc != null) 
					{
						// The first UpdateTint argument starts at 217 and drops by 90 per second
						// of timer, to about 182 at 0.389. The resulting sprite is then stored as
						// the tooth's original.
						tcc.UpdateTint(Color.red, 217.0f - 90.0f * timer, 208);
						tcc.OriginalSpriteName = tooth.spriteName;
					}
				}
			}
			foreach (UILabel number in _tachometerNumbers)
			{
				if (number != null)
				{
					TachometerColorChanger tcc = number.GetComponent<TachometerColorChanger>();
					if (tcc != null) 
					{
						// Same moving threshold as the teeth; the tinted colour becomes the
						// number's stored original.
						tcc.UpdateTint(Color.red, 217.0f - 90.0f * timer, 208);
						tcc.OriginalColor = number.color;
					}
				}
			}
			yield return new WaitForEndOfFrame();
			
			// Both panels are looked up and marked static on every pass of the fill loop, so they
			// are marked only if the loop runs at least once.
			GameObject staticPanel = Util.GetObjectExactMatch(this.gameObject, "StaticPanel");
			if(staticPanel != null)
			{
				staticPanel.isStatic = true;
				staticPanel.GetComponent<UIPanel>().widgetsAreStatic = true;
			}
			GameObject topStaticPanel = Util.GetObjectExactMatch(this._activeTopBar, "BG_Panel");
			if(topStaticPanel != null)
			{
				topStaticPanel.isStatic = true;
				topStaticPanel.GetComponent<UIPanel>().widgetsAreStatic = true;
			}
		}
	}
	
	/// <summary>
	/// Caches both track lengths and sets _initialized before any race-type branch runs.
	/// </summary>
	void Initialize()
	{
		_totalTrackDistance = RaceManager.Instance.RaceTrackInfo._totalTrackLength;
		_totalTrackDistanceAI = RaceManager.Instance.RaceTrackInfo._totalTrackLengthAI;
		
		_initialized = true;
		int gateNum = 0;
		
		if (_raceType == RaceDB.RACE_TYPE.HEIST)
		{
			NGUITools.SetActive(_topBar_DragDrift, false);
			NGUITools.SetActive(_topBar_Solo, false);
			NGUITools.SetActive(_topBar_Heist, true);
			
			// Each heist gate is placed at its fraction of the track. For example, 1500 on a 6000
			// track gives xpos 0.25 and an offset of -0.25 from the centre. A null gate or a zero
			// track length returns from Initialize entirely, which also skips
			// WaitToEnableSkipping.
			foreach(GateHeist g in RaceManager.Instance.GateHeistList)
			{
				if(g == null)
				{
					return;
				}
				if(_totalTrackDistance == 0)
				{
					return;
				}
                float xpos = g.DistanceFromStartLine / _totalTrackDistance;
				
				// _gates is indexed in GateHeistList order, so it needs at least as many entries
				// as that list.
				UIAnchor anchor = _gates[gateNum].GetComponent<UIAnchor>();
                if (anchor != null)
                {
					anchor.relativeOffset = new Vector2(-0.5f + xpos, 0);
				}
				if(_gates[gateNum] != null)
				{
					_gates[gateNum].color = _great;
				}
				gateNum++;
            }
        }
#region WAREHOUSE SPECIFIC HUD
		else if (_raceType == RaceDB.RACE_TYPE.WAREHOUSE)
		{
			 // Warehouse races show the first entry of _heistGateTimeList as the target time.
			 _targetTimeLbl.text = RaceManager.Instance.RaceTrackInfo._heistGateTimeList[0].ToString("0:00.000");
		}
#endregion
#region LAP SPECIFIC HUD
		else if (_raceType == RaceDB.RACE_TYPE.LAP)
		{
			// Lap races get lap markers and a "1 / N" lap label; the time label is retitled and
			// moved, and the distance bar's parent is widened to an x scale of 1.38.
			SetupLapMarkers();
			
			_lapLabel.text = Localizer.FormatNumber(1, true) + " / " + Localizer.FormatNumber(_numLaps, true);
			
			GameObject stageTimeLabelHeist = Util.GetObjectExactMatch(this.gameObject, "Stage_Time_Label_Heist");
			stageTimeLabelHeist.GetComponent<UILabel>().text = "ID_UI_HUD_TIME_LEFT";
			stageTimeLabelHeist.transform.localPosition 	 = new Vector3(-47f, stageTimeLabelHeist.transform.localPosition.y, stageTimeLabelHeist.transform.localPosition.z);

            _youDistance_Heist.transform.parent.localScale = new Vector3(1.38f, _youDistance_Heist.transform.parent.localScale.y, _youDistance_Heist.transform.parent.localScale.z);
		}
#endregion
#region DRIFT_LAP SPECIFIC HUD
		else if (_raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
		{
			_lapLabel.text = Localizer.FormatNumber(1, true) + " / " + Localizer.FormatNumber(_numLaps, true);
			
			GameObject stageTimeLabelHeist = Util.GetObjectExactMatch(this.gameObject, "Stage_Time_Label_Heist");
			
			// Drift laps hide the heist distance bar and its You arrow and label, because the DLP
			// bars activated in DoAnimateIn replace them.
			_youDistance_Heist.SetActive(false);
			_distanceBarBG_Heist.SetActive(false);
			
			GameObject youArrow = Util.GetObjectExactMatch(_topBar_Heist, "You_Arrow");
			if(youArrow != null) youArrow.SetActive(false);
			
			GameObject youLabel = Util.GetObjectExactMatch(_topBar_Heist, "You_Label");
			if(youLabel != null) youLabel.SetActive(false);
			
			UILabel you = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_topBar_Heist, "You_Label_DLP"));
			string name = Hub.Instance.LoginManager.LocalUser.Name.ToUpper();
			// An empty local user name falls back to the uppercased localization key.
			if(string.IsNullOrEmpty(name))
			{
				you.text = "ID_UI_INFO_PANEL_YOU".ToUpper();
			}
			else
			{
				you.text = Hub.Instance.LoginManager.LocalUser.Name.ToUpper();
			}
			
			
			UILabel opponent = Util.FindComponent<UILabel>(Util.GetObjectExactMatch(_topBar_Heist, "Opponent_Label_DLP"));
			
			// An opponent user is looked up only in RACE_WARS mode; otherwise, or if the user has
			// no name, the generic key is shown.
			User user = RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.RACE_WARS ? Hub.Instance.UserManager.GetUser(RaceWarsManager.Instance.CurrentOpponent.carRecord.ToHashtable() as Hashtable) : null;
			if (user != null && user.HasName)
			{
				opponent.text = user.Name.ToUpper();
			}
			else
			{
				opponent.text = "ID_UI_HUD_OPPONENT";
			}
		}
#endregion
#region SPEED TRAP SPECIFIC HUD
		else if (_raceType == RaceDB.RACE_TYPE.SPEED_TRAP)
		{
			//Set up display text
			GameObject stageTimeLabelHeist = Util.GetObjectExactMatch(this.gameObject, "Stage_Time_Label_Heist");
			stageTimeLabelHeist.GetComponent<UILabel>().text = "ID_UI_HUD_TARGET_SPEED";
			
			_totalTimeLbl_Heist.	font = _targetSpeedFontBase;
			_totalTimeLbl_Heist.	pivot = UIWidget.Pivot.TopRight;
			_totalTimeLbl_Heist.	transform.localScale = new Vector3(30, 30, 1);
			// The unit key is written first and then prefixed with the target speed, giving, for
			// example, "120 ID_UI_HUD_SPDTYPE_MPH".
			_totalTimeLbl_Heist.	text = Options.UseImperial ? "ID_UI_HUD_SPDTYPE_MPH" : "ID_UI_HUD_SPDTYPE_KMH";
			_totalTimeLbl_Heist.	text = GetTargetSpeedInPreferredUnits() + " " + _totalTimeLbl_Heist.text;
			_totalTimeLbl_Heist.	transform.localPosition = new Vector3(-32.0f, -30.0f, -132.0f);
			
			Vector3 originalScale = _speedTargetPrompt.transform.localScale;
			
			// The prompt starts flattened to zero height and grows back to its original scale.
			_speedTargetPrompt.transform.localScale = new Vector3(_speedTargetPrompt.transform.localScale.x, 0, 1);
			_speedTargetPrompt.SetActive(true);
			
			_speedTargetPrompt_Label.text = Options.UseImperial ? "ID_UI_HUD_SPDTYPE_MPH" : "ID_UI_HUD_SPDTYPE_KMH";
			_speedTargetPrompt_Label.text = GetTargetSpeedInPreferredUnits().ToString() + " " + _speedTargetPrompt_Label.text;
			
			AnimateScale.Do(_speedTargetPrompt, EZAnimation.ANIM_MODE.To, originalScale, EZAnimation.sinusInOut, 0.5f, 0.5f);
		}
#endregion

		// Reached only when no heist branch returned early.
		StartCoroutine("WaitToEnableSkipping");	
	}
	
	/// <summary>
	/// Markers sit at i / _numLaps for i from 1 to _numLaps - 1 and use _gates[i - 1]. For 3 laps
	/// this gives offsets of about -0.167 and +0.167; with one lap or fewer, no markers are placed.
	/// </summary>
	private void SetupLapMarkers()
	{
		for (int i = 1; i < _numLaps; i++)
		{
			float lapPercent = (float)i / (float)_numLaps;
			UIAnchor anchor = _gates[i-1].GetComponent<UIAnchor>();
			
			if(_raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
			{
				// In drift laps each marker anchors to the DLP background bar that DoAnimateIn
				// binds before calling here.
				anchor.widgetContainer = _distanceBarBG.GetComponent<UIWidget>();
			}
			anchor.enabled = true;
			
            if (anchor != null)
            {
                anchor.relativeOffset = new Vector2(-0.5f + lapPercent, 0);
				_gates[i-1].color = _great;
				EB.Debug.Log("Setting Gate: " + _gates[i-1].name + " to color: " + _great.ToString());
				
				if(_raceType == RaceDB.RACE_TYPE.DRIFT_LAP)
				{
					//Duplicate and move up to line up with the progress bar
					GameObject lineSeg  = (GameObject)GameObject.Instantiate(_gates[i-1].gameObject, _gates[i-1].transform.position, _gates[i-1].transform.rotation);
					lineSeg.transform.parent = _gates[i-1].transform.parent;
					lineSeg.transform.localScale = _gates[i-1].transform.localScale;
					lineSeg.transform.localPosition = new Vector3(lineSeg.transform.localPosition.x, _opponentDistance.transform.localPosition.y, lineSeg.transform.localPosition.z);
					
					UIAnchor secAnchor = lineSeg.GetComponent<UIAnchor>();
					secAnchor.relativeOffset  = new Vector2(secAnchor.relativeOffset.x, 1.7f);
				}
			}
			
		}
	}
	
	/// <summary>
	/// heistGateTimes[0] is read as the target speed and floored; imperial display divides it by
	/// 1.6, so 130 becomes 81.
	/// </summary>
	public static int GetTargetSpeedInPreferredUnits()
	{
		return Mathf.FloorToInt(Options.UseImperial ? (RaceManager.Instance.RaceData.heistGateTimes[0] / 1.6f) : RaceManager.Instance.RaceData.heistGateTimes[0]);
	}
	
	/// <summary>
	/// The info panels coroutine is started by name for every race except tutorial_01.
	/// </summary>
	public void OnInfoPanelsOpen()
	{
		if (Profile.Instance.CurrentRaceId != "tutorial_01")
		{
			StartCoroutine("ShowInfoPanels");
		}
	}
}
