/*
 * Drives one map marker: it shows a location's race title, a progress bar and a timer or percent
 * label, all coloured by a class taken from the first letter of the parent's map id. Start caches
 * the camera, the MapManager, the parent MapElement and named child sprites, so it must run before
 * Initialize, which uses them. Initialize fills the labels and colours and sets _initialized, and
 * Update does nothing until that flag is set. Each frame, Update turns the icon to face the
 * camera, pulses a radar ring while the icon is selected, and refreshes countdowns for online,
 * test track, race wars and boss pink slip modes. Select applies the selected or unselected look,
 * and on collapsible icons it runs a coroutine that opens or closes the sub icons and dims every
 * other icon.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MapIcon : MonoBehaviour 
{
	/// <summary>
	/// Remaining-time threshold, in the units of EB.Time.Now, below which the online and test track
	/// timers turn the label and the bar red.
	/// </summary>
	private const int ONLINE_RACE_WARNING_TIME = 10;
	public UISprite _background;
	public UISprite _icon;
	/// <summary>
	/// Index 2 is the pulsing ring, so at least three entries are expected. The other rings only
	/// get their alpha and their flat rotation.
	/// </summary>
	public UISprite[] _radarCircles;
	
	/// <summary>
	/// Filled by SetClass from the first character of the parent's map id, and used for every class
	/// colour lookup.
	/// </summary>
	public MapManager.Class _thisClass;
	public RaceDB.RACE_MODE _thisRaceMode;
	public UILabel _raceTypeLbl;
	public UILabel _raceProgressLbl;
	public UISprite _underline;
	public UIFilledSprite _progressBar;
	
	private UISprite _pinBG;
	private UISprite _glow;
	private UISlicedSprite _timerBG;
	
	public GameObject _newMissionHolder;
	
	/// <summary>
	/// Pulse phase, kept in [0, _pulseTime) by Update and reset to 0 when the icon is deselected.
	/// </summary>
	private float _timer;
	private float _pulseTime = 1.0f;
	/// <summary>
	/// Starts true, so the limited-time countdown in Update is skipped unless Initialize finds an
	/// unexpired boss pink slip.
	/// </summary>
	private bool _timeExpired = true;
	private MapDBObject.RaceType _thisRaceType;
	private Camera _mainCamera;
	private bool _selected;
	private MapManager _mm;
	private MapElement _parent;
	private RaceDB.RaceData _thisRace;
	
	/// <summary>
	/// Set at the end of Initialize. Update checks it because the fields it uses are filled there.
	/// </summary>
	private bool _initialized = false;
	
	private Color _initialTypeColor;
	
	private readonly Color ONLINE_RACE_WARNING_COLOR = Color.red;
	
	/// <summary>
	/// Dark background used when an icon is not a story race, and for external-link icons.
	/// </summary>
	private Color _defaultColor = new Color(0.1f, 0.1f, 0.1f);
	public Color _classColor;
	
	
	// Properties
	
	public bool IsSelected
	{
		get
		{
			return _selected;
		}
		set
		{
			_selected = value;
		}
	}
	
	public MapElement Parent
	{
		get
		{
			return _parent;
		}
	}
	
	public bool _isCollapsible = false;
	public MapSubIcon[] _subIcons;
	public MapSubIcon[] SubIcons
	{
		get
		{
			return _subIcons;
		}
	}
	
	private bool _animatingSubIcons = false;
	private bool _subIconsOpen = false;
	private UISprite _lineSprite;
	
	// Use this for initialization
	void Start() 
	{
		_mainCamera = Camera.mainCamera;
		// Searches from the root of the hierarchy, and the icon's direct parent must carry a
		// MapElement, because Initialize reads its _mapId.
		_mm = transform.root.GetComponentInChildren<MapManager>();
		_parent = transform.parent.GetComponent<MapElement>();
		
		// Children are found by exact name. The glow and the timer background may be missing
		// (later code null-checks them), but PinBG is used without a check in Initialize.
		_pinBG = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(gameObject, "PinBG"));
		_glow = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(gameObject, "selectedGlow"));
		var timerObject = EB.Util.GetObjectExactMatch(gameObject, "TimerHolder");
		if (timerObject != null)
		{
			_timerBG = EB.Util.FindComponent<UISlicedSprite>(EB.Util.GetObjectExactMatch(timerObject, "TimerBG"));
		}
	}
	
	/// <summary>
	/// Needs Start to have run first, since it uses _mm, _pinBG and _parent. It ends with
	/// Select(false), which leaves the icon in its unselected look.
	/// </summary>
	public void Initialize()
	{
		string raceName = _parent._mapId;
		MapDBObject.MapInfo mapInfo = MapManager.Instance.MapDB.GetMapInfo(raceName);
		
		_thisRaceType = MapManager.Instance.MapDB.GetMapInfo(_parent._mapId).raceType;

		// Collapses the pulse ring to zero scale so it stays invisible until Select/Update animate
		// it.
		_radarCircles[2].transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
		
		// Must come before GetColorFromClass, which reads _thisClass.
		SetClass();
		
		_classColor = _mm.GetColorFromClass(_thisClass);
		_pinBG.alpha = 0.75f;
		if (_glow != null)
		{
			_glow.color = _classColor;
		}
		if (_timerBG != null)
		{
			_timerBG.color = _classColor;
		}
		foreach (var sprite in _radarCircles)
		{
			sprite.alpha = 0.5f;
		}
		
		// The current race is used later for the non-race title and for the new-mission checks.
		_thisRace = MapUI.Instance.GetCurrentRace(mapInfo, null);
		
		if (_thisRaceType != MapDBObject.RaceType.NonRaceExternalLink)
		{
			// Get race mode for icons with set race modes
			_thisRaceMode = RaceDB.GetRaceMode(_parent._mapId);
			
			// Modes that show a timer or challenge text, and collapsible icons, keep their
			// progress label; all other modes hide it.
			if (_thisRaceMode != RaceDB.RACE_MODE.ONLINE &&
			    _thisRaceMode != RaceDB.RACE_MODE.RACE_WARS &&
				_thisRaceMode != RaceDB.RACE_MODE.TEST_TRACK &&
				_thisRaceMode != RaceDB.RACE_MODE.BOSS_PINK_SLIP &&
				_isCollapsible == false)
			{
				NGUITools.SetActive(_raceProgressLbl.gameObject, false);
			}
			
			SetTitle();
			SetProgress();
		}
		else
		{
			// External-link icons get an empty label, the dark background and no progress label.
			SetRaceProgressLabel(string.Empty);
			SetTitleNonRace();
			_background.color = _defaultColor;
			NGUITools.SetActive(_raceProgressLbl.gameObject, false);
		}
		
		_initialized = true;
		_initialTypeColor = _raceTypeLbl.color;
		
		// Only a limited-time boss pink slip gets a countdown. If the expiry is still ahead,
		// Update counts down until it passes.
		if (_thisRaceType == MapDBObject.RaceType.LimitedTime)
		{
			if (_thisRaceMode == RaceDB.RACE_MODE.BOSS_PINK_SLIP)
			{
				if (EB.Time.Now < Profile.Instance.GetBossPinkSlipExpiryTime(_thisClass))
				{
					_timeExpired = false;
				}
			}
		}
		
		if (_isCollapsible)
		{
			// Collapsible icons expect a child named "line". Its sprite, like each sub icon, takes
			// the class colour.
			var lineObject = EB.Util.GetObjectExactMatch(gameObject, "line");
			if (lineObject != null)
				_lineSprite = EB.Util.FindComponent<UISprite>(lineObject);
			
			_lineSprite.color = _classColor;
	
			// set colors
			foreach (var subIcon in _subIcons)
			{
				subIcon.SetClassColor(_classColor);
			}
		}
		
		Select(false);
	}
	
	public void SetClass()
	{
		// The first letter of the map id picks the class: "z" gives SIX, "a" to "e" give FIVE down
		// to ONE, and anything else gives SPECIAL. For example, an id starting with "c" gives
		// THREE. The map id must not be empty, because Substring(0, 1) needs one character.
		string className = _parent._mapId.Substring(0, 1);
		if (className == "z")
		{
			_thisClass = MapManager.Class.SIX;
		}
		else if (className == "a")
		{
			_thisClass = MapManager.Class.FIVE;
		}
		else if (className == "b")
		{
			_thisClass = MapManager.Class.FOUR;
		}
		else if (className == "c")
		{
			_thisClass = MapManager.Class.THREE;
		}
		else if (className == "d")
		{
			_thisClass = MapManager.Class.TWO;
		}
		else if (className == "e")
		{
			_thisClass = MapManager.Class.ONE;
		}
		else
		{
			_thisClass = MapManager.Class.SPECIAL;
		}
	}

	void SetTitleNonRace()
	{	//-- Bosses only atm.
		// Builds a key from the upper-cased race id; for example, raceID "boss1" gives
		// "ID_UI_MAP_BOSS1_ICON_TITLE". _thisRace must not be null here.
		_raceTypeLbl.text = "ID_UI_MAP_" + _thisRace.raceID.ToUpper() + "_ICON_TITLE";
	}

	void SetTitle()
	{
		// Chooses a localization key from the map's race type. A drag challenge whose race id
		// contains "xp" gets the XP key. Race types not listed leave the label unchanged.
		switch(_thisRaceType)
		{
			case MapDBObject.RaceType.Challenge:
			{
				if ( _thisRace.RaceType == RaceDB.RACE_TYPE.DRAG )
				{
					if ( _thisRace.raceID.Contains("xp") )
					{
						_raceTypeLbl.text = "ID_UI_MAP_TITLE_CHALLENGE_DRAG_XP";
					}
					else
					{
						_raceTypeLbl.text = "ID_UI_MAP_TITLE_CHALLENGE_RACES";
					}
				}
				else
				{
					_raceTypeLbl.text = "ID_UI_MAP_TITLE_CHALLENGE_RACES";
				}
				break;
			}
			case MapDBObject.RaceType.DailyRace:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_RACE_DAILY";
				break;
			}
			case MapDBObject.RaceType.Ladder:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_LADDER_RACES";
				break;
			}
			case MapDBObject.RaceType.LimitedTime:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_RACE_LIMITED_TIME";
				break;
			}
			case MapDBObject.RaceType.Manufacturer:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_RACE_MANUFACTURER";
				break;
			}
			case MapDBObject.RaceType.Story:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_RACE_STORY";
				break;
			}
			case MapDBObject.RaceType.OnlineRace:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_RACE_ONLINE";
				break;
			}
			case MapDBObject.RaceType.TestTrack:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_AIRFIELD";
				break;
			}
			case MapDBObject.RaceType.RaceWars:
			{
				_raceTypeLbl.text = "ID_UI_MAP_TITLE_RACEWARS";
				break;
			}
		}
	}
	
	/// <summary>
	/// The branches are checked in order: online mode, then map ids containing "challenge", then
	/// race wars, then a computed percentage. So an online challenge map takes the online branch.
	/// </summary>
	void SetProgress()
	{
		_progressBar.color = _classColor;
		
		if (_thisRaceMode == RaceDB.RACE_MODE.ONLINE)
		{
			_progressBar.fillAmount = 1.0f;
			UpdateOnlineTimer();
		}
		else if (_parent._mapId.Contains("challenge"))
		{
			SetRaceProgressLabel(string.Empty);
			_progressBar.fillAmount = 0f;
		}
		else if (_thisRaceMode == RaceDB.RACE_MODE.RACE_WARS)
		{
			_progressBar.fillAmount = 1.0f;
			SetRaceProgressLabel("ID_UI_MAP_CHALLENGE");
		}
		else
		{
			float raceIDCount = 0;
			float numWon = 0.0f;
			float percents = 0.0f;
			
			if (_thisRaceMode == RaceDB.RACE_MODE.TEST_TRACK)
			{
				// free for all check
				if (TournamentManager.Instance.Latest == null || (TournamentManager.Instance.Latest != null && !TournamentManager.Instance.Latest.isTestTrackEvent))
				{
					NGUITools.SetActive(_raceProgressLbl.gameObject, false);
				}
				else
				{
					// The recipe class is 0-based and the link class is not, hence the +1. When
					// they match, the bar shows progress out of 6; for example, 3 gives 0.5, which
					// the label shows as 50.
					var carClass = (int)Profile.Instance.Recipe.CarClass + 1;
					var linkClass = (int)MapManager.GetClass(_parent._mapId);
					if (carClass == linkClass) // Profile.Instance.Recipe.CarClass is 0-based
					{
						raceIDCount = 6f;
						numWon = TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId);
						percents = numWon / raceIDCount;
						_progressBar.fillAmount = percents;
					}
					else
					{
						_progressBar.fillAmount = 0.0f;
					}
					
					UpdateTrialTrackTimer();
				}
			}
			else if (_parent._mapId.Contains("daily_race"))
			{
				int index = DailyRaceManager.Instance.GetNextDailyRaceIndex();
				// Daily progress is next index / number of races in the map; for example, index 2
				// of 5 gives 0.4, shown as 40.
				percents = (float)index / (float)MapManager.Instance.MapDB.GetMapInfo(_parent._mapId).raceIDList.Count;
				_progressBar.fillAmount = percents;
			}
			else
			{
				// Counts the won races in this map's list; for example, 3 won of 4 gives 0.75,
				// shown as 75.
				foreach (string raceID in MapManager.Instance.MapDB.GetMapInfo(_parent._mapId).raceIDList)
				{
					if (Profile.Instance.IsRaceWon(raceID))
					{
						numWon++;
					}
					raceIDCount++;
				}
				percents = numWon / raceIDCount;
				_progressBar.fillAmount = percents;
			}
			
			// The fraction is rounded to a whole percent before it is formatted.
			SetRaceProgressLabel(EB.Localizer.Format("ID_UI_MAP_REGION_PROGRESS", new object[] { Mathf.RoundToInt(percents * 100.0f) }));
		}
	}

	void RefreshMap()
	{
		if (UICameraController.Instance != null)
			UICameraController.Instance.RefreshMap();
	}
	
	void UpdateRaceWarsTimer()
	{
		// Skips hidden icons and a missing challenge. Once the remaining time reaches 0, it shows
		// the challenge text instead of a time.
		if (!_parent.Visible)
			return;

		if (RaceWarsManager.Instance.RWChallengeInfo == null)
			return;
		
		if (RaceWarsManager.Instance.RWChallengeInfo.GetChallengeTimeRemaining() <= 0)
		{
			SetRaceProgressLabel("ID_UI_MAP_CHALLENGE");
			return;
		}
		
		string timeString = EB.Localizer.FormatTime(RaceWarsManager.Instance.RWChallengeInfo.GetChallengeTimeRemaining());
		
		if (_raceProgressLbl != null && !string.IsNullOrEmpty(timeString))
		{
			SetRaceProgressLabel(timeString);
		}
	}
	
	void UpdateOnlineTimer()
	{
		if (!_parent.Visible)
			return;
		
		// Shows zero first, so the INVALID state and an expired time both end with a zero display.
		SetRaceProgressLabel(EB.Localizer.FormatTime(0));
		
		if (OnlineRaceManager.Instance.RaceState == OnlineRaceManager.State.INVALID)
		{
			SetRaceProgressLabel(EB.Localizer.FormatTime(0));
		}
		else
		{
			int onlineTimeRemaining = OnlineRaceManager.Instance.OnlineExpiryTime - EB.Time.Now;
			if (onlineTimeRemaining > 0)
			{
				SetRaceProgressLabel(EB.Localizer.FormatTime(onlineTimeRemaining));
				_raceProgressLbl.MarkAsChanged();
				if (onlineTimeRemaining < ONLINE_RACE_WARNING_TIME)
				{
					// Under the threshold, both the label and the bar turn red. Above it, only the
					// bar gets back its class colour.
					_raceProgressLbl.color = ONLINE_RACE_WARNING_COLOR;			
					_progressBar.color = ONLINE_RACE_WARNING_COLOR;
				}
				else
				{
					_progressBar.color = _classColor;			
				}
			}
			else
			{
				SetRaceProgressLabel(EB.Localizer.FormatTime(0));
			}
		}
	}
	
	void UpdateTrialTrackTimer()
	{
		// Exit if not currently active
		if ( !_parent.Visible || UICameraController.Instance.CurrentScreen != UICameraController.ScreenType.Map || UICameraController.Instance.IsRaceHit )
		{
			return;
		}
		// With no latest tournament, the remaining time is 0, which leads to the expired branch.
		int onlineTimeRemaining = TournamentManager.Instance.Latest != null ? TournamentManager.Instance.Latest.ends - EB.Time.Now : 0;
		if (onlineTimeRemaining > 0)
		{
			SetRaceProgressLabel(EB.Localizer.FormatTime(onlineTimeRemaining));
			_raceProgressLbl.MarkAsChanged();
			if (onlineTimeRemaining < ONLINE_RACE_WARNING_TIME)
			{
				_raceProgressLbl.color = ONLINE_RACE_WARNING_COLOR;			
				_progressBar.color = ONLINE_RACE_WARNING_COLOR;
			}
			else
			{
				_raceProgressLbl.color = Color.black;			
			}
		}
		else
		{
			SetRaceProgressLabel(EB.Localizer.FormatTime(0));
			
			// After expiry, this refreshes the info panel of the selected map on every call.
			if (MapManager.Instance.SelectedMapInfo != null)
			{
				MapUI.Instance.UpdateInfoPanel(MapManager.Instance.SelectedMapInfo);
			}
		}
	}
	
	// Update is called once per frame
	void Update() 
	{
		if (_initialized)
		{
			// Copies the camera's rotation so the icon keeps facing the camera. The rings are then
			// forced flat, at 90 degrees on X.
			transform.eulerAngles = new Vector3(_mainCamera.transform.eulerAngles.x, _mainCamera.transform.eulerAngles.y, _mainCamera.transform.eulerAngles.z);
			foreach (UISprite radarCircle in _radarCircles)
			{
				radarCircle.transform.eulerAngles = new Vector3(90.0f, 0.0f, 0.0f);
			}
			
			if (_selected)
			{
				// Advances and wraps the phase. With _pulseTime 1, after 0.25 s the ring is at
				// scale 0.25 and alpha 0.75, then it restarts from 0.
				_timer += Time.deltaTime * _pulseTime;
				_timer = _timer % _pulseTime;
				
				_radarCircles[2].alpha = 1.0f - _timer;
				_radarCircles[2].transform.localScale = new Vector3(_timer, _timer, 1.0f);
			}
			else
			{
				// Hides the progress label every frame while the icon is unselected, using the
				// same mode list as Initialize.
				if (_thisRaceMode != RaceDB.RACE_MODE.ONLINE &&
				    _thisRaceMode != RaceDB.RACE_MODE.RACE_WARS &&
					_thisRaceMode != RaceDB.RACE_MODE.TEST_TRACK &&
					_thisRaceMode != RaceDB.RACE_MODE.BOSS_PINK_SLIP &&
					_isCollapsible == false)
				{
					NGUITools.SetActive(_raceProgressLbl.gameObject, false);
				}
			}
			
			if (_thisRaceType == MapDBObject.RaceType.LimitedTime)
			{
				if (_timeExpired == false)
				{
					// Update label with remaining time
					if (_thisRaceMode == RaceDB.RACE_MODE.BOSS_PINK_SLIP)
					{
						int time = Profile.Instance.GetBossPinkSlipExpiryTime(_thisClass) - EB.Time.Now;
						
						if (time > 0f)
						{
							SetRaceProgressLabel(EB.Localizer.FormatTime(Profile.Instance.GetBossPinkSlipExpiryTime(_thisClass) - EB.Time.Now));
						}
						else
						{
							// Set remote element invisible
							_parent.gameObject.SendMessage("DisableMapElement", _parent._mapId);
							_timeExpired = true;
							RefreshMap();
						}
					}
				}
			}
			
			// Per-frame timers. Race wars updates only while its challenge is active.
			if (_thisRaceMode == RaceDB.RACE_MODE.ONLINE)
			{
				UpdateOnlineTimer();
			}
			else if (_thisRaceMode == RaceDB.RACE_MODE.TEST_TRACK)
			{
				UpdateTrialTrackTimer();
			}
			else if (_thisRaceMode == RaceDB.RACE_MODE.RACE_WARS && RaceWarsManager.Instance.RWChallengeInfo != null && RaceWarsManager.Instance.RWChallengeInfo.challengeActive)
			{
				UpdateRaceWarsTimer();
			}
		}
	}

	/// <summary>
	/// Coroutine that sweeps the bar back and forth until StopSearchingAnimation clears searching.
	/// At fill 0 or 1, it flips the bar's invert flag, which reverses the sweep. For example,
	/// starting at 0 with invert false, the flag flips to true, fill goes just below 0, and the
	/// next frame flips it back and fill starts rising.
	/// </summary>
	public IEnumerator AnimateSearchingOpponents()
	{
		searching = true;
		
		float fill = 0f;
		float labelTimer = 1.5f;
		
		NGUITools.SetActive(_raceProgressLbl.gameObject, true);
		SetRaceProgressLabel("ID_UI_MAP_SEARCH_RACEWARS");
		while(searching)
		{
			if (fill >= 1.0f || fill <= 0.0f)
			{
				_progressBar.invert = !_progressBar.invert;
			}
			
			if (!_progressBar.invert)
			{
				fill += Time.deltaTime;
			}
			else
			{
				fill -= Time.deltaTime;
			}
			
			_progressBar.fillAmount = fill;
			
			yield return null;
		}
	}
	
	public void StopSearchingAnimation()
	{
		// The loop ends the next time the coroutine resumes. The bar is left full, and the MapUI
		// race button gets back its challenge text if that screen is found.
		searching = false;
		
		_progressBar.fillAmount = 1f;
		SetRaceProgressLabel(string.Empty);
		var MapUI_GO = ScreenManager.Instance.GetScreen("MapUI");
		if (MapUI_GO != null)
		{
			var MapUI_comp = EB.Util.FindComponent<MapUI>(MapUI_GO);
			if (MapUI_comp != null)
			{
				MapUI_comp.SetRaceBtnLabel("ID_UI_MAP_CHALLENGE");
			}
		}
	}
	
	/// <summary>
	/// Shared by AnimateSearchingOpponents and StopSearchingAnimation.
	/// </summary>
	bool searching = false;
	
	public void Select(bool isSelected)
	{
		_selected = isSelected;
		
		// Boss pink slip icons use white in place of the class colour.
		Color classColor = _thisRaceMode == RaceDB.RACE_MODE.BOSS_PINK_SLIP ? Color.white : _mm.GetColorFromClass(_thisClass);
		
		if (_selected)
		{
			// Background
			_background.color = (_thisRaceMode == RaceDB.RACE_MODE.STORY ? classColor : _defaultColor);

			// Icon
			_icon.color = _thisRaceMode == RaceDB.RACE_MODE.BOSS_PINK_SLIP ? Tuning.Instance.BossPinkSlipMapIconAlternateColor : (_thisRaceMode == RaceDB.RACE_MODE.STORY ? Color.white : classColor);

			// Title
			_raceTypeLbl.color = classColor;
			_raceTypeLbl.alpha = 1.0f;
			
			// Glow
			if (_glow != null)
			{
				_glow.alpha = 1.0f;
			}
			
			// Progress
			if (_thisRaceMode != RaceDB.RACE_MODE.ONLINE &&
				_thisRaceMode != RaceDB.RACE_MODE.BOSS_PINK_SLIP &&
				_isCollapsible == false)
			{
				// Shows the progress label except for online, boss and collapsible icons, and
				// hides the new-mission badge.
				NGUITools.SetActive(_raceProgressLbl.gameObject, true);
				_raceProgressLbl.MarkAsChanged();
			}
			
			// New Mission holder
			ToggleNewMissionMessage(false);
		}
		else
		{
			// Icon
			_icon.color = _thisRaceMode == RaceDB.RACE_MODE.STORY ? Color.white : classColor;

			// Background
			_background.color = (_thisRaceMode == RaceDB.RACE_MODE.BOSS_PINK_SLIP ? Tuning.Instance.BossPinkSlipMapIconAlternateColor : (_thisRaceMode == RaceDB.RACE_MODE.STORY ? classColor : _defaultColor));
			
			// Title
			_raceTypeLbl.color = classColor;
			// The unselected title is hidden while the new-mission badge is active, and dimmed to
			// 0.75 otherwise.
			_raceTypeLbl.alpha = _newMissionHolder != null && _newMissionHolder.activeInHierarchy ? 0.0f : 0.75f;
			
			// Animation
			if (_thisRaceMode != RaceDB.RACE_MODE.ONLINE &&
				_thisRaceMode != RaceDB.RACE_MODE.BOSS_PINK_SLIP &&
				_thisRaceMode != RaceDB.RACE_MODE.TEST_TRACK &&
			    _thisRaceMode != RaceDB.RACE_MODE.RACE_WARS &&
				_isCollapsible == false)
			{
				NGUITools.SetActive(_raceProgressLbl.gameObject, false);
			}
			// stop animation and reset
			_radarCircles[2].alpha = 0.0f;
			_radarCircles[2].transform.localScale = Vector3.one;
			_timer = 0;
			
			// backlight
			if (_glow != null)
			{
				_glow.alpha = 0.0f;
			}
		}
		
		if (_isCollapsible)
		{
			// Each run of the coroutine flips _subIconsOpen. So selecting opens a closed set,
			// deselecting closes an open set, and selecting while open closes it.
			if (_selected || _subIconsOpen)
			{
				EB.Coroutines.Run(DoSubIconsAnimations());
			}
		}
	}

	/// <summary>
	/// Sets the text, then starts a coroutine that resizes the timer background once the frame
	/// ends.
	/// </summary>
	void SetRaceProgressLabel(string text)
	{
		if (_raceTypeLbl == null)
			return;
		
		_raceProgressLbl.text = text;
		EB.Coroutines.Run(AdjustTimerBGScale());
	}
	
	IEnumerator AdjustTimerBGScale()
	{
		// Measures the label at the end of the frame. Only race wars icons that have a timer
		// background are resized.
		yield return new WaitForEndOfFrame();
		if (_timerBG == null || _thisRaceMode != RaceDB.RACE_MODE.RACE_WARS || _raceTypeLbl == null)
			yield break;
		
		Bounds labelBounds = NGUIMath.CalculateAbsoluteWidgetBounds(_raceProgressLbl.transform);
		// Width stays at 128 unless the label is wider than 104; then it is the label width + 16.
		// For example, 150 gives 166 and 90 gives 128.
		Vector3 newScale = new Vector3(128f, _timerBG.transform.localScale.y, 1f);
		if (labelBounds.size.x > 104f)
		{
			newScale.x = labelBounds.size.x + 16f;
		}
		_timerBG.transform.localScale = newScale;
		
	}
	
	/// <summary>
	/// Without a holder, nothing happens. With one, showing the badge hides both labels through
	/// alpha.
	/// </summary>
	public void ToggleNewMissionMessage(bool toggle)
	{
		if (_newMissionHolder != null)
		{
			NGUITools.SetActive(_newMissionHolder, toggle);
			_raceProgressLbl.alpha = toggle ? 0.0f : 1.0f;
			_raceTypeLbl.alpha = toggle ? 0.0f : 1.0f;
		}
	}
	
	public void CheckNewMissionConditions()
	{
		if (ShouldDisplayNewMissionMessage())
		{
			EB.Coroutines.Run(AnimateNewMissionMessage());
		}
	}
	
	/// <summary>
	/// Returns the first race in the parent's list that is not won and whose id contains the
	/// lower-cased race type name, or null if there is none.
	/// </summary>
	public RaceDB.RaceData GetNextRaceData(RaceDB.RACE_TYPE raceType)
	{
		string nextRaceID = string.Empty;
		List<string> raceIDList = MapManager.Instance.MapDB.GetMapInfo(Parent._mapId).raceIDList;
		foreach (var raceID in raceIDList)
		{
			if (raceID.Contains(raceType.ToString().ToLower()) && !Profile.Instance.IsRaceWon(raceID))
			{
				nextRaceID = raceID;
				break;
			}
		}
		
		if (!string.IsNullOrEmpty(nextRaceID))
		{
			return RaceDB.GetRaceDB(nextRaceID);
		}
		
		return null;
	}
	
	// should display a "new" message on this map icon
	public bool ShouldDisplayNewMissionMessage()
	{
		if (_thisRace == null)
			return false;	// no race.. cannot display
			
		if (MapManager.Instance.IsSeriesCompleted(_thisRace))
			return false;	// series completed.. don't display anything
			
		// story always show a "new" message when pending
		if (_thisRace.raceMode == RaceDB.RACE_MODE.STORY)
		{
			return true;
		}
			
		if (_thisRaceMode == RaceDB.RACE_MODE.BASIC && _isCollapsible)
		{
			if (_subIcons == null || _subIcons.Length < 1)
				return false;
				
			foreach (var subIcon in _subIcons)
			{
				
				var nextRaceData = GetNextRaceData(subIcon._raceType);
				if (nextRaceData != null)
				{
					if (nextRaceData.title.Contains("LADDER_RIVAL") || nextRaceData.title.Contains("_FINAL"))
					{
						return true;
					}
				}
			}		
		}
		
		return false;
	}
	
	IEnumerator AnimateNewMissionMessage()
	{
		// After 0.75 s, shows the badge, sets its text (story races get the unlocked key, the rest
		// the ladder rival key) and restarts the scale tween. The holder needs a "Label" child and
		// a TweenScale.
		yield return new WaitForSeconds(.75f);
		
		ToggleNewMissionMessage(true);
		
		// title
		UILabel title = EB.Util.GetObjectExactMatch(_newMissionHolder, "Label").GetComponentInChildren<UILabel>();
		if (title != null)
		{
			title.text = _thisRaceMode == RaceDB.RACE_MODE.STORY ? "ID_UI_MAP_NEW_UNLOCKED" : "ID_UI_MAP_LADDER_RIVAL";
		}
		
		
		// start animation
		TweenScale scaleAnim = _newMissionHolder.GetComponent<TweenScale>();
		scaleAnim.Reset();
		scaleAnim.Play(true);
		
		yield return null;
	}
	
	public void ToggleSubIcons(bool toggle)
	{
		if (_isCollapsible && _subIcons != null)
		{
			foreach(var subIcon in _subIcons)
			{
				if (subIcon != null)
					NGUITools.SetActive(subIcon.gameObject, toggle);
			}
		}
	}
	
	/// <summary>
	/// The matching sub icon gets a click. The others are disabled, or only recoloured when
	/// disableOthers is false.
	/// </summary>
	public void SetSubIconEnabled(RaceDB.RACE_TYPE raceType, bool disableOthers = true)
	{
		if (_isCollapsible && _subIcons != null)
		{
			foreach(var subIcon in _subIcons)
			{
				if (subIcon._raceType == raceType)
				{
					subIcon.OnSubIconClicked(subIcon.gameObject, true);
				}
				else
				{
					if (disableOthers)
						subIcon.ToggleEnabled = false;
					else
						subIcon.ToggleColors(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Among unlocked sub icons, it picks the first whose next race is a ladder rival or matches
	/// the type of the race just finished. Otherwise it picks the one with the highest difficulty
	/// above 0, keeping the earliest on ties. It returns null if none qualifies or the MapUI screen
	/// is missing.
	/// </summary>
	private MapSubIcon SetSelectedSubIcon(MapSubIcon[] subIcons)
	{
		MapSubIcon selectedSubIcon = null;
		
		var MapUI_GO = ScreenManager.Instance.GetScreen("MapUI");
		
		if (MapUI_GO != null)
		{
			var mapUIComp = MapUI_GO.GetComponent<MapUI>();
			// check for progress
			var maxDifficulty = 0;
			foreach (var subIcon in subIcons)
			{
				var nextRace = mapUIComp.GetCurrentRace(subIcon._raceInfo, subIcon);
				var newestRaceId = Profile.Instance.JustFinishedRaceId;
				var newestRace = RaceDB.GetRaceDB(newestRaceId);
				
				if (!subIcon.IsUnlocked())
					continue;
				
				if (nextRace.title.Contains("LADDER_RIVAL"))
				{
					selectedSubIcon = subIcon;
					break;
				}
				if (newestRace != null && newestRace.RaceType == subIcon._raceType)
				{
					selectedSubIcon = subIcon;
					break;
				}
				
				var difficulty = mapUIComp.GetDifficulty(nextRace, true);
				if (difficulty > maxDifficulty)
				{
					selectedSubIcon = subIcon;
					maxDifficulty = difficulty;
				}
			}
		}
		
		return selectedSubIcon;
	}
	
	/// <summary>
	/// Flips the open state and shows the sub icons for the transition. While open, every other
	/// icon is dimmed to 0.5 with its collider off so it can't be clicked; closing restores them
	/// and re-checks their badges. The title, label and line tweens play forward or back. After the
	/// tutorial, opening auto-clicks the chosen sub icon. Once the line tween's duration has
	/// passed, the sub icons are hidden if the set is closed.
	/// </summary>
	private IEnumerator DoSubIconsAnimations()
	{
		// isInTransition
		_animatingSubIcons = true;
		_subIconsOpen = !_subIconsOpen;
		
		ToggleSubIcons(true);
		
		// hide new missions
		ToggleNewMissionMessage(false);
		foreach(var mi in MapManager.Instance.GetComponentsInChildren<MapIcon>())
		{
			
			if (mi == this)
			continue;
			
			mi.GetComponent<UIPanel>().alpha = _subIconsOpen ? 0.5f : 1.0f;
			mi.GetComponent<SphereCollider>().enabled = !_subIconsOpen;
			mi.ToggleNewMissionMessage(mi.ShouldDisplayNewMissionMessage() && !_subIconsOpen);
		}
		
		// Title
		TweenPosition titleAnim = EB.Util.FindComponent<TweenPosition>(_raceTypeLbl.gameObject);
		titleAnim.Play(_subIconsOpen);
		
		// Progressbar
		TweenPosition progressAnim = EB.Util.FindComponent<TweenPosition>(_raceProgressLbl.gameObject);
		progressAnim.Play(_subIconsOpen);
		
		// Line
		TweenScale lineScaleAnim = EB.Util.FindComponent<TweenScale>(_lineSprite.gameObject);
		lineScaleAnim.Play(_subIconsOpen);
		
		// animate race mode buttons and betbuttons
		foreach(var subIcon in _subIcons)
		{
			subIcon.DoAnimations(_subIconsOpen);
		}
		
		// advance to next mission
		if (TutorialManager.Instance.IsTutorialCompleted() && _subIconsOpen)
		{
			var selected = SetSelectedSubIcon(_subIcons);
			
			if (selected != null)
			{
				selected.OnSubIconClicked(selected.gameObject, true);
			}
		}
		
		// animations
		yield return new WaitForSeconds(lineScaleAnim.duration);
		ToggleSubIcons(_subIconsOpen);
		_animatingSubIcons = false;
	}
	
	/// <summary>
	/// Becomes true at the end of Initialize.
	/// </summary>
	public bool Initialized
	{
		get {return _initialized;}
	}
}
