/*
 * A popup offering the player's next pink slip boss race. OnStart picks the race with
 * GetNextPinkSlipRaceId and fills the description, car name, PI and a thumbnail loaded
 * asynchronously. For a matched race, OnStart first builds a boss recipe from the player's quarter
 * mile time. OnUpdate counts down to the boss expiry time of the race's class every frame. Yes and
 * No fire sequence events and close the popup. OnClose then enables the race on the map, but only
 * while the map screen is open, the race is unwon, the time has not expired and the race is not
 * already enabled.
 */
using UnityEngine;

public class PinkSlipUI : PopupScript
{
    /// <summary>
    /// Cached in OnStart so OnUpdate can write the countdown every frame without searching the
    /// hierarchy.
    /// </summary>
    private UILabel _timeLabel = null;
    /// <summary>
    /// Set at the end of OnStart from _raceId; OnUpdate uses it to look up the expiry time.
    /// </summary>
    private MapManager.Class  _raceClass;
    private string _raceId;
	private CarDB.Recipe _bossRecipe;
	private float _playerQuarterMileTime;

    protected override void OnStart()
    {
        base.OnStart();

        // Assumes a "LabelTime" child carrying a UILabel exists, because OnUpdate writes to it
        // every frame.
        _timeLabel = EB.Util.GetObjectExactMatch(gameObject, "LabelTime").GetComponent<UILabel>();
        GameObject yesButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonYes");
        if (yesButton != null)
        {
            ButtonScript button = EB.Util.FindComponent<ButtonScript>(yesButton);
            button.onButtonClick += OnYes;
        }

        GameObject noButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonNo");
        if (noButton != null)
        {
            ButtonScript button = EB.Util.FindComponent<ButtonScript>(noButton);
            button.onButtonClick += OnNo;
        }

        // Get the next pink slip race id
        _raceId = GetNextPinkSlipRaceId();
        CarDB.CarMetaData carMeta = CarDB.GetCarMetaData(RaceDB.GetRaceDB(_raceId).AiCarPrefabName);
        // PI falls back to 0 when the AI car has no metadata, and it is only displayed inside the
        // carMeta != null block below.
        int pi = carMeta != null ? CarStatsDisplayHelper.Instance.GetPI(carMeta.name, string.Empty, carMeta.hash) : 0;
        

        // For a matched pink slip race, tune the boss car against the player's quarter mile time
        RaceDB.RaceData raceData = RaceDB.GetRaceDB(_raceId);
        if(raceData.AiCarType == RaceDB.CAR_TYPE.PINK_SLIP_MATCHED)
        {
			_playerQuarterMileTime = Profile.Instance.Recipe.quartermile;
			int playerPI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);

			// Passes the player's time minus 0.5, 0.3 and 0.7 seconds and the player's PI plus
			// one. For example, a 12.0 s time with PI 400 gives 11.5, 11.7, 11.3 and 401. The
			// displayed PI is then recomputed from the returned recipe.
			_bossRecipe = CarDB.GetRecipeForQuarterMile(RaceDB.GetRaceDB(_raceId).AiCarPrefabName, _playerQuarterMileTime - 0.5f, _playerQuarterMileTime - 0.3f, _playerQuarterMileTime - 0.7f, playerPI + 1);
			pi = CarStatsDisplayHelper.Instance.GetPIFromRecipe(_bossRecipe);
        }
        
        if (carMeta != null)
        {
            // The text key is picked by the integer class of the current map, not of the race, and
            // the text is formatted with the local user's name.
            string description = EB.Localizer.Format("ID_UI_PINK_SLIP_CLASS_" + ((int)RaceDB.GetClass(Profile.Instance.CurrentMapId)), EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name);
            EB.UIUtils.SetLabelContents(this.gameObject, "LabelDescription", description);
            EB.UIUtils.SetLabelContents(this.gameObject, "LabelCarName", carMeta.friendlyName);
            EB.UIUtils.SetLabelContents(this.gameObject, "PI", pi.ToString());
            string textureName = "ui_thumbnails/" + carMeta.name + "_large";
            TexturePoolManager.Instance.LoadTexture(textureName, this, OnCarTextureLoaded);
        }

        _raceClass = RaceDB.GetClass(_raceId);
    }


    protected override void OnUpdate()
    {
        // Seconds until the boss pink slip of this class expires. Values below 0 are clamped to 0,
        // so the label never shows a negative time.
        int timeLeftToBossTourney = Profile.Instance.GetBossPinkSlipExpiryTime(_raceClass) - EB.Time.Now;
        if (timeLeftToBossTourney < 0)
            timeLeftToBossTourney = 0;

        string timeString = EB.Localizer.FormatTime(timeLeftToBossTourney, true);
        _timeLabel.text = timeString;
    }

    private void OnYes(GameObject caller)
    {
		// Fire the 'pink slip Ok' event to trigger the sequence to load the map
		EB.Sequence.Component.Activate(this.gameObject, "OnPinkSlipOkHit", typeof(SequenceEvent_GameEvent));

        this.ClosePopup();
    }


    private void OnNo(GameObject caller)
    {
		// Fire the 'pink slip Cancel' event to close the map
		EB.Sequence.Component.Activate(this.gameObject, "OnPinkSlipCancelHit", typeof(SequenceEvent_GameEvent));

        ClosePopup();
    }


    void OnCarTextureLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            GameObject go = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder");
			UITexture tex = EB.Util.FindComponent<UITexture>(go);
            if (tex != null)
            {
                tex.mainTexture = texture;
            }
        }

    }


    /// <summary>
    /// Back acts as No unless it is disabled, so the cancel sequence event still fires.
    /// </summary>
    protected override void OnBackClicked()
    {
        if (!_disableBackButton)
            OnNo(null);
    }

    protected override void OnClose()
    {
        // Work out what boss race to show, if any
        if (ScreenManager.Instance.IsScreenOpen("MapUI"))
        {
            MapManager.Class mapClass = MapManager.GetClass(_raceId);

            if (!Profile.Instance.IsRaceWon(_raceId))
            {
                if (EB.Time.Now < Profile.Instance.GetBossPinkSlipExpiryTime(mapClass))
                {
                    if (!MapManager.Instance.IsMapIDEnabled(_raceId))
                    {
                        MapDBObject.MapInfo currentMapInfo = MapUI.Instance.CurrentMapInfo;
                        // Enables the race, shows it and initializes its icon. It then passes
                        // MapUI.GetCurrentRace the map info captured before enabling.
                        MapManager.Instance.EnableMapID(_raceId, true);
                        MapManager.Instance.ShowOnMap(_raceId);

                        MapIcon mapIcon = MapManager.Instance.FindChild(_raceId).GetComponentInChildren<MapIcon>();
                        mapIcon.Initialize();
                        MapUI.Instance.GetCurrentRace(currentMapInfo);
                    }
                }
            }
        }

        base.OnClose();
    }

    public static string GetNextPinkSlipRaceId()
    {

        string raceID = string.Empty;
        // In this case the id stays empty, which also triggers the warning below.
        if (Profile.Instance == null || TutorialManager.Instance == null)
        {
            // May have been called from the editor
        }
        else
        {
            // Each pink slip race is gated by winning a previous race in that city but also, we have to give us some time to allow
            // the player to accumulate money and cars for the bet-ante
            if (Profile.Instance.IsRaceWon("a_story_09"))
            {
                raceID = "a_boss_pink_slip_02";
            }
            else if (Profile.Instance.IsRaceWon("b_story_09"))
            {
                raceID = "a_boss_pink_slip_01";
            }
            else if (Profile.Instance.IsRaceWon("c_story_09"))
            {
                raceID = "b_boss_pink_slip_01";
            }
            else if (Profile.Instance.IsRaceWon("d_story_09"))
            {
                raceID = "c_boss_pink_slip_01";
            }
            else if (Profile.Instance.IsRaceWon("e_story_09"))
            {
                raceID = "d_boss_pink_slip_01";
            }
        }

        // Also reached when none of the listed races has been won.
        if (string.IsNullOrEmpty(raceID))
        {
            EB.Debug.LogWarning("Next Pink Slip RaceID is not defined.");
        }

        return raceID;
    }

}
