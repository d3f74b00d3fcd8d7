/*
 * Indexes precomputed engine-upgrade results per car and picks an upgrade set for a target
 * quarter-mile time or minimum PI. It can also measure a race time by stepping a spawned car's
 * engine at a fixed timestep. Initialize clears both static dictionaries and refills them through
 * LoadMetaData, so lookups return null until it has run. Quarter-mile selection searches the car's
 * list within a time window that widens until a match is found, and it may then fall back to a PI
 * search that applies each entry's upgrades to the car's recipe.
 */
using UnityEngine;
using System.Collections.Generic;


public class EngineUpgradeDB
{
    #region CONST

    /// <summary>
    /// Key of the array that LoadMetaData deserializes entries from in the parsed JSON.
    /// </summary>
    public const string ENGINE_UPGRADE_METADATA_TAG = "epmt";

    #endregion

    #region METADATA_STRUCTS

    [EB.Serializable]
    public class EngineUpgradeMetaData
    {
        [EB.Serializable(Tag = "cpn")]
        public string carPrefabName;

        [EB.Serializable(Tag = "eus")]
        public string engineUpgradeString;

        [EB.Serializable(Tag = "qm")]
        public float quarterMile;

        /// <summary>
        /// Hash of the plain concatenation of prefab name and upgrade string;
        /// GetEngineUpgradeMetaData(string, string) hashes the same concatenation, so the two agree
        /// for identical inputs.
        /// </summary>
        public int Hash { get { return EB.Hash.StringHash(carPrefabName + engineUpgradeString); } }
        public override int GetHashCode()
        {
            return Hash;
        }

        /// <summary>
        /// Joins the dictionary's values in enum order from index 0 with commas, then trims the
        /// trailing comma; three categories mapped to 1, 0 and 2 give "1,0,2". Every category must
        /// be a key, or the indexer throws, and the enum values must run from 0 without gaps.
        /// </summary>
        public void SetEngineUpgradeString(Dictionary<CarDB.ENGINE_UPGRADE_CATEGORY, float> engineUpgradeList)
        {
            engineUpgradeString = string.Empty;
            int length = System.Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)).Length;
            for (int i = 0; i < length; i++)
            {
                engineUpgradeString += engineUpgradeList[(CarDB.ENGINE_UPGRADE_CATEGORY)i] + ",";
            }
            engineUpgradeString = engineUpgradeString.TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Equality compares only Hash values, so two entries with the same name and upgrade string
        /// are equal whatever their quarterMile.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.GetHashCode() == obj.GetHashCode();
        }
    }

    
    #endregion

    #region MEMBERS

    // Key Hash = CarPrefabName + EngineUpgradeString
    static Dictionary<int, EngineUpgradeMetaData> _engineUpgradeMetaDataDicByHash;
    /// <summary>
    /// Per car prefab name, entries kept in load order; GetEngineUpgradeForPI walks them in that
    /// order.
    /// </summary>
    static Dictionary<string, List<EngineUpgradeMetaData>> _engineUpgradeMetaDataDicByCarPrefabName;

    #endregion

    #region INITIALIZATION

    static EngineUpgradeDB()
    {
        _engineUpgradeMetaDataDicByHash = new Dictionary<int, EngineUpgradeMetaData>();
        _engineUpgradeMetaDataDicByCarPrefabName = new Dictionary<string, List<EngineUpgradeMetaData>>();
    }

    /// <summary>
    /// Only the hash dictionary goes through EB.Memory.Unlock and Lock; it is unlocked before
    /// clearing and locked again after loading.
    /// </summary>
    public static void Initialize()
    {
        EB.Memory.Unlock(_engineUpgradeMetaDataDicByHash);
        _engineUpgradeMetaDataDicByHash.Clear();
        _engineUpgradeMetaDataDicByCarPrefabName.Clear();

        LoadMetaData();
        EB.Memory.Lock(_engineUpgradeMetaDataDicByHash, true);
    }
        
    //*************** IMPLEMENTATIONS (2 of them: Pre-Calculated from a Text file OR Simulated) ********************
    
    /// <summary>
    /// Precalculated engine upgrade values gathered from sims that we ran in a test car. Prestige cars will use the underlying gold car's ProtoTest sims to simulate the preset upgrade.
    /// NOTE: Right now, I use a .txt file instead of having the metadata be part of the prefab or having the metadata on CarData because the prefab reference times when I was testing it came back as (0.0f).
    /// In addition, this system is more mod friendly since an .txt file is more accessible than changing the prefabs, which requires committing to source control.
    /// Also, we can still change this MetaData portion to an actual prefab as currently described above that we just need to re-export and bundle up.
    /// </summary>
    public static void LoadMetaData()
    {
        // Get MetaData file as text
        string version = string.Empty;
        TextAsset file = CarDB.LoadTextAsset("Bundles/cars/engineupgradedb", out version);
        object obj = EB.JSON.Parse(version);

        {
            List<EngineUpgradeMetaData> metaDataList = null;
            // If deserialization of the epmt array fails, nothing is added to either dictionary.
            if(EB.Serialization.Deserialize(EB.Dot.Array(ENGINE_UPGRADE_METADATA_TAG, obj, null), 
                                            ref metaDataList))
            {
                foreach(EngineUpgradeMetaData metaData in metaDataList)
                {
                    // A later entry with the same hash overwrites the earlier one here, while both
                    // are still appended to the per-name list below.
                    _engineUpgradeMetaDataDicByHash[metaData.Hash] = metaData;
                    if(GetEngineUpgradeMetaDataList(metaData.carPrefabName) == null)
                    {
                        _engineUpgradeMetaDataDicByCarPrefabName[metaData.carPrefabName] = new List<EngineUpgradeMetaData>();
                    }
                    _engineUpgradeMetaDataDicByCarPrefabName[metaData.carPrefabName].Add(metaData);
                }
            }
        }
    }

    public static EngineUpgradeMetaData GetEngineUpgradeMetaData(string carPrefabName, string engineUpgradeString)
    {
        return GetEngineUpgradeMetaData(EB.Hash.StringHash(carPrefabName + engineUpgradeString));
    }

    public static EngineUpgradeMetaData GetEngineUpgradeMetaData(int hash)
    {
        EngineUpgradeMetaData metaData = null;
        if(_engineUpgradeMetaDataDicByHash.TryGetValue(hash, out metaData))
        {
            return metaData;
        }
        return null;
    }

    public static List<EngineUpgradeMetaData> GetEngineUpgradeMetaDataList(string carPrefabName)
    {
        List<EngineUpgradeMetaData> metaDataList = null;
        if (_engineUpgradeMetaDataDicByCarPrefabName.TryGetValue(carPrefabName, out metaDataList))
        {
            return metaDataList;
        }
        return null;
    }
    

    // Retrieved from a text file that was Simulated in a seperate project (EngineUpgradeSimulation)
    public static EngineUpgradeMetaData GetEngineUpgradeMetadataForQuarterMile(string carPrefabName, float quarterMileTime, float quarterMileTimeMin, float quarterMileTimeMax, int minPI = -1)
    {
        EngineUpgradeMetaData engineUpgradeMetaData = null;
        // Each failed pass widens the window by 0.1 on both sides, so 12.0–12.5 becomes 11.9–12.6,
        // then 11.8–12.7. The loop gives up once the lower bound drops below -20, which from a
        // minimum of 12.0 takes about 321 passes; a car with no list fails every pass until then.
        while (true)
        {
            engineUpgradeMetaData = GetEngineUpgradeForQuarterMile(carPrefabName, quarterMileTime, quarterMileTimeMin, quarterMileTimeMax);
            if (engineUpgradeMetaData != null)
            {
                break;
            }

            quarterMileTimeMin -= 0.1f;
            quarterMileTimeMax += 0.1f;
            if (quarterMileTimeMin < -20f)
            {
                EB.Debug.LogError("Error finding the engine upgrade for the given quarter mile. Please make sure quarterMile is calculated for " + carPrefabName);
                break;
            }
        }

        // When minPI is given, the chosen entry's upgrades are applied to the recipe from
        // CarDB.GetRecipe and its PI is computed; only a PI below minPI replaces the result with
        // the PI search.
        if (minPI > -1 && engineUpgradeMetaData != null)
        {
            CarDB.Recipe carRecipe = CarDB.GetRecipe(carPrefabName);
            List<int> engineUpgrades = CarEngineUpgrade.GetEngineUpgradeIndexListFromUpgradeString(engineUpgradeMetaData.engineUpgradeString);
            for (int j = 0; j < engineUpgrades.Count; ++j)
            {
                carRecipe.SetUpgrade((CarDB.ENGINE_UPGRADE_CATEGORY)j, engineUpgrades[j]);
            }

            int curPI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(carRecipe);
            if(curPI < minPI)
            {
                engineUpgradeMetaData = GetEngineUpgradeForPI(carPrefabName, minPI);
            }
        }
        return engineUpgradeMetaData;
    }

    /// <summary>
    /// Among entries whose quarterMile lies in the inclusive window, keeps the one closest to
    /// quarterMileTime, and the earlier entry wins ties because the comparison is strict. For
    /// target 12.3 and window 12.0–12.5, entries at 12.1 and 12.45 give 12.45, which is 0.15 away
    /// against 0.2.
    /// </summary>
    private static EngineUpgradeMetaData GetEngineUpgradeForQuarterMile(string carPrefabName, float quarterMileTime, float quarterMileTimeMin, float quarterMileTimeMax)
    {
        List<EngineUpgradeMetaData> engineUpgradeMetaDataList = GetEngineUpgradeMetaDataList(carPrefabName);
        if (engineUpgradeMetaDataList == null)
        {
            return null;
        }

        EngineUpgradeMetaData engineUpgradeToUse = null;
        foreach (EngineUpgradeMetaData engineUpgradeMetaData in engineUpgradeMetaDataList)
        {
            if (engineUpgradeMetaData.quarterMile >= quarterMileTimeMin && engineUpgradeMetaData.quarterMile <= quarterMileTimeMax)
            {
                if (engineUpgradeToUse == null
                    || Mathf.Abs(engineUpgradeMetaData.quarterMile - quarterMileTime) < Mathf.Abs(engineUpgradeToUse.quarterMile - quarterMileTime))
                {
                    engineUpgradeToUse = engineUpgradeMetaData;
                }
            }
        }

        return engineUpgradeToUse;
    }

    /// <summary>
    /// Walks entries in list order, applying each one's upgrades to the recipe and computing PI,
    /// and returns the first whose PI reaches minPI. If none does, it returns the entry with the
    /// highest PI seen, which stays null if no PI exceeds zero.
    /// </summary>
    private static EngineUpgradeMetaData GetEngineUpgradeForPI(string carPrefabName, int minPI)
    {
        List<EngineUpgradeMetaData> engineUpgradeMetaDataList = GetEngineUpgradeMetaDataList(carPrefabName);
        if (engineUpgradeMetaDataList == null)
        {
            return null;
        }

        int curPI = 0;
        int bestPi = 0;
        EngineUpgradeMetaData engineUpgradeToUse = null;
        EngineUpgradeMetaData bestEngineUpgradeToUse = null;
        CarDB.Recipe carRecipe = CarDB.GetRecipe(carPrefabName);
        foreach (EngineUpgradeMetaData engineUpgradeMetaData in engineUpgradeMetaDataList)
        {
            if (curPI < minPI)
            {
                List<int> engineUpgrades = CarEngineUpgrade.GetEngineUpgradeIndexListFromUpgradeString(engineUpgradeMetaData.engineUpgradeString);
                for (int j = 0; j < engineUpgrades.Count; ++j)
                {
                    carRecipe.SetUpgrade((CarDB.ENGINE_UPGRADE_CATEGORY)j, engineUpgrades[j]);
                }

                curPI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(carRecipe);
                if(curPI > bestPi)
                {
                    bestPi = curPI;
                    bestEngineUpgradeToUse = engineUpgradeMetaData;
                }

                if (curPI >= minPI)
                {
                    engineUpgradeToUse = engineUpgradeMetaData;
                    break;
                }
            }
        }

        if(engineUpgradeToUse == null)
        {
            engineUpgradeToUse = bestEngineUpgradeToUse;
        }
        return engineUpgradeToUse;
    }

    #endregion

    #region SIMULATION
    
    //*************************************************** SIMULATION ***************************************************

    public static float SimulateQuarterMileForEngineUpgradeString(CarDB.Recipe carRecipe, string engineUpgradeIndexString, float timeIncrement, out float eBrakeMultiplier)
    {
        // Prestige recipes use the prestige prefab path, falling back to the base path with an
        // error log when that path is empty.
        string carPrefabPath            = string.IsNullOrEmpty(carRecipe.PrestigeCar) ? carRecipe.PrefabPath : carRecipe.PrestigeCarPrefabPath;
        if (!string.IsNullOrEmpty(carRecipe.PrestigeCar) && string.IsNullOrEmpty(carRecipe.PrestigeCarPrefabPath))
        {
            EB.Debug.LogError("prestige car prefab path for " + carRecipe.PrestigeCar + " is bad!");
            carPrefabPath = carRecipe.PrefabPath;
        }

        float quarterMile               = -100.0f;

        UnityEngine.Object prefabAsset  = EB.Assets.Load(carPrefabPath);
        GameObject carGo                = Object.Instantiate(prefabAsset) as GameObject;
        CarEngine carEngine             = carGo.GetComponent<CarEngine>();
        CarEngineUpgrade carEngineUpg   = carGo.GetComponent<CarEngineUpgrade>();

        // Elite transmission is applied only when a RaceWarsManager instance exists and the recipe
        // is currently elite, while an elite car that is not currently elite gets 1. Both branches
        // record the value on the recipe, and a currently elite recipe without a RaceWarsManager
        // gets neither.
        if(RaceWarsManager.Instance != null && carRecipe.IsCurrentlyElite())
        {
            float oldValue = Tuning.Instance.EliteCarTransmissionUpgradePct[(int)carRecipe.CarClass];
            carEngine.CarGear.UpgradeTransmissionEfficiency(oldValue);
            carRecipe.EliteTransmissionApplied = oldValue;
        }
        else if(carRecipe.IsEliteCar() && !carRecipe.IsCurrentlyElite())
        {
            carEngine.CarGear.UpgradeTransmissionEfficiency(1f); // turns off the changes
            carRecipe.EliteTransmissionApplied = 1f;
        }

        eBrakeMultiplier                = carEngineUpg.GetEBrakeMultiplier(engineUpgradeIndexString);

        CarData carData                 = carGo.GetComponent<CarData>();
        GameObject fauxModelGo          = null;
        // Prestige prefabs get a sample model parented under the car and named Model, the name
        // CarModelAttributes.GetAttributeParent looks up.
        if (carData.IsPrestige)
        {
            fauxModelGo                 = Object.Instantiate(Resources.Load("Misc/SimulationSampleModel"), Vector3.zero, Quaternion.identity) as GameObject;
            fauxModelGo.transform.parent= carGo.transform;
            fauxModelGo.name            = "Model";
        }

        carEngine.Initialize();
        carEngine.ToggleEngineOn(true);
        AiDragDriver driver             = carGo.AddComponent(typeof(AiDragDriver)) as AiDragDriver;
        driver.Initialize();
        driver.UseNOS                   = false;

        // Since this is a modified Unity project, do the initialization steps (since the legacy scene doesn't exist) that we need.
        carGo.GetComponentInChildren<CarTorque>().Initialize();
        // Upgrades are applied after engine, driver and torque initialization and before the timed
        // run; the eBrake multiplier above is read from the same upgrade string beforehand.
        carEngineUpg.UpgradeCar(engineUpgradeIndexString, carEngine, null);

        // Passes useNOS true, so GetRaceTime triggers NOS itself on first reaching second gear.
        quarterMile                     = GetQuarterMileTime(carGo, carEngine, driver, timeIncrement, true);

        EB.Debug.Log(carPrefabPath + " Quarter Mile Time: " + quarterMile + " ---- Upgrade String: " + engineUpgradeIndexString);

        // Unity defers Object.Destroy to the end of the frame.
        Object.Destroy(carGo);
        return quarterMile;
    }
        
    /// <summary>
    /// 402.336 m is one quarter mile; 804.672 m below is one half mile.
    /// </summary>
    public static float GetQuarterMileTime(GameObject prefabParentObject, CarEngine carEngine, AiDragDriver aiDragDriver, float timeIncrement, bool useNOS)
    {
        return GetRaceTime(prefabParentObject, carEngine, aiDragDriver, timeIncrement, useNOS, 402.336f);
    }

    public static float GetHalfMileTime(GameObject prefabParentObject, CarEngine carEngine, AiDragDriver aiDragDriver, float timeIncrement, bool useNOS)
    {
        return GetRaceTime(prefabParentObject, carEngine, aiDragDriver, timeIncrement, useNOS, 804.672f);
    }

    /// <summary>
    /// Gets the race time.
    /// </summary>
    /// <returns>The race elapsed time.</returns>
    public static float GetRaceTime(GameObject prefabParentObject, CarEngine carEngine, AiDragDriver aiDragDriver, float timeIncrement, bool useNOS, float distance)
    {
        bool nosApplied = false;
        prefabParentObject.transform.position = Vector3.zero;                   // Hack to make sure car is facing forward!

        carEngine.CarNOS.SetAsAi();
        carEngine.DebugResetCarPosition();
        carEngine.StartRace(2f, carEngine.PerfectShiftRPM);          // We start before the countdown ends since we take into account wheel spin     

        float elapsedTime               = 0.0f;

        // The result is the step count times timeIncrement, so it comes in whole steps: with 0.02
        // and 600 steps the car reports 12.0.
        while (carEngine.GetForwardMagnitude(prefabParentObject.transform.position) <= distance)
        {
            aiDragDriver.ShiftIfNeeded();
            carEngine.UpdateEngine(timeIncrement);
            carEngine.CarNOS.UpdateNOS(timeIncrement);

            // NOS is set up and applied at most once, on the first step where the engine reports
            // gear 2 after being updated.
            if(useNOS && !nosApplied && carEngine.Gear == 2)
            {
                carEngine.CarNOS.Initialize(true);
                carEngine.CarNOS.SetAsAi();
                nosApplied      = true;
                carEngine.ApplyNOS();
            }

            elapsedTime                 += timeIncrement;
        }

        prefabParentObject.transform.position = Vector3.zero;                   // Teardown after the current time is done!
        return elapsedTime;
    }

    #endregion
}
