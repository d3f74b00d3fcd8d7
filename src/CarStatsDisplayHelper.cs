/*
 * Computes the numbers shown on car stat screens: a performance index (PI) built from a
 * quarter-mile time plus suspension and tire upgrade levels, and five bar stats read from the
 * player car's engine components. The PI methods take a quarter-mile time from a saved recipe,
 * engine upgrade metadata or a simulation, may scale it by a difficulty multiplier, and all end in
 * the float overload of GetPI. The bar stats need Init to have found the player's CarEngine;
 * before that, or after Deinit, each one logs an error and returns 0. GetPerformanceStat picks a
 * stat, and GetFillAmount turns it into a bar fill from 0 to 1.
 */
using UnityEngine;

public class CarStatsDisplayHelper : MonoBehaviour
{
	// Singleton
	public static CarStatsDisplayHelper Instance { get; private set; }
	
	private CarEngine carEngine; // can be null, need to find every time user enter or exits pre-race garage
	
	/// <summary>
	/// Each Awake overwrites Instance, so the component that awakens last is the one other classes
	/// reach.
	/// </summary>
	private void Awake()
	{
		Instance = this;
	}
	
	public void Init()
	{
		// Expects an active object named exactly LOCATOR_PLAYER; GetComponentInChildren also
		// searches that object itself.
		GameObject player = GameObject.Find("LOCATOR_PLAYER");
		carEngine = player.GetComponentInChildren<CarEngine>();
	}
	
	public void Deinit()
	{
		carEngine = null;
	}
	
	/// <summary>
	/// Prefers the saved recipe for this car id and hash. A missing recipe, or one whose
	/// quarter-mile time is zero or less, is treated as unusable, and the stock engine metadata for
	/// carName is used instead.
	/// </summary>
	public int GetPI(string carName, string carId, int carHash)
	{
		// Try to get info from carId/carHash first, then use the upgrade string
		CarDB.Recipe rec = Profile.Instance.GetRecipe(carId, carHash);
		if (rec == null || rec.quartermile <= 0.0f)
		{
			// Stock fallback: the metadata's quarter-mile time, plus the suspension and tire
			// indices parsed from its upgrade string, feed the float GetPI. It returns 0 when the
			// car has no metadata.
			EngineUpgradeDB.EngineUpgradeMetaData eng = EngineUpgradeDB.GetEngineUpgradeMetaData(carName, CarEngineUpgrade.StockEngineUpgradeIndexString);
			if (eng == null)
			{
				EB.Debug.LogError("No engine upgrade metadata. Did you build the 1/4 mile db for the " + carName + "???");
				return 0;
			}
			else
			{
				return GetPI(
					eng.quarterMile, 
					CarEngineUpgrade.GetEngineUpgradeIndexFromUpgradeString(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION, eng.engineUpgradeString), 
					CarEngineUpgrade.GetEngineUpgradeIndexFromUpgradeString(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES, eng.engineUpgradeString));
			}
		}
		else
		{
			return GetPIFromRecipe(rec);
		}
	}
	
	/// <summary>
	/// Same stock-metadata path as the fallback in GetPI(string, string, int), without consulting
	/// the player's profile.
	/// </summary>
	public int GetStockPI(string carName)
	{
		EngineUpgradeDB.EngineUpgradeMetaData eng = EngineUpgradeDB.GetEngineUpgradeMetaData(carName, CarEngineUpgrade.StockEngineUpgradeIndexString);
		if (eng == null)
		{
			EB.Debug.LogError("No engine upgrade metadata. Did you build the 1/4 mile db for the " + carName + "???");
			return 0;
		}
		else
		{
			return GetPI(
				eng.quarterMile, 
				CarEngineUpgrade.GetEngineUpgradeIndexFromUpgradeString(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION, eng.engineUpgradeString), 
				CarEngineUpgrade.GetEngineUpgradeIndexFromUpgradeString(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES, eng.engineUpgradeString));
		}
	}
	
	// Get max PI of the upgrade path of the given car
	public int GetMaxPI(CarDB.CarMetaData carMd)
	{
		// When carClass is 5 the car's own name is used; otherwise the last entry of
		// prestigeUpgradeList is used, so that list must be non-empty in that case.
		string carName = (carMd.carClass == 5) ? carMd.name : carMd.prestigeUpgradeList[carMd.prestigeUpgradeList.Count - 1];
		string engineUpgradeString = CarEngineUpgrade.MaxEngineUpgradeIndexString;
		// The lookup result is dereferenced directly, so max-upgrade metadata must exist for
		// carName.
		float miles = EngineUpgradeDB.GetEngineUpgradeMetaData(carName, engineUpgradeString).quarterMile;
		// Suspension and tire indices are both set to MAXIMUM_UPGRADE_LEVEL, to match the max
		// engine upgrade string.
		int maxPi = Instance.GetPI(miles, CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL, CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL);
		return maxPi;
	}
	
	/// <summary>
	/// Like GetMaxPI but always uses the car's own name, with no prestige substitution.
	/// </summary>
	public int GetMaxPiForDefaultClass(CarDB.CarMetaData carMd)
	{
		string engineUpgradeString = CarEngineUpgrade.MaxEngineUpgradeIndexString;
		float miles = EngineUpgradeDB.GetEngineUpgradeMetaData(carMd.name, engineUpgradeString).quarterMile;
		int maxPi = Instance.GetPI(miles, CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL, CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL);
		return maxPi;
	}
	
	/// <summary>
	/// Uses the prestige car named in the record's recipe, with the same max-upgrade formula as
	/// GetMaxPI.
	/// </summary>
	public int GetMaxPIForPrestigeCar(CarManager.CarRecord record)
	{
		string engineUpgradeString = CarEngineUpgrade.MaxEngineUpgradeIndexString;
		float miles = EngineUpgradeDB.GetEngineUpgradeMetaData(record.recipe.PrestigeCar, engineUpgradeString).quarterMile;
		int maxPi = Instance.GetPI(miles, CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL, CarEngineUpgrade.MAXIMUM_UPGRADE_LEVEL);
		return maxPi;
	}
	
	// Provide this with the recipe -before- an upgrade occurs and it will return the PI after the next upgrade is applied (currently stored in the car upgrade system)
	// NOTE: static-ish dependency on the car upgrade system!!!
	public int GetPIAfterUpgrade(CarDB.Recipe recipe)
	{
		// The upgrade string is rebuilt from the recipe's upgrade list and simulated again, so the
		// PI reflects that list rather than the recipe's stored quartermile.
		string upgradeString = CarEngineUpgrade.GetEngineUpgradeStringFromUpgradeList(recipe._engineUpgradeList);
		float quarterMile = 0.0f;
		float actualQuarterMile = EngineUpgradeDB.SimulateQuarterMileForEngineUpgradeString(recipe, upgradeString, 0.01f, out quarterMile);
		// PI uses the simulation's return value, while the suspension and tire levels still come
		// from the recipe.
		return GetPI(actualQuarterMile, 
			recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION), 
			recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES));
	}
	
	/// <summary>
	/// Returns the recipe's quarter-mile time, or the race's AI target time when recipe is null,
	/// scaled by the average of three difficulty factors.
	/// </summary>
	public float GetAdjustedQuarterMileTime (CarDB.Recipe recipe, RaceDB.RaceData raceData)
	{
		float difficultyMultA = 1;

		float difficultyMultB = 1;
		
		float difficultyMultC = 1;
		
		float difficultyMultD = 1;

        // Launch, shift and drift each map to 1.0875 for EASY, 1.04 for MEDIUM and 1 for the rest;
        // a value outside these cases keeps 1.
        switch (raceData.LaunchDifficulty)
        {
            case UserSettings.DIFFICULTY.EASY: difficultyMultB = 1.0875f; break;
            case UserSettings.DIFFICULTY.HARD: difficultyMultB = 1; break;
            case UserSettings.DIFFICULTY.MEDIUM: difficultyMultB = 1.04f; break;
            case UserSettings.DIFFICULTY.EXPERT: difficultyMultB = 1; break;
            case UserSettings.DIFFICULTY.NOVICE: difficultyMultB = 1; break;
        }

        switch (raceData.ShiftDifficulty)
        {
            case UserSettings.DIFFICULTY.EASY: difficultyMultC = 1.0875f; break;
            case UserSettings.DIFFICULTY.HARD: difficultyMultC = 1; break;
            case UserSettings.DIFFICULTY.MEDIUM: difficultyMultC = 1.04f; break;
            case UserSettings.DIFFICULTY.EXPERT: difficultyMultC = 1; break;
            case UserSettings.DIFFICULTY.NOVICE: difficultyMultC = 1; break;
        }

        switch (raceData.DriftDifficulty)
        {
            case UserSettings.DIFFICULTY.EASY: difficultyMultD = 1.0875f; break;
            case UserSettings.DIFFICULTY.HARD: difficultyMultD = 1; break;
            case UserSettings.DIFFICULTY.MEDIUM: difficultyMultD = 1.04f; break;
            case UserSettings.DIFFICULTY.EXPERT: difficultyMultD = 1; break;
            case UserSettings.DIFFICULTY.NOVICE: difficultyMultD = 1; break;
        }

		// The multiplier scales the time returned below.
		difficultyMultA = 0.3333f * difficultyMultB + 0.3333f * difficultyMultC + 0.3333f * difficultyMultD;

		// Example: EASY launch, MEDIUM shift and HARD drift give 0.3333 × (1.0875 + 1.04 + 1) ≈
		// 1.0424, while all HARD gives 0.9999.
		if (recipe != null)		
		{
			return recipe.quartermile * difficultyMultA;
		}
		else
		{
			return raceData.aiTargetTime * difficultyMultA;
		}
	}
	
	/// <summary>
	/// Unadjusted PI from the recipe's stored quarter-mile time and its suspension and tire upgrade
	/// levels.
	/// </summary>
	public int GetPIFromRecipe(CarDB.Recipe recipe)
	{
		return GetPI(recipe.quartermile, 
			recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION),
			recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES));
	}
	
	/// <summary>
	/// Takes the three difficulties from the race and passes them to the four-argument overload.
	/// </summary>
	public int GetAdjustedPIFromRecipe(CarDB.Recipe recipe, RaceDB.RaceData raceData)
	{
		return GetAdjustedPIFromRecipe(recipe, raceData.LaunchDifficulty, raceData.ShiftDifficulty, raceData.DriftDifficulty);
	}
	
	/// <summary>
	/// Applies one difficulty to launch, shift and drift alike.
	/// </summary>
	public int GetAdjustedPIFromRecipe(CarDB.Recipe recipe, UserSettings.DIFFICULTY difficulty)
	{
		return GetAdjustedPIFromRecipe(recipe, difficulty, difficulty, difficulty);
	}
	
	/// <summary>
	/// Uses the same multiplier as GetAdjustedQuarterMileTime, then turns the scaled time into PI.
	/// A longer time lowers PI, so EASY settings give a lower PI than HARD for the same recipe.
	/// </summary>
	public int GetAdjustedPIFromRecipe(CarDB.Recipe recipe, UserSettings.DIFFICULTY launchDifficulty, UserSettings.DIFFICULTY shiftDifficulty, UserSettings.DIFFICULTY driftDifficulty)
	{
		float difficultyMultA = 1;

		float difficultyMultB = 1;
		
		float difficultyMultC = 1;
		
		float difficultyMultD = 1;

        switch (launchDifficulty)
        {
            case UserSettings.DIFFICULTY.EASY: difficultyMultB = 1.0875f; break;
            case UserSettings.DIFFICULTY.HARD: difficultyMultB = 1; break;
            case UserSettings.DIFFICULTY.MEDIUM: difficultyMultB = 1.04f; break;
            case UserSettings.DIFFICULTY.EXPERT: difficultyMultB = 1; break;
            case UserSettings.DIFFICULTY.NOVICE: difficultyMultB = 1; break;
        }

        switch (shiftDifficulty)
        {
            case UserSettings.DIFFICULTY.EASY: difficultyMultC = 1.0875f; break;
            case UserSettings.DIFFICULTY.HARD: difficultyMultC = 1; break;
            case UserSettings.DIFFICULTY.MEDIUM: difficultyMultC = 1.04f; break;
            case UserSettings.DIFFICULTY.EXPERT: difficultyMultC = 1; break;
            case UserSettings.DIFFICULTY.NOVICE: difficultyMultC = 1; break;
        }

        switch (driftDifficulty)
        {
            case UserSettings.DIFFICULTY.EASY: difficultyMultD = 1.0875f; break;
            case UserSettings.DIFFICULTY.HARD: difficultyMultD = 1; break;
            case UserSettings.DIFFICULTY.MEDIUM: difficultyMultD = 1.04f; break;
            case UserSettings.DIFFICULTY.EXPERT: difficultyMultD = 1; break;
            case UserSettings.DIFFICULTY.NOVICE: difficultyMultD = 1; break;
        }

		// The multiplier scales the quarter-mile time before the PI is computed.
		difficultyMultA = 0.3333f * difficultyMultB + 0.3333f * difficultyMultC + 0.3333f * difficultyMultD;

		// Example: quartermile 12.0 scales to about 13.0487 with all EASY (1304 after ×100
		// truncation) and to 11.9988 with all HARD (1199), a 105-point PI difference.
		return GetPI(recipe.quartermile * difficultyMultA, 
			recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION),
			recipe.GetUpgrade(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES));
	}
	
	/// <summary>
	/// PI is 1800 minus the truncated quarter-mile time × 100, plus the truncated weighted sum of
	/// the two upgrade indices, floored at 100. Example with both indices 0: 12.5 gives 1800 − 1250
	/// = 550, and 17.5 gives 50, which is raised to 100.
	/// </summary>
	public int GetPI(float quartermile, float suspensionUpgradeIndex, float tireUpgradeIndex)
	{
		int PI = 1800 - (int)(quartermile * 100.0f) +
			(int)(suspensionUpgradeIndex * Tuning.Instance.PiSuspensionUpgradeMultiplier +
			tireUpgradeIndex * Tuning.Instance.PiTireUpgradeMultiplier);
		
		return Mathf.Max(PI, 100);
	}
	
	/// <summary>
	/// Adds a weight term (4000 / stock weight) to the brake and NOS percentage boosts, multiplies
	/// by wheel friction × 33.3333 and truncates. It uses stock weight, so weight upgrades don't
	/// change it. Example: 1000 kg, friction 1, no boosts: 33.3333 × 4 ≈ 133.
	/// </summary>
	public int GetGrip()
	{
		if (carEngine == null)
		{
			EB.Debug.LogError("CarStatsDisplayHelper not initialized!");
			return 0;
		}
		
		float stockWeight = carEngine.CarWeight.StockWeightInKg;
		float t1 = 4000.0f / stockWeight;
		
		// Velocity is fixed since this is a ui function.
		
		float launchBrakeBoost = carEngine.CarBrake.LaunchBrakingForceDecPercentage;
		float driftEBrakeBoost = carEngine.CarBrake.DriftEBrakeDecPercentage;
		float perfectLaunchBoost = carEngine.CarNOS.PerfectLaunchBoostIncPercentage;
		
		float gripForce = carEngine.CarWheels.FrictionCoefficient * 33.3333f * (t1 + launchBrakeBoost + driftEBrakeBoost + perfectLaunchBoost);
		int result = (int)gripForce;
		
		return result;
	}

	/// <summary>
	/// Adds the torque upgrade and a NOS bonus to the stock value read from GetStockTorqueInLbFt,
	/// with the two additions scaled by EnginePowerMagicMultiplier and the sum floored. The bonus
	/// divides by quarterMileTime, so callers pass a positive time.
	/// </summary>
	public int GetHP(float quarterMileTime)
	{
		if (carEngine == null)
		{
			EB.Debug.LogError("CarStatsDisplayHelper not initialized!");
			return 0;
		}
		
		CarTorque torque = carEngine.CarTorque;
		CarNOS nos = carEngine.CarNOS;
		
		// NOS increase is (mph / 5252) * torque -> a psudo horsepower increase which is the racing value for horsepower
		
		float torqueIncrease = nos.GetTotalTorqueIncrease();
		float durationIncrease = nos.GetTotalDurationIncrease();
		
		float bonusHp = ((torqueIncrease * durationIncrease) / quarterMileTime) * 0.5f; // time / 2
		
		float stockHp = torque.GetStockTorqueInLbFt(5252.0f);
		float upgradeHp = torque.GetTorqueUpgradeIncrease();
		
		return Mathf.FloorToInt(stockHp + ((upgradeHp + bonusHp) * Tuning.Instance.EnginePowerMagicMultiplier));
	}
	
	/// <summary>
	/// Current total weight in kg, truncated; the grip and suspension stats use stock weight
	/// instead.
	/// </summary>
	public int GetWeight()
	{
		if (carEngine == null)
		{
			EB.Debug.LogError("CarStatsDisplayHelper not initialized!");
			return 0;
		}
		
		CarWeight weight = carEngine.CarWeight;
		float totalWeight = weight.TotalWeightInKg;
		
		return (int)totalWeight;
	}
	
	/// <summary>
	/// Sums the stock differential ratio, the size of its change (a decrease raises the stat just
	/// as an increase does) and MaxFlywheelShiftDelay / stock flywheel delay, then ×100 truncated.
	/// Example: 3.0 + 0.5 + 2.0 = 5.5 gives 550.
	/// </summary>
	public int GetGearBox()
	{
		if (carEngine == null)
		{
			EB.Debug.LogError("CarStatsDisplayHelper not initialized!");
			return 0;
		}
		
		CarGear gear = carEngine.CarGear;
		CarDifferential differenial = carEngine.CarDifferential;
		
		float stockFlywheel = gear.FlywheelShiftDelay;
		float differentialRatio = differenial.DifferentialRatioStock;
		float differentialChange = Mathf.Abs(differenial.DifferentialRatioIncrease);
		
		float gearBoxValue = differentialRatio + differentialChange + (Tuning.Instance.MaxFlywheelShiftDelay / stockFlywheel);
		
		return (int)(gearBoxValue * 100.0f);
	}
	
	public int GetSuspension(int upgradeLevel)
	{
		if (carEngine == null)
		{
			EB.Debug.LogError("CarStatsDisplayHelper not initialized!");
			return 0;
		}
		
		float stockWeight = carEngine.CarWeight.StockWeightInKg;
		// The weight term shrinks as stock weight grows, so a heavier car gets a lower suspension
		// stat.
		float weightHelper = Tuning.Instance.MinWeightStatValue * Tuning.Instance.SuspensionUIUpgradeMultiplier / stockWeight;
		float eBrakeDecrease = carEngine.CarBrake.EBrakeMultiplierPercentageDecrease;
		
		int result = (int)(Tuning.Instance.SuspensionUIUpgradeMultiplier * eBrakeDecrease + weightHelper);
		return result;
	}
	
	/// <summary>
	/// quarterMileTime matters only for POWER and suspensionUpgradeLevel only for SUSPENSION; an
	/// unknown type logs an error and returns 0.
	/// </summary>
	public int GetPerformanceStat(PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE cat, float quarterMileTime, int suspensionUpgradeLevel)
	{
		switch (cat)
		{
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.GRIP: return GetGrip();
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.POWER: return GetHP(quarterMileTime);
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.WEIGHT: return GetWeight();
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.GEARBOX: return GetGearBox();
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.SUSPENSION: return GetSuspension(suspensionUpgradeLevel);
		default: EB.Debug.LogError("Unknown performance upgrade type"); return 0;
		}
	}
	
	public float GetFillAmount(PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE cat, int val)
	{
		float fillValue = 0.0f;
		switch (cat)
		{
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.GRIP: fillValue = val / Tuning.Instance.MaxGripStatValue; break;
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.POWER: fillValue = val / Tuning.Instance.MaxPowerStatValue; break;
		// Weight is inverted: val at MaxWeightStatValue fills 0 and at MinWeightStatValue fills 1,
		// so a lighter car shows a fuller bar.
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.WEIGHT: fillValue = (Tuning.Instance.MaxWeightStatValue - val) / (Tuning.Instance.MaxWeightStatValue - Tuning.Instance.MinWeightStatValue); break;
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.GEARBOX: fillValue = val / Tuning.Instance.MaxGearBoxStatValue; break;
		case PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.SUSPENSION: fillValue = val / Tuning.Instance.MaxSuspensionStatValue; break;
		default: EB.Debug.LogError("Unknown performance bar type!!!"); break;
		}
		
		// Keeps out-of-range stats, and the 0 left by an unknown type, within a 0–1 fill.
		fillValue = Mathf.Clamp01(fillValue);
		return fillValue;
	}
}
