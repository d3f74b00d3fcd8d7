/*
 * Drives the map screen's top bar, which shows the selected race class's color, number and win
 * percentage and lets the player switch classes with six tier tab buttons or next and previous
 * arrows. Awake caches child widgets by their exact names. Start picks the first class, and
 * Initialize must then be called to apply it. Each click handler passes through OnClassSelected,
 * which refreshes labels, arrows and tabs, can close the tab panel, scrolls the camera and redraws
 * map elements. ToggleInput sets the flag that lets the handlers act.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Controls the MapTopBarUI overlay on the Map Scene.
/// </summary>
public class MapTopBarUI : MonoBehaviour
{	
	private MapUI _mapUI = null;
	/// <summary>
	/// Start overwrites this value, so any value set in the Inspector only shows until Start runs.
	/// </summary>
	public MapManager.Class _currentClass = MapManager.Class.ONE;
	private Color _classColor;
	private UISlicedSprite _classColorRibbon;
	private UISprite _classFlag;
	private UILabel _labelCompletion;
	private UILabel _labelCurrentClass;	
	private GameObject _leftArrow;
	private GameObject _rightArrow;	
	/// <summary>
	/// If this is left unassigned, Awake looks the panel up by name. The same applies to _tabPanel.
	/// </summary>
	public GameObject _infoPanel;
	private TweenPosition _infoAnimation;
	public GameObject _tabPanel;
	private TweenPosition _tabAnimation;
	/// <summary>
	/// When this is true, both tweens play forward, which opens the tab panel.
	/// </summary>
	private bool _tabSelectOpen = false;
	
	/// <summary>
	/// Awake fills this in order from tierButton1 to tierButton6, so index i belongs to class value
	/// i+1.
	/// </summary>
	private List<MyCarsTabButton> _tabButtons = new List<MyCarsTabButton>();
	
	/// <summary>
	/// While this is false, every click handler returns without doing anything.
	/// </summary>
	private bool _allowInput = true;

	RaceWarsManager.ChallengeInfo _rwChallengeInfo;

	void Awake()
	{
		_mapUI = transform.parent.gameObject.GetComponent<MapUI>();

		_infoPanel = (_infoPanel == null) ? EB.Util.GetObjectExactMatch(gameObject, "InfoPanel") : _infoPanel;
		_infoAnimation = EB.Util.FindComponent<TweenPosition>(_infoPanel);
		
		_tabPanel = (_tabPanel == null) ? EB.Util.GetObjectExactMatch(gameObject, "TabPanel") : _tabPanel;
		_tabAnimation = EB.Util.FindComponent<TweenPosition>(_tabPanel);
		
		GameObject buttonObj = EB.Util.GetObjectExactMatch(gameObject, "tierButton1");
		_tabButtons.Add(buttonObj.GetComponent<MyCarsTabButton>());
		
		buttonObj = EB.Util.GetObjectExactMatch(gameObject, "tierButton2");
		_tabButtons.Add(buttonObj.GetComponent<MyCarsTabButton>());
		
		buttonObj = EB.Util.GetObjectExactMatch(gameObject, "tierButton3");
		_tabButtons.Add(buttonObj.GetComponent<MyCarsTabButton>());
	
		buttonObj = EB.Util.GetObjectExactMatch(gameObject, "tierButton4");
		_tabButtons.Add(buttonObj.GetComponent<MyCarsTabButton>());
	
		buttonObj = EB.Util.GetObjectExactMatch(gameObject, "tierButton5");
		_tabButtons.Add(buttonObj.GetComponent<MyCarsTabButton>());
		
		buttonObj = EB.Util.GetObjectExactMatch(gameObject, "tierButton6");
		_tabButtons.Add(buttonObj.GetComponent<MyCarsTabButton>());
		
		_leftArrow = EB.Util.GetObjectExactMatch(gameObject, "PreviousClassButton");
		_rightArrow = EB.Util.GetObjectExactMatch(gameObject, "NextClassButton");
		
		_classColorRibbon = EB.Util.FindComponent<UISlicedSprite>(EB.Util.GetObjectExactMatch(gameObject, "ClassColorRibbon"));
		_classFlag = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(_infoPanel, "iconFlag"));
		_labelCompletion = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_infoPanel, "ProgressLabel"));
		_labelCurrentClass = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_infoPanel, "CurrentClassLabel"));
		// This is read once here, so later changes to the challenge state are not seen by Start.
		_rwChallengeInfo = RaceWarsManager.Instance.RWChallengeInfo;
	}
	
	void Start()
	{
		ToggleInput(false);		// Locks input until map elements are finished being drawn.
		// The challenge's class takes priority only while the challenge is active and has not yet
		// been displayed.
		if(_rwChallengeInfo != null && _rwChallengeInfo.challengeActive && !_rwChallengeInfo.wasChallengeDisplayed)
		{
			_currentClass = MapManager.GetRaceClassFromCarClass(_rwChallengeInfo.carClass);
		}
		else
		{
			_currentClass = MapManager.GetRaceClassFromCarClass(Profile.Instance.Recipe.CarClass);		// Defaults to the player's current class
		}
	}
	
	/// <summary>
	/// Initializes everything in the top bar.
	/// </summary>
	public void Initialize()
	{
		// If the tutorial is not complete, input stays locked and the arrows stay hidden.
		ToggleInput(TutorialManager.Instance.IsTutorialCompleted());	// Locks input until tutorial is finished.
		OnClassSelected(_currentClass, true, true, true);
		// Plays the info tween in reverse, so the panel starts in its closed-tab position.
		_infoAnimation.Play(false);
	}	

	public void SetClassInfo()
	{
		_classColor = MapManager.Instance.GetColorFromClass(_currentClass);
		_classColorRibbon.color = _classColor;
		_classFlag.color = _classColor;
		_labelCurrentClass.text = ((int) _currentClass).ToString();
		// For example, 3 races won out of 8 gives 0.375, which is floored to 37 and shown as
		// "37%".
		_labelCompletion.text = (Mathf.FloorToInt(CalculateProgress() * 100)).ToString() + "%";
	}
	
	/// <summary>
	/// Counts races on every progress-counting map element whose id starts with the current class
	/// prefix, and returns won divided by total. If any matching map has a null race list, the
	/// whole result is 0 at once.
	/// </summary>
	private float CalculateProgress()
	{
		float total = 0;
		float won = 0;
		
		MapElement[] mapElements = MapManager.Instance.transform.GetComponentsInChildren<MapElement>();
		foreach(MapElement element in mapElements)
		{
			if(element.CountsForProgress)
			{
				string mapID = element._mapId;
				if(mapID.StartsWith(MapManager.GetClassPrefix(_currentClass)))
				{
					List<string> raceList = MapManager.Instance.MapDB.GetMapInfo(mapID).raceIDList;
					if(raceList != null)
					{
						foreach(string raceID in raceList)
						{
							if(Profile.Instance.IsRaceWon(raceID))
							{
								won++;
							}
							total++;
						}
					}
					else
					{
						return 0;
					}
				}
			}
		}
		
		// With no matching races, this returns 0 instead of dividing by zero.
		if(total == 0)
		{
			return 0;
		}
		
		return (won/total);
	}	

	/// <summary>
	/// Opens or closes the class tab panel, disabling buttons for classes not unlocked.
	/// </summary>
	void ToggleTabSelect()
	{
        // Disable buttons for classes not unlocked.
        int highestClass = (int)Profile.Instance.GetHighestUnlockedClass() - 1;
        for (int i = 0; i < _tabButtons.Count; i++)
        {
            if (i > highestClass)
            { _tabButtons[i].Disable(); }
        }

		// The state flips after the button pass, so buttons are disabled on both opening and
		// closing.
		_tabSelectOpen = !_tabSelectOpen;
		
		_infoAnimation.Play(_tabSelectOpen);
		_tabAnimation.Play(_tabSelectOpen);
		
		_mapUI.OnInfoTabToggled(_tabSelectOpen);

        // The separate top bar's banners are hidden while the tab panel is open and shown again
        // when it closes.
        GameObject topBar = ScreenManager.Instance.FindScreen("TopBarUI", true);
        if (topBar != null)
        {
            if (_tabSelectOpen)
            {
                topBar.GetComponent<TopBarUI>().DisableBanners();
            }
            else
            {
                topBar.GetComponent<TopBarUI>().EnableBanners();
            }
        }
	}	
	
	/// <summary>
	/// Selects the class on the map and changes the UI to reflect the selected class.
	/// </summary>
	/// <param name="mClass">Selected class.</param>
	public void OnClassSelected(MapManager.Class mClass, bool closeTab = true, bool scrollToClass = true, bool fromGarage = false)
	{
		// For a locked class nothing changes: there is no UI refresh, no scroll and no redraw.
		if(!MapManager.Instance.IsUnlocked(mClass))
		{	
			return;
		}
		
		_currentClass = mClass;
		SetClassInfo();
		ToggleClassSelectArrows(mClass);
		
		foreach(MyCarsTabButton button in _tabButtons)
		{
			button.Deselect();
		}
		
		// This guard keeps a class value above six from indexing past the button list.
		if((int)_currentClass-1 < _tabButtons.Count)
		{
			_tabButtons[(int)_currentClass-1].Select();
		}
		
		if(closeTab)
		{
			if(_tabSelectOpen)
			{
				ToggleTabSelect();
			}
		}
		
		if(scrollToClass)
		{
			StartCoroutine(UICameraController.Instance.ScrollToClass(mClass, fromGarage));
		}
		
		// Map elements are redrawn on every accepted selection, even when no scroll happens.
		StartCoroutine(_mapUI.DisplayMapElements(true));
	}

	void ToggleClassSelectArrows(MapManager.Class mClass)
	{
		// c is the zero-based index of _currentClass. The right arrow needs c below 5 (so the
		// class is not the sixth) and the next class unlocked. The left arrow is hidden only on
		// the first class.
		int c = ((int)_currentClass)-1;
		bool rightActive = c < 5 && MapManager.Instance.IsUnlocked(_currentClass+1);
		bool leftActive = c > 0;
		
		NGUITools.SetActive(_rightArrow, rightActive);
		NGUITools.SetActive(_leftArrow, leftActive);
	}
	
	void ToggleClassTabButtons(bool enable)
	{
		if(_tabButtons == null)
		{
			return;
		}

		for(int i = 0; i < _tabButtons.Count; i++)
		{
			if(enable)
			{
				_tabButtons[i].Enable();
			}
			else
			{
				_tabButtons[i].Disable();
			}
		}
	}
	
	public void ToggleInput(bool toggle)
	{
		_allowInput = toggle;
		
		// Both arrows are first set to the flag. When input is enabled, ToggleClassSelectArrows
		// then hides any arrow that leads nowhere.
		NGUITools.SetActive(_rightArrow, toggle);
		NGUITools.SetActive(_leftArrow, toggle);
		
		if(toggle)
		{
			ToggleClassSelectArrows(_currentClass);
		}
	}
	
	public void OnClass1Clicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		OnClassSelected(MapManager.Class.ONE, true, true, false);
	}
	
	public void OnClass2Clicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		OnClassSelected(MapManager.Class.TWO, true, true, false);
	}		
	
	public void OnClass3Clicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		OnClassSelected(MapManager.Class.THREE, true, true, false);
	}

	public void OnClass4Clicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		OnClassSelected(MapManager.Class.FOUR, true, true, false);
	}

	public void OnClass5Clicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		OnClassSelected(MapManager.Class.FIVE, true, true, false);
	}
	
	public void OnClass6Clicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		OnClassSelected(MapManager.Class.SIX, true, true, false);
	}
	
	public void OnNextClassClicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		// Steps from the camera's SelectedClass rather than _currentClass. OnClassSelected ignores
		// the request if that class is locked.
		OnClassSelected(UICameraController.Instance.SelectedClass+1, true, true, false);
	}

	public void OnPreviousClassClicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		OnClassSelected(UICameraController.Instance.SelectedClass-1, true, true, false);

	}
	
	public void OnInfoTabClicked()
	{
		if(!_allowInput)
		{
			return;
		}
		
		ToggleTabSelect();
	}
}
