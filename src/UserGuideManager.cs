using System.Collections.Generic;
using System;
using UnityEngine;
using Localizer = EB.Localizer;

/// <summary>
/// Singleton for User Guide (A.K.A Profile guide) instance
/// </summary>
public class UserGuideManager : MonoBehaviour
{
	/// <summary>
	/// Cleared after each popup is shown, so at most one guide popup appears until another
	/// component sets CanDisplay back to true.
	/// </summary>
	private bool _canDisplay = false;
	/// <summary>
	/// Keys from GetDisplayedGuideText ("&lt;car name&gt;_&lt;category&gt;_&lt;level&gt;"). They
	/// are kept per car, so the same part and level can be suggested again on a different car.
	/// </summary>
	private List<string> _displayedGuide = new List<string>();
	private bool _mustLoadPerformanceUpgradeScreen = false;
	private CarDB.ENGINE_UPGRADE_CATEGORY _recommendedEngineUpgrade;
	/// <summary>
	/// Set only when the loss-restart flow shows a popup, and cleared on every garage entry. A
	/// cancel from the garage flow therefore never calls a stale restart callback.
	/// </summary>
	private EB.Action _onLossRestartCancel = null;
	/// <summary>
	/// Baseline for GetRacesSinceLastSuggestion. It is set in Start and each time a popup is displayed.
	/// </summary>
	private int _racesPlayedAtLastSuggestion = 0;
	private bool _stayInGarage = false;

	/// <summary>
	/// Any scripts who use UserGuideManager must check IsTutorialCompleted to hide their
	/// buttons until tutorial is complete.
  /// 
  /// This is a singleton instance.
	/// </summary>

	public bool CanDisplay					//Public getter and setter for _canDisplay  - see references for more info
	{
		get { return _canDisplay; }
		set { _canDisplay = value; }
	}

  	public static UserGuideManager Instance { get; private set; }

	public void Awake()
	{
		// Last instance to wake wins. No duplicate check is made.
		Instance = this;
	}

  /// <summary>PROPERTY: Used to determine whether the player should stay in the garage (because the pop-up goto Performance Upgrade is showing).</summary>
  public bool ShouldStayInGarage
  {
    get
    {
      // A read consumes the flag. The first caller to read true resets it, so later reads return
      // false until it is set again.
      if (_stayInGarage)
	    {
        _stayInGarage = false;
        return true;
	    }
	    return false;
    }
    set { _stayInGarage = value; }
  }

  void Start()
  {
    // The baseline is GAMES_PLAYED at startup. The "N races since last suggestion" rules count
    // from here until the first suggestion.
    UpdateRacesPlayedAtLastSuggestion();
  }

  /// <summary>
  /// Call this when the player loses the race and are immediately restarting.
  /// </summary>
  /// <returns>True if guide needs to be displayed.</returns>
  public bool StartGuideOnLossRestart(EB.Action del)
  {
    if (!Tuning.Instance.UserGuideEnabled)
      return false;

    // The later checks are skipped once the guide is disabled, already shown, or the tutorial is
    // unfinished.
    if ((!_canDisplay) || (!TutorialManager.Instance.IsTutorialCompleted()))
      return false;

    // Only start guide while restarting on loss
    if (RaceManager.Instance.HasPlayerWon())
      return false;

    // Don't start if boss race
    if (RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.BOSS_PINK_SLIP)
      return false;

    // Don't start if no race energy remains
    if (Profile.Instance.Energy <= 0)
      return false;

    // Must run before the part search. It can unlock the first-loss tutorial flags as a side
    // effect, even when no part is found afterwards.
    PromptType promptType;
    if (!CurrentPhaseConditionsAreMet(out promptType))
      return false;

    // Once we know there's a losses condition, we can retrieve the last race data.
    RaceDB.RaceData raceData = RaceDB.GetRaceDB(Profile.Instance.JustFinishedRaceId);

    // Depending on which race, check to see if engine can be upgraded.
    CarDB.ENGINE_UPGRADE_CATEGORY recommendedEngineUpgradeCategory = CarDB.ENGINE_UPGRADE_CATEGORY.BODY;
    // -1 means nothing found yet. It is overwritten by GetRecommendedUpgrade only on success.
    int nextUpgradeLevel = -1;
    bool foundRecommendedUpgrade = false;

    // Drag history
    if (raceData.RaceType == RaceDB.RACE_TYPE.DRAG)
    {
      // This flow ignores price. It only needs a part that is unlocked, below max, not shown
      // before and not being delivered. Any race type other than DRAG takes the drift list first.
      foundRecommendedUpgrade = GetRecommendedUpgrade(Tuning.Instance.UserGuideDragUpgradeParts,
                                                      ref recommendedEngineUpgradeCategory, ref nextUpgradeLevel);

      // If we can't find a drag-recommended upgrade, check the drift list
      if(foundRecommendedUpgrade == false)
      {
        foundRecommendedUpgrade = GetRecommendedUpgrade(Tuning.Instance.UserGuideDriftUpgradeParts,
                                                      ref recommendedEngineUpgradeCategory, ref nextUpgradeLevel);
      }
    }
    // Drift history
    else
    {
      foundRecommendedUpgrade = GetRecommendedUpgrade(Tuning.Instance.UserGuideDriftUpgradeParts,
                                                      ref recommendedEngineUpgradeCategory, ref nextUpgradeLevel);

      // If we can't find a drift-recommended upgrade, check the drag list
      if(foundRecommendedUpgrade == false)
      {
        foundRecommendedUpgrade = GetRecommendedUpgrade(Tuning.Instance.UserGuideDragUpgradeParts,
                                                        ref recommendedEngineUpgradeCategory, ref nextUpgradeLevel);
      }
    }    

    if (foundRecommendedUpgrade == true)
    {
      // Kept so that pressing cancel in the popup resumes the restart.
      _onLossRestartCancel = del;

      // Recorded before the popup opens, so the same car, part and level is not suggested again.
      AddDisplayedGuideText(recommendedEngineUpgradeCategory, nextUpgradeLevel);
      _canDisplay = false;

      // nextUpgradeLevel is the level the part would reach, and the popup is given one more than
      // that. The other two flows do the same.
      DisplayPopup(recommendedEngineUpgradeCategory, nextUpgradeLevel + 1, promptType);
      return true;
    }

    return false;
  }

	/// <summary>
	/// Gets the recommended engine upgrade. Displays next recommended upgrade if we've already suggested this one.
  /// 
  /// Sets recommendedUpgrade and nextUpgradeLevel.
	/// </summary>
  /// <param name="userGuideUpgradeParts">User guide upgrade parts.</param>
	/// <returns>True if an engine upgrade category that the player can upgrade was found; otherwise false.</returns>
	private bool GetRecommendedUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY[] userGuideUpgradeParts, 
                                     ref CarDB.ENGINE_UPGRADE_CATEGORY recommendedUpgrade, ref int nextUpgradeLevel)
	{
    // Setup this method's arguments with the first element of the array
    recommendedUpgrade = userGuideUpgradeParts[0];

    // Worked example: parts [A, B, C] at levels 2, 1, 3, all eligible. A matches the initial pick
    // (next level 3), B replaces it because 1 < 2 (next level 2), and C does not beat 1. The
    // result is B at level 2. Ties keep the earlier entry.
    bool foundRecommendedUpgrade = false;

    // Search for the recommended engine part that:
    // - has a lower upgrade level OR a subsequent element in the upgrade array
    // - has not already displayed
    // - hasn't been upgraded in the garage (not performing well for the player)
    // - hasn't been unlocked in the garage (player knows it's available)
    // - isn't currently being upgraded (we don't want to display popups for part upgrades that are currently being
    //   delivered - we will just look for better parts to upgrade)
    foreach (CarDB.ENGINE_UPGRADE_CATEGORY upgradePart in userGuideUpgradeParts)
    {
      // Throws on an empty array, because element 0 is read first. The caller's recommendedUpgrade
      // is overwritten even when false is returned.
      int upgradeLevel = Profile.Instance.Recipe.GetUpgrade(upgradePart);

      if (upgradeLevel >= CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL)
        continue;

      // Level + 1 matches the key AddDisplayedGuideText records, since callers store the next
      // level.
      if (AlreadyDisplayedGuide(upgradePart, upgradeLevel + 1))
        continue;

      if (!IsUnlocked(upgradePart, upgradeLevel + 1))
        continue;

      if (IsWaitingForDelivery(upgradePart))
        continue;

      if (upgradePart == recommendedUpgrade)
      {
        foundRecommendedUpgrade = true;

        nextUpgradeLevel = Profile.Instance.Recipe.GetUpgrade(recommendedUpgrade) + 1;
      }

      // Replaces the current pick when it has a higher level, or when its own next level is
      // already shown or locked. Max level and delivery are not rechecked for the current pick
      // here.
      if (upgradeLevel < Profile.Instance.Recipe.GetUpgrade(recommendedUpgrade) ||
          AlreadyDisplayedGuide(recommendedUpgrade, Profile.Instance.Recipe.GetUpgrade(recommendedUpgrade) + 1) ||
          !IsUnlocked(recommendedUpgrade, Profile.Instance.Recipe.GetUpgrade(recommendedUpgrade) + 1))
      {
        recommendedUpgrade = upgradePart;
        nextUpgradeLevel = Profile.Instance.Recipe.GetUpgrade(recommendedUpgrade) + 1;

        foundRecommendedUpgrade = true;
      }
    }	

		return foundRecommendedUpgrade;
	}

  /// <summary>
  /// Unlike GetRecommendedUpgrade, this returns the first affordable eligible part in array order.
  /// The array order is the priority.
  /// </summary>
  private bool GetAffordedRecommendedUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY[] userGuideUpgradeParts,
                                             CarEngineUpgrade carEngineUpgrade,
                                             int minUpgradeLevel,
                                             ref CarDB.ENGINE_UPGRADE_CATEGORY recommendedUpgrade,
                                             ref int nextUpgradeLevel)
  {
	// Setup this method's arguments with the first element of the array
	recommendedUpgrade = userGuideUpgradeParts[0];

    foreach (CarDB.ENGINE_UPGRADE_CATEGORY upgradePart in userGuideUpgradeParts)
	{
		int upgradeLevel = Profile.Instance.Recipe.GetUpgrade(upgradePart);

		// Parts below minUpgradeLevel are skipped. -1 skips none for non-negative levels.
		if (upgradeLevel >= CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL || upgradeLevel < minUpgradeLevel)
			continue;
		
		if (AlreadyDisplayedGuide(upgradePart, upgradeLevel + 1))
			continue;

		if (!IsUnlocked(upgradePart, upgradeLevel + 1))
			continue;

		if (IsWaitingForDelivery(upgradePart))
			continue;


      CarEngineUpgrade.UpgradeAttributes upgradeAttribute = carEngineUpgrade.GetUpgradeDetails(upgradePart, upgradeLevel + 1) as CarEngineUpgrade.UpgradeAttributes;
	  int softPrice = upgradeAttribute.GetSoftCurrency(Profile.Instance.Recipe.CarClass, upgradeLevel + 1);
      int hardPrice = upgradeAttribute.GetHardCurrency(Profile.Instance.Recipe.CarClass, upgradeLevel + 1);

      // Base prices of -1 mark a currency the part cannot be bought with. Soft currency is checked
      // first, so a part affordable in both is still recommended.
      if (upgradeAttribute.BaseSoftCurrency != -1 && Profile.Instance.SoftCurrency >= softPrice)
      {
        recommendedUpgrade = upgradePart;
        nextUpgradeLevel = upgradeLevel + 1;

        return true;
      }

      if (upgradeAttribute.BaseHardCurrency != -1 && Profile.Instance.HardCurrency >= hardPrice)
      {
        recommendedUpgrade = upgradePart;
        nextUpgradeLevel = upgradeLevel + 1;

        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Call this when the player goes back to the garage from the race screens.
  /// </summary>
  /// <returns>True if guide needs to be displayed.</returns>
  public bool StartGuideInGarage()
  {
    if (RaceManager.Instance == null)
      return false;

    // Entering the garage is never the restart flow, so a cancel here must not call the restart
    // callback.
    _onLossRestartCancel = null;

     return RaceManager.Instance.HasPlayerWon() ? StartGuideOnWon() : StartGuideOnLoss();
  }

	/// <summary>
	/// Call this when the player losses the race and goes back to the garage from the race screens.
  /// Determines whether or not we start a user guide prompt on loss.
	/// </summary>
	/// <returns>True if guide needs to be displayed.</returns>
  private bool StartGuideOnLoss()
	{
    if (!Tuning.Instance.UserGuideEnabled)
      return false;

    if ((!_canDisplay) || (!TutorialManager.Instance.IsTutorialCompleted()))
      return false;

		// Only start guide on loss
		if (RaceManager.Instance.HasPlayerWon())
			return false;

    // Don't start if boss race
    if (RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.BOSS_PINK_SLIP)
      return false;

    PromptType promptType;
    if (!CurrentPhaseConditionsAreMet(out promptType))
			return false;

    // The upgrade component is needed to price parts. With no player locator or component, no
    // guide is shown.
    GameObject playerObject = GameObject.Find("LOCATOR_PLAYER");

		if (playerObject == null)
			return false;

		CarEngineUpgrade carEngineUpgrade = playerObject.GetComponentInChildren<CarEngineUpgrade>();

		if (carEngineUpgrade == null)
			return false;

    // Once we know there's a losses condition, we can retrieve the last race data.
    RaceDB.RaceData raceData = RaceDB.GetRaceDB(Profile.Instance.JustFinishedRaceId);

    // Depending on which race, check to see if engine can be upgraded.
    CarDB.ENGINE_UPGRADE_CATEGORY recommendedEngineUpgradeCategory = CarDB.ENGINE_UPGRADE_CATEGORY.BODY;
    int nextUpgradeLevel = -1;
    bool foundRecommendedUpgrade = false;

    // Drag history
    if (raceData != null && raceData.RaceType == RaceDB.RACE_TYPE.DRAG)
    {
      foundRecommendedUpgrade = GetAffordedRecommendedUpgrade(Tuning.Instance.UserGuideDragUpgradeParts,
                                                              carEngineUpgrade, -1,
                                                              ref recommendedEngineUpgradeCategory,
                                                              ref nextUpgradeLevel);

      // If we can't find a drag-recommended upgrade, check the drift list
      if (foundRecommendedUpgrade == false)
      {
        foundRecommendedUpgrade = GetAffordedRecommendedUpgrade(Tuning.Instance.UserGuideDriftUpgradeParts,
                                                                carEngineUpgrade, -1,
                                                                ref recommendedEngineUpgradeCategory,
                                                                ref nextUpgradeLevel);
      }
    }
    // Drift history
    else if (raceData != null)
    {
      foundRecommendedUpgrade = GetAffordedRecommendedUpgrade(Tuning.Instance.UserGuideDriftUpgradeParts,
                                                              carEngineUpgrade, -1,
                                                              ref recommendedEngineUpgradeCategory,
                                                              ref nextUpgradeLevel);

      // If we can't find a drift-recommended upgrade, check the drag list
      if (foundRecommendedUpgrade == false)
      {
        foundRecommendedUpgrade = GetAffordedRecommendedUpgrade(Tuning.Instance.UserGuideDragUpgradeParts,
                                                                carEngineUpgrade, -1,
                                                                ref recommendedEngineUpgradeCategory,
                                                                ref nextUpgradeLevel);
      }
    }

    if (foundRecommendedUpgrade == true)
    {
      AddDisplayedGuideText(recommendedEngineUpgradeCategory, nextUpgradeLevel);
      _canDisplay = false;

      DisplayPopup(recommendedEngineUpgradeCategory, nextUpgradeLevel + 1, promptType);
      return true;
    }
		
		return false;
	}

  /// <summary>
  /// Check conditions for displaying a user guide on a win event that goes back to the garage.
  /// </summary>
  private bool StartGuideOnWon()
  {
    if (!Tuning.Instance.UserGuideEnabled)
      return false;

    if ((!_canDisplay) || (!TutorialManager.Instance.IsTutorialCompleted()))
      return false;

    if (!RaceManager.Instance.HasPlayerWon())
      return false;

    // Don't start if boss race
    if (RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.BOSS_PINK_SLIP)
      return false;

    // Don't run if any boss races are available.
    if (BossPinkSlipRaceAvailable())
      return false;

    PromptType promptType;
    if (!CurrentPhaseConditionsAreMet(out promptType))
      return false;

    GameObject playerObject = GameObject.Find("LOCATOR_PLAYER");

    if (playerObject == null)
      return false;

    CarEngineUpgrade carEngineUpgrade = playerObject.GetComponentInChildren<CarEngineUpgrade>();

    if (carEngineUpgrade == null)
      return false;

    // Retrieve the last race data.
    RaceDB.RaceData raceData = RaceDB.GetRaceDB(Profile.Instance.JustFinishedRaceId);

    // Check to see if engine can be upgraded.
    CarDB.ENGINE_UPGRADE_CATEGORY recommendedEngineUpgradeCategory = CarDB.ENGINE_UPGRADE_CATEGORY.BODY;
    int nextUpgradeLevel = -1;

    // Once the configured race is won, minUpgradeLevel 0 skips parts whose level is below 0.
    // Before that, -1 skips none.
    int minUpgradeLevel = Profile.Instance.IsRaceWon(Tuning.Instance.UserGuideAlwaysPromptUntilRaceId) ? 0 : -1;

    // This one guide will auto-determine if drift or drag upgrades are needed.
    bool foundRecommendedUpgrade = false;
    // A single priority list is used after a win, whatever the race type.
    foundRecommendedUpgrade = GetAffordedRecommendedUpgrade(Tuning.Instance.UserGuideOveralPartPriorityOrder,
                                                            carEngineUpgrade, minUpgradeLevel,
                                                            ref recommendedEngineUpgradeCategory,
                                                            ref nextUpgradeLevel);

    if (foundRecommendedUpgrade == true)
    {
        AddDisplayedGuideText(recommendedEngineUpgradeCategory, nextUpgradeLevel);
        _canDisplay = false;

        DisplayPopup(recommendedEngineUpgradeCategory, nextUpgradeLevel + 1, promptType);
        return true;
    }

    return false;
  }

  /// <summary>
  /// Returns true if a boss pink slip race is available.
  /// </summary>
  private bool BossPinkSlipRaceAvailable()
  {
    MapManager.Class[] classList = (MapManager.Class[])Enum.GetValues(typeof(MapManager.Class));

    foreach (MapManager.Class classType in classList)
    {
      // A class counts as open while its expiry time is later than EB.Time.Now. An expiry at or
      // before now does not count.
      if (Profile.Instance.GetBossPinkSlipExpiryTime(classType) - EB.Time.Now > 0)
        return true;
    }

    return false;
  }

	/// <summary>
	/// Resets the displayed guide list.
	/// </summary>
	public void ResetDisplayedGuideList()
	{
		_displayedGuide.Clear();
	}

	/// <summary>
	/// Check to see if the user already triggered the user guide. (For a particular car, engine category and level).
	/// <param name="category">The engine upgrade category we are currently checking for.</param>
	/// <returns>True if we already triggered the guide for given parameters. Otherwise false.</returns>
	/// </summary>
	private bool AlreadyDisplayedGuide(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeLevel)
	{
		return _displayedGuide.Contains(GetDisplayedGuideText(category, upgradeLevel));
	}
	/// <summary>
	/// Gets the displayed guide text. Used to determine if we have already triggered the user guide.
	/// </summary>
	/// <returns>The text formatted as "<car prefab name>_<category>_<level>".</returns>
	private string GetDisplayedGuideText(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeLevel)
	{
		// Example key: "<car name>_ENGINE_3" for the engine's level 3.
		return CarDB.GetCarMetaData(Profile.Instance.ActiveRecipeHash).name + "_" + category + "_" + upgradeLevel;
	}

  private bool IsUnlocked(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeLevel)
  {
    // Levels below LockedUpgradeIndex need no unlock.
    if (upgradeLevel < Tuning.Instance.LockedUpgradeIndex)
      return true;

    // The unlock ID is one above the level passed. ENGINE at level 4 checks
    // "ID_UI_REWARD_ENGINE_UPGRADE_5".
    return UnlocksManager.Instance.IsUnlocked("ID_UI_REWARD_" + category.ToString() + "_UPGRADE_" + (upgradeLevel + 1).ToString());
  }

	/// <summary>
	/// Adds the text we use to determine if we have already triggered the user guide.
	/// </summary>
	private void AddDisplayedGuideText(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeLevel)
	{
		// Prevents duplicate keys. AlreadyDisplayedGuide only tests membership.
		if (AlreadyDisplayedGuide(category, upgradeLevel))
			return;

		_displayedGuide.Add(GetDisplayedGuideText(category, upgradeLevel));
	}

	enum PromptType
	{
		Null,					//used as a default value
		HavingTrouble,
		YouCanAfford
	}

	/// <summary>
	/// Displays the pop-up (UserGuideUpgradeUI).
	/// </summary>
	private void DisplayPopup(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeLevel, PromptType promptType)
	{
		UpdateRacesPlayedAtLastSuggestion();

		//show the screen (UserGuideUpgradeUI), set the parameters and assign callback
		// The garage stays under the popup; the loss restart flow's popup is shown over the results instead.
		ShouldStayInGarage = _onLossRestartCancel == null;
		UserGuideUpgradeUI userGuideUpgradeGarageScreen = ScreenManager.Instance.OpenPopup("UserGuideUpgradeUI", true).GetComponent<UserGuideUpgradeUI>();

		// The popup object may lack UserGuideUpgradeUI. In that case nothing is shown, though
		// callers have already recorded the guide and cleared _canDisplay.
		if (userGuideUpgradeGarageScreen != null)
		{
      string upgradePartName = Localizer.GetString("ID_UI_PERF_UPGRADE_" + category.ToString());
			string displayMessage = string.Empty;
			string confirmSpendType = string.Empty;
			
			if (promptType == PromptType.HavingTrouble)
			{
				displayMessage = "ID_UI_GUIDE_SHOULD_UPGRADE";
				confirmSpendType = "ID_UI_PURCHASE_CONFIRM_DELIVER_DELIVERED_SHOW";

				string raceTypeReference = string.Empty;

				// The wording uses the current RaceManager race, while the part list was picked
				// from JustFinishedRaceId.
				switch (RaceManager.Instance.RaceData.RaceType)
				{
				case RaceDB.RACE_TYPE.DRAG:
					raceTypeReference = Localizer.GetString("ID_UI_GUIDE_HAVING_TROUBLE_DRAG");
					break;
				case RaceDB.RACE_TYPE.DRIFT:
					raceTypeReference = Localizer.GetString("ID_UI_GUIDE_HAVING_TROUBLE_DRIFT");
					break;
				default:
					raceTypeReference = Localizer.GetString("ID_UI_GUIDE_HAVING_TROUBLE");
					break;
				}

				displayMessage = Localizer.Format(displayMessage, raceTypeReference, upgradePartName, GetPartDescription(category));
			}
			else if (promptType == PromptType.YouCanAfford)
			{
				displayMessage = "ID_UI_GUIDE_SHOULD_AFFORD";
				confirmSpendType = "ID_UI_GARAGE_PARTS";
				displayMessage = Localizer.Format(displayMessage, upgradePartName, GetPartDescription(category));
			}

			userGuideUpgradeGarageScreen.SetUpgradeLevel(true, upgradeLevel);

			userGuideUpgradeGarageScreen.SetParameters("ID_UI_UPGRADE", upgradePartName, displayMessage, GetThumbnailPath(category), 
        0, PopupScript.POPUP_TYPE.OK_CANCEL, confirmSpendType, "ID_UI_BEGINNERSALE_NO_THANKS",
				new EB.Action<PopupScript.CALLBACK_BUTTON>((pressedButton) =>
				{
					// BUTTON1 is the confirm button. The flag and category are left for the
					// performance upgrade screen to read through MustLoadPerformanceUpgrade and
					// GetRecommendedEngineUpgrade. That screen clears the flag with
					// SetPerformanceUpgradeScreenLoaded.
					if (pressedButton == PopupScript.CALLBACK_BUTTON.OK)
					{
						// Show the performance upgrade screen, and show race result on that screen
						_mustLoadPerformanceUpgradeScreen = true;
						_recommendedEngineUpgrade = category;

						if (ScreenManager.Instance.IsScreenOpen("GarageUI"))       //If we're already in the garage
						{
							ScreenManager.Instance.OpenScreen("PerformanceUpgradeUI", false);
							UICameraController.Instance.SelectionMade("PERFORMANCE");
						}
						else			//If we need to load the garage
						{
							// Outside the garage, the main scene is loaded and the garage stays; the flag
							// set above carries the request across to the garage's opening.
							ShouldStayInGarage = true;
							Setup.Instance.LoadMainScene();
						}
					}
          else if (_onLossRestartCancel != null)  // Cancel in loss restart flow
          {
            // Any other button calls the restart callback only in the loss-restart flow.
            _onLossRestartCancel();
          }
				}
			));
		}
  }

	public void SetPerformanceUpgradeScreenLoaded()
	{
		_mustLoadPerformanceUpgradeScreen = false;
	}

	public bool MustLoadPerformanceUpgrade()
	{
		return _mustLoadPerformanceUpgradeScreen;
	}

	public CarDB.ENGINE_UPGRADE_CATEGORY GetRecommendedEngineUpgrade()
	{
		return _recommendedEngineUpgrade;
	}

	/// <summary>
	/// Gets the thumbnail file path for the engine upgrade category.
	/// </summary>
	private string GetThumbnailPath(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory)
	{
		//The returned string should represent the thumbnail for the current engine upgrade category, which should be the current one incremented by 1
		int tempCat = (int)engineUpgradeCategory;
		// Thumbnails are numbered from 1 and padded to two digits. Enum value 0 gives
		// "part_thumbnail_01", 8 gives "_09" and 9 gives "_10".
		tempCat++;

		string returnString = "ui_performanceupgrade/part_thumbnail_";

		if (tempCat < 10)
			returnString += "0";

		returnString += tempCat.ToString();

		return returnString;
	}
    
    //Check to see if the part has just been upgraded and is waiting for delivery
    private bool IsWaitingForDelivery(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory)
    {
        // Indexed by the enum's integer value. 0 means no delivery pending. Otherwise the part is
        // busy until EB.Time.Now reaches this time.
        int upgradeTime = Profile.Instance.Recipe._upgradeTimesList[(int)engineUpgradeCategory];
        return (upgradeTime != 0) && (EB.Time.Now < upgradeTime);
    }

	/// <summary>
	/// Gets the part description for display to user in the guide upgrade screen
	/// </summary>
	/// <returns>The part description.</returns>
	/// <param name="category">Category.</param>
	private string GetPartDescription(CarDB.ENGINE_UPGRADE_CATEGORY category)
	{
		switch (category)
		{
		case CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE:
			return Localizer.GetString("ID_UI_GUIDE_ENGINE");
		case CarDB.ENGINE_UPGRADE_CATEGORY.INTAKE:
			return Localizer.GetString("ID_UI_GUIDE_INTAKE");
		case CarDB.ENGINE_UPGRADE_CATEGORY.EXHAUST:
			return Localizer.GetString("ID_UI_GUIDE_EXHAUST");
		case CarDB.ENGINE_UPGRADE_CATEGORY.GEARBOX:
			return Localizer.GetString("ID_UI_GUIDE_GEARBOX");
		case CarDB.ENGINE_UPGRADE_CATEGORY.FLYWHEEL:
			return Localizer.GetString("ID_UI_GUIDE_FLYWHEEL");
		case CarDB.ENGINE_UPGRADE_CATEGORY.TIRES:
			return Localizer.GetString("ID_UI_GUIDE_TIRES");
		case CarDB.ENGINE_UPGRADE_CATEGORY.BODY:
			return Localizer.GetString("ID_UI_GUIDE_BODY");
		case CarDB.ENGINE_UPGRADE_CATEGORY.NITROUS:
			return Localizer.GetString("ID_UI_GUIDE_NITROUS");
		case CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION:
			return Localizer.GetString("ID_UI_GUIDE_SUSPENSION");
		default:
			// An unmapped category logs and yields an empty description, so the popup still opens.
			EB.Debug.LogError("Could not find string ID for category {0}!", category.ToString());
			return string.Empty;
		}
	}

	/// <summary>
	/// Checks to see if the conditions of the CURRENT phase to begin the user guide have been met.
	/// 
  /// Instantiations of PromptType is assigned to promptType if Prompting condition has been met.
	/// </summary>
	/// <returns>True if any condition has been met.</returns>
	private bool CurrentPhaseConditionsAreMet(out PromptType promptType)
	{
		// Each first-loss prompt fires once per profile, because it unlocks its flag. The || skips
		// the drift check when the drag one fires. Both take priority over every phase rule.
		promptType = PromptType.Null;

    // First drag or drift loss only
    if (DoFirstDragLossPrompt() || DoFirstDriftLossPrompt())
    {
      promptType = PromptType.HavingTrouble;
      return true;
    }

		// Main logic loop
		switch (GetCurrentPhase())
		{
		case 0:
			return PhaseZeroConditions(ref promptType);
		case 1:
			return PhaseOneConditions(ref promptType);
		case 2:
			return PhaseTwoConditions(ref promptType);
		case 3:
			return PhaseThreeConditions(ref promptType);
		}

		return false;
	}

	/// <summary>
	/// Checks to see if the conditions of PHASE 0 have been met to begin the user guide.
	/// Each Phase's list of conditions simulate an IF - ELSEIF - ELSEIF... chain if statement.
	/// <returns>True if any condition has been met.</returns>
	private bool PhaseZeroConditions(ref PromptType promptType)
	{
		// An exact match only. If the count passes 2 without a popup, this rule does not fire
		// again until the baseline moves.
		if (GetRacesSinceLastSuggestion() == 2)
		{
			promptType = PromptType.YouCanAfford;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks to see if the conditions of PHASE 1 have been met to begin the user guide.
	/// Each Phase's list of conditions simulate an IF - ELSEIF - ELSEIF... chain if statement.
	/// <returns>True if any condition has been met.</returns>
	private bool PhaseOneConditions(ref PromptType promptType)
	{
		// This fires on story losses when the total loss count is even, such as 2, 4 or 6.
		if (!RaceManager.Instance.HasPlayerWon() && 
        RaceManager.Instance.RaceData.raceMode == RaceDB.RACE_MODE.STORY &&
        StatManager.Instance.GetStat(StatManager.STAT_TYPE.LOSSES) % 2 == 0)
		{
			promptType = PromptType.YouCanAfford;
			return true;
		}

		if (GetRacesSinceLastSuggestion() == 3)
		{
			promptType = PromptType.YouCanAfford;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks to see if the conditions of PHASE 2 have been met to begin the user guide.
	/// Each Phase's list of conditions simulate an IF - ELSEIF - ELSEIF... chain if statement.
	/// <returns>True if any condition has been met.</returns>
	private bool PhaseTwoConditions(ref PromptType promptType)
	{
		// Order matters. In phase 2, a loss streak of 3 or 9 gives HavingTrouble, 2 or 4 gives
		// YouCanAfford, and 6 matches the first rule, so it gives HavingTrouble.
		if (!RaceManager.Instance.HasPlayerWon() && StatManager.Instance.GetStat(StatManager.STAT_TYPE.LOSS_STREAK) % 3 == 0)
		{
			promptType = PromptType.HavingTrouble;
			return true;
		}
		
		if (!RaceManager.Instance.HasPlayerWon() && StatManager.Instance.GetStat(StatManager.STAT_TYPE.LOSS_STREAK) % 2 == 0)
		{
			promptType = PromptType.YouCanAfford;
			return true;
		}

		if (GetRacesSinceLastSuggestion() == 4)
		{
			promptType = PromptType.YouCanAfford;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks to see if the conditions of PHASE 3 have been met to begin the user guide.
	/// Each Phase's list of conditions simulate an IF - ELSEIF - ELSEIF... chain if statement.
	/// <returns>True if any condition has been met.</returns>
	private bool PhaseThreeConditions(ref PromptType promptType)
	{
		// In phase 3, a streak of 5 or 10 gives HavingTrouble, 3, 6 or 9 gives YouCanAfford, and
		// 15 gives HavingTrouble because this rule is checked first.
		if (!RaceManager.Instance.HasPlayerWon() && StatManager.Instance.GetStat(StatManager.STAT_TYPE.LOSS_STREAK) % 5 == 0)
		{
			promptType = PromptType.HavingTrouble;
			return true;
		}
		
		if (!RaceManager.Instance.HasPlayerWon() && StatManager.Instance.GetStat(StatManager.STAT_TYPE.LOSS_STREAK) % 3 == 0)
		{
			promptType = PromptType.YouCanAfford;
			return true;
		}

		if (GetRacesSinceLastSuggestion() == 6)
		{
			promptType = PromptType.YouCanAfford;
			return true;
		}

		return false;
	}

  /// <summary>
  /// Determines if the current event is a first loss with the current race type (Drag only).
  /// </summary>
  /// <remarks>
  /// It will also unlock tutorial_drag_upgrade.
  /// </remarks>
  /// <returns>True if first loss and condition is met.</returns>
  private bool DoFirstDragLossPrompt()
  {
    if (!UnlocksManager.Instance.IsUnlocked("tutorial_drag_upgrade"))
    {
      RaceDB.RaceData raceData = RaceManager.Instance.RaceData;

      if (raceData != null && !RaceManager.Instance.HasPlayerWon() && raceData.RaceType == RaceDB.RACE_TYPE.DRAG)
      {
        // Unlocked here so that this prompt is used only once, even if the caller finds no part to
        // suggest.
        UnlocksManager.Instance.Unlock("tutorial_drag_upgrade");
        return true;
      }
    }

    return false;
  }

	/// <summary>
	/// Determines if the current event is a first loss with the current race type (Drift only).
	/// </summary>
	/// <remarks>
	/// It will also unlock tutorial_drift_upgrade.
	/// </remarks>
	/// <returns>True if first loss and condition is met.</returns>
	private bool DoFirstDriftLossPrompt()
	{
		if (!UnlocksManager.Instance.IsUnlocked("tutorial_drift_upgrade"))
		{
			RaceDB.RaceData raceData = RaceManager.Instance.RaceData;

      if (raceData != null && !RaceManager.Instance.HasPlayerWon() && raceData.RaceType == RaceDB.RACE_TYPE.DRIFT)
			{
				UnlocksManager.Instance.Unlock("tutorial_drift_upgrade");
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets the current phase by checking won stats.
	/// </summary>
	/// <returns>Current phase.</returns>
	private int GetCurrentPhase()
	{
		// The phases advance in order: under 7 wins, then until "e_story_06" is won, then until
		// "d_story_01" is won. A later race won early does not skip a phase that is still open.
		if (StatManager.Instance.GetStat(StatManager.STAT_TYPE.WINS) < 7)
			return 0;

		if (!Profile.Instance.IsRaceWon("e_story_06"))
			return 1;

		if (!Profile.Instance.IsRaceWon("d_story_01"))
			return 2;

    return 3;
	}

	/// <summary>
	/// Updates the member "_racesPlayedAtLastSuggestion".
	/// </summary>
	private void UpdateRacesPlayedAtLastSuggestion()
	{
		_racesPlayedAtLastSuggestion = (int)StatManager.Instance.GetStat(StatManager.STAT_TYPE.GAMES_PLAYED);			//Should always be positive anyway so int cast is fine
	}

	/// <summary>
	/// Gets how many races have occurred since the last time the user guide suggested something.
	/// </summary>
	/// <returns>Number of races played since last suggestion.</returns>
	private int GetRacesSinceLastSuggestion()
	{
		int lastSuggestion = (int)StatManager.Instance.GetStat(StatManager.STAT_TYPE.GAMES_PLAYED);			//Should always be positive anyway so int cast is fine

		// This is negative if GAMES_PLAYED ever falls below the baseline. Then none of the
		// equality rules match.
		return lastSuggestion - _racesPlayedAtLastSuggestion;
	}
}
