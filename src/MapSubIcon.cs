/*
 * Drives one race-type entry (drag or drift) under a parent map icon: it reads the parent's map
 * info, colours itself by class and selection, shows drag completion and plays open and close
 * tweens. Setup runs from Start, or earlier from DoAnimations, guarded by a flag, and fills the
 * map info and tween references that later calls use. OnSubIconClicked compares the clicked object
 * with its own GameObject, checks unlock state once the tutorial is completed, and when selected
 * refreshes the info panel and resets its siblings' colours.
 */
using UnityEngine;

public class MapSubIcon : MonoBehaviour {

    public RaceDB.RACE_TYPE _raceType;
    public Color _classColor;
    public Color _defaultBackgroundColor;

    private MapIcon _parentMapIcon;

    public UISprite _background;
    public UISprite _icon;
    public UISprite _glow;
    public UILabel _raceTypeLbl;
    public UILabel _raceProgressLbl;
    public UIFilledSprite _progressBar;

    private UIPanel _panel;

    private TweenPosition _positionAnim;
    private TweenAlpha _raceTypeAlphaAnim;
    private TweenAlpha _raceProgressAlphaAnim;

    private bool _enabled = true;
    private bool _isSelected = false;

    private bool _setupDone;

    public MapDBObject.MapInfo _raceInfo;

    public bool IsSelected { get { return _isSelected; } }
    /// <summary>
    /// Setting this also switches the collider, so a disabled icon stops receiving clicks, and it
    /// only highlights when it is both enabled and selected.
    /// </summary>
    public bool ToggleEnabled {
        get { return _enabled; }
        set {
            _enabled = value;
            collider.enabled = _enabled;

            ToggleColors (_enabled && _isSelected);
        }
    }

    void Awake() {
        // Awake caches the parent that Setup reads, and it needs this GameObject to have a parent.
        _parentMapIcon = EB.Util.FindComponent<MapIcon> (transform.parent.gameObject);

        _panel = gameObject.GetComponent<UIPanel> ();
    }

	// Use this for initialization
	void Start () {
        Setup ();
	}

    private void Setup() {
        _raceInfo = MapManager.Instance.MapDB.GetMapInfo (_parentMapIcon.Parent._mapId);

        // Only DRAG gets the drag title key; any other race type gets the drift key.
        _raceTypeLbl.text = (_raceType == RaceDB.RACE_TYPE.DRAG) ? "ID_UI_MAP_TITLE_DRAG" : "ID_UI_MAP_TITLE_DRIFT";

        _positionAnim = EB.Util.FindComponent<TweenPosition> (gameObject);
        _raceTypeAlphaAnim = EB.Util.FindComponent<TweenAlpha> (_raceTypeLbl.gameObject);
        _raceProgressAlphaAnim = EB.Util.FindComponent<TweenAlpha> (_raceProgressLbl.gameObject);

        // Only drag icons show a progress figure; other types hide the progress label.
        if (_raceType == RaceDB.RACE_TYPE.DRAG) {
            SetProgress ();
        }
        else {
            NGUITools.SetActive (_raceProgressLbl.gameObject, false);
        }

        ToggleColors (_isSelected);

        _setupDone = true;
    }

    public void SetClassColor(Color color) {
        _classColor = color;
        _raceTypeLbl.color = _classColor;
        _progressBar.color = _classColor;
        _glow.color = _classColor;
    }

    public void ToggleColors(bool selected){
        _background.color = (selected) ? _classColor : _defaultBackgroundColor;
        _icon.color = (selected) ? Color.black : _classColor;
        _glow.alpha = (selected) ? 1f : 0f;

        // An unselected icon dims its whole panel to half alpha, and a selected one shows at full
        // alpha.
        float disabledAlpha = (selected) ? 1f : 0.5f;

        if (_panel != null) {
            _panel.alpha = disabledAlpha;
        }
    }

    public void DoAnimations(bool isOpening){
        // DoAnimations can run before Start, so Setup runs here first to fill the tween
        // references.
        if (!_setupDone) {
            Setup ();
        }
        _positionAnim.Play (isOpening);
        _raceTypeAlphaAnim.Play (isOpening);
        _raceProgressAlphaAnim.Play (isOpening);
    }

    public void SetProgress() {
        float totalRaces = 0f;
        float totalRacesComplete = 0f;
        float completionPercent = 0f;

        // A race counts for this icon when its ID contains the lowercased race type name, such as
        // "drag" for DRAG.
        foreach (string race in _raceInfo.raceIDList) {
            if (race.Contains (_raceType.ToString ().ToLower ())) {
                if (Profile.Instance.IsRaceWon (race)) {
                    totalRacesComplete++;
                }
                totalRaces++;
            }
        }

        // This check keeps an empty match set at zero; with 3 of 4 races won, the fill is 0.75 and
        // the label gets 75.
        completionPercent = (totalRaces == 0) ? 0f : totalRacesComplete / totalRaces;

        _progressBar.fillAmount = completionPercent;
        _raceProgressLbl.text = EB.Localizer.Format ("ID_UI_MAP_REGION_PROGRESS", Mathf.RoundToInt (completionPercent * 100));
    }

    public bool IsUnlocked() {
        // Modes other than LADDER and CHALLENGE leave this empty, so the icon counts as locked.
        string raceMode = "";

        if (_parentMapIcon._thisRaceMode == RaceDB.RACE_MODE.LADDER) {
            // For DRAG in ladder mode this builds "tutorial_drag_ladder".
            raceMode = "tutorial_" + _raceType.ToString().ToLower() + "_ladder";
        }
        else if (_parentMapIcon._thisRaceMode == RaceDB.RACE_MODE.CHALLENGE) {
            raceMode = "tutorial_challenges";
        }

        return !string.IsNullOrEmpty (raceMode) && UnlocksManager.Instance.IsUnlocked (raceMode);
    }

    public void OnSubIconClicked(GameObject selectedIcon, bool updateInfoPanel = true) {
        if (_parentMapIcon == null || _parentMapIcon.SubIcons == null) {
            return;
        } 
        
        if (selectedIcon == gameObject) _isSelected = true;
        else _isSelected = false;

        // Until the tutorial is completed, unlock state is not checked and only the colours
        // change.
        if (TutorialManager.Instance.IsTutorialCompleted()) {
            if (IsUnlocked ()) {
                ToggleEnabled = true;
            } else {
                ToggleEnabled = false;
                // A locked icon stops here, so it neither updates the info panel nor resets its
                // siblings, even when selected.
                return;
            }
        }
        else {
            ToggleColors (_isSelected);
        }

        if (_isSelected) {
            if (updateInfoPanel) {
                MapUI.Instance.UpdateInfoPanel (_raceInfo, this);
            }

            // The selected icon resets each sibling to unselected colours and keeps its own
            // highlight.
            foreach (MapSubIcon obj in _parentMapIcon.SubIcons) {
                if (obj != this) {
                    obj.ToggleColors (false);
                }
            }
        }
    }
}
