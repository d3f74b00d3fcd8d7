/*
 * Runs the map screen: it slides the info panel and zoom button in and out, scales the map icons
 * for the class picked in the top bar, and fills the info panel for the race chosen from a map
 * entry. A map selection enters through UpdateInfoPanel. GetCurrentRace picks a race index and
 * writes Profile.Instance.CurrentRaceId, then UpdateRaceInfo or UpdateNonRaceInfo fills the
 * labels, rewards, difficulty pips and the race selector strip. Pressing race (OnRaceClicked, also
 * reached from the gamepad in Update) runs gates by mode: car ownership, class, upgrades, story
 * car and fuel. It then hides the UI and hands off to Race Wars, the online car search, the
 * pink-slip sequence or StartRace. The flags _ignoreInput, _transitioning and _zoomedOut are
 * shared across these handlers and coroutines to gate input and zoom transitions, and every
 * texture key requested is recorded so OnDestroy can release it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using Debug = EB.Debug;
using Time = UnityEngine.Time;

public class MapUI : MonoBehaviour
{
    public GameObject _loadingScreenUI;
    		
    /// <summary>
    /// Duration in seconds of each slide in Show and Hide; Show also starts the zoom button half of
    /// it (0.25 s) after the panel.
    /// </summary>
    const float animationTime = 0.5f;
    /// <summary>
    /// Assigned in Awake, so Instance is null until a MapUI has awoken, and a later MapUI replaces
    /// the earlier one.
    /// </summary>
    static MapUI _instance;
    public GameObject _infoPanel;
    public GameObject _zoomButton;
    public UISprite _zoomIcon;
    public GameObject _overlayPanel;
    public GameObject fader;
    public GameObject _contentPanel;
    public GameObject _stripe;
    public UILabel _description;
    public UILabel _detailedDescription;
    public GameObject _raceSequence;
    public UILabel _softReward;
    public UILabel _hardReward;
    public UISprite[] _difficulty;
    public UISprite _classFlag;
    public UILabel _classTitle;
    public UITexture _raceThumbnail;
    Vector3 _infoPanelStartPosition;

    /// <summary>
    /// Race shown in the info panel; written by UpdateInfoPanel and the selector handlers, read by
    /// OnRaceClicked, Update and the selector filtering.
    /// </summary>
    RaceDB.RaceData _currentRace;
    /// <summary>
    /// Map entry last passed to GetCurrentRace; its raceIDList feeds the selector and its mapId
    /// drives the class and mode checks in OnRaceClicked.
    /// </summary>
    MapDBObject.MapInfo _currentMapInfo;
    public MapTopBarUI _mapTopUI = null;

    /// <summary>
    /// GetCurrentRace clears both flags and sets them for Challenge maps (selector and arrows) and
    /// TestTrack maps (selector only); UpdateRaceInfo and TurnOffRaceSelector also clear the
    /// selector flag.
    /// </summary>
    bool _showRaceSelector = false;
    bool _showRaceSelectorArrows = false;

    /// <summary>
    /// Rest positions captured before the off-screen offsets are applied; Show animates back to
    /// them and Hide derives the zoom button's off-screen spot from _zoomButtonOrigLoc.
    /// </summary>
    Vector3 _infoPanelOrigLoc;
    Vector3 _zoomButtonOrigLoc;

    public Vector3 ZoomOutFocusTarget = new Vector3(150.0f, 106.0f, 190.0f);

    /// <summary>
    /// Slots of the selector strip, one per position in the filtered race list;
    /// OnRaceSelectorClicked reads a slot's index from its name after the first nine characters.
    /// </summary>
    public List<GameObject> _raceSelectorContainers = new List<GameObject>();
    public GameObject _raceSelector;

    /// <summary>
    /// Index into the filtered race id list of the race on show; it drives the selector highlight,
    /// the arrow rules and next/previous navigation.
    /// </summary>
    int _currentRaceIndex = 0;

    /// <summary>
    /// True while a zoom runs; OnZoomOut, ZoomIn and OnBackClicked refuse to start another while it
    /// is set, and TransitionAlpha clears it when its fade ends.
    /// </summary>
    bool _transitioning = false;
    /// <summary>
    /// Set by OnZoomOut and cleared at the end of DoZoomIn; OnBackClicked closes the screen while
    /// it is false and zooms back in while it is true.
    /// </summary>
    bool _zoomedOut = false;
    /// <summary>
    /// Player quarter-mile time read by GetDifficulty; 13 seconds until UpdateRaceInfo or the
    /// Challenge branch of GetCurrentRace copies it from the profile.
    /// </summary>
    private float _playerQuartermileTime = 13.0f;

    /// <summary>
    /// Distinct texture keys requested from TexturePoolManager; the Contains checks keep one entry
    /// per key so OnDestroy releases each key once.
    /// </summary>
    List<string> _usedRaceThumbnails = new List<string>();

    public static MapUI Instance
    {
        get
        {
            return _instance;
        }
    }

    private bool _ignoreInput = false;
    /// <summary>
    /// Assigning the property also pushes the inverse onto both info tabs' _allowInput so they
    /// block input along with the map; writing _ignoreInput directly, as DisplayMapElements and
    /// UpdateRaceInfo do before calling OnRaceClicked, leaves the tabs unchanged.
    /// </summary>
    public bool IgnoreInput
    {
        set
        {
            _ignoreInput = value;

            if (_tournamentInfoTab != null)
            {
                _tournamentInfoTab.GetComponent<TournamentInfoTab>()._allowInput = !_ignoreInput;
            }
            if (_raceWarsInfoTab != null)
            {
                _raceWarsInfoTab.GetComponent<RaceWarsInfoTab>()._allowInput = !_ignoreInput;
            }
        }
        get
        {
            return _ignoreInput;
        }
    }

    void Awake()
    {
        _instance = this;

        // Label color of slot 0, restored on the previously highlighted slot when UpdateRaceInfo
        // moves the highlight; slot 0's color stands in for every slot, and
        // _raceSelectorContainers must hold at least one entry.
        OrigLabelColor = _raceSelectorContainers[0].GetObjectExactMatch("Label").FindComponent<UILabel>().color;
        _transitioning = false;
        // The tab fields are still null here, so only _ignoreInput changes; Start sets it true
        // again before the intro runs.
        IgnoreInput = false;
        _pinkSlipRaceClicked = false;

        _emitter = GetComponent<AudioEmitter>();

        // The top bar is looked up by exact child name; when it is absent _mapTopUI keeps its
        // inspector value.
        var mapTopUI = gameObject.GetObjectExactMatch("MapTopBarUI");
        {
            if (mapTopUI != null)
                _mapTopUI = mapTopUI.GetComponent<MapTopBarUI>();
        }

        // Cached once; the field holds whatever RWChallengeInfo returned at Awake, while
        // OnRaceClicked and Show also read RaceWarsManager.Instance.RWChallengeInfo directly.
        _rwChallengeInfo = RaceWarsManager.Instance.RWChallengeInfo;
    }

    // Use this for initialization
    void Start()
    {
        // Input stays blocked through the intro; the info tab fields are found only below, so this
        // assignment does not reach the tabs.
        IgnoreInput = true;
        // Child objects looked up once by exact name; UpdateRaceInfo, UpdateNonRaceInfo, StartRace
        // and the IgnoreInput setter use these cached references.
        _raceCompletedFlagGameObj = gameObject.GetObjectExactMatch("RaceCompletedFlag");
        _BGSelected = _raceSelector.GetObjectExactMatch("BG_Selected");
        _heistHardRewardGameObj = gameObject.GetObjectExactMatch("heistHardReward");
        _tournamentInfoTab = gameObject.GetObjectExactMatch("TournamentInfoTab");
        _raceWarsInfoTab = gameObject.GetObjectExactMatch("RaceWarsInfoTab");

        // The Race Wars tab is shown only when the manager asks for it, and showing it restarts
        // the online race timer.
        if (RaceWarsManager.Instance.ShouldDisplayInfoTab())
        {
            OnlineRaceManager.Instance.ResetTimer();
            NGUITools.SetActive(_raceWarsInfoTab, true);
        }
        else
        {
            NGUITools.SetActive(_raceWarsInfoTab, false);
        }
        

        _zoomIcon = _zoomButton.GetComponentInChildren<UISprite>();
        // The anchor is turned off so it stops placing the panel; the anchored spot is saved as
        // the rest position and the panel parked at y -784 until Show slides it back.
        _infoPanel.GetComponent<UIAnchor>().enabled = false;
        _infoPanelOrigLoc = _infoPanel.transform.localPosition;
        _infoPanel.transform.localPosition = new Vector3(0, -784);

        // Initialize the map icons
        foreach (MapIcon icon in MapManager.Instance.GetComponentsInChildren<MapIcon>())
        {
            // Each map icon is initialized here, before WaitToAnimateIn shrinks them all to zero
            // scale.
            icon.Initialize();
        }
        MapManager.Instance.LerpRegionColors(false, 1f);
        MapManager.Instance.CalculateMapBounds();

        NGUITools.SetActive(_overlayPanel, false);
        NGUITools.SetActive(_heistHardRewardGameObj, false);

        SetInitialColor();

        _zoomIcon.enabled = false;

        NGUITools.SetActive(_raceCompletedFlagGameObj, false);

        // DO SEQUENCE HERE
        Sequence.Component.Activate(gameObject, "MapUIOpened", typeof(SequenceEvent_GameEvent));

        // The panel slide inside WaitToAnimateIn is delayed by this 2 s.
        StartCoroutine(WaitToAnimateIn(2.0f));
    }

    // Update is called once per frame
    void Update()
    {
        ManageRWChallengeTimeOut();

        // The gamepad activate button acts as the race button only when input is not blocked, a
        // map and race are selected, no popup is open and this screen is the active one.
        if (!_ignoreInput && _currentMapInfo != null && _currentRace != null && ScreenManager.Instance.GetActivePopup() == null)
        {
            if (FastGamepad.ActivateButtonPressed())
            {
                if (ScreenManager.Instance.GetActiveScreen() == gameObject)
                {
                    OnRaceClicked();
                }
            }
        }
    }

    private void ManageRWChallengeTimeOut()
    {
        if (!Tuning.Instance.RaceWarsToggle || !RaceWarsManager.Instance.RaceWarsOn)
        {
            return;
        }
    }

    /// <summary>
    /// True when Race Wars is on and the cached challenge is active but not yet displayed; Show,
    /// DisplayMapElements and OnOpenScreen use it to steer the screen toward that challenge.
    /// </summary>
    public bool ShouldDisplayRaceWarsChallenge()
    {      
        return (RaceWarsManager.Instance.RaceWarsOn && _rwChallengeInfo != null && _rwChallengeInfo.challengeActive && !_rwChallengeInfo.wasChallengeDisplayed);
    }

    /// <summary>
    /// Intro: waits one frame, shrinks every map icon to zero, parks the zoom button hidden 300
    /// units left of its anchored spot, then starts the slide after delay. One second later it
    /// drops a loading screen that is still up, and one second after that it initializes the top
    /// bar.
    /// </summary>
    IEnumerator WaitToAnimateIn(float delay)
    {
        _transitioning = false;

        yield return new WaitForEndOfFrame();

        foreach (MapIcon mi in MapManager.Instance.GetComponentsInChildren<MapIcon>())
        {
            mi.transform.localScale = Vector3.zero;
        }

        _zoomButtonOrigLoc = _zoomButton.transform.localPosition;
        _zoomButton.GetComponent<UIAnchor>().enabled = false;
        _zoomButton.transform.localPosition = new Vector3(_zoomButtonOrigLoc.x - 300.0f, _zoomButtonOrigLoc.y, _zoomButtonOrigLoc.z);
        // The button stays inactive after this; Show moves it but does not reactivate it, so it
        // needs ToggleZoomButton(true) to appear.
        ToggleZoomButton(false);

        Show(delay);
        yield return new WaitForSeconds(1.0f);
        if (ScreenManager.Instance.IsLoadingScreenOn())
        {
            ScreenManager.Instance.DisplayLoadingScreen(false, "ResetGarage");
        }

        yield return new WaitForSeconds(1.0f);

        if (_mapTopUI != null)
        {
            _mapTopUI.Initialize();
        }
    }

    /// <summary>
    /// Slides the info panel to its rest position after delay and the zoom button 0.25 s later;
    /// when the panel arrives the callback may open the daily goal screen and refresh the
    /// tournament tab.
    /// </summary>
    public void Show(float delay)
    {
        AnimatePosition.Do(_zoomButton, EZAnimation.ANIM_MODE.To, _zoomButtonOrigLoc, EZAnimation.sinusInOut, animationTime, delay + (animationTime * 0.5f));
        AnimatePosition.Do(_infoPanel, EZAnimation.ANIM_MODE.To, _infoPanelOrigLoc, EZAnimation.sinusInOut, animationTime, delay, null, delegate(EZAnimation obj)
        {
            // Show objective screen if there are any completed objectives to claim
            bool isRWChallenge = (RaceWarsManager.Instance.RaceWarsOn && !RaceWarsManager.Instance.RWChallengeInfo.challengeActive && Profile.Instance.IsRaceWon("e_story_06") && Profile.Instance.OnlineFuel > 0);
           
            if (ObjectivesManager.Instance.ShouldShowObjectiveScreen && TutorialManager.Instance.IsTutorialCompleted())
            {
                if(!isRWChallenge || RaceWarsManager.Instance.CompletedFTE)
                {
                    foreach (ObjectivesManager.ObjectiveData objectiveData in ObjectivesManager.Instance.Objectives)
                    {
                        // Opens DailyGoalUI once, for the first completed and unrewarded
                        // objective, and not while a Race Wars challenge is waiting to be
                        // displayed.
                        if (objectiveData.Objective.IsComplete && !objectiveData.Rewarded && !ShouldDisplayRaceWarsChallenge())
                        {
                            ScreenManager.Instance.OpenScreen("DailyGoalUI", true);
                            break;
                        }
                    }
                }        
            }
            // After the tutorial the tournament tab redraws its info each time the panel finishes
            // sliding in.
            if(_tournamentInfoTab != null && TutorialManager.Instance.IsTutorialCompleted())
            {
                TournamentInfoTab tournamentInfoTab = _tournamentInfoTab.GetComponent<TournamentInfoTab>();
                tournamentInfoTab.DisplayTournamentInfo();
            }
           
        });
    }

    public void Hide(float delay)
    {
        AnimatePosition.Do(_infoPanel, EZAnimation.ANIM_MODE.FromTo, new Vector3(0, -400.0f, 0), EZAnimation.sinusInOut, animationTime, delay);
        // Sends the zoom button back to the spot WaitToAnimateIn parks it at, 300 units left of
        // its rest position.
        AnimatePosition.Do(_zoomButton, EZAnimation.ANIM_MODE.To, new Vector3(_zoomButtonOrigLoc.x - 300.0f, _zoomButtonOrigLoc.y, _zoomButtonOrigLoc.z), EZAnimation.sinusInOut, animationTime, delay);
    }

    /// <summary>
    /// Shows or hides every object tagged MapElement. Showing pops icons of the top bar's class up
    /// from zero with random timing and hides the others on the map; hiding deselects each icon and
    /// shrinks it to 0.001. Top-bar input is off meanwhile; after a show it waits out the longest
    /// animation, re-enables it, fires MapUIReady and may enter a pending Race Wars challenge.
    /// </summary>
    public IEnumerator DisplayMapElements(bool show)
    {
        EB.Debug.LogWarning("DisplayMapElements: "+show);
        // Kept from the last loop pass so the wait after showing covers the longest animation:
        // random duration up to 0.5 s plus random delay up to 0.3 s gives 0.8 s; with no tagged
        // objects the wait is 0.
        float delay = 0.0f;
        float duration = 0.0f;

        _mapTopUI.ToggleInput(false);
        yield return new WaitForEndOfFrame();
        //using tags, because GetComponentsInChildren of mapIconRoot return disabled mapicons, so when you turn off
        //mapui gameobject and turn it on again, all the needed ui elements are in disabled state. Thus, manual find is needed
        foreach (GameObject mapElement in GameObject.FindGameObjectsWithTag("MapElement"))
        {
            // Selected and unselected icons share one target scale: 150 when showing, 0.001 when
            // hiding.
            Vector3 selectedScale = show ? new Vector3(150, 150, 1) : Vector3.one * 0.001f;
            Vector3 notSelectedScale = show ? new Vector3(150, 150, 1) : Vector3.one * 0.001f;
            Vector3 notSelectedPos = show ? Vector3.up * -100 : Vector3.up * 100;

            if (show)
            {
                // Starting from zero makes the scale-up visible even when an icon was left at full
                // size.
                mapElement.transform.localScale = Vector3.zero;

                delay = 0.3f;
                duration = 0.5f;

                string mapId = mapElement.GetComponent<MapIcon>().Parent._mapId;

                // An icon shows only if its map id starts with the prefix for the top bar's class
                // and MapManager reports that id enabled; every other icon is hidden on the map.
                if (mapId.StartsWith(MapManager.GetClassPrefix(_mapTopUI._currentClass)) && MapManager.Instance.IsMapIDEnabled(mapId))
                {
                    MapManager.Instance.ShowOnMap(mapId);

                    mapElement.GetComponent<MapIcon>().CheckNewMissionConditions();

                    if (mapElement.GetComponent<MapIcon>().IsSelected)
                    {
                        // Duration between 0.3 and 0.5 s and start delay between 0 and 0.3 s,
                        // drawn per icon, stagger the pop-in.
                        AnimateScale.Do(mapElement, EZAnimation.ANIM_MODE.To, selectedScale, EZAnimation.quarticOut, Random.Range(delay, duration), Random.Range(0, delay));
                    }
                    else
                    {
                        AnimateScale.Do(mapElement, EZAnimation.ANIM_MODE.To, notSelectedScale, EZAnimation.quarticOut, Random.Range(delay, duration), Random.Range(0, delay));
                    }
                }
                else
                {
                    MapManager.Instance.HideOnMap(mapId);
                }
            }
            else
            {
                // Before shrinking, each icon is deselected and its new-mission message hidden,
                // then it goes from full size to 0.001 over 0.35 s after 0.15 s.
                mapElement.GetComponent<MapIcon>().Select(false);
                mapElement.GetComponent<MapIcon>().ToggleNewMissionMessage(false);
                mapElement.transform.localScale = new Vector3(150, 150, 1);

                delay = 0.15f;
                duration = 0.35f;

                if (mapElement.GetComponent<MapIcon>().IsSelected)
                {
                    AnimateScale.Do(mapElement, EZAnimation.ANIM_MODE.To, selectedScale, EZAnimation.linear, duration, delay);
                }
                else
                {
                    AnimateScale.Do(mapElement, EZAnimation.ANIM_MODE.To, notSelectedScale, EZAnimation.sinusIn, duration, delay);
                }
            }
        }

        if (show)
        {
            yield return new WaitForSeconds(delay + duration);

            yield return new WaitForEndOfFrame();
            _mapTopUI.ToggleInput(true);
            Sequence.Component.Activate(gameObject, "MapUIReady", typeof(SequenceEvent_GameEvent));

            // Plays the Race Wars tab's GlobalHolder slide forward, only when that tab is active
            // in the hierarchy.
            if (RaceWarsManager.Instance.RaceWarsOn && (_raceWarsInfoTab != null))
            {
                if (_raceWarsInfoTab.activeInHierarchy)
                {
                    GameObject rwInfoHolder = _raceWarsInfoTab.GetObjectExactMatch("GlobalHolder");
                    if (rwInfoHolder != null)
                    {
                        TweenPosition tween = rwInfoHolder.GetComponent<TweenPosition>();
                        tween.Play(true);
                    }
                }
            }
            
            //wait for map to be shown, before showing challenge popup..
            if (ShouldDisplayRaceWarsChallenge())
            {
                // Input is unblocked only in the field so OnRaceClicked passes its guard; the
                // coroutine then exits without the IgnoreInput assignment below, so the info tabs
                // are not updated.
                _ignoreInput = false;
                OnRaceClicked();
                yield break;
            }
        }

        // After hiding there is no wait, so this runs one frame after the coroutine started, even
        // when the caller set IgnoreInput true just before starting it.
        IgnoreInput = false;
    }

    void OnOpenScreen()
    {
        if (ShouldDisplayRaceWarsChallenge())
        {
            // With a challenge waiting, the top bar class is switched to the challenge's class so
            // DisplayMapElements shows that class's icons.
            _mapTopUI._currentClass = MapManager.GetRaceClassFromCarClass(_rwChallengeInfo.carClass);
        }
    }

    public void OnInfoTabToggled(bool isInfoOpen)
    {       
        _tournamentInfoTab.GetComponent<TournamentInfoTab>().DisplayTournamentInfo();
    }

    private bool _pinkSlipRaceClicked = false;
    public bool _raceWarsChallengeRedirect = false;
    /// <summary>
    /// Race button handler. External-link entries open a URL; Race Wars mode checks car ownership,
    /// then redirects to the challenge class or prepares the challenge; test tracks route to the
    /// car list or tournament page; other races pass class, story upgrade, story car and fuel
    /// checks before the map hides and the start path for the mode runs.
    /// </summary>
    void OnRaceClicked()
    {
        if (_ignoreInput)
        {
            return;
        }

        Telemetry.Event("map/" + _currentMapInfo.mapId, 1);

        // handle special link
        if (_currentMapInfo.raceType == MapDBObject.RaceType.NonRaceExternalLink)
        {
            ProcessLink(_currentMapInfo);
            return;
        }

        // The player's car class value plus one must equal the map class value; e.g. car class 2
        // matches map class 3.
        bool correctClass = ((int)Profile.Instance.Recipe.CarClass + 1) == (int)MapManager.GetClass(_currentMapInfo.mapId);
        // Race Wars mode is decided by the profile's current race id, not by the clicked map
        // entry.
        bool raceWarsMode = RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.RACE_WARS;

        if(raceWarsMode)
        {
            // Race Wars needs at least one owned car in the class of the clicked map.
            bool hasCar = CarManager.Instance.OwnedCarsInClass(MapManager.GetCarClassFromRaceClass(MapManager.GetClass(_currentMapInfo.mapId))).Count > 0;

            if (!hasCar)
            {
                // Map class value 6 picks the promotion text and any other class the car-required
                // text; both are formatted with the class number.
                string errorDesc = ((int)MapManager.GetClass(_currentMapInfo.mapId)) == 6 ? "ID_UI_MAP_PROMOTE_REQUIRED_DESC" : "ID_UI_MAP_CAR_REQUIRED_DESC";
                ScreenManager.Instance.ShowConfirmation("ID_UI_MAP_CAR_REQUIRED_TITLE", Localizer.Format(errorDesc, (int)MapManager.GetClass(_currentMapInfo.mapId)), true);
                return;
            }

            MapManager.Class requestedClass = MapManager.GetRaceClassFromCarClass(_rwChallengeInfo.carClass);
            bool isOutOfClass = requestedClass != MapManager.GetClass(_currentMapInfo.mapId);
            
            // An active challenge in another class switches the top bar to the challenge class and
            // blocks input; when UpdateRaceInfo later shows a Race Wars race on a map of that
            // class, it sees _raceWarsChallengeRedirect and re-enters OnRaceClicked.
            if (RaceWarsManager.Instance.RWChallengeInfo.challengeActive && isOutOfClass)
            {   
                _raceWarsChallengeRedirect = true;
                IgnoreInput = true;
                _mapTopUI.OnClassSelected(MapManager.GetRaceClassFromCarClass(RaceWarsManager.Instance.RWChallengeInfo.carClass), true, true, false);
            }
            else
            {
                MapManager.Class targetClass = RaceDB.GetClass(Profile.Instance.CurrentRaceId);
                string rwMapId = MapManager.GetMapId(targetClass, RaceDB.RACE_MODE.RACE_WARS, RaceDB.RACE_TYPE.DRAG);

                SetRaceBtnLabel("ID_UI_MAP_SEARCH_RACEWARS");
                // With no opponents loaded the challenge is prepared with true; with opponents
                // already present it is prepared with false and the OnChallengeClicked sequence
                // fires.
                if ((_rwChallengeInfo.currOpponents == null) || (_rwChallengeInfo.currOpponents != null && _rwChallengeInfo.currOpponents.Count == 0))
                {
                    StartCoroutine(RaceWarsManager.Instance.PrepareRaceWarsChallenge(rwMapId, true));
                }
                else
                {
                    StartCoroutine(RaceWarsManager.Instance.PrepareRaceWarsChallenge(rwMapId, false));
                    Sequence.Component.Activate(gameObject, "OnChallengeClicked", typeof(SequenceEvent_GameEvent));
                }
            }
            // Both Race Wars branches return here, so everything below runs outside Race Wars
            // mode.
            return;
        }

        bool testTrack = _currentRace != null && _currentRace.raceMode == RaceDB.RACE_MODE.TEST_TRACK;

        if (testTrack)
        {
            // A car that has already finished the test track in the matching class is sent to the
            // car list to pick another car.
            if (TournamentCarUseTracker.Instance.IsCarComplete(Profile.Instance.ActiveCarId) && correctClass)
            {
                
                ScreenManager.Instance.OpenScreen("MyCarsUI");
                UICameraController.Instance.SelectionMade("MY_CARS");
                ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
                
                return;
            }

            // An absent or inactive tournament opens the tournament info web page instead of a
            // race.
            if (TournamentManager.Instance.Latest == null || !TournamentManager.Instance.Latest.IsActive())
            {
                Debug.Log("Trials not active. Opening Tournament page");
                ScreenManager.OpenWebView(ScreenManager.PageType.TournamentInfo, false);
                return;
            }
        }

        bool dailyRace = RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.DAILY;

        // Daily races skip the class check.
        if (!correctClass && !dailyRace && !raceWarsMode)
        {
            string errorDesc = ((int)MapManager.GetClass(_currentMapInfo.mapId)) == 6 ? "ID_UI_MAP_PROMOTE_REQUIRED_DESC" : "ID_UI_MAP_CAR_REQUIRED_DESC";
            ScreenManager.Instance.ShowConfirmation("ID_UI_MAP_CAR_REQUIRED_TITLE", Localizer.Format(errorDesc, (int)MapManager.GetClass(_currentMapInfo.mapId)), true);
        }
        else
        {
            if (_currentRace.raceMode == RaceDB.RACE_MODE.STORY)
            {
                // Story races that fail the PI or suspension requirement open the upgrade screen
                // instead; UpdateRaceInfo labels the button accordingly.
                if (!RaceDB.IsPIRequirementMet(_currentRace) || !RaceDB.IsSuspensionRequirementMet(_currentRace))
                {
                    ScreenManager.Instance.OpenScreen("PerformanceUpgradeUI");
                    UICameraController.Instance.SelectionMade("PERFORMANCE");
                    ScreenManager.Instance.BroadcastMessage("ToggleEnableBackButton", true);
                    return;
                }
            }

            // Blocks when the story needs a specific car and the active car matches it neither by
            // unlock name nor by name; a null required or active car lets the race through.
            if (!raceWarsMode)
            {
                CarDB.CarMetaData requiredCar = Profile.Instance.GetStoryCar(Profile.Instance.CurrentRaceId);
                CarDB.CarMetaData activeCar = CarDB.GetCarMetaData(Profile.Instance.ActiveRecipeHash);

                Debug.LogWarning("requiredCar is " + (requiredCar != null ? requiredCar.name : "none"));

                var activeCarUnlockName = activeCar == null || string.IsNullOrEmpty(activeCar.unlockName) ? string.Empty : activeCar.unlockName;

                if (requiredCar != null && activeCar != null && !activeCarUnlockName.Equals(requiredCar.name) && !activeCar.name.Equals(requiredCar.name))
                {
                    ScreenManager.Instance.ShowConfirmation("ID_UI_MAP_CAR_REQUIRED_TITLE", Localizer.Format("ID_UI_MAP_STORY_CAR_REQUIRED_DESC", requiredCar.friendlyName), true);
                    return;
                }
            }

            bool online = RaceDB.GetRaceMode(_currentMapInfo.mapId) == RaceDB.RACE_MODE.ONLINE;
            // Parsed as (online and UseOnlineFuel) ? online fuel : energy, so an online race with
            // online fuel turned off in tuning checks energy.
            bool hasFuel = online && Tuning.Instance.UseOnlineFuel ? Profile.Instance.OnlineFuel > 0 : Profile.Instance.Energy > 0;

            // Daily races count as fueled when tuning says they cost no fuel.
            if (!Tuning.Instance.DailyRacesCostFuel && dailyRace)
            {
                hasFuel = true;
            }

            if (hasFuel)
            {
                // Input is blocked and the map animated away before any start path; the online
                // search failure and the pink-slip cancel bring the map back through Show and
                // DisplayMapElements(true).
                IgnoreInput = true;
                Hide(0);
                StartCoroutine(DisplayMapElements(false));

                // The online car search needs a finished login; an online race before that falls
                // through to the final branch and StartRace.
                if (EB.Sparx.Hub.Instance.LoginManager.LoginState == EB.Sparx.LoginState.Finished && online)
                {
                    StartCoroutine(GetOnlineRecipes());
                }
                else if (RaceDB.GetRaceMode(_currentMapInfo.mapId) == RaceDB.RACE_MODE.BOSS_PINK_SLIP)
                {
                    // Marks a pink-slip start so OnPinkSlipChallengeCancelled can clear it when
                    // the sequence is cancelled.
                    _pinkSlipRaceClicked = true;

                    Sequence.Component.Activate(gameObject, "StartBossPinkSlipSequence", typeof(SequenceEvent_GameEvent));
                }
                else
                {
                    Sequence.Component.Activate(gameObject, "OnMapRaceClicked", typeof(SequenceEvent_GameEvent));
                    StartRace();
                }
            }
            else
            {
                // Out of fuel: reuses an open FuelInventoryUI or opens one, tells it which race
                // asked and picks the PVP tab for online races, PVE otherwise.
                AudioControl.PlayOutOfFuel();

                GameObject fuelUIObj = ScreenManager.Instance.GetScreen("FuelInventoryUI");

                if (fuelUIObj == null)
                {
                    fuelUIObj = ScreenManager.Instance.OpenScreen("FuelInventoryUI");
                }

                if (fuelUIObj != null)
                {
                    FuelInventoryUI fuelInvUIScript = fuelUIObj.GetComponent<FuelInventoryUI>();

                    if (fuelInvUIScript != null)
                    {
                        fuelInvUIScript.SetSource(Profile.Instance.CurrentRaceId);
                        fuelInvUIScript.SetDisableBackButtonOnClose(false);

                        if (online)
                            fuelInvUIScript.SetTab(FuelInventoryTab.FuelType.PVP);
                        else
                            fuelInvUIScript.SetTab(FuelInventoryTab.FuelType.PVE);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens the tuning URL for the four known special map ids; any other id does nothing.
    /// </summary>
    void ProcessLink(MapDBObject.MapInfo _mapInfo)
    {
        if (_mapInfo.mapId == "special_movies")
        {
            Application.OpenURL(Tuning.Instance.PROMO_URL_GOOGLE);
        }
        else if (_mapInfo.mapId == "special_trailer")
        {
            Application.OpenURL(Tuning.Instance.URL_TRAILER_GOOGLE);
        }
        else if (_mapInfo.mapId == "special_soundtrack")
        {
            Application.OpenURL(Tuning.Instance.URL_SOUNDTRACK_GOOGLE);
        }
        else if (_mapInfo.mapId == "special_amc")
        {
            Application.OpenURL(Tuning.Instance.URL_AMC_GOOGLE);
        }
    }

    /// <summary>
    /// Charges for the race and, when that succeeds, hides the info tabs and top bar and tells the
    /// camera controller a race was hit. Daily races that cost no fuel pass without charging;
    /// online races spend one online fuel, reset the timer and pre-record a loss; others spend one
    /// energy.
    /// </summary>
    void StartRace()
    {
        bool online = RaceDB.GetRaceMode(_currentMapInfo.mapId) == RaceDB.RACE_MODE.ONLINE;
        bool useFuel = false;
        bool dailyRace = RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.DAILY;

        if (dailyRace && !Tuning.Instance.DailyRacesCostFuel)
        {
            useFuel = true;
        }
        else if (online)
        {
            useFuel = Profile.Instance.UseOnlineFuel(1, Profile.Instance.CurrentRaceId, false);

            OnlineRaceManager.Instance.ResetTimer();
            // The race state starts as LOST and a respect penalty is banked through
            // AddFailsafeRespect before the race is run.
            OnlineRaceManager.Instance.RaceState = OnlineRaceManager.RACE_STATE.LOST;

            // Base penalty is respectPenalty scaled by the loss respect table at the player's
            // respect points, rounded; e.g. -20 times 0.5 gives -10.
            int penalty = Mathf.RoundToInt(RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).respectPenalty * Tuning.Instance.GetRespectMultiplier(Tuning.Instance.RespectTableForLoss, Profile.Instance.RespectPoints));

            // Only negative penalties apply; zero or positive values are dropped.
            if (penalty < 0)
            {
                // The online multiplier adds to the penalty: -10 with Multiplier 0.5 becomes -10 +
                // round(-5) = -15.
                penalty += Mathf.RoundToInt(penalty * OnlineRaceManager.Instance.Multiplier);
                Profile.Instance.AddFailsafeRespect(penalty);
            }
        }
        else
        {
            useFuel = Profile.Instance.UseEnergy(1, Profile.Instance.CurrentRaceId, false, false);
        }

        // If charging fails, nothing further happens in this method.
        if (useFuel)
        {
            if (_raceWarsInfoTab != null)
            {
                NGUITools.SetActive(_raceWarsInfoTab, false);
            }

            if (_tournamentInfoTab != null)
            {
                NGUITools.SetActive(_tournamentInfoTab, false);
            }

            if (_mapTopUI != null)
            {
                NGUITools.SetActive(_mapTopUI.gameObject, false);
            }
            
            UICameraController.Instance.RaceHit();
            ScreenManager.Instance.ClearPersistentScreens();

            // The Race Wars race counter grows only when Race Wars is toggled on in tuning, the
            // tutorial is done and e_story_06 is won.
            if (Tuning.Instance.RaceWarsToggle && TutorialManager.Instance.IsTutorialCompleted() && Profile.Instance.IsRaceWon("e_story_06"))
            {
                // Increment RW race streak before activating the challenge
                _rwChallengeInfo.racesBeforeChallenge += 1;
            }           
        }
    }

    /// <summary>
    /// Asks OnlineRaceManager for an online opponent car in the race's class behind a blocking wait
    /// dialog. A found record is stored as CarManager.OnlinePlayerRecord, then a streak-ended popup
    /// or StartRace follows; no record shows an error and restores the map.
    /// </summary>
    IEnumerator GetOnlineRecipes()
    {
        RaceDB.RaceData raceData = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId);

        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        yield return OnlineRaceManager.Instance.FindCar(MapManager.GetCarClassFromRaceClass(raceData.raceClass), delegate(CarManager.CarRecord selectedRecord)
        {
            ScreenManager.Instance.HideBlockingOperationUI();

            if (selectedRecord != null)
            {
                // The found car takes the player's suspension and tires upgrade levels before
                // being sanitized.
                selectedRecord.recipe.SetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION, Profile.Instance.Recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION));
                selectedRecord.recipe.SetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES, Profile.Instance.Recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES));
                selectedRecord.recipe.SanitizeRecipe();

                CarManager.Instance.OnlinePlayerRecord = selectedRecord;
                bool showStreakEnded = false;
                // A streak counts as ended when one exists and either the expiry has passed or the
                // state is already LOST; e.g. expiry 100 and now 130 give timeLeft -30.
                if(OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() > 0)
                {
                    //if time is up and user has not lose yet, client will set it as lost state. This is normally done 
                    //from timerUI in race.. but leaving the screen without activating the game is same as losing.
                    int timeLeft = OnlineRaceManager.Instance.OnlineExpiryTime - EB.Time.Now;
                    showStreakEnded = (timeLeft <= 0 || OnlineRaceManager.Instance.RaceState == OnlineRaceManager.RACE_STATE.LOST);
                }

               if (showStreakEnded)
               {
                   GameObject streakEnded = ScreenManager.Instance.OpenPopup("StreakEndedUI", true);
                   StreakEndedUI streakEndedUI = streakEnded.GetComponent<StreakEndedUI>();
                   streakEndedUI.SetCallback(delegate(PopupScript.CALLBACK_BUTTON cbButton)
                   {
                       Debug.Log("streak ended UI callback: " + cbButton);
                       switch (cbButton)
                       {
                           // Closing the popup returns to the map with input unblocked; any other
                           // button starts the race anyway.
                           case PopupScript.CALLBACK_BUTTON.CLOSE:
                               {
                                   Show(0);
                                   StartCoroutine(DisplayMapElements(true));
                                   IgnoreInput = false;
                               } break;
                           default:
                               {
                                   StartRace();
                               } break;
                       }
                   });
               }
               else
               {
                   StartRace();
               }
            }
            else
            {
                // Input is unblocked at once; the map itself comes back only when the error
                // popup's callback runs.
                IgnoreInput = false;
                EB.Debug.LogWarning("No player recipes found that matches quartermile times");

                ScreenManager.Instance.ShowError("ID_UI_ERROR_ONLINE_RECIPE", delegate(PopupScript.CALLBACK_BUTTON callbackButton)
                {
                    Show(0);
                    StartCoroutine(DisplayMapElements(true));
                });
            }
        });
    }


    public void LoadRace()
    {
        // Every screen is closed before the OnRaceTrackLoading sequence fires.
        ScreenManager.Instance.CloseAllScreens();
        Sequence.Component.Activate(gameObject, "OnRaceTrackLoading", typeof(SequenceEvent_GameEvent));
    }

    /// <summary>
    /// Entry for a map selection: GetCurrentRace picks the race and writes CurrentRaceId, then
    /// external-link entries get the reduced layout and all others the full race layout.
    /// </summary>
    public void UpdateInfoPanel(MapDBObject.MapInfo selectedMap, MapSubIcon subIcon = null)
    {
        _currentRace = GetCurrentRace(selectedMap, subIcon);
        if (selectedMap.raceType == MapDBObject.RaceType.NonRaceExternalLink)
        {
            UpdateNonRaceInfo(_currentRace);
        }
        else
        {
            UpdateRaceInfo(_currentRace);
        }
    }

    /// <summary>
    /// Writes label onto the race button's Label widget; an absent button or label is skipped.
    /// </summary>
    public void SetRaceBtnLabel(string label)
    {
        var raceBtn = gameObject.GetObjectExactMatch("Race_btn");
        if (raceBtn != null)
        {
            UILabel labelWidget = raceBtn.GetObjectExactMatch("Label").FindComponent<UILabel>();
            if (labelWidget != null)
            {
                labelWidget.text = label;
            }
        }
    }

    /// <summary>
    /// Layout for external-link entries: relabels the race button per special id, hides rewards,
    /// difficulty, streak and test-track widgets, dims the selector arrows, clears the class flag,
    /// fills title and description, loads the thumbnail and hides the selector. It reads RaceDB for
    /// the entry's raceID, so a RaceData must exist for it.
    /// </summary>
    public void UpdateNonRaceInfo(RaceDB.RaceData selectedRace)
    {
        Debug.Log("UPDATING NON RACE INFO");
        NGUITools.SetActive(_raceCompletedFlagGameObj, false);


        GameObject raceBtn = gameObject.GetObjectExactMatch("Race_btn");
        
        if (selectedRace.raceID.Equals("special_soundtrack"))
        {
            raceBtn.GetObjectExactMatch("Label").GetComponent<UILabel>().text = "ID_UI_MAP_LISTEN";
        }
        else if (selectedRace.raceID.Equals("special_movies"))
        {
            // The movies entry takes its button, title and description text from tuning keys.
            raceBtn.GetObjectExactMatch("Label").GetComponent<UILabel>().text = Localizer.GetString(Tuning.Instance.PROMO_BUTTON);
        }
        else if (selectedRace.raceID.Equals("special_amc"))
        {
            raceBtn.GetObjectExactMatch("Label").GetComponent<UILabel>().text = "ID_UI_MAP_GO";
        }
        else if (selectedRace.raceID.Equals("special_trailer"))
        {
            raceBtn.GetObjectExactMatch("Label").GetComponent<UILabel>().text = "ID_UI_MAP_WATCH";
        }
        
        NGUITools.SetActive(gameObject.GetObjectExactMatch("Reward"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("RewardOnline"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("Difficulty"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("FLAG_scale"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("StreakEnded"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("STREAK"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("TestTrackReward"), false);
        // The description shifts to x -284 here; UpdateRaceInfo moves it back to -239.
        gameObject.GetObjectExactMatch("DETAILED_DESCRIPTION").transform.localPosition = new Vector3(-284, 151);
        _selectorBack_btn.isEnabled = false;
        _selectorNext_btn.isEnabled = false;
        _classFlag.color = Color.clear;
        _classTitle.text = string.Empty;

        if (selectedRace.raceID.Equals("special_movies"))
        {
            _description.text = Localizer.GetString(Tuning.Instance.PROMO_TITLE);
            _detailedDescription.text = Localizer.GetString(Tuning.Instance.PROMO_DESCRIPTION);
        }
        else
        {
            _description.text = selectedRace.title;
            // The key is built from the race id, e.g. special_trailer gives
            // ID_UI_SPECIAL_TRAILER_DESCRIPTION.
            _detailedDescription.text = Localizer.GetString("ID_UI_" + selectedRace.raceID.ToUpper() + "_DESCRIPTION");
        }

        if (!_usedRaceThumbnails.Contains(selectedRace.raceIcon))
        {
            _usedRaceThumbnails.Add(selectedRace.raceIcon);
        }

        Debug.Log("Loading thumbnail: " + selectedRace.raceIcon);
        TexturePoolManager.Instance.LoadTexture(selectedRace.raceIcon, this, OnThumbnailTextureLoaded);

        _raceSelector.SetActive(false);

        // Tells the camera controller the selector is down, as TurnOffRaceSelector does.
        UICameraController uiCamCon = GameObject.Find("3D_UI_MANAGER(Clone)").FindComponent<UICameraController>();
        uiCamCon._isRaceSelectorUp = false;

        _softReward.text = string.Empty;
        _hardReward.text = string.Empty;
        // Difficulty 0 disables all four pips.
        SetDifficulty(0);
        SetClass(RaceDB.GetRaceDB(selectedRace.raceID).raceClass);
    }

    /// <summary>
    /// Fills the info panel for one race. In order it sets the race button, completion flag and
    /// reward group for the mode, runs the test-track setup, shows story requirements or
    /// difficulty, dims the selector arrows, writes class, title and description with mode
    /// overrides, rebuilds the selector strip, writes soft, heist and online rewards, sets Race
    /// Wars pips or difficulty and fires OnRaceSelected. Later steps overwrite earlier ones, so
    /// moving a block changes which text wins.
    /// </summary>
    public void UpdateRaceInfo(RaceDB.RaceData selectedRace)
    {
        if (selectedRace == null)
        {
            return;
        }

        var raceBtn = gameObject.GetObjectExactMatch("Race_btn");
        if (raceBtn != null)
        {
            var audioEmitter = raceBtn.GetComponent<AudioEmitter>();

            if (audioEmitter != null)
            {
                // Race Wars races turn the race button's AudioEmitter off; every other mode turns
                // it on.
                if (selectedRace.raceMode == RaceDB.RACE_MODE.RACE_WARS)
                {
                    audioEmitter.enabled = false;
                }
                else
                {
                    audioEmitter.enabled = true;
                }
            }
        }

        bool isSeriesCompleted = MapManager.Instance.IsSeriesCompleted(selectedRace);
        NGUITools.SetActive(_raceCompletedFlagGameObj, Profile.Instance.IsRaceWon(selectedRace.raceID));

        Debug.Log("UPDATING RACE INFO");
        GameObject raceBtn2 = gameObject.GetObjectExactMatch("Race_btn");
        // A completed series hides the race button.
        NGUITools.SetActive(raceBtn2, !isSeriesCompleted);
        UILabel label = raceBtn2.GetObjectExactMatch("Label").GetComponent<UILabel>();

        label.text = "ID_UI_MAP_RACE";
        label.MakePixelPerfect();

        // The Race Wars label is shrunk to scale 28 when its world bounds are wider than 0.5.
        if (selectedRace.raceMode == RaceDB.RACE_MODE.RACE_WARS)
        {
            label.text = "ID_UI_MAP_CHALLENGE";
            var btnBounds = NGUIMath.CalculateAbsoluteWidgetBounds(label.transform);
            if (btnBounds.size.x > 0.5f)
            {
                label.transform.localScale = new Vector3(28, 28, 1);
            }
        }

        GameObject onlineReward = gameObject.GetObjectExactMatch("RewardOnline");
        GameObject onlineStreak = gameObject.GetObjectExactMatch("STREAK");
        GameObject streakEnded = gameObject.GetObjectExactMatch("StreakEnded");

        bool correctClass = false;

        // Setting the flag for whether the player has the class in line for the given map
        correctClass = ((int)Profile.Instance.Recipe.CarClass + 1) == (int)MapManager.GetClass(_currentMapInfo.mapId);

        // Race Wars and matched pink-slip opponents count as player-matched, which GetDifficulty
        // rates 2.
        bool raceWarsOnline = (selectedRace.AiCarType == RaceDB.CAR_TYPE.RANDOM_MATCHING_PLAYER_CLASS || selectedRace.AiCarType == RaceDB.CAR_TYPE.PINK_SLIP_MATCHED);
        int difficulty = GetDifficulty(selectedRace, raceWarsOnline);

        // One reward group is chosen: none for Race Wars, the soft reward for other offline modes
        // unless the series is complete, or the online reward with streak for online races.
        if (selectedRace.raceMode == RaceDB.RACE_MODE.RACE_WARS)
        {
            NGUITools.SetActive(gameObject.GetObjectExactMatch("Reward"), false);
            NGUITools.SetActive(onlineReward, false);
            NGUITools.SetActive(onlineStreak, false);
            NGUITools.SetActive(streakEnded, false);
        }
        else if (selectedRace.raceMode != RaceDB.RACE_MODE.ONLINE)
        {
            NGUITools.SetActive(gameObject.GetObjectExactMatch("Reward"), !isSeriesCompleted);
            NGUITools.SetActive(onlineReward, false);
            NGUITools.SetActive(onlineStreak, false);
            NGUITools.SetActive(streakEnded, false);
        }
        else
        {
            NGUITools.SetActive(gameObject.GetObjectExactMatch("Reward"), false);
            NGUITools.SetActive(onlineReward, true);
            NGUITools.SetActive(onlineStreak, true);
            // Same ended-streak rule as GetOnlineRecipes: a streak exists and the state is LOST or
            // the expiry has passed.
            bool showStreakEnded = ((OnlineRaceManager.Instance.RaceState == OnlineRaceManager.RACE_STATE.LOST
                                    || (OnlineRaceManager.Instance.OnlineExpiryTime - EB.Time.Now) <= 0)
                                    && OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() > 0);

            NGUITools.SetActive(streakEnded, showStreakEnded);
        }

        bool testTrackComplete = false;
        

        // Test tracks turn the selector flag off and show the completed flag only for a finished
        // car of the matching class in an active tournament, overwriting the flag set near the
        // top; then the closed, active or completed setup runs.
        if (selectedRace.raceMode == RaceDB.RACE_MODE.TEST_TRACK)
        {
            testTrackComplete = TournamentCarUseTracker.Instance.IsCarComplete(Profile.Instance.ActiveCarId);
            _showRaceSelector = false;

            bool correctCarClass = testTrackComplete && (TournamentManager.Instance.Latest != null && TournamentManager.Instance.Latest.IsActive()) && correctClass;
            NGUITools.SetActive(_raceCompletedFlagGameObj, correctCarClass);


            if (TournamentManager.Instance.Latest == null || !TournamentManager.Instance.Latest.IsActive())
            {
                SetupClosedTestTrack();
            }
            else
            {
                if (!testTrackComplete || !correctClass)
                {
                    SetupActiveTestTrack(selectedRace);
                }
                else
                {
                    SetupCompletedTestTrack();
                }
            }
        }
        else
        {
            NGUITools.SetActive(gameObject.GetObjectExactMatch("TestTrackReward"), false);
        }

        GameObject requiredPIContainer = gameObject.GetObjectExactMatch("RequiredPI");
        GameObject requiredSuspContainer = gameObject.GetObjectExactMatch("Suspension_Req");
        GameObject rewardContainer = gameObject.GetObjectExactMatch("Reward");
        GameObject lockIcon = gameObject.GetObjectExactMatch("LockIcon");

        // Story races in an unfinished series show PI and suspension requirements, each checked
        // and tinted when met.
        if (selectedRace.raceMode == RaceDB.RACE_MODE.STORY && !isSeriesCompleted)
        {
            Color unlockedColor = new Color(0.11f, 0.72f, 0.03f, 1.0f);

            UILabel piLabel = requiredPIContainer.GetObjectExactMatch("PI_Label").GetComponent<UILabel>();
            UILabel suspLabel = requiredSuspContainer.GetObjectExactMatch("Req_Label").GetComponent<UILabel>();
            CheckboxWidget piCheckbox = requiredPIContainer.GetObjectExactMatch("CheckBox_PI").GetComponent<CheckboxWidget>();
            CheckboxWidget suspCheckbox = requiredSuspContainer.GetObjectExactMatch("CheckBox_Sus").GetComponent<CheckboxWidget>();
            GameObject piIconGameObj = gameObject.GetObjectExactMatch("PI_Icon");
            // Tier color indexed by the player's car class value, used to tint the PI icon.
            Color currTierColor = Tuning.Instance.TierColors[(int)Profile.Instance.Recipe.CarClass];

            int requiredPI = selectedRace.GetRequiredPI();
            // Suspension is shown one-based: stored level 2 displays as 3.
            int requiredSuspension = selectedRace.GetRequiredSuspensionLevel() + 1;

            if (RaceDB.IsPIRequirementMet(selectedRace))
            {
                piCheckbox.Check();
                piLabel.color = unlockedColor;
            }
            else
            {
                piCheckbox.UnCheck();
                piLabel.color = Color.white;
            }

            if (RaceDB.IsSuspensionRequirementMet(selectedRace))
            {
                suspCheckbox.Check();
                suspLabel.color = unlockedColor;
            }
            else
            {
                suspCheckbox.UnCheck();
                suspLabel.color = Color.white;
            }

            // Any unmet requirement relabels the button to upgrade and shows the lock icon,
            // matching OnRaceClicked's redirect to the upgrade screen.
            if (!RaceDB.IsSuspensionRequirementMet(selectedRace) || !RaceDB.IsPIRequirementMet(selectedRace))
            {
                raceBtn2.GetObjectExactMatch("Label").GetComponent<UILabel>().text = "ID_UI_MAP_UPGRADE";
                NGUITools.SetActive(lockIcon, !isSeriesCompleted);
            }
            else
            {
                raceBtn2.GetObjectExactMatch("Label").GetComponent<UILabel>().text = "ID_UI_MAP_RACE";
                NGUITools.SetActive(lockIcon, false);
            }

            EB.UIUtils.SetWidgetColor(piIconGameObj, currTierColor);

            NGUITools.SetActive(requiredPIContainer, true);
            NGUITools.SetActive(gameObject.GetObjectExactMatch("Difficulty"), false);

            piLabel.text = Localizer.FormatNumber(requiredPI, true);
            suspLabel.text = Localizer.Format("ID_UI_MAP_SUSPENSION_REQ", requiredSuspension);

            // The reward group moves to x 145 in the story layout and back to 0 in the other
            // layout.
            rewardContainer.transform.localPosition = new Vector3(145, rewardContainer.transform.localPosition.y, rewardContainer.transform.localPosition.z);
            GameObject hardRewardGameObj = rewardContainer.GetObjectExactMatch("heistHardReward");
            hardRewardGameObj.transform.localPosition = new Vector3(-10, hardRewardGameObj.transform.localPosition.y, hardRewardGameObj.transform.localPosition.z);

            // The lock texture is requested once per MapUI and recorded for release in OnDestroy.
            if (!_usedRaceThumbnails.Contains("ui_misc/icon_lock3d"))
            {
                _usedRaceThumbnails.Add("ui_misc/icon_lock3d");
                TexturePoolManager.Instance.LoadTexture("ui_misc/icon_lock3d", this, OnLockIconLoaded);
            }
        }
        else
        {
            NGUITools.SetActive(lockIcon, false);
            rewardContainer.transform.localPosition = new Vector3(0, rewardContainer.transform.localPosition.y, rewardContainer.transform.localPosition.z);
            NGUITools.SetActive(requiredPIContainer, false);

            // Operator precedence groups this as (test track and not done and tournament active)
            // or not a test track. A missing tournament counts as not active.
            if (selectedRace.raceMode == RaceDB.RACE_MODE.TEST_TRACK && ((!testTrackComplete || !correctClass) && TournamentManager.Instance.Latest != null && TournamentManager.Instance.Latest.IsActive()) ||
                selectedRace.raceMode != RaceDB.RACE_MODE.TEST_TRACK)
                NGUITools.SetActive(gameObject.GetObjectExactMatch("Difficulty"), true);
        }

        NGUITools.SetActive(gameObject.GetObjectExactMatch("FLAG_scale"), true);

        // The description returns to x -239 after the non-race layout moved it.
        gameObject.GetObjectExactMatch("DETAILED_DESCRIPTION").transform.localPosition = new Vector3(-239, 151);
        _selectorBack_btn.isEnabled = false;
        _selectorNext_btn.isEnabled = false;

        // Both arrows start disabled and dimmed, background alpha 0.25 and arrow 0.12; the
        // selector block below raises the usable ones to 1.
        UISlicedSprite backBG = _selectorBack_btn.gameObject.GetObjectExactMatch("Background").FindComponent<UISlicedSprite>();
        UISlicedSprite backArrow = _selectorBack_btn.gameObject.GetObjectExactMatch("Arrow").FindComponent<UISlicedSprite>();
        if (backBG != null && backArrow != null)
        {
            backBG.color = new Color(backBG.color.r, backBG.color.g, backBG.color.b, 0.25f);
            backArrow.color = new Color(backArrow.color.r, backArrow.color.g, backArrow.color.b, 0.12f);
        }

        UISlicedSprite nextBG = _selectorNext_btn.gameObject.GetObjectExactMatch("Background").FindComponent<UISlicedSprite>();
        UISlicedSprite nextArrow = _selectorNext_btn.gameObject.GetObjectExactMatch("Arrow").FindComponent<UISlicedSprite>();
        if (nextBG != null && nextArrow != null)
        {
            nextBG.color = new Color(nextBG.color.r, nextBG.color.g, nextBG.color.b, 0.25f);
            nextArrow.color = new Color(nextArrow.color.r, nextArrow.color.g, nextArrow.color.b, 0.12f);
        }

        // Subtracting one turns class value 3 into TierColors[2]; the clamp keeps the index within
        // 0 to 10.
        _classFlag.color = Tuning.Instance.TierColors[Mathf.Clamp((int)selectedRace.raceClass - 1, 0, 10)];
        _classTitle.text = ((int)selectedRace.raceClass).ToString();
        _description.text = selectedRace.title;

        CarDB.CarMetaData carForStory = Profile.Instance.GetStoryCar(selectedRace.raceID);

        // Description priority, last write winning: locked story text or the race's own key, then
        // test-track complete or closed, series complete, pink-slip keys, and the Race Wars text
        // further down.
        if (selectedRace.raceMode == RaceDB.RACE_MODE.STORY && (!RaceDB.IsPIRequirementMet(selectedRace) || !RaceDB.IsSuspensionRequirementMet(selectedRace)))
        {
            _detailedDescription.text = Localizer.GetString("ID_UI_MAP_LOCKED_RACE_DESCRIPTION");
        }
        else if (carForStory == null)
        {
            // The race description key is built from the upper-cased race id; when a story car
            // exists its friendly name is formatted into the same key.
            _detailedDescription.text = Localizer.GetString("ID_UI_" + selectedRace.raceID.ToUpper() + "_DESCRIPTION");
        }
        else
        {
            _detailedDescription.text = Localizer.Format("ID_UI_" + selectedRace.raceID.ToUpper() + "_DESCRIPTION", carForStory.friendlyName);
        }

        if (selectedRace.raceMode == RaceDB.RACE_MODE.TEST_TRACK && testTrackComplete && correctClass)
        {
            _detailedDescription.text = "ID_UI_MAP_SUCCESSFULLY_COMPLETED";
        }
        else if (selectedRace.raceMode == RaceDB.RACE_MODE.TEST_TRACK && (TournamentManager.Instance.Latest == null || !TournamentManager.Instance.Latest.IsActive()))
        {
            _detailedDescription.gameObject.SetLabelContents("ID_UI_MAP_TEST_TRACK_CLOSED");
        }

        if (isSeriesCompleted)
        {
            _detailedDescription.text = "ID_UI_MAP_SERIES_COMPLETE";
        }

        if (selectedRace.raceMode == RaceDB.RACE_MODE.BOSS_PINK_SLIP)
        {
            // Each pink-slip race id maps to its own description key; an unknown id logs an error
            // and keeps the earlier text.
            if (selectedRace.raceID == "d_boss_pink_slip_01")
            {
                _detailedDescription.text = Localizer.GetString("ID_UI_E_BOSS_PINK_SLIP_01_DESCRIPTION");
            }
            else if (selectedRace.raceID == "c_boss_pink_slip_01")
            {
                _detailedDescription.text = Localizer.GetString("ID_UI_D_BOSS_PINK_SLIP_01_DESCRIPTION");
            }
            else if (selectedRace.raceID == "b_boss_pink_slip_01")
            {
                _detailedDescription.text = Localizer.GetString("ID_UI_C_BOSS_PINK_SLIP_01_DESCRIPTION");
            }
            else if (selectedRace.raceID == "a_boss_pink_slip_01")
            {
                _detailedDescription.text = Localizer.GetString("ID_UI_B_BOSS_PINK_SLIP_01_DESCRIPTION");
            }
            else if (selectedRace.raceID == "a_boss_pink_slip_02")
            {
                _detailedDescription.text = Localizer.GetString("ID_UI_A_BOSS_PINK_SLIP_01_DESCRIPTION");
            }
            else
            {
                Debug.LogError("Current RaceID does not match any valid pink slip race ID! RaceID = {0}", selectedRace.raceID);
            }
        }


        if (!_usedRaceThumbnails.Contains(selectedRace.raceIcon))
        {
            _usedRaceThumbnails.Add(selectedRace.raceIcon);
        }

        TexturePoolManager.Instance.LoadTexture(selectedRace.raceIcon, this, OnThumbnailTextureLoaded);

        // Arrow rules: at index 0 only next can light, in the middle back lights and next can, at
        // the last index only back lights; next needs the race at the current index won or a
        // challenge race. E.g. 4 races at index 1 with race 1 won light both arrows.
        if (_showRaceSelector)
        {
            List<string> filteredRaceIdList = FilterRaceIdList(_currentMapInfo.raceIDList, _currentRace.RaceType);
            _raceSelector.SetActive(true);
            if (_showRaceSelectorArrows)
            {
                if (_currentRaceIndex == 0)
                {
                    if (filteredRaceIdList.Count > 1)
                    {
                        if (Profile.Instance.IsRaceWon(RaceDB.GetRaceDB(filteredRaceIdList[_currentRaceIndex]).raceID)
                            || selectedRace.raceMode == RaceDB.RACE_MODE.CHALLENGE)
                        {
                            _selectorNext_btn.isEnabled = true;
                            nextBG.color = new Color(nextBG.color.r, nextBG.color.g, nextBG.color.b, 1.0f);
                            nextArrow.color = new Color(nextArrow.color.r, nextArrow.color.g, nextArrow.color.b, 1.0f);
                        }
                    }
                }
                else if (_currentRaceIndex > 0 && _currentRaceIndex < (filteredRaceIdList.Count - 1))
                {
                    _selectorBack_btn.isEnabled = true;
                    backBG.color = new Color(backBG.color.r, backBG.color.g, backBG.color.b, 1.0f);
                    backArrow.color = new Color(backArrow.color.r, backArrow.color.g, backArrow.color.b, 1.0f);

                    if (Profile.Instance.IsRaceWon(RaceDB.GetRaceDB(filteredRaceIdList[_currentRaceIndex]).raceID)
                        || selectedRace.raceMode == RaceDB.RACE_MODE.CHALLENGE)
                    {
                        _selectorNext_btn.isEnabled = true;
                        nextBG.color = new Color(nextBG.color.r, nextBG.color.g, nextBG.color.b, 1.0f);
                        nextArrow.color = new Color(nextArrow.color.r, nextArrow.color.g, nextArrow.color.b, 1.0f);
                    }
                }
                else
                {
                    _selectorBack_btn.isEnabled = true;
                    backBG.color = new Color(backBG.color.r, backBG.color.g, backBG.color.b, 1.0f);
                    backArrow.color = new Color(backArrow.color.r, backArrow.color.g, backArrow.color.b, 1.0f);
                }

                // The click handlers act only when these saved background alphas are exactly 1.
                _prevRaceBtnColor = backBG.color;
                _nextRaceBtnColor = nextBG.color;
            }
            else
            {
                _selectorNext_btn.isEnabled = false;
                _selectorBack_btn.isEnabled = false;
            }
        }
        else
        {
            TurnOffRaceSelector();
        }

        // The strip is rebuilt whenever the selector object is active, including when it was left
        // active from an earlier race.
        if (_raceSelector.activeSelf)
        {
            List<string> filteredRaceIdList = FilterRaceIdList(_currentMapInfo.raceIDList, _currentRace.RaceType);
            // An index equal to the list length is pulled back by one; e.g. next on the last of 3
            // races leaves index 3, which becomes 2 here.
            if (_currentRaceIndex == filteredRaceIdList.Count)
            {
                _currentRaceIndex--;
            }
            // The label of the previously highlighted slot gets its original color back before the
            // new slot is recorded.
            _raceSelectorContainers[_LastIndex].GetObjectExactMatch("Label").FindComponent<UILabel>().color = OrigLabelColor;
            _LastIndex = _currentRaceIndex;
            // Ends the previous highlight animation before a new one starts.
            if (_BGSelectedAnim != null)
            {
                _BGSelectedAnim.End();
            }
            int visibleRaces = filteredRaceIdList.Count;
            newestRaceIndex = 0;

            int actualraces = 0;
            // Slots past the filtered list are hidden. Challenge races unlock every visible slot;
            // otherwise slots before the current index unlock and raise newestRaceIndex, and later
            // slots lock unless the shown race is won, in which case they keep their previous
            // state.
            for (int i = 0; i < _raceSelectorContainers.Count; i++)
            {
                if (visibleRaces < i + 1)
                {
                    _raceSelectorContainers[i].SetActive(false);
                }
                else
                {
                    ++actualraces;
                    _raceSelectorContainers[i].SetActive(true);
                    if (selectedRace.raceMode == RaceDB.RACE_MODE.CHALLENGE)
                    {
                        _raceSelectorContainers[i].GetObjectExactMatch("Locked").SetActive(false);
                        _raceSelectorContainers[i].GetObjectExactMatch("Label").SetActive(true);
                    }
                    else
                    {
                        if (_currentRaceIndex > i)
                        {
                            _raceSelectorContainers[i].GetObjectExactMatch("Locked").SetActive(false);
                            _raceSelectorContainers[i].GetObjectExactMatch("Label").SetActive(true);
                            newestRaceIndex = i + 1;
                        }
                        else if (!Profile.Instance.IsRaceWon(selectedRace.raceID))
                        {
                            _raceSelectorContainers[i].GetObjectExactMatch("Locked").SetActive(true);
                            _raceSelectorContainers[i].GetObjectExactMatch("Label").SetActive(false);
                        }
                    }
                }
            }
            // The slot after the unlocked ones is unlocked too; e.g. at index 2 slots 0 and 1
            // unlock, newestRaceIndex becomes 2 and slot 2 unlocks here.
            _raceSelectorContainers[newestRaceIndex].GetObjectExactMatch("Locked").SetActive(false);
            _raceSelectorContainers[newestRaceIndex].GetObjectExactMatch("Label").SetActive(true);
            int visiblenewestRace = Mathf.Min(_currentRaceIndex + 1, visibleRaces);

            // The highlight is reparented under the current slot and nudged by (-1.86, 1.4); its
            // callback clamps the index to the slot count and turns that slot's label black.
            _BGSelected.transform.parent = _raceSelectorContainers[_currentRaceIndex].transform;
            _BGSelectedAnim = AnimatePosition.Do(_BGSelected, EZAnimation.ANIM_MODE.By, new Vector3(-1.86f, 1.4f, 0), EZAnimation.sinusInOut, .2f, 0, null, SafeAction.Wrap<EZAnimation>(this, delegate(EZAnimation anim)
            {
                _currentRaceIndex = (_raceSelectorContainers.Count <= _currentRaceIndex) ? _raceSelectorContainers.Count - 1 : _currentRaceIndex;
                _raceSelectorContainers[_currentRaceIndex].GetObjectExactMatch("Label").FindComponent<UILabel>().color = Color.black;
            }));

            PositionRaceSelector(actualraces);
        }

        int reward = 0;

        // Won races show softReward2, unwon races softReward.
        if (Profile.Instance.IsRaceWon(selectedRace.raceID))
        {
            reward = selectedRace.softReward2;
        }
        else
        {
            reward = selectedRace.softReward;
        }

        // Values below 10000 show in full with grouping, e.g. 9500 as 9,500; larger values pass
        // whole thousands to the localized format, e.g. 12500 passes 12.
        if (reward < 10000)
        {
            _softReward.text = reward.ToString("###,##0");
        }
        else
        {
            _softReward.text = Localizer.Format("ID_UI_MAP_RACE_REWARD_THOUSANDS", reward / 1000);
        }


        // Heist races: the last race of the class's story series, outside class FIVE, shows a free
        // next-class car instead of currency; e.g. index 4 of 5 races in class 2 shows car class
        // 3.
        if (selectedRace.RaceType == RaceDB.RACE_TYPE.HEIST)
        {
            string number = MapManager.GetMapId(selectedRace.raceClass, RaceDB.RACE_MODE.STORY, RaceDB.RACE_TYPE.DRAG);
            int raceIndex = MapManager.Instance.GetRaceIndex(selectedRace.raceID);
            int totalRacesInSeries = MapManager.Instance.GetMapRaceCount(number);

            if ((raceIndex + 1) >= totalRacesInSeries && selectedRace.raceClass != MapManager.Class.FIVE)
            {
                GameObject freeCarLabelObj = gameObject.GetObjectExactMatch("FreeCarLabel");

                NGUITools.SetActive(freeCarLabelObj, true);
                freeCarLabelObj.GetComponent<UILabel>().text = Localizer.Format("ID_UI_MAP_FREE_CAR", (int)selectedRace.raceClass + 1);
                NGUITools.SetActive(_heistHardRewardGameObj, false);
                NGUITools.SetActive(_softReward.gameObject, false);
                NGUITools.SetActive(_hardReward.gameObject, false);
                NGUITools.SetActive(gameObject.GetObjectExactMatch("CoinIcon"), false);
            }
            else
            {
                NGUITools.SetActive(_softReward.gameObject, true);
                GameObject freeCarLabelObj = gameObject.GetObjectExactMatch("FreeCarLabel");
                NGUITools.SetActive(freeCarLabelObj, false);

                int softReward;
                // An unparseable heistReward becomes 0.
                if (int.TryParse(selectedRace.heistReward, out softReward) == false) { softReward = 0; }

                int hardReward = 0;
                // Hard currency shows only for unwon races with a parseable
                // heistHardCurrencyReward, and its holder shows only when that value is nonzero.
                if (!Profile.Instance.IsRaceWon(selectedRace.raceID) && int.TryParse(selectedRace.heistHardCurrencyReward, out hardReward))
                {
                    _hardReward.text = hardReward.ToString("###,##0");
                    NGUITools.SetActive(_hardReward.gameObject, true);
                }

                NGUITools.SetActive(_heistHardRewardGameObj, !(hardReward == 0));
            }
        }
        else
        {
            NGUITools.SetActive(_heistHardRewardGameObj, false);
            NGUITools.SetActive(_softReward.gameObject, true);
            NGUITools.SetActive(gameObject.GetObjectExactMatch("CoinIcon"), true);
            GameObject freeCarLabelObj = gameObject.GetObjectExactMatch("FreeCarLabel");
            NGUITools.SetActive(freeCarLabelObj, false);
        }

        // Online rewards preview the next race of the streak, so bonus and multiplier use streak +
        // 1. XP is xpReward2 after any win, else xpReward, times RaceXpMultiplier; e.g. 100 XP,
        // tuning 1.5 and multiplier 2 display 300.
        if (selectedRace.raceMode == RaceDB.RACE_MODE.ONLINE)
        {
            onlineStreak.gameObject.SetLabelContents(Localizer.Format("ID_UI_MAP_CURRENT_STREAK", OnlineRaceManager.Instance.GetOnlineRaceTotalStreak().ToString("###,##0")));

            onlineReward.GetObjectExactMatch("Bonus").gameObject.SetLabelContents(Localizer.Format("ID_UI_MAP_ONLINE_BONUS", OnlineRaceUIHelper.GetDisplayBonusForStreak(OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() + 1)));

            float multiplier = OnlineRaceUIHelper.GetMultiplierForStreak(OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() + 1);

            float xp = (Profile.Instance.TotalWon(selectedRace.raceID) > 0 ? selectedRace.xpReward2 : selectedRace.xpReward);
            xp *= Tuning.Instance.RaceXpMultiplier;

            onlineReward.GetObjectExactMatch("TotalXp").gameObject.SetLabelContents(Mathf.RoundToInt(xp * multiplier).ToString("###,##0"));
            onlineReward.GetObjectExactMatch("TotalRespect").gameObject.SetLabelContents(Mathf.RoundToInt(selectedRace.respectReward * multiplier).ToString("###,##0"));
        }

        _playerQuartermileTime = Profile.Instance.QuarterMileTime;

        GameObject difficultyObj = gameObject.GetObjectExactMatch("Difficulty");
        GameObject rwChallengeHolder = gameObject.GetObjectExactMatch("RaceWarsChallenge");
        //check for race wars mode BEFORE difficulty!
        if (selectedRace.raceMode == RaceDB.RACE_MODE.RACE_WARS)
        {
            // Race Wars replaces the title and description and shows the challenge holder with
            // streak pips instead of difficulty; an active challenge in a class other than the
            // current race's relabels the button GO and names that class.
            _description.text = "ID_UI_MAP_TITLE_RACEWARS";

            MapManager.Class currClass = RaceDB.GetClass(Profile.Instance.CurrentRaceId);
            MapManager.Class rwClass = MapManager.GetRaceClassFromCarClass(_rwChallengeInfo.carClass);

            if (_rwChallengeInfo.challengeActive && rwClass != currClass)
            {
                raceBtn2.GetObjectExactMatch("Label").GetComponent<UILabel>().text = "ID_UI_MAP_GO";
                _detailedDescription.text = Localizer.Format("ID_UI_MAP_CHALLENGE_ACTIVE", ((int)rwClass).ToString());
            }
            else
            {
                _detailedDescription.text = "ID_UI_MAP_DESC_RACEWARS";
            }

            // Pips show wins in the current group of three: a streak of 7 lights one pip, and any
            // multiple of 3 lights none.
            int winProg = (int)RaceWarsManager.Instance.PlayerInfo.currentStreak % 3;
            if (rwChallengeHolder != null)
            {
                NGUITools.SetActive(rwChallengeHolder, true);
            }
            if (difficultyObj != null)
            {
                NGUITools.SetActive(difficultyObj, false);
            }

            SetRWStreakProgress(winProg);
        }
        else
        {
            // Other non-story modes show the difficulty computed earlier; story hides both the
            // difficulty and the challenge holder.
            if(selectedRace.raceMode != RaceDB.RACE_MODE.STORY)
            {
                if (rwChallengeHolder != null)
                {
                    NGUITools.SetActive(rwChallengeHolder, false);
                }
                if (difficultyObj != null)
                {
                    NGUITools.SetActive(difficultyObj, true);
                }

                SetDifficulty(difficulty);
            }
            else
            {
                if (rwChallengeHolder != null)
                {
                    NGUITools.SetActive(rwChallengeHolder, false);
                }
                if (difficultyObj != null)
                {
                    NGUITools.SetActive(difficultyObj, false);
                }
            }
        }


        SetClass(RaceDB.GetRaceDB(selectedRace.raceID).raceClass);

        // The race id itself is the event name for sequences listening for this selection.
        Sequence.Component.Activate(gameObject, selectedRace.raceID, typeof(SequenceEvent_OnRaceSelected));

        // Completes a redirect started in OnRaceClicked: once a Race Wars race is shown on a map
        // of the challenge class, the flag clears and OnRaceClicked runs with input unblocked in
        // the field only.
        if (_currentRace.raceMode == RaceDB.RACE_MODE.RACE_WARS)
        {
            if(_raceWarsChallengeRedirect && MapManager.GetRaceClassFromCarClass(_rwChallengeInfo.carClass) == MapManager.GetClass(_currentMapInfo.mapId))
            {
                _raceWarsChallengeRedirect = false;
                _ignoreInput = false;
                OnRaceClicked();
            }
        }
    }

    /// <summary>
    /// Swaps the normal reward for the test-track reward and shows the event points for the active
    /// car's progress; the index is set to that progress so the strip highlights the car's next
    /// track.
    /// </summary>
    private void SetupActiveTestTrack(RaceDB.RaceData selectedRace)
    {
        _currentRaceIndex = TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId);

        GameObject testTrackReward = gameObject.GetObjectExactMatch("TestTrackReward");

        NGUITools.SetActive(gameObject.GetObjectExactMatch("Reward"), false);
        NGUITools.SetActive(testTrackReward, true);

        int totalTracks = _currentMapInfo.raceIDList.Count;
        int currTrackIndex = TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId);

        GameObject progressObj = testTrackReward.GetObjectExactMatch("ProgressDisplay");

        int trialsReward = TournamentManager.Instance.GetEPForTestTrack(RaceDB.GetRaceDB(selectedRace.raceID).raceClass, _currentRaceIndex);

        progressObj.SetLabelContents(Localizer.FormatNumber(trialsReward, true));
    }

    /// <summary>
    /// For a finished car: hides difficulty, rewards and the selector, shows the completed text and
    /// relabels the button to choose a car, matching OnRaceClicked's redirect to MyCarsUI.
    /// </summary>
    private void SetupCompletedTestTrack()
    {
        NGUITools.SetActive(gameObject.GetObjectExactMatch("Difficulty"), false);

        GameObject testTrackReward = gameObject.GetObjectExactMatch("TestTrackReward");

        GameObject progressObj = gameObject.GetObjectExactMatch("ProgressDisplay");

        _detailedDescription.text = "ID_UI_MAP_SUCCESSFULLY_COMPLETED";

        TurnOffRaceSelector();

        NGUITools.SetActive(gameObject.GetObjectExactMatch("Reward"), false);
        NGUITools.SetActive(testTrackReward, false);

        GameObject raceBtn2 = gameObject.GetObjectExactMatch("Race_btn");

        UILabel label = raceBtn2.GetObjectExactMatch("Label").GetComponent<UILabel>();

        label.text = "ID_UI_MAP_CHOOSE_CAR";
    }

    /// <summary>
    /// For a closed tournament: hides difficulty and rewards, shows the closed text, turns the
    /// selector off and relabels the button to info; OnRaceClicked then opens the tournament web
    /// page.
    /// </summary>
    private void SetupClosedTestTrack()
    {
        NGUITools.SetActive(gameObject.GetObjectExactMatch("Difficulty"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("TestTrackReward"), false);
        NGUITools.SetActive(gameObject.GetObjectExactMatch("Reward"), false);

        _detailedDescription.gameObject.SetLabelContents("ID_UI_MAP_TEST_TRACK_CLOSED");
        TurnOffRaceSelector();

        GameObject raceBtn = gameObject.GetObjectExactMatch("Race_btn");

        UILabel label = raceBtn.GetObjectExactMatch("Label").GetComponent<UILabel>();

        label.text = "ID_UI_MAP_INFO";
    }

    void OnThumbnailTextureLoaded(Texture2D texture)
    {
        // A null texture leaves the previous thumbnail in place.
        if (texture != null)
        {
            _raceThumbnail.mainTexture = texture;
        }
    }

    void OnLockIconLoaded(Texture2D t)
    {
        if (t != null)
        {
            gameObject.GetObjectExactMatch("LockIcon").GetComponent<UITexture>().mainTexture = t;
        }
    }

    /// <summary>
    /// Centers the strip: slot visibleRaces / 2 goes to x 0 and the others step 44.1 apart; e.g. 4
    /// races place slots at -88.2, -44.1, 0 and 44.1. Arrows sit 62.5 left of slot 0 and 59.5 right
    /// of the last slot. Needs at least one visible race, since slot visibleRaces - 1 is read.
    /// </summary>
    void PositionRaceSelector(int visibleRaces)
    {
        int center = visibleRaces / 2;
        _raceSelectorContainers[center].transform.localPosition = new Vector3(0, _raceSelectorContainers[center].transform.localPosition.y, 0);
        Vector3 previousPos = _raceSelectorContainers[center].transform.localPosition;
        Vector3 tempPos;
        for (int i = center + 1; i < visibleRaces; i++)
        {
            _raceSelectorContainers[i].transform.localPosition = previousPos + new Vector3(44.1f, 0, 0);
            previousPos = _raceSelectorContainers[i].transform.localPosition;
        }
        previousPos = _raceSelectorContainers[center].transform.localPosition;
        for (int i = center - 1; i >= 0; i--)
        {
            _raceSelectorContainers[i].transform.localPosition = previousPos + new Vector3(-44.1f, 0, 0);
            previousPos = _raceSelectorContainers[i].transform.localPosition;
        }

        _selectorBack_btn.transform.localPosition = _raceSelectorContainers[0].transform.localPosition + new Vector3(-62.5f, 0, 0);
        _selectorNext_btn.transform.localPosition = _raceSelectorContainers[visibleRaces - 1].transform.localPosition + new Vector3(59.5f, 0, 0);
        UISlicedSprite nextBackground = _selectorNext_btn.gameObject.GetObjectExactMatch("Background").FindComponent<UISlicedSprite>();

        var Camera = gameObject.transform.root.gameObject.GetObjectExactMatch("Camera").FindComponent<UnityEngine.Camera>();
        // The arrows' screen x values, pushed outward by a third of the next button background's x
        // scale, are handed to the camera controller.
        tempPos = Camera.WorldToScreenPoint(_selectorNext_btn.transform.position) + new Vector3(nextBackground.transform.localScale.x / 3, 0, 0);
        Vector3 tempPos2 = Camera.WorldToScreenPoint(_selectorBack_btn.transform.position) + new Vector3(-nextBackground.transform.localScale.x / 3, 0, 0);

        UICameraController uiCamCon = GameObject.Find("3D_UI_MANAGER(Clone)").FindComponent<UICameraController>();
        uiCamCon._isRaceSelectorUp = true;
        uiCamCon._mapNextButtonPositionX = tempPos.x;
        uiCamCon._mapPrevButtonPositionX = tempPos2.x;
    }

    /// <summary>
    /// Rates 1 to 4 from the player quarter-mile time minus the opponent time: the online AI time
    /// for online races, the perk-adjusted time for drag and drift, aiTargetTime otherwise.
    /// Player-matched races or a time of -1 rate 2; otherwise the difference is compared with the
    /// easy, medium and hard thresholds for the player's class. E.g. player 12.0 s against 12.5 s
    /// gives -0.5, which rates 1 with an easy threshold of -0.3.
    /// </summary>
    public int GetDifficulty(RaceDB.RaceData selectedRace, bool matchPlayer)
    {
        int difficulty = 0;

        // Calculate the difference
        float raceTime = selectedRace.aiTargetTime;
        float difference = 0.0f;

        if (selectedRace.raceMode == RaceDB.RACE_MODE.ONLINE)
        {
            CarClass.CAR_CLASS carClass = GetCarClassFromMapClass(selectedRace.raceClass);
            raceTime = OnlineRaceManager.Instance.GetCurOnlineRaceAiQuarterMileTime(carClass);
            // lower time for AI => easier difficulty
            difference = _playerQuartermileTime - raceTime;
        }
        else if (selectedRace.RaceType == RaceDB.RACE_TYPE.DRAG || selectedRace.RaceType == RaceDB.RACE_TYPE.DRIFT)
        { // Account for perks when calculating QM time.
            difference = _playerQuartermileTime - CarStatsDisplayHelper.Instance.GetAdjustedQuarterMileTime(null, selectedRace);
        }
        else
        {
            // lower time for AI => easier difficulty
            difference = _playerQuartermileTime - raceTime;
        }

        int playerClass = (int)Profile.Instance.Recipe.CarClass; //playerClass

        if (raceTime == -1 || matchPlayer)
        {
            difficulty = 2;
        }
        else if (difference < Tuning.Instance.GetRaceDifficultyThreshold("easy", playerClass))
        {
            difficulty = 1;
        }
        else if (difference < Tuning.Instance.GetRaceDifficultyThreshold("medium", playerClass))
        {
            difficulty = 2;
        }
        else if (difference < Tuning.Instance.GetRaceDifficultyThreshold("hard", playerClass))
        {
            difficulty = 3;
        }
        else
        {
            difficulty = 4;
        }
        
        return difficulty;
    }

    /// <summary>
    /// Lights the first prog of the three win pips; values outside 0 to 3 leave them as they were.
    /// </summary>
    public void SetRWStreakProgress(int prog)
    {
        GameObject Won_1 = gameObject.GetObjectExactMatch("Won_1");
        GameObject Won_2 = gameObject.GetObjectExactMatch("Won_2");
        GameObject Won_3 = gameObject.GetObjectExactMatch("Won_3");

		switch (prog)
        {
            case 0: //all false
                NGUITools.SetActive(Won_1, false);
                NGUITools.SetActive(Won_2, false);
                NGUITools.SetActive(Won_3, false);
                break;
            case 1: //only true for 1
                NGUITools.SetActive(Won_1, true);
                NGUITools.SetActive(Won_2, false);
                NGUITools.SetActive(Won_3, false);
                break;
            case 2: //only true for 2
                NGUITools.SetActive(Won_1, true);
                NGUITools.SetActive(Won_2, true);
                NGUITools.SetActive(Won_3, false);
                break;
            case 3: //only true for 3
                NGUITools.SetActive(Won_1, true);
                NGUITools.SetActive(Won_2, true);
                NGUITools.SetActive(Won_3, true);
                break;
        }
    }

    /// <summary>
    /// Enables the first diff of the four pip sprites with one sprite name per level and 0 hides
    /// all; other values leave the pips unchanged but still resize them. _difficulty needs at least
    /// four entries.
    /// </summary>
    public void SetDifficulty(int diff)
    {
        if (diff == 0)
        {
            _difficulty[0].enabled = false;
            _difficulty[1].enabled = false;
            _difficulty[2].enabled = false;
            _difficulty[3].enabled = false;
        }
        else if (diff == 1)
        {
            _difficulty[0].enabled = true;
            _difficulty[1].enabled = false;
            _difficulty[2].enabled = false;
            _difficulty[3].enabled = false;
            _difficulty[0].spriteName = "difficulty_easy";
        }
        else if (diff == 2)
        {
            _difficulty[0].enabled = true;
            _difficulty[1].enabled = true;
            _difficulty[2].enabled = false;
            _difficulty[3].enabled = false;
            _difficulty[0].spriteName = "difficulty_medium";
            _difficulty[1].spriteName = "difficulty_medium";
        }
        else if (diff == 3)
        {
            _difficulty[0].enabled = true;
            _difficulty[1].enabled = true;
            _difficulty[2].enabled = true;
            _difficulty[3].enabled = false;
            _difficulty[0].spriteName = "difficulty_hard";
            _difficulty[1].spriteName = "difficulty_hard";
            _difficulty[2].spriteName = "difficulty_hard";
        }
        else if (diff == 4)
        {
            _difficulty[0].enabled = true;
            _difficulty[1].enabled = true;
            _difficulty[2].enabled = true;
            _difficulty[3].enabled = true;
            _difficulty[0].spriteName = "difficulty_harder";
            _difficulty[1].spriteName = "difficulty_harder";
            _difficulty[2].spriteName = "difficulty_harder";
            _difficulty[3].spriteName = "difficulty_harder";
        }

        _difficulty[0].MakePixelPerfect();
        _difficulty[1].MakePixelPerfect();
        _difficulty[2].MakePixelPerfect();
        _difficulty[3].MakePixelPerfect();
    }

    /// <summary>
    /// Back is ignored while the top bar's back button is disabled or the camera's transition and
    /// zoom progress are not both exactly 1. Zoomed in, it closes the screen; zoomed out, it zooms
    /// back to the current map's class, or class ONE for special maps.
    /// </summary>
    void OnBackClicked()
    {
        GameObject topBarUI = GameObject.Find("TopBarUI");
        if (topBarUI != null)
        {
            TopBarUI topBarUIComp = topBarUI.GetComponent<TopBarUI>();
            if (topBarUIComp != null && !topBarUIComp.BackButtonEnabled)
            {
                return;
            }
        }

        if (UICameraController.Instance.CameraTransitionProgress != 1.0f || UICameraController.Instance.ZoomProgress != 1.0f)
        {
            return;
        }

        if (_zoomedOut == false)
        {
            ScreenManager.Instance.CloseScreen();
            UICameraController.Instance.SendMessage("BackSelected");
        }
        else if (!_transitioning)
        {
            MapManager.Class idx = MapManager.Class.ONE;
            if (!Profile.Instance.CurrentMapId.StartsWith("special"))
            {
                idx = MapManager.GetClass(Profile.Instance.CurrentMapId);
            }
            ZoomIn(idx);
        }
    }

    /// <summary>
    /// Acts only when the next arrow was lit (saved alpha 1). The index grows before the bounds
    /// check, so a press past the end leaves it at the list length for the next UpdateRaceInfo to
    /// pull back.
    /// </summary>
    void OnNextRaceClicked()
    {
        if (_nextRaceBtnColor.a == 1f)
        {
            _currentRaceIndex++;

            List<string> filteredRaceIdList = FilterRaceIdList(_currentMapInfo.raceIDList, _currentRace.RaceType);
            if (_currentRaceIndex < filteredRaceIdList.Count)
            {
                string raceId = filteredRaceIdList[_currentRaceIndex];
                if (_currentMapInfo.raceIDList.Contains(raceId))
                {
                    Profile.Instance.CurrentRaceId = raceId;
                    _currentRace = RaceDB.GetRaceDB(raceId);
                    UpdateRaceInfo(RaceDB.GetRaceDB(raceId));
                }
            }
        }
    }

    void OnPrevRaceClicked()
    {
        if (_prevRaceBtnColor.a == 1f)
        {
            // The index stops at zero.
            _currentRaceIndex = _currentRaceIndex > 0 ? _currentRaceIndex - 1 : 0;

            List<string> filteredRaceIdList = FilterRaceIdList(_currentMapInfo.raceIDList, _currentRace.RaceType);

            if (_currentRaceIndex < filteredRaceIdList.Count)
            {
                string raceId = filteredRaceIdList[_currentRaceIndex];
                if (_currentMapInfo.raceIDList.Contains(raceId))
                {
                    Profile.Instance.CurrentRaceId = raceId;
                    _currentRace = RaceDB.GetRaceDB(raceId);
                    UpdateRaceInfo(RaceDB.GetRaceDB(raceId));
                }
            }
        }
    }
    /// <summary>
    /// Ignored on test tracks. The slot index is the caller name minus its first nine characters,
    /// e.g. Container03 gives 3; Remove throws for shorter names. Challenge races and slot 0 are
    /// selectable; any other slot needs the previous race in the filtered list won.
    /// </summary>
    void OnRaceSelectorClicked(GameObject caller)
    {
        

        if (_currentRace.raceMode == RaceDB.RACE_MODE.TEST_TRACK)
        {
            return;
        }

        string indexString = caller.name.Remove(0, 9);
        int index = 0;
        if (int.TryParse(indexString, out index))
        {

            string raceId = FilterRaceIdList(_currentMapInfo.raceIDList, _currentRace.RaceType)[index];

            if (RaceDB.GetRaceDB(raceId).raceMode == RaceDB.RACE_MODE.CHALLENGE)
            {
                OnSetRace(index);
            }
            else if (index == 0)
            {
                OnSetRace(index);
            }
            else
            {
                // Lock checks index the same filtered list that the race itself is
                // chosen from.
                string prevRaceId = FilterRaceIdList(_currentMapInfo.raceIDList, _currentRace.RaceType)[index - 1];

                if (Profile.Instance.IsRaceWon(prevRaceId))
                {
                    OnSetRace(index);
                }
            }

          

        }
        else
        {
            EB.Debug.LogError("Could not parse an int from the name of the button pressed to call 'OnRaceSelectorClicked'. Is it named in the format 'Container##'?");
        }
    }
    /// <summary>
    /// Makes the chosen slot current: stores the index, writes CurrentRaceId and refreshes the
    /// panel.
    /// </summary>
    void OnSetRace(int index)
    {
        index = Mathf.Min(index, _currentMapInfo.raceIDList.Count - 1);
        _currentRaceIndex = index;
        string raceId = FilterRaceIdList(_currentMapInfo.raceIDList, _currentRace.RaceType)[_currentRaceIndex];
        Profile.Instance.CurrentRaceId = raceId;
        _currentRace = RaceDB.GetRaceDB(raceId);
        UpdateRaceInfo(_currentRace);

    }

    /// <summary>
    /// Keeps ids containing story or the lower-cased race type name, in their original order; e.g.
    /// type DRAG keeps x_drag_1 and x_story_1 but drops x_drift_1.
    /// </summary>
    List<string> FilterRaceIdList(List<string> idList, RaceDB.RACE_TYPE raceType)
    {
        List<string> filteredIdList = new List<string>();
        foreach (string raceID in idList)
        {
            if (raceID.Contains("story") || raceID.Contains(raceType.ToString().ToLower()))
            {
                filteredIdList.Add(raceID);
            }
        }
        return filteredIdList;
    }

    /// <summary>
    /// Picks which race of a map entry to show, resets the selector flags and index, stores the map
    /// as current and writes the choice to CurrentRaceId. It starts from the first race, which
    /// LimitedTime and Manufacturer entries keep, so raceIDList must not be empty.
    /// </summary>
    public RaceDB.RaceData GetCurrentRace(MapDBObject.MapInfo selectedMap, MapSubIcon subIcon = null)
    {
        _currentMapInfo = selectedMap;
        _currentRaceIndex = 0;
        string _raceId = selectedMap.raceIDList[_currentRaceIndex];

        _showRaceSelector = false;
        _showRaceSelectorArrows = false;
        switch (selectedMap.raceType)
        {
            // Challenge picks the last race in the list rated below 3; e.g. ratings 1, 2, 4, 2
            // pick index 3, and with none below 3 the index stays 0.
            case MapDBObject.RaceType.Challenge:
                {
                    _showRaceSelector = true;
                    _showRaceSelectorArrows = true;
                    _playerQuartermileTime = Profile.Instance.QuarterMileTime;
                    List<string> filteredRaceIdList;
                    if (subIcon != null)
                    {
                        filteredRaceIdList = FilterRaceIdList(_currentMapInfo.raceIDList, subIcon._raceType);
                    }
                    else
                    {
                        filteredRaceIdList = _currentMapInfo.raceIDList;
                    }
                    for (int i = 0; i < filteredRaceIdList.Count; i++)
                    {
                        string id = filteredRaceIdList[i];
                        RaceDB.RaceData Race = RaceDB.GetRaceDB(id);

                         if(GetDifficulty(Race, false) < 3 )
                         {
                             _currentRaceIndex = i ;
                         }
                    }
                     
                    _raceId = filteredRaceIdList[_currentRaceIndex];
                }
                break;
            case MapDBObject.RaceType.TestTrack:
                {
                    _showRaceSelector = true;
                    _showRaceSelectorArrows = false;

                    // Progress is capped at the last race; e.g. progress 5 with 4 races shows
                    // index 3.
                    _currentRaceIndex = TournamentCarUseTracker.Instance.GetCarProgress(Profile.Instance.ActiveCarId);

                    if (_currentRaceIndex >= selectedMap.raceIDList.Count - 1)
                    {
                        _currentRaceIndex = selectedMap.raceIDList.Count - 1;
                    }

                    _raceId = selectedMap.raceIDList[_currentRaceIndex];
                }
                break;
            case MapDBObject.RaceType.DailyRace:
                {
                    // Daily races take both id and index from DailyRaceManager.
                    _raceId = DailyRaceManager.Instance.GetNextDailyRace();
                    _currentRaceIndex = DailyRaceManager.Instance.GetNextDailyRaceIndex();
                }
                break;
            // Ladder counts won races from the start up to the first unwon one; e.g. won, won,
            // unwon picks index 2, and all won picks the last race.
            case MapDBObject.RaceType.Ladder:
                {
                    List<string> filteredRaceIdList;
                    if (subIcon != null)
                    {
                        filteredRaceIdList = FilterRaceIdList(_currentMapInfo.raceIDList, subIcon._raceType);
                    }
                    else
                    {
                        filteredRaceIdList = _currentMapInfo.raceIDList;
                    }
                    foreach (string _id in filteredRaceIdList)
                    {
                        if (Profile.Instance.IsRaceWon(_id))
                        {
                            _currentRaceIndex++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    _currentRaceIndex = _currentRaceIndex >= filteredRaceIdList.Count ? _currentRaceIndex - 1 : _currentRaceIndex;
                    _raceId = filteredRaceIdList[_currentRaceIndex];
                }
                break;
            case MapDBObject.RaceType.LimitedTime:
                break;
            case MapDBObject.RaceType.Manufacturer:
                break;
            // Story shows the first unwon race; when all are won the last one is chosen and the
            // index ends equal to the list length.
            case MapDBObject.RaceType.Story:
                {
                    _showRaceSelector = false;
                    _showRaceSelectorArrows = false;
                    foreach (string _id in selectedMap.raceIDList)
                    {
                        if (!Profile.Instance.IsRaceWon(_id))
                        {
                            _raceId = _id;
                            break;
                        }
                        else
                        {
                            if (_currentRaceIndex == selectedMap.raceIDList.Count - 1)
                            {
                                _raceId = _id;
                            }
                            _currentRaceIndex++;
                        }
                    }
                }
                break;
        }

        Profile.Instance.CurrentRaceId = _raceId;

        return RaceDB.GetRaceDB(_raceId);
    }

    void TurnOffRaceSelector()
    {
        // Hides the strip, clears the flag and tells the camera controller the selector is down.
        _raceSelector.SetActive(false);
        _showRaceSelector = false;

        UICameraController uiCamCon = GameObject.Find("3D_UI_MANAGER(Clone)").FindComponent<UICameraController>();
        uiCamCon._isRaceSelectorUp = false;
    }

    public void ToggleZoomButton(bool enable)
    {
        if (_zoomButton != null)
        {
            NGUITools.SetActive(_zoomButton, enable);
        }
    }

    /// <summary>
    /// Starts a zoom out: marks zoomed out and transitioning, hides the panel and icons, zooms the
    /// camera, fades the fader to alpha 225/255 over half the camera lerp time and fades the
    /// content panel in from 0 to 1 after three quarters of it. E.g. lerp 2 s: fader 1 s, content
    /// waits 1.5 s then fades over 2 s.
    /// </summary>
    void OnZoomOut(GameObject caller)
    {
        if (!_transitioning)
        {
            _zoomedOut = true;

            _transitioning = true;
            Hide(0);
            UICameraController.Instance.ZoomOut();
            StartCoroutine(DisplayMapElements(false));
            NGUITools.SetActive(_overlayPanel, true);
            fader.GetComponent<UISlicedSprite>().color = (new Color(1, 1, 1, 0));
            TweenColor.Begin(fader, Tuning.Instance.CameraLerpSpeed * 0.5f, new Color(1, 1, 1, 225.0f / 255.0f));
            StartCoroutine(TransitionAlpha(0, 1, Tuning.Instance.CameraLerpSpeed, Tuning.Instance.CameraLerpSpeed * 0.75f));
            _emitter.Play(_zoomOut);
        }
    }

    void ZoomIn(MapManager.Class Class)
    {
        if (!_transitioning)
        {
            _transitioning = true;
            StartCoroutine(DoZoomIn(Class));
            _emitter.Play(_zoomOut);
        }
    }

    /// <summary>
    /// Reverses the zoom: the panel slides in after three quarters of the lerp time while the
    /// camera zooms to the class and fader and content fade out over half of it; after the fade the
    /// overlay hides, the icons show and both flags clear.
    /// </summary>
    IEnumerator DoZoomIn(MapManager.Class _class)
    {
        Show(Tuning.Instance.CameraLerpSpeed * 0.75f);
        UICameraController.Instance.ZoomIn(_class);
        TweenColor.Begin(fader, Tuning.Instance.CameraLerpSpeed * 0.5f, new Color(1, 1, 1, 0));
        // Yielding on the nested coroutine waits for the fade, which itself clears _transitioning
        // before the lines below run.
        yield return StartCoroutine(TransitionAlpha(1, 0, Tuning.Instance.CameraLerpSpeed * 0.5f, 0));
        _zoomedOut = false;
        NGUITools.SetActive(_overlayPanel, false);
        StartCoroutine(DisplayMapElements(true));

        _transitioning = false;
    }

    /// <summary>
    /// Lerps the content panel alpha from begin to end over duration after delay, one step per
    /// fixed update, then snaps to end; e.g. 0 to 1 over 2 s is 0.25 at 0.5 s. Without the panel or
    /// overlay the fade is skipped, but _transitioning is cleared either way.
    /// </summary>
    IEnumerator TransitionAlpha(float begin, float end, float duration, float delay)
    {
        UIPanel panel = _contentPanel.GetComponent<UIPanel>();
        if (panel != null)
            panel.alpha = begin;
        yield return new WaitForSeconds(delay);

        if ((_overlayPanel != null) && (panel != null))
        {
            float timer = 0.0f;
            while (timer < duration)
            {
                panel.alpha = Mathf.Lerp(begin, end, timer / duration);
                timer += Time.deltaTime;
				// WaitForFixedUpdate is used because WaitForEndOfFrame generates garbage
                yield return new WaitForFixedUpdate();
            }
            panel.alpha = end;
        }

        _transitioning = false;
    }

    public void SetClass(MapManager.Class currentClass)
    {
    }

    void SetInitialColor()
    {
        MapManager.Class currentClass = MapManager.GetClass(Profile.Instance.CurrentMapId);
        SetClass(currentClass);
    }

    void OnRaceWarsChallengeClosed()
    {
        // Fires the minimized event so sequences can react to the challenge popup closing.
        Sequence.Component.Activate(gameObject, "OnRaceWarsChallengePopupMinimized", typeof(SequenceEvent_GameEvent));
    }

    /// <summary>
    /// Maps classes ONE to SIX to the same-named car class; any other value logs an error and falls
    /// back to ONE.
    /// </summary>
    CarClass.CAR_CLASS GetCarClassFromMapClass(MapManager.Class mapClass)
    {
        CarClass.CAR_CLASS carClass = CarClass.CAR_CLASS.ONE;

        switch(mapClass)
        {
            case MapManager.Class.ONE:
                carClass = CarClass.CAR_CLASS.ONE;
                break;
            case MapManager.Class.TWO:
                carClass = CarClass.CAR_CLASS.TWO;
                break;
            case MapManager.Class.THREE:
                carClass = CarClass.CAR_CLASS.THREE;
                break;
            case MapManager.Class.FOUR:
                carClass = CarClass.CAR_CLASS.FOUR;
                break;
            case MapManager.Class.FIVE:
                carClass = CarClass.CAR_CLASS.FIVE;
                break;
            case MapManager.Class.SIX:
                carClass = CarClass.CAR_CLASS.SIX;
                break;
            default:
                EB.Debug.LogError("Map Class '{0}' has no Car Class equivalent!", mapClass.ToString());
                break;
        }

        return carClass;
    }

    /// <summary>
    /// Restores the map after a cancelled pink-slip sequence: slides the panel in, shows the icons,
    /// unblocks input and clears the pink-slip flag.
    /// </summary>
    public void OnPinkSlipChallengeCancelled()
    {
        Show(0);
        StartCoroutine(DisplayMapElements(true));
        IgnoreInput = false;

        if (_pinkSlipRaceClicked)
        {
            _pinkSlipRaceClicked = false;
        }
    }

    public MapDBObject.MapInfo CurrentMapInfo { get { return _currentMapInfo; } }

    /// <summary>
    /// Releases each recorded texture key once, then saves the profile when the hub instance
    /// exists.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < _usedRaceThumbnails.Count; i++)
        {
            TexturePoolManager.Instance.ReleaseTexture(_usedRaceThumbnails[i]);
        }

        if (EB.Sparx.Hub.Instance != null)
        {
            Profile.Instance.Save();
        }
    }

    public UIButton _selectorBack_btn;
    public UIButton _selectorNext_btn;
    /// <summary>
    /// Highlight sprite found in Start and reparented under the current slot by UpdateRaceInfo.
    /// </summary>
    GameObject _BGSelected;
    Color OrigLabelColor;
    EZAnimation _BGSelectedAnim;
    /// <summary>
    /// One past the last slot unlocked during the latest strip rebuild; that slot is unlocked as
    /// well.
    /// </summary>
    int newestRaceIndex;
    /// <summary>
    /// Slot whose label was last highlighted, reset to OrigLabelColor on the next rebuild.
    /// </summary>
    int _LastIndex = 0;
    /// <summary>
    /// Arrow background colors saved by UpdateRaceInfo; only their alpha is read, by the click
    /// handlers.
    /// </summary>
    Color _nextRaceBtnColor;
    Color _prevRaceBtnColor;
    /// <summary>
    /// Child objects cached in Start by exact name.
    /// </summary>
    private GameObject _raceCompletedFlagGameObj;
    private GameObject _heistHardRewardGameObj;
    private GameObject _raceWarsInfoTab;
    /// <summary>
    /// Race Wars challenge info cached in Awake.
    /// </summary>
    private RaceWarsManager.ChallengeInfo _rwChallengeInfo;
    private GameObject _tournamentInfoTab;

    public AudioEvent _zoomOut;
    public AudioEvent _zoomIn;
    private AudioEmitter _emitter;
}
