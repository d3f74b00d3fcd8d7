/*
 * Holds the game's tuning values as public fields on one MonoBehaviour and offers lookups that
 * turn them into concrete numbers: a level row, a respect or streak multiplier, a difficulty
 * threshold, and delivery times and costs. Starting values come from field initializers and the
 * inspector. Awake publishes the object through the static Instance, numbers the level table and
 * ends with Lock. LoadTuningData later overwrites fields from the hub's tuning manager by
 * reflecting over the public fields, and does this between an Unlock and a Lock that mirror the
 * end of Awake. The nested serializable classes describe the rows of the table-shaped fields.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Globalization;

/// <summary>
/// Awake assigns the static Instance without checking for an earlier one, so the last Tuning to
/// wake is the one every Instance read sees, including the fallback inside
/// GetOnlineRaceStreakContinueCost.
/// </summary>
public class Tuning : MonoBehaviour
{
	/// <summary>
	/// One row of the level table, which GetLevelInfo returns by 1-based level. XP, Reward and
	/// CarTokenReward carry tags and can come from the "levels" tuning data. Level carries no tag
	/// and is assigned from the row's array position by Awake and LoadTuningData.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "levelinfo")]
	public class LevelInfo
	{
		public int Level { get; set; }

		[EB.Serializable(Tag = "x")]
		public int XP;

		[EB.Serializable(Tag = "r")]
		public int Reward;

		[EB.Serializable(Tag = "ctr")]
		public int CarTokenReward;

		/// <summary>
		/// Text form of Level, so the third row, numbered 3, yields "3".
		/// </summary>
		public string Name { get { return Level.ToString(); } }
	}

	/// <summary>
	/// Rows of MapIconToggles, which LoadTuningData fills from the "mapicons" key. Both flags
	/// default to false.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "mapicontoggle")]
	public class MapIconToggle
	{
		[EB.Serializable(Tag = "m")]
		public string MapID;

		[EB.Serializable(Tag = "a")]
		public bool IsActive = false;

		[EB.Serializable(Tag = "u")]
		public bool USA_Only = false;
	}

	/// <summary>
	/// One band of a respect table. GetRespectMultiplier treats Respect as an exclusive upper bound
	/// and takes the first row that exceeds the player's respect, so rows must be in ascending
	/// Respect order.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "respectmult")]
	public class RespectMultiplier
	{
		[EB.Serializable(Tag = "rspct")]
		public int Respect;

		[EB.Serializable(Tag = "rwrd")]
		public float Multiplier = 1.0f;
	}

	/// <summary>
	/// One band of OnlineRaceStreakContinueCosts, matched like the respect bands: Streak is an
	/// exclusive upper bound and the first larger row wins. The default ContinueCost of 2 equals
	/// the default of OnlineRaceStreakContinue.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "olrs_cont")]
	public class OnlineRaceStreakContinueElement
	{
		[EB.Serializable(Tag = "s")]
		public int Streak;

		[EB.Serializable(Tag = "c")]
		public int ContinueCost = 2;
	}

	/// <summary>
	/// Element type of DailyRewards, which LoadTuningData does not name, so reloading tuning leaves
	/// that array as it was.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "dailyrewardinfo")]
	public class DailyRewardInfo
	{
		[EB.Serializable(Tag = "r")]
		public int[] Reward;
	}

	/// <summary>
	/// Row of DeliveryTimes. GetDeliveryTime picks the row by the car class's enum value used as an
	/// array index, and never compares against Class, so array order decides which row a class
	/// gets.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "deliverytimeinfo")]
	public class DeliveryTimeInfo
	{
		[EB.Serializable(Tag = "cls")]
		public int Class = 0;

		[EB.Serializable(Tag = "ds")]
		public int[] DeliverySeconds;
	}

	/// <summary>
	/// Element type of PopupSequenceData. Fields left out of an initializer keep their defaults;
	/// the first default entry sets no ConditionClass, so it holds the enum's default value.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "intropopupseqdata")]
	public class IntroPopupSequenceData
	{
		[EB.Serializable(Tag = "ccn")]
		public PopupSequenceManager.ConditionClassName ConditionClass;

		[EB.Serializable(Tag = "pn")]
		public string PopupName;

		[EB.Serializable(Tag = "bgs")]
		public string BGScreenName;

		[EB.Serializable(Tag = "so")]
		public bool ShowOnce = false;
	}

	/// <summary>
	/// Element type of OnlineRaceQuarterMileTimePerTier. Both bounds default to 0, and that array
	/// is not among those LoadTuningData loads.
	/// </summary>
	[System.Serializable]
	[EB.Serializable(Tag = "onlineqmiletime")]
	public class OnlineRaceAiQuarterMileTime
	{
		[EB.Serializable(Tag = "min")]
		public float Min = 0.0f;

		[EB.Serializable(Tag = "max")]
		public float Max = 0.0f;
	}
	/// <summary>
	/// Set only in Awake, through the private setter.
	/// </summary>
	public static Tuning Instance { get; private set; }

	public float TopBarTextAnimDuration = 2.0f;
	/// <summary>
	/// Twelve default rows with XP 0, 1000 and so on up to 11000. Their Level numbers 1 to 12 come
	/// from Awake, and the whole array is replaced when the "levels" tuning key is applied.
	/// </summary>
	public LevelInfo[] Levels = new LevelInfo[] { new LevelInfo(), new LevelInfo() { XP = 1000 }, new LevelInfo() { XP = 2000 }, new LevelInfo() { XP = 3000 }, new LevelInfo() { XP = 4000 }, new LevelInfo() { XP = 5000 }, new LevelInfo() { XP = 6000 }, new LevelInfo() { XP = 7000 }, new LevelInfo() { XP = 8000 }, new LevelInfo() { XP = 9000 }, new LevelInfo() { XP = 10000 }, new LevelInfo() { XP = 11000 } };
	public Color DefaultCarColor = new Color(1.0f, 1.0f, 1.0f, 0.3f);
	public Color[] TierColors = { new Color(0.969f, 0.788f, 0.0f, 1.0f), new Color(0.0f, 1.0f, 0.557f, 1.0f), new Color(0.0f, 0.788f, 1.0f, 1.0f), new Color(1.0f, 0.306f, 0.0f, 1.0f), new Color(1.0f, 0.0f, 0.282f, 1.0f), new Color(1.0f, 1.0f, 1.0f, 1.0f) };
	public float ButtonDisableAlpha = 0.1f;
	public float MaxGripStatValue = 100.0f;
	public float MaxPowerStatValue = 1000.0f;
	public float MinWeightStatValue = 1000.0f;
	public float MaxWeightStatValue = 2500.0f;
	public float MaxGearBoxStatValue = 100.0f;
	public float MaxSuspensionStatValue = 100.0f;
	public float MaxFlywheelShiftDelay = 1.0f;
	public float EnginePowerMagicMultiplier = 1.1f;
	public int SuspensionUIUpgradeMultiplier = 3;
	public int DefaultSoftCurrency = 1000;
	public bool ShowDefaultCarAsOwned;
	public int EnergyRegenTime = 300;
	public int EnergyMax = 7;
	public int EnergyUpgrade = 3;
	public int OnlineFuelRegenTime = 1500;
	public int OnlineFuelMax = 3;
	public int OnlineFuelUpgrade = 1;
	public int FuelCost = 2;
	public int FuelUpgradeCost = 20;
	public int FuelCostSale = 0;
	public int FuelUpgradeCostSale = 0;
	public int OnlineFuelCost = 100;
	public int OnlineFuelUpgradeCost = 1000;
	public int OnlineFuelCostSale = 0;
	public int OnlineFuelUpgradeCostSale = 0;
	public int OnlineFuelOneReFillsCost = 5;
	public int OnlineFuelThreeReFillsCost = 10;
	public int OnlineFuelFiveReFillsCost = 15;
	public bool UseOnlineFuel = true;
	public bool DailyRacesCostFuel = true;
	public float TimeToDisplayStoryPopups = 1.5f;
	public bool RaceWarsToggle;
	public int[] RaceWarsChallengeProbablities = { 0, 5, 15, 30, 60, 100 };
	public int RaceWarsChallengeTime = 600;
	public int RaceWarsOpponentsPerChallenge = 3;
	public int RaceWarsDoubleNosFuelCost = 3;
	public int RaceWarsBigStreakStep = 6;
	public int RaceWarsSmallStreakStep = 3;
	public int RaceWarsStreakCap = 21;
	public int RaceWarsStepBeforeFinalStreak = 18;
	public float RWDifficultyWarning = 0.75f;
	public float RWHardOpponentDiff = 1.0f;
	public float RWExpertOpponentDiff = 1.03f;
	public float RWNosDiff = 1.0f;
	public float RWDoubleNosDiff = 1.022f;
	public float RWSuperNosiff = 1.05f;
	public float RWDragDiff = 1f;
	public float RWDriftDiff = 0.95f;
	public float[] RaceWarsOpponentDoubleNOSChance = new float[] { 0.0f, 0.25f, 0.5f, 0.8f };
	public float[] RaceWarsOpponentDriftRaceChance = new float[] { 0.1f, 0.2f, 0.35f, 0.5f };
	/// <summary>
	/// The three four-entry chance arrays line up by index, and at each index the Hard, Medium and
	/// Easy values sum to 1.0; for index 2 that is 0.5 + 0.4 + 0.1.
	/// </summary>
	public float[] RWOpponentHardChance = new float[] { 0.0f, 0.1f, 0.5f, 0.9f };
	public float[] RWOpponentMediumChance = new float[] { 0.4f, 0.5f, 0.4f, 0.1f };
	public float[] RWOpponentEasyChance = new float[] { 0.6f, 0.4f, 0.1f, 0.0f };
	public float[] RWMinEBreakValues = new float[] { 0.0f, 0.09f, 0.18f, 0.27f, 0.36f, 0.45f, 0.54f };
	public float[] RWMaxEBreakValues = new float[] { 0.089f, 0.0179f, 0.269f, 0.359f, 0.449f, 0.539f, 0.625f };
	public int[] EventPointsPerTrack = new int[] { 1, 2, 3, 4, 5, 6 };
	public float[] EventPointsMultipliers = new float[] { 1.0f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f };
	public float UnlockMsgBlendSpeed = 1f;
	public float UnlockMsgHoldDuration = 3f;
	public float LockedPriceAlpha = 0.2f;
	public int LockedUpgradeIndex = 1000;
	public int ResultsWidth = 217;
	public int ResultsHeight = 110;
	public float CameraDistanceThreshold = 7.0f;
	public float ThresholdsForReallyWinning = 3.0f;
	public float CameraLerpSpeed = 1.0f;
	public Color MapIconAlternateColor = Color.black;
	public Color BossPinkSlipMapIconAlternateColor = new Color(0.86f, 0.0f, 0.10f, 1.0f);
	public float MapExtentBuffer = 50.0f;
	public string SonyDeviceKeyName = "SONY";
	public string SamsungDeviceKeyName = "SAMSUNG";
	public string SamsungGalaxyDeviceKeyName = "GT-I9500&SGH-I337&SCH-I545&SPH-L720&GT-I9505&SCH-I959&SCH-R970&SGH-M919&GT-I9502&SHV-E300L&SGH-M919V&SGH-N045&SCH-R970X&GT-I9508&SHV-E300K&SC-04E&GT-I9295&SCH-R343&SHV-E300S&TST_GalaxyJ&SHV-E330K&SHV-E330L&SGH-I537&GT-I9505T&SGH-I337M&GT-I9505X&SCH-R970C&SGH-M919N&GT-I9508C&SHV-E330S";
	public bool OtherLevelsEnabled;
	public string OtherLevelsChannel = "YOUR_OTHERLEVELS_CHANNEL";
	public string OtherLevelsAuth = "YOUR_OTHERLEVELS_AUTH";
	public float WheelBlurSpeed = 15.0f;
	public float MinLoadingScreenTime = 2.0f;
	public float RaceXpMultiplier = 1.0f;
	public float LossXpMultiplier = 0.1f;
	public bool StoreCurrencyBonusInPercentage;
	/// <summary>
	/// Sized to the number of CAR_CLASS values so each class has a slot, all 0 until set. Float
	/// arrays are not primitive and are not named in LoadTuningData, so these are not reloaded
	/// there.
	/// </summary>
	public float[] CashBonusCarClassMultiplier = new float[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public float[] SoftCurrencyCarClassMultiplier = new float[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public float[] HardCurrencyCarClassMultiplier = new float[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public float[] PUSoftCurCarClassMultiplier = new float[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public float[] PUHardCurCarClassMultiplier = new float[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	/// <summary>
	/// Stored as separate fields instead of arrays, which makes each one a primitive that
	/// LoadTuningData gives its own key. PUSoftCurDiscPerCarClass and its three sibling methods map
	/// an index onto them.
	/// </summary>
	public float PUSoftCurDiscPerCarClass0 = 1.0f;
	public float PUSoftCurDiscPerCarClass1 = 1.0f;
	public float PUSoftCurDiscPerCarClass2 = 1.0f;
	public float PUSoftCurDiscPerCarClass3 = 1.0f;
	public float PUSoftCurDiscPerCarClass4 = 1.0f;
	public float PUSoftCurDiscPerCarClass5 = 1.0f;
	public float PUHardCurDiscPerCarClass0 = 1.0f;
	public float PUHardCurDiscPerCarClass1 = 1.0f;
	public float PUHardCurDiscPerCarClass2 = 1.0f;
	public float PUHardCurDiscPerCarClass3 = 1.0f;
	public float PUHardCurDiscPerCarClass4 = 1.0f;
	public float PUHardCurDiscPerCarClass5 = 1.0f;
	public float PUSoftCurDiscPerUpgradeLevel0 = 1.0f;
	public float PUSoftCurDiscPerUpgradeLevel1 = 1.0f;
	public float PUSoftCurDiscPerUpgradeLevel2 = 1.0f;
	public float PUSoftCurDiscPerUpgradeLevel3 = 1.0f;
	public float PUSoftCurDiscPerUpgradeLevel4 = 1.0f;
	public float PUHardCurDiscPerUpgradeLevel0 = 1.0f;
	public float PUHardCurDiscPerUpgradeLevel1 = 1.0f;
	public float PUHardCurDiscPerUpgradeLevel2 = 1.0f;
	public float PUHardCurDiscPerUpgradeLevel3 = 1.0f;
	public float PUHardCurDiscPerUpgradeLevel4 = 1.0f;
	public bool ShowGachaInfoPopUp = true;
	/// <summary>
	/// Seconds: 7200 is two hours and 86400 is one day.
	/// </summary>
	public float GachaRedWarningTime = 7200f;
	public float GachaYellowWarningTime = 86400f;
	public string BeginnerSaleFreeCarName = "car_attribute_bmw_m3_e30";
	/// <summary>
	/// Seconds: 259200 is three days, and the notification time of 86400 is one day.
	/// </summary>
	public int BeginnerSaleDuration = 259200;
	public int BeginnerSaleNotificationTime = 86400;
	public bool ShowGachaConfirmationPopUp = false;
	public bool ShowGachaVIPBonus = false;
	public bool GarageShowPUSaleFlag = false;
	public bool GarageShowVUSaleFlag = false;
	public bool GarageShowGachaSaleFlag = false;
	public bool GarageShowCarSaleFlag = false;
	public bool GarageShowNewCarFlag = false;
	public bool TopBarShowBonusFlag = false;
	public float bigarrow_uiAmplitude = 20f ;
	public float bigarrow_uiSpeed = 1f;
	public float bigarrow_uiSquish = 1f;
	public int BossPinkSlipRaceTimeLimit = 300;
	public float GarageFrontWheelAngle = 20.0f;
	public float GarageTrayOpenSeconds = 5.0f;
	public bool ToggleWebViewButtons = true;

	/// <summary>
	/// An enum field, so LoadTuningData includes it through its IsEnum test.
	/// </summary>
	public MapManager.Class MaxClass = MapManager.Class.SIX;

	//Web View Popup Data
	public string PROMO_TITLE = "ID_UI_MAP_TITLE_BLU_RAY_PRERELEASE";
	/// <summary>
	/// Each of these is a public string, so each gets its own tuning key and can be replaced when
	/// LoadTuningData runs.
	/// </summary>
	public string PROMO_DESCRIPTION = "ID_UI_MAP_DESC_BLU_RAY_PRERELEASE";
	public string PROMO_BUTTON = "ID_UI_MAP_BUTTON_BLU_RAY_PRERELEASE";
	public string PROMO_URL_APPLE = "https://itunes.apple.com/movie/fast-furious-6/id689633519?uo=4&at=10lbQP";
	public string PROMO_URL_GOOGLE = "https://play.google.com/store/search?q=fast+and+furious&c=movies";
	public bool GrantFuelOnLevelup = false;
	public string URL_MOVIES = "https://itunes.apple.com/WebObjects/MZStore.woa/wa/viewMultiRoom?cc=us&fcId=652146212";
	public string URL_MOVIES_INTERNATIONAL = "https://itunes.apple.com/WebObjects/MZStore.woa/wa/viewMultiRoom?cc=gb&fcId=430376974";
	public string URL_MOVIES_GOOGLE = "https://play.google.com/store/search?q=fast+and+furious&c=movies";
	public string URL_AMC = "http://www.amctheatres.com/movies/fast-furious-6?utm_campaign=fast_furious&utm_medium=banner&utm_source=partner&utm_content=universal";
	public string URL_AMC_GOOGLE = "http://www.amctheatres.com/movies/fast-furious-6?utm_campaign=fast_furious&utm_medium=banner&utm_source=partner&utm_content=universal";
	public string URL_SOUNDTRACK = "https://itunes.apple.com/us/album/rest-my-life-feat.-usher-david/id575411295";
	public string URL_SOUNDTRACK_GOOGLE = "https://play.google.com/store/music/album/Ludacris_Rest_Of_My_Life?id=B3r46m7gbz65255uqa2pefhxgoa&feature=nav_result";
	public string URL_TRAILER = "http://www.youtube.com/watch?feature=player_embedded&v=p1QgNF6J1h0";
	public string URL_TRAILER_GOOGLE = "http://www.youtube.com/watch?feature=player_embedded&v=p1QgNF6J1h0";
	public string URL_PRIVACY = "http://privacy-policy.truste.com/certified-policy/mobile/app/en/fastandfurious6.com/index.html";

	/// <summary>
	/// These arrays stay null unless the inspector or LoadTuningData fills them. LoadTuningData
	/// loads the map icons, the four respect tables and the streak costs under fixed keys, but not
	/// DailyRewards.
	/// </summary>
	public MapIconToggle[] MapIconToggles;
	/// <summary>
	/// Each respect table should hold at least one row; GetRespectMultiplier logs an error and
	/// returns 1.0 for an empty one.
	/// </summary>
	public RespectMultiplier[] RespectTableForWin;
	public RespectMultiplier[] RespectTableForLoss;
	public RespectMultiplier[] RespectTableForWhileAwayWin;
	public RespectMultiplier[] RespectTableForWhileAwayLoss;
	public OnlineRaceStreakContinueElement[] OnlineRaceStreakContinueCosts;
	public DailyRewardInfo[] DailyRewards;

	public int StartBonusPerfect = 75;
	public int StartBonusGreat = 25;
	public int ShiftBonusPerfect = 25;
	public int ShiftBonusGreat = 15;
	public int DriftBonusPerfect = 35;
	public int DriftBonusGreat = 20;
	public int DriftBonus90 = 25;
	public int DriftBonus180 = 50;
	/// <summary>
	/// Sized by the CAR_CLASS count like the currency multipliers above, and likewise skipped by
	/// LoadTuningData.
	/// </summary>
	public float[] SkillBonusCarClassMultiplier = new float[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];

	public float XpForSoftCurrencyMultiplier = 0.015f;
	public float XpForHardCurrencyMultiplier = 0.02f;
	public float SoftToHardCurrencyConversion = 0.02f;
	public float HardBonusXPMultiplier = 2f;

	/// <summary>
	/// Fallbacks that GetRaceDifficultyThreshold uses only when splitting the matching string below
	/// yields no entries.
	/// </summary>
	public float RaceDifficultyThresholdEasy = -0.025f;
	public float RaceDifficultyThresholdMedium = 0.05f;
	public float RaceDifficultyThresholdHard = 0.125f;

	/// <summary>
	/// Each string holds one value per car class, separated by '&amp;'. GetRaceDifficultyThreshold
	/// splits it and clamps the class index, so with these five entries every class above 4 reads
	/// the last value.
	/// </summary>
	public string DifficultyThresholdEasy = "-0.2&-0.175&-0.15&-0.125&-0.1";
	public string DifficultyThresholdMedium = "0.025&0.02&0.015&0.01&0";
	public string DifficultyThresholdHard = "0.25&0.2&0.15&0.12&0.1";

	public float DailyRaceAIAddedQMileTime = 0.3f;
	public int RandomPlayerEngineUpgrade = 3;
	public float ToggleDelay;
	public float ToggleDuration = 0.2f;
	public bool ToggleTermsOfServicesButton = true;
	public float SoundMinRadius;
	public float SoundMaxRadius = 200.0f;
	public float MinAiEngineSoundModulation = 0.1f;
	public float MaxAiEngineSoundModulation = 0.4f;
	public float MinPlayerEngineSoundModulation = 1.0f;
	public float MaxPlayerEngineSoundModulation = 1.0f;
	public float MinCarSFXVolume = 0.1f;
	public float MaxCarSFXVolume = 1.0f;

	public float PiSuspensionUpgradeMultiplier = 1.0f;
	public float PiTireUpgradeMultiplier = 1.0f;
	public string RequiredStorySuspensionClass1 = "-1,-1,-1,-1,-1,-1,-1,-1,-1";
	public string RequiredStorySuspensionClass2 = "-1,-1,-1,-1,-1,-1,-1,-1,-1";
	public string RequiredStorySuspensionClass3 = "-1,-1,-1,-1,-1,-1,-1,-1,-1";
	public string RequiredStorySuspensionClass4 = "-1,-1,-1,-1,-1,-1,-1,-1,-1";
	public string RequiredStorySuspensionClass5 = "-1,-1,-1,-1,-1,-1,-1,-1,-1";

	public int UpgradeDeliveryStartIndex = 3;
	public int UpgradeDeliveryNowCost = 2;
	/// <summary>
	/// ClassN belongs to the CAR_CLASS value N−1: GetTimeIncrementForClass maps enum value 0 to
	/// TimeIncrementClass1, and the cost fields follow the same offset.
	/// </summary>
	public int TimeIncrementClass1 = 600;
	public int TimeIncrementClass2 = 600;
	public int TimeIncrementClass3 = 600;
	public int TimeIncrementClass4 = 600;
	public int TimeIncrementClass5 = 600;
	public int TimeIncrementClass6 = 600;
	public int CostPerIncrementClass1 = 1;
	public int CostPerIncrementClass2 = 1;
	public int CostPerIncrementClass3 = 1;
	public int CostPerIncrementClass4 = 1;
	public int CostPerIncrementClass5 = 1;
	public int CostPerIncrementClass6 = 1;
	public int DeliveryCostLevel1;
	public int DeliveryCostLevel2 = 5;
	public int DeliveryCostLevel3 = 7;
	public int DeliveryCostLevel4 = 10;
	public int DeliveryCostLevel5 = 15;

	/// <summary>
	/// Six identical default rows. Level 0 needs 0 seconds, level 1 needs 900, level 2 needs 1800,
	/// level 3 needs 3600 and level 4 needs 9000, which is two and a half hours. The array is
	/// reloaded from the "deliverytimes" key.
	/// </summary>
	public DeliveryTimeInfo[] DeliveryTimes = new DeliveryTimeInfo[] {
		new DeliveryTimeInfo() { Class = 1, DeliverySeconds = new int[] { 0, 900, 1800, 3600, 9000 } },
		new DeliveryTimeInfo() { Class = 2, DeliverySeconds = new int[] { 0, 900, 1800, 3600, 9000 } },
		new DeliveryTimeInfo() { Class = 3, DeliverySeconds = new int[] { 0, 900, 1800, 3600, 9000 } },
		new DeliveryTimeInfo() { Class = 4, DeliverySeconds = new int[] { 0, 900, 1800, 3600, 9000 } },
		new DeliveryTimeInfo() { Class = 5, DeliverySeconds = new int[] { 0, 900, 1800, 3600, 9000 } },
		new DeliveryTimeInfo() { Class = 6, DeliverySeconds = new int[] { 0, 900, 1800, 3600, 9000 } }
	};

	/// <summary>
	/// Not named in LoadTuningData, so its order and contents come from this initializer or the
	/// inspector.
	/// </summary>
	public IntroPopupSequenceData[] PopupSequenceData = new Tuning.IntroPopupSequenceData[]
	{
		new Tuning.IntroPopupSequenceData { PopupName = "MotdPopupUI", BGScreenName = "GarageUI", ShowOnce = true },
		new Tuning.IntroPopupSequenceData { ConditionClass = PopupSequenceManager.ConditionClassName.ShowDailyReward, PopupName = "DailyRewardUI", BGScreenName = "GarageUI", ShowOnce = true },
		new Tuning.IntroPopupSequenceData { ConditionClass = PopupSequenceManager.ConditionClassName.ShowTournament, PopupName = "WebViewPopupUI", BGScreenName = "GarageUI", ShowOnce = true },
		new Tuning.IntroPopupSequenceData { ConditionClass = PopupSequenceManager.ConditionClassName.ShowFlashSale, PopupName = "FlashSaleUI", BGScreenName = "GarageUI" },
		new Tuning.IntroPopupSequenceData {	ConditionClass = PopupSequenceManager.ConditionClassName.ShowLevelUp, PopupName = "LevelUpUI", BGScreenName = "GarageUI" },
		new Tuning.IntroPopupSequenceData {	ConditionClass = PopupSequenceManager.ConditionClassName.ShowKeyboardControlUI, PopupName = "KeyboardControlsUI", BGScreenName = "GarageUI" },
		new Tuning.IntroPopupSequenceData {	ConditionClass = PopupSequenceManager.ConditionClassName.ShowControlUI, PopupName = "ControlsUI", BGScreenName = "GarageUI" } };
	/// <summary>
	/// Int arrays sized by the CAR_CLASS count, so every class starts at 0 and LoadTuningData does
	/// not reload them.
	/// </summary>
	public int[] SoftCurPrestigeXpRewardPerCarClass = new int[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public int[] HardCurPrestigeXpRewardPerCarClass = new int[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public string ForumUrl = "http://community.studio.example/forums/forumdisplay.php?934-Fast-and-Furious-6-The-Game";

	// hidden from inspector
	[HideInInspector]
	public float AutoLaunchTime = 1.0f;
	[HideInInspector]
	public float[] PerfectLaunchBoostTorque = new float[] { 60, 60, 60, 60, 60 };
	[HideInInspector]
	public float PerfectLaunchBoostDuration = 2.0f;
	[HideInInspector]
	public float[] START_SHIFT_TIME_CONSTANTS = new float[] { 0.9f, 0.7f, 0.4f, 0, 0 };
	[HideInInspector]
	public float[] TOTAL_SKIDDING_TIME = new float[] { 2.5f, 1.0f, 0.3f, 0, 0 };
	/// <summary>
	/// Unlike its neighbours this string is visible in the inspector, and as a public string it is
	/// reloaded by LoadTuningData.
	/// </summary>
	public string CarsThatWheelie = "2012 DODGE CHALLENGER SRT8";
	[HideInInspector]
	public float Left_45_Player_Radius = -45;
	[HideInInspector]
	public float Left_45_AI_Radius = -45;
	[HideInInspector]
	public float Left_66_Player_Radius = -66;
	[HideInInspector]
	public float Left_66_AI_Radius = -66;
	[HideInInspector]
	public float Right_45_Player_Radius = 45;
	[HideInInspector]
	public float Right_45_AI_Radius = 45;
	[HideInInspector]
	public float Right_66_Player_Radius = 45;
	[HideInInspector]
	public float Right_66_AI_Radius = 45;
	[HideInInspector]
	public float Right_180_Player_Radius = 45;
	[HideInInspector]
	public float Right_180_AI_Radius = 45;
	[HideInInspector]
	public float DriftRequiredMinSpeed = 15;
	[HideInInspector]
	public float DriftTimeSinceCompletionStage1 = 115;
	[HideInInspector]
	public float DriftTimeSinceCompletionStage2 = 120;
	[HideInInspector]
	public float DriftEBrakeMultiplierSpeedFactor = 0.05f;
	public float FlipCarSuccessSpeedMultiplier = 0.75f;
	[HideInInspector]
	public float BaseBoostZoneWidth = 80;
	[HideInInspector]
	public float DriftMissCornerPercentToBrake = 10f;
	[HideInInspector]
	public float DriftMissCornerPercentToBrake180 = 5;
	/// <summary>
	/// Six entries per drift multiplier array, compared with five for the torque and timing arrays.
	/// </summary>
	[HideInInspector]
	public float[] DRIFT_90_MULTIPLIER = new float[] { 0.9f, 0.75f, 0.6f, 0.5f, 0.9f, 1.5f };
	[HideInInspector]
	public float[] DRIFT_180_MULTIPLIER = new float[] { 4, 3, 2.5f, 2, 1, 1.25f };
	[HideInInspector]
	public float[] PerfectDriftBoostTorque = new float[] { 60, 60, 60, 60, 60 };
	[HideInInspector]
	public float DifficultyHardShiftRPM = 0f;
	[HideInInspector]
	public float DifficultyNoviceShiftRPM = 1800;
	[HideInInspector]
	public float DifficultyEasyShiftRPM = 1500;
	[HideInInspector]
	public float DifficultyMediumShiftRPM = 1000;
	[HideInInspector]
	public float DifficultyNoviceDrift = 75;
	[HideInInspector]
	public float DifficultyEasyDrift = 85;
	[HideInInspector]
	public float DifficultyMediumDrift = 92;
	[HideInInspector]
	public float DifficultyHardDrift = 100;

	/// <summary>
	/// Four entries, one per table.
	/// </summary>
	public int[] GachaHardXpRewardPerTable = new int[] { 50, 150, 300, 500 };
	public float GachaIconFadeTime = 0.4f;
	public float GachaAttractImageDisplayTime = 3f;
	public int GachaSpinAnimFastTickIcons = 1;
	public int GachaSpinAnimSlowingTickIcons = 9;
	public float GachaSpinFastTickTime = 0.025f;
	public float GachaSpinFadeTimeRatio = 0.5f;
	public float GachaSpinAnimSlowdownRatio = 1.5f;
	public bool GachaSkipSpinAnimations = true;
	
	/// <summary>
	/// Color is neither primitive, string nor enum and is not named in LoadTuningData, so these
	/// keep their inspector values.
	/// </summary>
	public Color DriftPerfectColor;
	public Color DriftPerfectGateColor;
	public Color DriftGreatColor;
	public Color DriftGreatGateColor;
	public Color DriftGoodColor;
	public Color DriftGoodGateColor;
	public Color DriftEarlyColor;
	public Color DriftEarlyGateColor;
	public Color DriftMissColor;
	public Color DriftMissGateColor;

	/// <summary>
	/// Separate per-class fields so each class's payout table id and box string gets its own tuning
	/// key.
	/// </summary>
	public int TestTrackPayoutTableId_Class1 = 0;
	public int TestTrackPayoutTableId_Class2 = 0;
	public int TestTrackPayoutTableId_Class3 = 0;
	public int TestTrackPayoutTableId_Class4 = 0;
	public int TestTrackPayoutTableId_Class5 = 0;
	public int TestTrackPayoutTableId_Class6 = 0;
	public string TestTrackPayoutBox_Class1 = string.Empty;
	public string TestTrackPayoutBox_Class2 = string.Empty;
	public string TestTrackPayoutBox_Class3 = string.Empty;
	public string TestTrackPayoutBox_Class4 = string.Empty;
	public string TestTrackPayoutBox_Class5 = string.Empty;
	public string TestTrackPayoutBox_Class6 = string.Empty;


	public bool UserGuideEnabled = false;
	public int UserGuideTotalLossOnRestart;
	public int UserGuideTotalLossOnNext;
	public int UserGuideTotalWonOnNext;
	/// <summary>
	/// Enum arrays are not primitive and are not named in LoadTuningData, so these come only from
	/// the inspector.
	/// </summary>
	public CarDB.ENGINE_UPGRADE_CATEGORY[] UserGuideDragUpgradeParts;
	public CarDB.ENGINE_UPGRADE_CATEGORY[] UserGuideDriftUpgradeParts;
	public CarDB.ENGINE_UPGRADE_CATEGORY[] UserGuideOveralPartPriorityOrder;
	public string UserGuideAlwaysPromptUntilRaceId = "e_story_03";

	public bool PremiumAccountOn = false;
	/// <summary>
	/// 60 × 60 × 24 × 14 gives 1,209,600 seconds, which is fourteen days.
	/// </summary>
	public int PremiumAccountDuration = 60 * 60 * 24 * 14;
	/// <summary>
	/// 2 × 60 × 60 gives 7200 seconds, which is two hours.
	/// </summary>
	public int PremimumAccountOfferDuration = 2 * 60 * 60;
	public int PremiumAccountCost = 10;
	public int PremiumAccountOfferCost = 5;
	public bool PremiumAccountIgnoresFuel = true;
	/// <summary>
	/// Read by GetDeliveryTime: together with an active membership it makes every delivery time 0.
	/// </summary>
	public bool PremiumAccountInstantDelivery = true;
	public float PremiumAccountDiscount = 0.10f;
	public float PremiumAccountXpBonus = 0.10f;
	public float PremiumAccountCoinsBonus = 0.10f;
	public bool PremiumAccountUseOffer = true;
	public float EliteCarXPBonus = 0.10f;
	public float EliteCarCoinBonus = 0.10f;
	public float EliteCarEventPointBonus = 2.00f;
	public float EliteCarUpgradeDiscount = 0.10f;
	/// <summary>
	/// Zero-filled: six transmission entries and five license entries, not reloaded by
	/// LoadTuningData.
	/// </summary>
	public float[] EliteCarTransmissionUpgradePct = new float[6];
	public int[] EliteRequiredLicensesPerClass = new int[5];
	public OnlineRaceAiQuarterMileTime[] OnlineRaceQuarterMileTimePerTier;
	public int OnlineRaceTotalTime = 86400;
	public int OnlineRaceTierStreakCap = 10;
	/// <summary>
	/// 5 × 60 × 60 gives 18000 seconds, and the maximum of 24 × 60 × 60 gives 86400 seconds.
	/// </summary>
	public int OnlineRaceMinAwayTime = 5 * 60 * 60;
	public int OnlineRaceMaxAwayTime = 24 * 60 * 60;
	public int OnlineRaceAvgAwayRaces = 900;
	public int OnlineRaceQMileTotalMatch = 15;
	public int OnlineRaceWinRespectReward = 10;
	public int OnlineRaceWinCurrencyReward = 250;
	public int OnlineRaceLoseRespectReward = 1;
	public int OnlineRaceLoseCurrencyReward = 25;
	public float[] OnlineRaceRewardMultPerTier = new float[Enum.GetValues(typeof(CarClass.CAR_CLASS)).Length];
	public float OnlineRaceQMileRangeVariance = 0.05f;
	public float OnlineRaceMultiplierIncPerWin = 0.20f;
	public float OnlineRaceMultiplierMax = 5.00f;
	/// <summary>
	/// Fallback cost that GetOnlineRaceStreakContinueCost returns when
	/// OnlineRaceStreakContinueCosts is null or empty.
	/// </summary>
	public int OnlineRaceStreakContinue = 2;
	public int OnlineRaceFindCarsRetry = 5;
	public float OnlineRaceAiDifficultyMinChanceForExpert = 0.5f;
	public float OnlineRaceAiDifficultyMaxChanceForExpert = 1.0f;
	public bool EnableFacebookInviteBanner = true;
	
	public bool EnableTrialPay = true;
	public string TrialPayCountries = "all";
	public int TrialPayTime = 604800;
	public bool EnableChartboost = true;
	public string OpenXHostNameIOS = "http://ads.studio.example";
	public string OpenXHostNameAndroid = "ads.studio.example";
	public string OpenXAdIdIOSLandscape = "YOUR_OPENX_AD_ID_IOS_LANDSCAPE"; 
	public string OpenXAdIdAndroidLandscape = "YOUR_OPENX_AD_ID_ANDROID_LANDSCAPE";
	/// <summary>
	/// Sixteen IDs separated by '&amp;', the same separator the difficulty threshold strings use.
	/// </summary>
	public string achievementsToChallenge = "RACE_WITH_14&RACE_WITH_12&RACE_WITH_10&OWN_BMW_5&OWN_FORD_5&OWN_HONDA_4&OWN_DODGE_5&REACH_115&REACH_130&REACH_145&REACH_165&HEIST_STORY_1&HEIST_STORY_2&HEIST_STORY_3&HEIST_STORY_4&HEIST_STORY_5";
	public string StoryRacesWithCarReq = string.Empty;
	public string StoryRacesCarReq = string.Empty;
	
	public bool EnableFacebookPhotoShare = false;
	
	public int UseRandomPrestigeTotalCar = 1;
	public bool EnableUsedCarPrestige = true;
	public int MyCarsBatchSize = 3;
	public float MyCarsBatchDelay = 0.1f;
	public float MyCarsRepositionDelay = 0.5f;

	public string PinkSlipProbabilityByNumRaces = string.Empty;
	public float RewardMultiplierOnLoss = 0.2f;
	public float HeistRewardMultiplierOnLoss = 0.05f;

	/// <summary>
	/// Each bundle is spread over four primitive fields (sale flag, count, base price and current
	/// price), so each can be overridden on its own key.
	/// </summary>
	public bool FuelInventory_FuelBundle1_OnSale = false;
	public int FuelInventory_FuelBundle1_Count = 1;
	public int FuelInventory_FuelBundle1_Price_Base = 5;
	public int FuelInventory_FuelBundle1_Price_Current = 5;

	public bool FuelInventory_FuelBundle2_OnSale = false;
	public int FuelInventory_FuelBundle2_Count = 11;
	public int FuelInventory_FuelBundle2_Price_Base = 50;
	public int FuelInventory_FuelBundle2_Price_Current = 50;

	public bool FuelInventory_FuelBundle3_OnSale = false;
	public int FuelInventory_FuelBundle3_Count = 25;
	public int FuelInventory_FuelBundle3_Price_Base = 100;
	public int FuelInventory_FuelBundle3_Price_Current = 100;

	public bool FuelInventory_OnlineFuelBundle1_OnSale = false;
	public int FuelInventory_OnlineFuelBundle1_Count = 1;
	public int FuelInventory_OnlineFuelBundle1_Price_Base = 10;
	public int FuelInventory_OnlineFuelBundle1_Price_Current = 10;

	public bool FuelInventory_OnlineFuelBundle2_OnSale = false;
	public int FuelInventory_OnlineFuelBundle2_Count = 11;
	public int FuelInventory_OnlineFuelBundle2_Price_Base = 100;
	public int FuelInventory_OnlineFuelBundle2_Price_Current = 100;

	public bool FuelInventory_OnlineFuelBundle3_OnSale = false;
	public int FuelInventory_OnlineFuelBundle3_Count = 25;
	public int FuelInventory_OnlineFuelBundle3_Price_Base = 200;
	public int FuelInventory_OnlineFuelBundle3_Price_Current = 200;

	/// <summary>
	/// Runs before any Instance lookup can succeed, because it is the only place Instance is
	/// assigned.
	/// </summary>
	private void Awake()
	{
		Tuning.Instance = this;

		// set our levels here
		for (int i = 0; i < this.Levels.Length; i++) {
			// Level is 1-based here, matching the level - 1 in GetLevelInfo.
			this.Levels[i].Level = i + 1;
		}

		// Runs after the level numbering so that numbering is already in place when the object is
		// locked; LoadTuningData unlocks before writing again.
		Lock();
	}

	/// <summary>
	/// Converts a 1-based level to an index and clamps it, so level 0 or below returns the first
	/// row and a level past the end returns the last row; with the twelve default rows, level 15
	/// returns index 11. Levels must hold at least one row.
	/// </summary>
	public LevelInfo GetLevelInfo(int level)
	{
		level = Mathf.Clamp(level - 1, 0, Levels.Length - 1);
		return Levels[level];
	}

	/// <summary>
	/// Maps class index 0 to 5 onto the six soft-currency discount fields. Any other index logs an
	/// error and returns 1.0, the same value the fields default to.
	/// </summary>
	public float PUSoftCurDiscPerCarClass(int index)
	{
		switch(index)
		{
			case 0:
				return PUSoftCurDiscPerCarClass0;
			case 1:
				return PUSoftCurDiscPerCarClass1;
			case 2:
				return PUSoftCurDiscPerCarClass2;
			case 3:
				return PUSoftCurDiscPerCarClass3;
			case 4:
				return PUSoftCurDiscPerCarClass4;
			case 5:
				return PUSoftCurDiscPerCarClass5;
			default:
				EB.Debug.LogError("Unknown car class");
				return 1.0f;
		}
	}
	/// <summary>
	/// Same mapping as PUSoftCurDiscPerCarClass, over the hard-currency fields.
	/// </summary>
	public float PUHardCurDiscPerCarClass(int index)
	{
		switch(index)
		{
			case 0:
				return PUHardCurDiscPerCarClass0;
			case 1:
				return PUHardCurDiscPerCarClass1;
			case 2:
				return PUHardCurDiscPerCarClass2;
			case 3:
				return PUHardCurDiscPerCarClass3;
			case 4:
				return PUHardCurDiscPerCarClass4;
			case 5:
				return PUHardCurDiscPerCarClass5;
			default:
				EB.Debug.LogError("Unknown car class");
				return 1.0f;
		}
	}
	/// <summary>
	/// Maps upgrade index 0 to 4 onto the five soft-currency discount fields. Other indexes log an
	/// error and return 1.0.
	/// </summary>
	public float PUSoftCurDiscPerUpgradeLevel(int upgradeIndex)
	{
		switch(upgradeIndex)
		{
			case 0:
				return PUSoftCurDiscPerUpgradeLevel0;
			case 1:
				return PUSoftCurDiscPerUpgradeLevel1;
			case 2:
				return PUSoftCurDiscPerUpgradeLevel2;
			case 3:
				return PUSoftCurDiscPerUpgradeLevel3;
			case 4:
				return PUSoftCurDiscPerUpgradeLevel4;
			default:
				EB.Debug.LogError("Unknown upgrade level");
				return 1.0f;
		}
	}
	/// <summary>
	/// Same mapping as PUSoftCurDiscPerUpgradeLevel, over the hard-currency fields.
	/// </summary>
	public float PUHardCurDiscPerUpgradeLevel(int upgradeIndex)
	{
		switch(upgradeIndex)
		{
			case 0:
				return PUHardCurDiscPerUpgradeLevel0;
			case 1:
				return PUHardCurDiscPerUpgradeLevel1;
			case 2:
				return PUHardCurDiscPerUpgradeLevel2;
			case 3:
				return PUHardCurDiscPerUpgradeLevel3;
			case 4:
				return PUHardCurDiscPerUpgradeLevel4;
			default:
				EB.Debug.LogError("Unknown upgrade level");
				return 1.0f;
		}
	}

	/// <summary>
	/// Returns the Multiplier of the first row whose Respect is greater than the given respect. For
	/// rows {100, 1.0}, {500, 1.5} and {1000, 2.0}, respect 300 gives 1.5 and respect 100 gives 1.5
	/// because the bound is exclusive. Respect 1200 matches no row and falls through to the last
	/// row's 2.0.
	/// </summary>
	public float GetRespectMultiplier(RespectMultiplier[] respectTable, int respect)
	{
		if (respectTable.Length > 0)
		{
			// find the corresponding mutipler based on respect
			foreach (RespectMultiplier multiplier in respectTable)
			{
				// if we haven't found our respect then continue looking
				// if this is the last multipler that matches our respect then use it
				if (respect < multiplier.Respect)
				{
					// The first match ends the search, which is why rows must ascend by Respect.
					return multiplier.Multiplier;
				}
			}

			// if we found nothing then it's the last one
			return respectTable[respectTable.Length - 1].Multiplier;
		}

		// Only an empty table reaches here. It logs, then returns 1.0.
		EB.Debug.LogError("Invalid respectTable!!!");
		return 1.0f;
	}

	/// <summary>
	/// Same banding as GetRespectMultiplier. With rows {3, 2}, {6, 4}, streak 2 costs 2, streak 3
	/// costs 4, and streak 9 falls through to the last row's 4.
	/// </summary>
	public int GetOnlineRaceStreakContinueCost(int streak)
	{
		if (OnlineRaceStreakContinueCosts != null && OnlineRaceStreakContinueCosts.Length > 0)
		{
			foreach (OnlineRaceStreakContinueElement element in OnlineRaceStreakContinueCosts)
			{
				if (streak < element.Streak)
				{
					return element.ContinueCost;
				}
			}

			// if we found nothing then it's the last one
			return OnlineRaceStreakContinueCosts[OnlineRaceStreakContinueCosts.Length - 1].ContinueCost;
		}

		EB.Debug.LogError("Invalid Online Race Streak Continue Cost table!");
		// Reads the fallback through the static Instance rather than this, so it returns the value
		// of whichever Tuning last ran Awake.
		return Tuning.Instance.OnlineRaceStreakContinue;
	}

	/// <summary>
	/// Chooses the '&amp;'-separated string for the category, clamps carClass into its range and
	/// parses that entry. For "hard" with class 2 the result is "0.15", which gives 0.15; class 9
	/// clamps to index 4 and gives 0.1. Any other category string reads the medium list.
	/// </summary>
	public float GetRaceDifficultyThreshold(string category, int carClass)
	{
		float value;
		string[] tempStrings;
		switch (category)
		{
			case "easy":
				tempStrings = DifficultyThresholdEasy.Split('&');
				if (tempStrings.Length <= 0)
				{
					value = RaceDifficultyThresholdEasy;
				}
				else
				{
					carClass = (int)Mathf.Clamp(carClass, 0, tempStrings.Length - 1);
					// Parses with the invariant culture, so the '.' decimal point works whatever
					// the device locale is. If TryParse fails it sets value to 0, and 0 is
					// returned.
					float.TryParse(tempStrings[carClass], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				}
				break;
			case "medium":
				tempStrings = DifficultyThresholdMedium.Split('&');
				if (tempStrings.Length <= 0)
				{
					value = RaceDifficultyThresholdMedium;
				}
				else
				{
					carClass = (int)Mathf.Clamp(carClass, 0, tempStrings.Length - 1);
					float.TryParse(tempStrings[carClass], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				}
				break;
			case "hard":
				tempStrings = DifficultyThresholdHard.Split('&');
				if (tempStrings.Length <= 0)
				{
					value = RaceDifficultyThresholdHard;
				}
				else
				{
					carClass = (int)Mathf.Clamp(carClass, 0, tempStrings.Length - 1);
					float.TryParse(tempStrings[carClass], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				}
				break;
			default:
				// Unknown categories share the medium list and the medium fallback.
				tempStrings = DifficultyThresholdMedium.Split('&');
				if (tempStrings.Length <= 0)
				{
					value = RaceDifficultyThresholdMedium;
				}
				else
				{
					carClass = (int)Mathf.Clamp(carClass, 0, tempStrings.Length - 1);
					float.TryParse(tempStrings[carClass], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
				}
				break;
		}
		return value;
	}

	/// <summary>
	/// Walks every public instance field and applies remote tuning to it. Primitive, string and
	/// enum fields use the key "tuning." plus the field's SafeKey name. Eight table fields are
	/// matched by name and use fixed keys. Every other field, such as the colors, float arrays and
	/// PopupSequenceData, keeps its current value.
	/// </summary>
	public void LoadTuningData()
	{
		// Undoes the Lock that ended Awake before any field is written; the Lock at the end
		// restores it.
		Unlock();

		var tuningManager = EB.Sparx.Hub.Instance.TuningManager;

		// Static members such as Instance and properties such as LevelInfo.Level are not public
		// instance fields, so this loop never touches them.
		foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// A float[] is not primitive, so arrays fail this test and only reach Apply through
			// the name checks below.
			if (field.FieldType.IsPrimitive || field.FieldType == typeof(string) || field.FieldType.IsEnum)
			{
				string key = "tuning." + EB.StringUtil.SafeKey(field.Name);
				// Each field is looked up under its own key.
				tuningManager.Apply(this, field, key);
			}
			else if (field.Name == "Levels")
			{
				const string key = "levels";
				// Applying "levels" can replace the rows, so they are numbered again below, as
				// Awake does.
				tuningManager.Apply(this, field, key);
				for (int i = 0; i < this.Levels.Length; i++) {
					this.Levels[i].Level = i + 1;
				}
			}
			else if (field.Name == "MapIconToggles")
			{
				const string key = "mapicons";
				tuningManager.Apply(this, field, key);
			}
			else if (field.Name == "RespectTableForWin")
			{
				const string key = "respectTableForWin";
				tuningManager.Apply(this, field, key);
			}
			else if (field.Name == "RespectTableForLoss")
			{
				const string key = "respectTableForLoss";
				tuningManager.Apply(this, field, key);
			}
			else if (field.Name == "RespectTableForWhileAwayWin")
			{
				const string key = "respectTableForWhileAwayWin";
				tuningManager.Apply(this, field, key);
			}
			else if (field.Name == "RespectTableForWhileAwayLoss")
			{
				const string key = "respectTableForWhileAwayLoss";
				tuningManager.Apply(this, field, key);
			}
			else if (field.Name == "OnlineRaceStreakContinueCosts")
			{
				const string key = "olr_continue";
				tuningManager.Apply(this, field, key);
			}
			else if (field.Name == "DeliveryTimes")
			{
				const string key = "deliverytimes";
				tuningManager.Apply(this, field, key);
			}
		}
		Lock();
	}

	/// <summary>
	/// Lock and Unlock pass this whole object to EB.Memory and are always called as a pair around
	/// writes in this class.
	/// </summary>
	private void Lock() { EB.Memory.Lock(this, true); }
	private void Unlock() { EB.Memory.Unlock(this); }

	/// <summary>
	/// Charges one costPerIncrement for each started timeIncrement of remaining time, with a
	/// minimum of one increment.
	/// </summary>
	public int GetDeliveryCost(CarClass.CAR_CLASS carClass, int timeRemainingSeconds)
	{
		int result = 0;
		int  timeIncrement = GetTimeIncrementForClass(carClass);
		int costPerIncrement = GetCostPerIncrementForClass(carClass);
		// With the defaults of 600 seconds and a cost of 1, 1500 seconds gives Ceil(2.5) = 3
		// increments, a cost of 3. Zero or negative time is raised to 1 increment by Max, a cost
		// of 1.
		result = ((int)Mathf.Max(Mathf.Ceil((float)timeRemainingSeconds / (float) timeIncrement), 1.0f)) * costPerIncrement;
		return result;
	}

	/// <summary>
	/// Maps the CAR_CLASS value to its TimeIncrementClassN field, where value 0 goes to Class1.
	/// Unknown values log an error and use Class6.
	/// </summary>
	public int GetTimeIncrementForClass(CarClass.CAR_CLASS carClass)
	{
		int result = 0;
		switch((int)carClass)
		{
		case 0: result = TimeIncrementClass1; break;
		case 1: result = TimeIncrementClass2; break;
		case 2: result = TimeIncrementClass3; break;
		case 3: result = TimeIncrementClass4; break;
		case 4: result = TimeIncrementClass5; break;
		case 5: result = TimeIncrementClass6; break;
		default:
			EB.Debug.LogError("Invalid car class in GetTimeIncrementForClass");
			result = TimeIncrementClass6;
			break;
		}
		return result;
	}

	/// <summary>
	/// Same mapping as GetTimeIncrementForClass, over the CostPerIncrementClassN fields, with
	/// Class6 as the fallback.
	/// </summary>
	public int GetCostPerIncrementForClass(CarClass.CAR_CLASS carClass)
	{
		int result = 0;
		switch((int)carClass)
		{
		case 0: result = CostPerIncrementClass1; break;
		case 1: result = CostPerIncrementClass2; break;
		case 2: result = CostPerIncrementClass3; break;
		case 3: result = CostPerIncrementClass4; break;
		case 4: result = CostPerIncrementClass5; break;
		case 5: result = CostPerIncrementClass6; break;
		default:
			EB.Debug.LogError("Invalid car class in GetCostPerIncrementForClass");
			result = CostPerIncrementClass6;
			break;
		}
		return result;
	}

	/// <summary>
	/// Returns seconds from DeliveryTimes for the class row and level column, or 0 for premium
	/// members when instant delivery is on.
	/// </summary>
	public int GetDeliveryTime(CarClass.CAR_CLASS carClass, int level)
	{
		// Checked first, so members get 0 even when the class or level is out of range.
		if (PremiumAccountManager.Instance.IsMember() && PremiumAccountInstantDelivery)
		{
			return 0;
		}

		// A class value past the end of DeliveryTimes logs an error and is clamped to the last
		// row.
		if (DeliveryTimes.Length <= (int) carClass)
		{
			EB.Debug.LogError("Could not get delivery times for car class {0}", carClass.ToString());
			carClass = (CarClass.CAR_CLASS) (DeliveryTimes.Length - 1);
		}

		// Indexed by enum value, not by the row's Class field.
		DeliveryTimeInfo info = DeliveryTimes[(int) carClass];
		
		// A level past the end logs an error and is clamped to the last entry. With the default
		// rows, level 7 reads index 4 and returns 9000.
		if (info.DeliverySeconds.Length <= level)
		{
			EB.Debug.LogError("Level specified to get delivery time is out of range!");
			level = info.DeliverySeconds.Length - 1;
		}

		// With the defaults, class value 2 at level 3 returns 3600.
		return info.DeliverySeconds[level];
	}
}
