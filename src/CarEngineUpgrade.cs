/*
 * Holds a car's upgrade tables per category, turns comma-separated level strings into calls that
 * change the car's torque, gearing, brakes, tires, weight and nitrous, and swaps in a prestige
 * variant's stats. The nine inspector arrays are indexed by level. TotalUpgrades,
 * GetUpgradeDetails and GetUpgradeIndexList map a category to its array, and UpgradeCar uses them
 * to push one level's values into a CarEngine while recording the chosen level in
 * _upgradeIndexList. Level strings are read and written by position, where position i stands for
 * the enum value i. LoadTuningData overwrites prices from server tuning, and the nested value
 * classes turn those prices into final costs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// To ease synchronisation between dev servers during development, new categories
// and/or upgrade categories can be added but not removed nor reordered
public class CarEngineUpgrade : MonoBehaviour
{
    /// <summary>
    /// Highest level index, not a count. PrestigeCar copies levels 0 through 4 inclusive, which is
    /// five entries per category, and MaxEngineUpgradeIndexString writes 4 into every position.
    /// </summary>
    public static readonly int MAXIMUM_UPGRADE_LEVEL = 4;

    #region Inspectors

    /// <summary>
    /// Each array is one category's table: element n holds the values for level n, and -1 elsewhere
    /// in this class means stock, with no element. The switches below pair each array with one
    /// category, so a new array needs a case in every switch.
    /// </summary>
    public EngineUpgradeValue[] _engineUpgrade;
    public IntakeUpgradeValue[] _intakeUpgrade;
    public ExhaustUpgradeValue[] _exhaustUpgrade;
    public GearboxUpgradeValue[] _gearboxUpgrade;
    public FlywheelUpgradeValue[] _flywheelUpgrade;
    public TireUpgradeValue[] _tireUpgrade;
    public BodyUpgradeValue[] _bodyUpgrade;
    public NosUpgradeValue[] _nosUpgrade;
    public SuspensionUpgradeValue[] _suspensionUpgrade;

    #endregion

    /// <summary>
    /// Maps each category to the level last applied through UpgradeCar, with -1 meaning stock. It
    /// is empty until Awake fills it, and EngineUpgradeIndexString looks up every category, so that
    /// property depends on Awake having run.
    /// </summary>
    private Dictionary<CarDB.ENGINE_UPGRADE_CATEGORY, int> _upgradeIndexList = new Dictionary<CarDB.ENGINE_UPGRADE_CATEGORY, int>();

	void Awake()
	{
		// Awake is called once and only once
		int categoryCount = Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
		// Casting 0..count-1 to the enum assumes its values run from zero without gaps. Every
		// later loop that maps a string position to a category relies on the same assumption.
		for(int i = 0; i < categoryCount; i++)
		{
            _upgradeIndexList.Add((CarDB.ENGINE_UPGRADE_CATEGORY)i, -1);
		}
	}
	
    /// <summary>
    /// Builds the tuning key prefix and refreshes the prices of every category. With no prestige
    /// name it uses this object's name with any "(Clone)" suffix removed and passed through
    /// SafeKey, so a spawned copy reads the same keys as its prefab.
    /// </summary>
    public void LoadTuningData(string prestige = "")
    {
        string category_tuning_base;
        if (prestige == string.Empty)
        {
            category_tuning_base = "pi." + EB.StringUtil.SafeKey(name.Replace("(Clone)", string.Empty));
        }
        else
        {
            category_tuning_base = "pi." + prestige;
        }
        // One category letter per array is appended to the prefix, so a key looks like
        // "pi.<base>_e_0.h" for the engine level 0 hard-currency price.
        EB.Sparx.TuningManager tm = EB.Sparx.Hub.Instance.TuningManager;

        LoadTuning(tm, this._engineUpgrade, category_tuning_base + "_e_");
        LoadTuning(tm, this._intakeUpgrade, category_tuning_base + "_i_");
        LoadTuning(tm, this._exhaustUpgrade, category_tuning_base + "_x_");
        LoadTuning(tm, this._gearboxUpgrade, category_tuning_base + "_g_");
        LoadTuning(tm, this._flywheelUpgrade, category_tuning_base + "_f_");
        LoadTuning(tm, this._tireUpgrade, category_tuning_base + "_t_");
        LoadTuning(tm, this._bodyUpgrade, category_tuning_base + "_b_");
        LoadTuning(tm, this._nosUpgrade, category_tuning_base + "_n_");
        LoadTuning(tm, this._suspensionUpgrade, category_tuning_base + "_s_");
    }

    /// <summary>
    /// Walks the array in order and uses the position as the level number in the key. Each GetFloat
    /// receives the current value as its fallback, so a key absent from tuning keeps the inspector
    /// price. Example: with baseKey "pi.x_t_", level 2 reads "pi.x_t_2.h", ".s", ".sh" and ".ss".
    /// </summary>
    void LoadTuning<T>(EB.Sparx.TuningManager tm, T[] list, string baseKey) where T : UpgradeAttributes
    {
        int index = 0;
        foreach (T u in list)
        {
            u.BaseHardCurrency = tm.GetFloat(baseKey + index + ".h", u.BaseHardCurrency);
            u.BaseSoftCurrency = tm.GetFloat(baseKey + index + ".s", u.BaseSoftCurrency);
            u.BaseSaleHardCurrency = tm.GetFloat(baseKey + index + ".sh", u.BaseSaleHardCurrency);
            u.BaseSaleSoftCurrency = tm.GetFloat(baseKey + index + ".ss", u.BaseSaleSoftCurrency);
            index++;
        }
    }

    #region Get Methods

    /// <summary>
    /// Returns the number of levels defined for the category, or -1 for a value outside the nine
    /// handled cases. UpgradeCar and GetEBrakeMultiplier use it as the exclusive upper bound on a
    /// level index.
    /// </summary>
    public int TotalUpgrades(CarDB.ENGINE_UPGRADE_CATEGORY category)
    {
        switch (category)
        {
            case CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE: return _engineUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.INTAKE: return _intakeUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.EXHAUST: return _exhaustUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.GEARBOX: return _gearboxUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.FLYWHEEL: return _flywheelUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.TIRES: return _tireUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.BODY: return _bodyUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.NITROUS: return _nosUpgrade.Length;
            case CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION: return _suspensionUpgrade.Length;
            default: return -1;
        }
    }

    /// <summary>
    /// Returns the level's entry typed as object, so callers cast it back with "as" to the
    /// category's value class. An index outside the array, including -1, throws
    /// IndexOutOfRangeException, which is why UpgradeCar skips this call for -1.
    /// </summary>
    public object GetUpgradeDetails(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeIndex)
    {
        switch (category)
        {
            case CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE: return _engineUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.INTAKE: return _intakeUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.EXHAUST: return _exhaustUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.GEARBOX: return _gearboxUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.FLYWHEEL: return _flywheelUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.TIRES: return _tireUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.BODY: return _bodyUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.NITROUS: return _nosUpgrade[upgradeIndex];
            case CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION: return _suspensionUpgrade[upgradeIndex];
            default: return null;
        }
    }

    /// <summary>
    /// Returns the category's array itself, not a copy. PrestigeCar writes into the returned array
    /// to replace this component's levels.
    /// </summary>
    public UpgradeAttributes[] GetUpgradeIndexList(CarDB.ENGINE_UPGRADE_CATEGORY category)
    {
        switch (category)
        {
            case CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE: return _engineUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.INTAKE: return _intakeUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.EXHAUST: return _exhaustUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.GEARBOX: return _gearboxUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.FLYWHEEL: return _flywheelUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.TIRES: return _tireUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.BODY: return _bodyUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.NITROUS: return _nosUpgrade;
            case CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION: return _suspensionUpgrade;
            default: return null;
        }
    }

    /// <summary>
    /// Position in the string is the enum value of the category. Example: "-1,3,0" with category
    /// INTAKE at value 1 returns 3. A string with fewer positions than the category's value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static int GetEngineUpgradeIndexFromUpgradeString(CarDB.ENGINE_UPGRADE_CATEGORY category, string upgradeIndexString)
    {
        // Splits upgrade index string into a list
        List<int> engineUpgradeIndexList = GetEngineUpgradeIndexListFromUpgradeString(upgradeIndexString);

        // Gets upgrade index from the engineUpgradeIndexList
        return engineUpgradeIndexList[(int)category];
    }

    /// <summary>
    /// Each token must parse as a 16-bit integer. A blank token throws FormatException, and a value
    /// beyond the Int16 range throws OverflowException. The list has as many entries as there are
    /// tokens, whatever the enum size. Example: "2,-1,4" gives [2, -1, 4].
    /// </summary>
    public static List<int> GetEngineUpgradeIndexListFromUpgradeString(string upgradeIndexString)
    {
        // Splits upgrade index string into a list
        string[] categoryTokens = upgradeIndexString.Split(',');
        List<int> engineUpgradeIndexList = new List<int>();
        for (int i = 0; i < categoryTokens.Length; i++)
        {
            engineUpgradeIndexList.Add(Convert.ToInt16(categoryTokens[i]));
        }

        return engineUpgradeIndexList;
    }

    /// <summary>
    /// Writes one value per enum member in enum order, so the array must hold at least that many
    /// entries. Extra entries are ignored. Each value gets a trailing comma, and TrimEnd drops the
    /// final one. Example: with three members, [2, -1, 4] becomes "2,-1,4".
    /// </summary>
    public static string GetEngineUpgradeStringFromUpgradeList(int[] engineUpgradeIndexList)
    {
        string upgradeIndexString = string.Empty;
        int categoryCount = Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
        for (int i = 0; i < categoryCount; i++)
        {
            upgradeIndexString += engineUpgradeIndexList[i] + ",";
        }

        return upgradeIndexString.TrimEnd(',');
    }

    public float GetEBrakeMultiplier(string upgradeIndexString)
    {
        List<int> engineUpgradeIndexList = GetEngineUpgradeIndexListFromUpgradeString(upgradeIndexString);
        return GetEBrakeMultiplier(engineUpgradeIndexList);
    }

    /// <summary>
    /// Combines the e-brake reductions of the tire and suspension levels. Position 5 is read as the
    /// tire level and position 8 as the suspension level, so these literals must match the enum
    /// values of TIRES and SUSPENSION. A short list, a -1 or an index beyond the table leaves that
    /// effect at zero.
    /// </summary>
    public float GetEBrakeMultiplier(List<int> engineUpgradeIndexList)
    {
        float tireEffect = 0.0f;
        float suspensionEffect = 0.0f;

        if (engineUpgradeIndexList.Count > 5)
        {
            TireUpgradeValue _upgradeSet = new TireUpgradeValue();
            int index = engineUpgradeIndexList[5];
            if (index >= 0 && index < TotalUpgrades(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES))
            {
                _upgradeSet = GetUpgradeDetails(CarDB.ENGINE_UPGRADE_CATEGORY.TIRES, index) as TireUpgradeValue;
                tireEffect = _upgradeSet._driftEBrakeDecPercentage;
            }
        }

        if (engineUpgradeIndexList.Count > 8)
        {
            SuspensionUpgradeValue _upgradeSet = new SuspensionUpgradeValue();
            int index = engineUpgradeIndexList[8];
            if (index >= 0 && index < TotalUpgrades(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION))
            {
                _upgradeSet = GetUpgradeDetails(CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION, index) as SuspensionUpgradeValue;
                suspensionEffect = _upgradeSet._driftEBrakeMultiplierPercentageDecrease;
            }
        }

        // Adds the two effects and subtracts their product, so the result stays at or below 1 when
        // both inputs lie between 0 and 1. Example: tire 0.2 and suspension 0.1 give 0.2 + 0.1 -
        // 0.02 = 0.28.
        float total = tireEffect + suspensionEffect - (suspensionEffect * tireEffect);
        return total;
    }

    #endregion

    #region Upgrade Functions

    /// <summary>
    /// Applies every position of the string to the category with the same enum value. Categories
    /// beyond the string's length are left as they were, not reset.
    /// </summary>
    public void UpgradeCar(string upgradeIndexString, CarEngine carEngine, RevEngineModel soundEngine)
    {
        List<int> engineUpgradeIndexList = GetEngineUpgradeIndexListFromUpgradeString(upgradeIndexString);
        for (int i = 0; i < engineUpgradeIndexList.Count; i++)
        {
            UpgradeCar((CarDB.ENGINE_UPGRADE_CATEGORY)i, engineUpgradeIndexList[i], carEngine, soundEngine);
        }
    }

    /// <summary>
    /// Same as the string overload, for a list that has already been parsed.
    /// </summary>
    public void UpgradeCar(List<int> engineUpgradeIndexList, CarEngine carEngine, RevEngineModel soundEngine)
    {
        for (int i = 0; i < engineUpgradeIndexList.Count; i++)
        {
            UpgradeCar((CarDB.ENGINE_UPGRADE_CATEGORY)i, engineUpgradeIndexList[i], carEngine, soundEngine);
        }
    }

    /// <summary>
    /// Applies one category's level to the car's components. -1 selects a freshly built value
    /// object whose floats are zero and whose sound file name is null, so the components receive
    /// zero changes for that category.
    /// </summary>
    public void UpgradeCar(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeIndex, CarEngine carEngine, RevEngineModel soundEngine)
    {
        // With an empty table, TotalUpgrades is 0 and -1 still passes this check, so a stock reset
        // runs even for categories that have no levels.
        if (upgradeIndex >= TotalUpgrades(category))
        {
            // Engine upgrades vary from car to car, this is just a catch all safety to not allow crashing if a car does not have a specific upgrade
            return;
        }

        // The level is recorded before it is applied, so EngineUpgradeIndexString reports it
        // whenever this point is reached.
        _upgradeIndexList[category] = upgradeIndex;
        switch (category)
        {
            #region Engine

            case CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE:
                EngineUpgradeValue _engineUpgradeSet = new EngineUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _engineUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as EngineUpgradeValue;
                }
                carEngine.CarTorque.UpgradeRedZone(_engineUpgradeSet._redZoneIncrease);
                carEngine.CarTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.ENGINE, _engineUpgradeSet._torqueIncrease);
                // ResetAllUpgrades passes null here, so a reset leaves the current engine sound in
                // place.
                if (null != soundEngine)
                {
                    soundEngine.Initialize(_engineUpgradeSet._engineSoundModFileName, _engineUpgradeSet._engineSoundVolume);
                }
                break;

            #endregion

            #region Intake

            case CarDB.ENGINE_UPGRADE_CATEGORY.INTAKE:
                IntakeUpgradeValue _intakeUpgradeSet = new IntakeUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _intakeUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as IntakeUpgradeValue;
                }
                carEngine.CarTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.INTAKE, _intakeUpgradeSet._torqueIncrease);
                break;

            #endregion

            #region Exhaust

            case CarDB.ENGINE_UPGRADE_CATEGORY.EXHAUST:
                ExhaustUpgradeValue _exhaustUpgradeSet = new ExhaustUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _exhaustUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as ExhaustUpgradeValue;
                }
                carEngine.CarTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.EXHAUST, _exhaustUpgradeSet._torqueIncrease);
                break;

            #endregion

            #region Gearbox

            case CarDB.ENGINE_UPGRADE_CATEGORY.GEARBOX:
                GearboxUpgradeValue _gearboxUpgradeSet = new GearboxUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _gearboxUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as GearboxUpgradeValue;
                }
                // Gearbox levels touch two components: the differential ratio and the torque
                // curve's shift windows.
                carEngine.CarDifferential.UpgradeDifferentialRatio(_gearboxUpgradeSet._differentialRatioIncrease);
                carEngine.CarTorque.UpgradeShiftWindow(_gearboxUpgradeSet._shiftWindowPercentageIncrease, _gearboxUpgradeSet._startShiftWindowPercentageIncrease);
                break;

            #endregion

            #region Flywheel

            case CarDB.ENGINE_UPGRADE_CATEGORY.FLYWHEEL:
                FlywheelUpgradeValue _flywheelUpgradeSet = new FlywheelUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _flywheelUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as FlywheelUpgradeValue;
                }
                carEngine.CarGear.UpgradeFlywheelShiftDelay(_flywheelUpgradeSet._flywheelShiftDelayDecrease);
                break;

            #endregion

            #region Tires

            case CarDB.ENGINE_UPGRADE_CATEGORY.TIRES:
                TireUpgradeValue _tireUpgradeSet = new TireUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _tireUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as TireUpgradeValue;
                }
                // Tire levels reach four places: wheel friction, the nitrous launch boost, and two
                // brake settings. The drift e-brake value is the same field that
                // GetEBrakeMultiplier reads.
                carEngine.CarWheels.UpgradeFrictionCoefficient(_tireUpgradeSet._frictionCoefficientIncrease);
                carEngine.CarNOS.UpgradePerfectLaunchBoostIncPercentage(_tireUpgradeSet._perfectLaunchBoostIncPercentage);
                carEngine.CarBrake.UpgradeDriftEBrakeDecPercentage(_tireUpgradeSet._driftEBrakeDecPercentage);
                carEngine.CarBrake.UpgradeLaunchBrakingForceDecPercentage(_tireUpgradeSet._launchBrakingForceDecPercentage);
                break;

            #endregion

            #region Body

            case CarDB.ENGINE_UPGRADE_CATEGORY.BODY:
                BodyUpgradeValue _bodyUpgradeSet = new BodyUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _bodyUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as BodyUpgradeValue;
                }
                carEngine.CarWeight.UpgradeWeight(_bodyUpgradeSet._weightDecrease);
                break;

            #endregion

            #region NOS

            case CarDB.ENGINE_UPGRADE_CATEGORY.NITROUS:
                NosUpgradeValue _nosUpgradeSet = new NosUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _nosUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as NosUpgradeValue;
                }
                carEngine.CarNOS.UpgradeNOS(_nosUpgradeSet._torqueIncrease, _nosUpgradeSet._durationIncrease);
                break;
            #endregion

            #region Suspension

            case CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION:
                SuspensionUpgradeValue _suspensionUpgradeSet = new SuspensionUpgradeValue();
                if (upgradeIndex != -1)
                {
                    _suspensionUpgradeSet = GetUpgradeDetails(category, upgradeIndex) as SuspensionUpgradeValue;
                }
                // The suspension's e-brake field is the second input that GetEBrakeMultiplier
                // combines with the tire value.
                carEngine.CarBrake.UpgradeEBrakeMultiplier(_suspensionUpgradeSet._driftEBrakeMultiplierPercentageDecrease);
                carEngine.CarBrake.UpgradeDriftGreenWindow(_suspensionUpgradeSet._driftGreenWindowPercentageIncrease);
                carEngine.CarWeight.UpgradeMaxWeightShiftAngle(_suspensionUpgradeSet._pitchAngleDecrease, _suspensionUpgradeSet._rollAngleDecrease);
                break;

            #endregion
        }
    }

    #endregion

    /// <summary>
    /// Sends -1 for every category through UpgradeCar. Each recorded level becomes -1, and each
    /// component receives zero changes. The sound engine is not touched.
    /// </summary>
    public void ResetAllUpgrades(CarEngine carEngine)
    {
        int categoryCount = Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
        for (int i = 0; i < categoryCount; i++)
        {
            UpgradeCar((CarDB.ENGINE_UPGRADE_CATEGORY)i, -1, carEngine, null);
        }
    }

    /// <summary>
    /// Builds a string with -1 at every position, one per enum member. Example: with three members,
    /// "-1,-1,-1".
    /// </summary>
    public static string StockEngineUpgradeIndexString
    {
        get
        {
            string upgradeIndexString = string.Empty;
            int categoryCount = Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
            for (int i = 0; i < categoryCount; i++)
            {
                upgradeIndexString += -1 + ",";
            }

            return upgradeIndexString.TrimEnd(',');
        }
    }

    /// <summary>
    /// Builds a string with MAXIMUM_UPGRADE_LEVEL at every position, such as "4,4,4" for three
    /// members. UpgradeCar skips any position whose table is shorter than five entries.
    /// </summary>
    public static string MaxEngineUpgradeIndexString
    {
        get
        {
            string upgradeIndexString = string.Empty;
            int categoryCount = Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
            for (int i = 0; i < categoryCount; i++)
            {
                upgradeIndexString += MAXIMUM_UPGRADE_LEVEL + ",";
            }

            return upgradeIndexString.TrimEnd(',');
        }
    }

    /// <summary>
    /// Serialises the levels recorded by UpgradeCar in enum order. This is the inverse of
    /// GetEngineUpgradeIndexListFromUpgradeString, so feeding the result back to UpgradeCar
    /// reapplies the same levels.
    /// </summary>
    public string EngineUpgradeIndexString
    {
        get
        {
            string upgradeIndexString = string.Empty;
            int categoryCount = Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
            for (int i = 0; i < categoryCount; i++)
            {
                upgradeIndexString += _upgradeIndexList[(CarDB.ENGINE_UPGRADE_CATEGORY)i] + ",";
            }

            return upgradeIndexString.TrimEnd(',');
        }
    }

    /// <summary>
    /// Finds the highest last index across all tables, never below 0. Example: tables of lengths 5,
    /// 3 and 0 give 4, because the empty table's -1 is ignored.
    /// </summary>
    public int MaxUpgradeIndex
    {
        get
        {
            int maxUpgradeIndex = 0;
            int categoryCount = Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
            for (int i = 0; i < categoryCount; i++)
            {
                int currIndex = TotalUpgrades((CarDB.ENGINE_UPGRADE_CATEGORY)i) - 1;
                if (currIndex > maxUpgradeIndex)
                {
                    maxUpgradeIndex = currIndex;
                }
            }

            return maxUpgradeIndex;
        }
    } 

    /// <summary>
    /// Reapplies the prestige variant stored in the recipe to this object without saving anything.
    /// </summary>
    public void LoadPrestigeUpgrade(CarDB.Recipe recipe)
    {
        PrestigeCar(gameObject, recipe.PrestigeCar, recipe.CarClass);
    }

    /*
     * params:
     * prestigeCarPrefabName - The name of the prestige car which must exist within the parent gameobject
     */
    public void PrestigeUpgradeCar(string prestigeCarPrefabName, CarClass.CAR_CLASS prestigeCarClass, EB.Action<bool> cb)
    {
        // This path writes the choice into the active recipe, applies it, and then saves. The
        // callback runs only once the save reports success or failure, and only if one was
        // supplied.
        if (String.IsNullOrEmpty(prestigeCarPrefabName))
        {
            // If no prestige car found than don't upgrade the car
            return;
        }

        #region Save the prestige car to document atlas

        CarDB.Recipe recipe = Profile.Instance.Recipe;
        recipe.PrestigeCar = prestigeCarPrefabName;
        recipe.CarClass = prestigeCarClass;

        #endregion

        PrestigeCar(gameObject, prestigeCarPrefabName, prestigeCarClass);

        Profile.Instance.SaveActiveRecipe(recipe, EB.SafeAction.Wrap<bool>(this, (bool success) =>
        {
            if(cb != null)
            {
                cb(success);
            }
        } ));
    }

    /*
    * params:
    * prestigeCarPrefabName - The name of the prestige car which must exist within the parent gameobject
    * 
    * this code is copied from PrestigeUpgradeCar (above)
    * has to be separate for now otherwise calling PrestigeUpgradeCar just after
    * loading a car in the Garage screen causes us to go back to the Main Menu, which
    * is obviously undesired
    */
    public void PrestigeUpgradedCar(GameObject carAttributeObj, string prestigeCarPrefabName, CarClass.CAR_CLASS prestigeCarClass)
    {
        // Does the same as PrestigeUpgradeCar but acts on the given object and leaves the recipe
        // and its save untouched.
        if (String.IsNullOrEmpty(prestigeCarPrefabName))
        {
            // If no prestige car found than don't upgrade the car
            return;
        }

        PrestigeCar(carAttributeObj, prestigeCarPrefabName, prestigeCarClass);
    }

    /// <summary>
    /// Rebuilds the car's stats from a prestige prefab. An earlier prestige object of that name
    /// under the same root is removed only if it carries the "Prestige" tag. A bad prefab path logs
    /// an error and returns before anything is created. Unity's Destroy takes effect at the end of
    /// the frame, so the components removed below can still be reached within this call.
    /// </summary>
    private void PrestigeCar(GameObject carAttributeObj, string prestigeCarPrefabName, CarClass.CAR_CLASS prestigeCarClass)
    {
        // Remove the old Prestige object if it exists already
        GameObject previousPrestigeObject = EB.Util.GetObject(carAttributeObj.transform.root.gameObject, prestigeCarPrefabName);
        if (null != previousPrestigeObject && previousPrestigeObject.tag.Equals("Prestige"))
        {
            Destroy(previousPrestigeObject);
        }

        if (string.IsNullOrEmpty(CarDB.GetPrefabPath(prestigeCarPrefabName)))
        {
            EB.Debug.LogError("prestige car prefab path for " + prestigeCarPrefabName + " is bad!");
            return;
        }

        UnityEngine.Object resource = null;
        resource = EB.Assets.Load(CarDB.GetPrefabPath(prestigeCarPrefabName));

        GameObject prestigePrefab = Instantiate(resource) as GameObject;
        // The tag is what lets a later call recognise and remove this object. DontSave keeps it
        // out of saved scenes.
        prestigePrefab.tag = "Prestige";    // for identification purposes
        prestigePrefab.hideFlags = HideFlags.DontSave;

        // Parent the Prestige Prefab to be the same root as that of the Car Attribute Object
        prestigePrefab.transform.parent = carAttributeObj.transform.root;

        // Remove Components from the upgrade prefab that we are not going to be using
        Destroy(prestigePrefab.GetComponent<CarEngine>());
        // The copy only supplies data. Its driving, control and data components and its child
        // named exactly "Collider" are removed so it cannot act as a second car.
        Destroy(prestigePrefab.GetComponent<CarController>());
        Destroy(prestigePrefab.GetComponent<PlayerController>());
        Destroy(prestigePrefab.GetComponent<CarModelAttributes>());
        Destroy(prestigePrefab.GetComponent<CarData>());
        Destroy(EB.Util.GetObjectExactMatch(prestigePrefab, "Collider"));

        // Overwrite CarModel settings
        CarClass.CAR_CLASS upgradeCarClass = prestigePrefab.GetComponent<CarClass>()._class;
        // A class mismatch is only logged. The requested class is written to the car either way.
        if (upgradeCarClass != prestigeCarClass)
        {
            EB.Debug.LogError(
                "The prestige car prefab does not have the matching car class. Class required: " + prestigeCarClass +
                " --- Prestige prefab car class: " + upgradeCarClass);
        }
        carAttributeObj.GetComponent<CarClass>()._class = prestigeCarClass;

        // Get other Details and overwrite
        carAttributeObj.GetComponent<RevEngineModel>().CopyFrom(prestigePrefab.GetComponentInChildren<RevEngineModel>());
        // Each component's CopyFrom pulls the prestige prefab's settings into the car's own
        // component. These sources are not among the destroyed components.
        carAttributeObj.GetComponentInChildren<CarBrake>().CopyFrom(prestigePrefab.GetComponentInChildren<CarBrake>());
        carAttributeObj.GetComponentInChildren<CarDifferential>().CopyFrom(prestigePrefab.GetComponentInChildren<CarDifferential>());
        carAttributeObj.GetComponentInChildren<CarGear>().CopyFrom(prestigePrefab.GetComponentInChildren<CarGear>());
        carAttributeObj.GetComponentInChildren<CarNOS>().CopyFrom(prestigePrefab.GetComponentInChildren<CarNOS>());
        carAttributeObj.GetComponentInChildren<CarSuspension>().CopyFrom(prestigePrefab.GetComponentInChildren<CarSuspension>());
        carAttributeObj.GetComponentInChildren<CarTorque>().CopyFrom(prestigePrefab.GetComponentInChildren<CarTorque>());
        carAttributeObj.GetComponentInChildren<CarWeight>().CopyFrom(prestigePrefab.GetComponentInChildren<CarWeight>());
        carAttributeObj.GetComponentInChildren<CarWheels>().CopyFrom(prestigePrefab.GetComponentInChildren<CarWheels>());

        #region Upgrades

        // copy all the upgrades over
        CarEngineUpgrade upgrade = prestigePrefab.GetComponent<CarEngineUpgrade>();
        // Replaces levels 0 through MAXIMUM_UPGRADE_LEVEL of this component's tables with the
        // prestige prefab's entries. Both arrays of every category need at least five entries or
        // indexing throws. The entries are class instances, so afterwards both components share
        // the same objects.
        foreach (CarDB.ENGINE_UPGRADE_CATEGORY cat in Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)))
        {
            UpgradeAttributes[] src = upgrade.GetUpgradeIndexList(cat);
            UpgradeAttributes[] dst = this.GetUpgradeIndexList(cat);

            for (int i = 0; i <= MAXIMUM_UPGRADE_LEVEL; ++i)
            {
                dst[i] = src[i];
            }
        }

        CarEngine carEngine = carAttributeObj.GetComponent<CarEngine>();
        // Reapplies upgrades from the active recipe so the copied tables take effect on the
        // engine.
        carEngine.SetupEngineUpgrades(Profile.Instance.Recipe, false);

        #endregion
    }

    #region Upgrade Value Classes

    /// <summary>
    /// Price and delivery data shared by every upgrade level. The four prices are private
    /// serialized fields exposed to tuning through the Base properties.
    /// </summary>
    [Serializable]
    public class UpgradeAttributes
    {
        public string _description;
        [SerializeField]
        private float _hardCurrency;
        [SerializeField]
        private float _softCurrency;
        [SerializeField]
        private float _saleHardCurrency;
        [SerializeField]
        private float _saleSoftCurrency;
        /// <summary>
        /// Internal fields are not serialized by Unity, so these two always start at their defaults
        /// on load.
        /// </summary>
        internal int StartDeliveryTime;
        internal bool _HasBeenDelivered;
        public int _deliveryTime = 300;

        /// <summary>
        /// The base cost is the sale price when GetSaleHardCurrency gives a non-zero value, else
        /// the class multiplier times the hard price. The level discount, plus any premium
        /// discount, is capped at 0.99 and applied to the base. The result is the smaller of that
        /// figure and the unmultiplied price less the elite discount, and never below 1. Example:
        /// multiplier 2, price 50, level value 0.9, premium 0.05: base 100, discount 0.15, 85
        /// versus 50, cost 50.
        /// </summary>
        public int GetHardCurrency(CarClass.CAR_CLASS carClass, int upgradeIndex, float eliteCarModifier = 0f)
        {
            int baseCost = GetSaleHardCurrency(carClass);
            baseCost = baseCost != 0 ? baseCost : Mathf.RoundToInt(Tuning.Instance.PUHardCurCarClassMultiplier[(int)carClass] * _hardCurrency);
            float discount = 1f - Tuning.Instance.PUHardCurDiscPerUpgradeLevel(upgradeIndex);
            float eliteDiscount = eliteCarModifier;
            if (PremiumAccountManager.Instance.IsMember())
            {
                discount += Tuning.Instance.PremiumAccountDiscount;
            }
            discount = Mathf.Min(discount, 0.99f);
            eliteDiscount = Mathf.Min(eliteDiscount, 0.99f);
            int cost = Mathf.RoundToInt(Mathf.Min(baseCost * (1f - discount), _hardCurrency * (1f - eliteDiscount)));
            cost = Mathf.Max(1, cost);
            return cost;
        }

        /// <summary>
        /// Follows the same steps as GetHardCurrency using the soft-currency price, multiplier,
        /// level discount and sale price.
        /// </summary>
        public int GetSoftCurrency(CarClass.CAR_CLASS carClass, int upgradeIndex, float eliteCarModifier = 0f)
        {
            int baseCost = GetSaleSoftCurrency(carClass);
            baseCost = baseCost != 0 ? baseCost : Mathf.RoundToInt(Tuning.Instance.PUSoftCurCarClassMultiplier[(int)carClass] * _softCurrency);
            float discount = 1f - Tuning.Instance.PUSoftCurDiscPerUpgradeLevel(upgradeIndex);
            float eliteDiscount = eliteCarModifier;
            if (PremiumAccountManager.Instance.IsMember())
            {
                discount += Tuning.Instance.PremiumAccountDiscount;
            }
            discount = Mathf.Min(discount, 0.99f);
            eliteDiscount = Mathf.Min(eliteDiscount, 0.99f);
            int cost = Mathf.RoundToInt(Mathf.Min(baseCost * (1f - discount), _softCurrency * (1f - eliteDiscount)));
            cost = Mathf.Max(1, cost);
            return cost;
        }

        /// <summary>
        /// Returns the regular price for the class: multiplier times base price, rounded, with no
        /// sale or discount applied.
        /// </summary>
        public int GetOrigHardCurrency(CarClass.CAR_CLASS carClass)
        {
            return Mathf.RoundToInt(Tuning.Instance.PUHardCurCarClassMultiplier[(int)carClass] * _hardCurrency);
        }

        public int GetOrigSoftCurrency(CarClass.CAR_CLASS carClass)
        {
            return Mathf.RoundToInt(Tuning.Instance.PUSoftCurCarClassMultiplier[(int)carClass] * _softCurrency);
        }

        /// <summary>
        /// Matches the two conditions GetSaleSoftCurrency tests: a per-item sale price, or a class
        /// discount other than 1.
        /// </summary>
        public bool OnSoftCurrencySale(CarClass.CAR_CLASS carClass)
        {
            return _saleSoftCurrency != 0f || Tuning.Instance.PUSoftCurDiscPerCarClass((int)carClass) != 1f;
        }

        public bool OnHardCurrencySale(CarClass.CAR_CLASS carClass)
        {
            return _saleHardCurrency != 0f || Tuning.Instance.PUHardCurDiscPerCarClass((int)carClass) != 1f;
        }

        /// <summary>
        /// A return of 0 means no sale, so the caller falls back to the regular price. A per-item
        /// sale price wins over the class discount. Example: original 100 and class discount 0.8
        /// give 80. A sale price that rounds to 0 also counts as no sale.
        /// </summary>
        private int GetSaleHardCurrency(CarClass.CAR_CLASS carClass)
        {
            if (_saleHardCurrency != 0f)
            {
                return Mathf.RoundToInt(Tuning.Instance.PUHardCurCarClassMultiplier[(int)carClass] * _saleHardCurrency);
            }
            if (Tuning.Instance.PUHardCurDiscPerCarClass((int)carClass) != 1f)
            {
                return Mathf.RoundToInt(GetOrigHardCurrency(carClass) * Tuning.Instance.PUHardCurDiscPerCarClass((int)carClass));
            }
            return 0;
        }

        /// <summary>
        /// Follows the same order and zero convention as GetSaleHardCurrency, using the
        /// soft-currency values.
        /// </summary>
        private int GetSaleSoftCurrency(CarClass.CAR_CLASS carClass)
        {
            if (_saleSoftCurrency != 0f)
            {
                return Mathf.RoundToInt(Tuning.Instance.PUSoftCurCarClassMultiplier[(int)carClass] * _saleSoftCurrency);
            }
            if (Tuning.Instance.PUSoftCurDiscPerCarClass((int)carClass) != 1f)
            {
                return Mathf.RoundToInt(GetOrigSoftCurrency(carClass) * Tuning.Instance.PUSoftCurDiscPerCarClass((int)carClass));
            }
            return 0;
        }

        /// <summary>
        /// These setters are how LoadTuning overwrites inspector prices with server values.
        /// </summary>
        public float BaseHardCurrency
        {
            get { return _hardCurrency; }
            set { _hardCurrency = value; }
        }

        public float BaseSoftCurrency
        {
            get { return _softCurrency; }
            set { _softCurrency = value; }
        }

        public float BaseSaleHardCurrency
        {
            get { return _saleHardCurrency; }
            set { _saleHardCurrency = value; }
        }

        public float BaseSaleSoftCurrency
        {
            get { return _saleSoftCurrency; }
            set { _saleSoftCurrency = value; }
        }
    }

    [Serializable]
    public class EngineUpgradeValue : UpgradeAttributes
    {
        /// <summary>
        /// Each value class names its category as a constant, matching the array and switch case it
        /// is used with.
        /// </summary>
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.ENGINE;
        public float _torqueIncrease;
        public float _redZoneIncrease;
        public string _engineSoundModFileName;
        public float _engineSoundVolume;
    }

    [Serializable]
    public class IntakeUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.INTAKE;
        public float _torqueIncrease;
    }

    [Serializable]
    public class ExhaustUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.EXHAUST;
        public float _torqueIncrease;
    }

    [Serializable]
    public class GearboxUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.GEARBOX;
        public float _differentialRatioIncrease;
        public float _shiftWindowPercentageIncrease;
        public float _startShiftWindowPercentageIncrease;
    }

    [Serializable]
    public class FlywheelUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.FLYWHEEL;
        public float _flywheelShiftDelayDecrease;
    }

    [Serializable]
    public class TireUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.TIRES;
        public float _frictionCoefficientIncrease;
        public float _driftEBrakeDecPercentage;
        public float _launchBrakingForceDecPercentage;
        public float _perfectLaunchBoostIncPercentage;
    }

    [Serializable]
    public class BodyUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.BODY;
        public float _weightDecrease;
    }

    [Serializable]
    public class NosUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.NITROUS;
        public float _torqueIncrease;
        public float _durationIncrease;
    }

    [Serializable]
    public class SuspensionUpgradeValue : UpgradeAttributes
    {
        public const CarDB.ENGINE_UPGRADE_CATEGORY _category = CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION;
        public float _driftGreenWindowPercentageIncrease;
        public float _driftEBrakeMultiplierPercentageDecrease;
        public float _pitchAngleDecrease;
        public float _rollAngleDecrease;
        /// <summary>
        /// The only value field with a non-zero default. UpgradeCar does not read it.
        /// </summary>
        public float _animationWeighting = 1f;
    }

    #endregion
}
