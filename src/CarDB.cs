/*
 * Holds the static car catalogue. Initialize reads the cardb text asset, loads each listed car
 * prefab and turns its components into a CarMetaData, kept both in a list and in a hash index; it
 * also fills a hash-keyed visual upgrade table from the same JSON. Recipe describes one car build
 * as fixed-length arrays indexed by the upgrade enums, and round-trips through a short-keyed
 * Hashtable, which Clone also uses. Static helpers build stock or quarter-mile-targeted recipes
 * and map car names to prefab paths. The lookups find nothing until Initialize has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarDB
{
    /// <summary>
    /// AddCarNamePrefix and TrimCarNamePrefix add or strip this prefix and leave names that already
    /// have it, or lack it, unchanged.
    /// </summary>
    public const string CAR_NAME_PREFIX = "car_attribute_";

    /// <summary>
    /// The integer value of each member indexes Recipe's engine arrays and is the position in a
    /// comma-separated engine upgrade string, so the order of the members matters.
    /// </summary>
    public enum ENGINE_UPGRADE_CATEGORY
    {
        ENGINE,
        INTAKE,
        EXHAUST,
        GEARBOX,
        FLYWHEEL,
        TIRES,
        BODY,
        NITROUS,
        SUSPENSION,
    }

    /// <summary>
    /// Each member's value indexes Recipe's visual upgrade array and the '&amp;'-joined visual
    /// upgrade string, and equals the integer category stored in VisualUpgradeMetaData, so
    /// reordering the members would shift saved data.
    /// </summary>
    public enum VISUAL_UPGRADE_CATEGORY
    {
        BODY,
        DECAL_BODY,
        DECAL_HOOD,
        VINYL,
        UNDERGLOW,
        SPOILER,
        SPOILER_MATERIAL,
        RIM,
        RIM_MATERIAL,
        RIM_REAR,
        RIM_MATERIAL_REAR,
        WINDOW_TINT,
        NEXUS_DECAL,
    }

    public enum PART_CATEGORY
    {
        BODY,
        SPOILER,
        RIM_FRONT,
        RIM_BLUR_FRONT,
        TIRE_FRONT,
        TIRE_REAR,
        RIM_REAR,
        RIM_BLUR_REAR,
        BRAKE_FRONT,
        BRAKE_REAR,
        LENS_FLARE_COLLIDER,
        SHADOW,
        LICENSE_PLATE,
        UNDERGLOW,
    }

    public enum ENVIRONMENT_TYPE
    {
        GARAGE,
        CITY,
        WAREHOUSE,
        AIRPORT,
    }

    public enum BODY_PART_SIDE
    {
        FL,
        FR,
        RL,
        RR,
    }

    public enum VISUAL_UPGRADE_DEVICE_TYPE
    {
        ALL,
        SAMSUNG,
        ANDROID,
        APPLE,
    }

    /// <summary>
    /// One car's catalogue entry, filled by AddCar from the prefab's components and possibly
    /// repriced later by LoadTuningData.
    /// </summary>
    [EB.Serializable]
    public class CarMetaData
    {
        public string name = string.Empty;
        /// <summary>
        /// EB.Hash.StringHash of name; it is the key of _carsByHash and _defaultVisualUpgrades.
        /// </summary>
        public int hash;
        /// <summary>
        /// A CarClass.CAR_CLASS stored as int; GetCarDataForClass compares it against the cast
        /// enum.
        /// </summary>
        public int carClass;
        public string _friendlyName;
        public string logoSpriteName;
        [EB.Serializable(Tag = "sc")]
        public int softCost;
        [EB.Serializable(Tag = "scs")]
        public int softCostSale;
        [EB.Serializable(Tag = "hc")]
        public int hardCost;
        [EB.Serializable(Tag = "hcs")]
        public int hardCostSale;
        public bool isHero;
        public bool isLegendary;
        public bool isHidden;
        public bool isUsed;
        public bool isFurious;
        public bool isPrestige;
        public bool isDefault;
        public bool isUnlockedByDefault;
        public bool ShowHeroFlag;
        public string unlockName;
        public string unlockPrereq;
        public int sortPriority;
        public List<string> prestigeUpgradeList = new List<string>();
        public List<VISUAL_UPGRADE_CATEGORY> nonCustomizableVUpgradeList = new List<VISUAL_UPGRADE_CATEGORY>();
        public List<int> nonCustomizableVUpgradeHashList = new List<int>();

        public string friendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }

        // The padding tile of an empty class has no car, so no token price.
        CarTokenManager.TokenInfo TokenInfo
        {
            // Falls back to TokenInfo.Empty when there is no manager instance or name is null, so
            // the four price properties below need no null checks of their own.
            get { return CarTokenManager.Instance != null && name != null ? CarTokenManager.Instance.GetCarTokenInfo(name) : CarTokenManager.TokenInfo.Empty; }
        }

        public int carTokenBuyPrice { get { return TokenInfo.buyPrice; } }
        public int carTokenOnSalePrice { get { return TokenInfo.onSalePrice; } }
        public int carTokenSaleExpiryTime { get { return TokenInfo.saleExpiryTime; } }
        public int carTokenSellValue { get { return TokenInfo.sellValue; } }

        public bool HasNoCost()
        {
            // Zero or negative prices count as free; the sale prices are not consulted.
            return softCost <= 0 && hardCost <= 0;
        }

        // Without a currency price the car can still be had with tokens from the server; with
        // neither it only comes out of the gacha.
        public bool IsGachaOnly()
        {
            return HasNoCost() && carTokenBuyPrice <= 0 && carTokenOnSalePrice <= 0;
        }
    }

    /// <summary>
    /// One row of cardb's "vumt" array; Initialize keys it by Hash.
    /// </summary>
    [EB.Serializable]
    public class VisualUpgradeMetaData
    {
        [EB.Serializable(Tag = "n")]
        public string visualUpgradeName;
        [EB.Serializable(Tag = "c")]
        public int visualUpgradeCategory;
        [EB.Serializable(Tag = "pp")]
        public string visualUpgradePrefabPath;
        [EB.Serializable(Tag = "ui")]
        public string visualUpgradeUIName;
        [EB.Serializable(Tag = "ic")]
        public string visualUpgradeUIIconName;
        [EB.Serializable(Tag = "icl")]
        public string visualUpgradeUIIconNameLarge;
        [EB.Serializable(Tag = "o")]
        public int visualUpgradeUIScreenOrder;
        [EB.Serializable(Tag = "sc")]
        public float visualUpgradeSoftCurrency;
        [EB.Serializable(Tag = "scs")]
        public float visualUpgradeSoftCurrencySale;
        [EB.Serializable(Tag = "hc")]
        public float visualUpgradeHardCurrency;
        [EB.Serializable(Tag = "hcs")]
        public float visualUpgradeHardCurrencySale;
        [EB.Serializable(Tag = "sb")]
        public float visualUpgradeSoftCurrencyStyleBonus;
        [EB.Serializable(Tag = "dm")]
        public int visualUpgradeDefaultMaterialHash;
        [EB.Serializable(Tag = "dt")]
        public int visualUpgradeDeviceType;
        [EB.Serializable(Tag = "h")]
        public bool visualUpgradeHidden;
        [EB.Serializable(Tag = "oem")]
        public bool visualUpgradeOEM;
        [EB.Serializable(Tag = "cu")]
        public bool visualUpgradeCustomizable;

        public string hashName { get { return visualUpgradeName; } }
        // Data gives the hash outright for items the game's code names only by hash (the holiday decals).
        [EB.Serializable(Tag = "hash")]
        public int visualUpgradeHash;
        /// <summary>
        /// A non-zero explicit hash wins, otherwise the name's hash is used, so two rows that
        /// resolve to the same hash collide in _visualUpgrades and the later one replaces the
        /// earlier.
        /// </summary>
        public int Hash { get { return visualUpgradeHash != 0 ? visualUpgradeHash : EB.Hash.StringHash(visualUpgradeName); } }
        /// <summary>
        /// Unchecked cast: an out-of-range integer gives an unnamed enum value, which matches no
        /// category in GetVisualUpgradeMetaDataList.
        /// </summary>
        public VISUAL_UPGRADE_CATEGORY VisualUpgradeCategory { get { return (VISUAL_UPGRADE_CATEGORY)visualUpgradeCategory; } }
    }

    // One car's build: its class, engine upgrade levels (-1 = stock), the delivery time of each
    // part on its way (0 = none) and one visual upgrade hash per category (-1 = none).
    public class Recipe
    {
        /// <summary>
        /// Sized from the enum when the recipe is created, with -1 in every category for stock;
        /// savingUpgrades adds one, so the first delivered part turns -1 into 0.
        /// </summary>
        public int[] _engineUpgradeList = Filled(Enum.GetValues(typeof(ENGINE_UPGRADE_CATEGORY)).Length, -1);
        /// <summary>
        /// Zero-filled; a positive entry is a delivery time that savingUpgrades compares against
        /// EB.Time.Now.
        /// </summary>
        public int[] _upgradeTimesList = new int[Enum.GetValues(typeof(ENGINE_UPGRADE_CATEGORY)).Length];
        /// <summary>
        /// Holds VisualUpgradeMetaData.Hash values, not list indexes, one slot per category.
        /// </summary>
        int[] _visualUpgradeList = Filled(Enum.GetValues(typeof(VISUAL_UPGRADE_CATEGORY)).Length, -1);
        bool _elite;

        public string Name { get; private set; }
        public int hash { get; private set; }
        public CarClass.CAR_CLASS CarClass { get; set; }
        public string PrestigeCar { get; set; }
        public float quartermile { get; set; }
        public float EliteTransmissionApplied { get; set; }

        public Recipe(string name, CarClass.CAR_CLASS carClass)
        {
            Name = name;
            // The hash comes from the name alone, so every recipe of the same car shares it;
            // CarManager pairs it with carId to pick one record.
            hash = EB.Hash.StringHash(name);
            CarClass = carClass;
            PrestigeCar = string.Empty;
        }

        public Recipe(string json) : this(EB.JSON.Parse(json) as Hashtable)
        {
        }

        /// <summary>
        /// Missing keys fall back to an empty name and class 0. Missing arrays keep the defaults
        /// from the field initializers, which have already run when this body starts.
        /// </summary>
        public Recipe(Hashtable data) : this(EB.Dot.String("n", data, string.Empty), (CarClass.CAR_CLASS)EB.Dot.Integer("c", data, 0))
        {
            PrestigeCar = EB.Dot.String("p", data, string.Empty);
            // The parser may have produced any numeric type for "qm"; Convert.ToSingle turns it
            // into a float, and an absent key gives 0.
            quartermile = Convert.ToSingle(data["qm"] ?? 0f);
            _elite = EB.Dot.Bool("e", data, false);
            Read(EB.Dot.Array("eu", data, null), _engineUpgradeList);
            Read(EB.Dot.Array("ut", data, null), _upgradeTimesList);
            Read(EB.Dot.Array("vu", data, null), _visualUpgradeList);
        }

        static int[] Filled(int length, int value)
        {
            int[] list = new int[length];
            for (int i = 0; i < length; i++)
            {
                list[i] = value;
            }
            return list;
        }

        /// <summary>
        /// Copies only as many entries as the shorter of the two, so a longer saved array is cut
        /// off and a shorter one leaves the trailing defaults. For example, five saved engine
        /// levels fill categories 0 to 4 and leave the other four at -1.
        /// </summary>
        static void Read(ArrayList values, int[] list)
        {
            for (int i = 0; values != null && i < values.Count && i < list.Length; i++)
            {
                list[i] = Convert.ToInt32(values[i]);
            }
        }

        /// <summary>
        /// An empty name gives an empty path, as GetPrefabPath does for null or empty names.
        /// </summary>
        public string PrefabPath { get { return GetPrefabPath(Name); } }
        public string PrestigeCarPrefabPath { get { return GetPrefabPath(PrestigeCar); } }

        public Hashtable ToHashtable()
        {
            Hashtable data = new Hashtable();
            data["n"] = Name;
            data["c"] = (int)CarClass;
            data["p"] = PrestigeCar;
            data["qm"] = quartermile;
            data["e"] = _elite;
            // new ArrayList copies the ints, so the table shares no array with this recipe.
            data["eu"] = new ArrayList(_engineUpgradeList);
            data["ut"] = new ArrayList(_upgradeTimesList);
            data["vu"] = new ArrayList(_visualUpgradeList);
            return data;
        }

        public string ToJson()
        {
            return EB.JSON.Stringify(ToHashtable());
        }

        public Recipe Clone()
        {
            // Round-trips through ToHashtable, so the copy gets independent arrays; CarManager
            // changes such copies to simulate an upgrade before the server confirms it.
            return new Recipe(ToHashtable());
        }

        // The quarter-mile time the simulation gives this build (EngineUpgradeDB); the PI follows from it.
        public float SimulateQuarterMile()
        {
            float eBrake;
            // Encodes the engine level array as an upgrade string for the simulation; the eBrake
            // output is discarded.
            return EngineUpgradeDB.SimulateQuarterMileForEngineUpgradeString(this, CarEngineUpgrade.GetEngineUpgradeStringFromUpgradeList(_engineUpgradeList), 0.01f, out eBrake);
        }

        public int GetUpgrade(ENGINE_UPGRADE_CATEGORY category)
        {
            // No range check: every named enum member casts to a valid index, because the array
            // was sized from the same enum.
            return _engineUpgradeList[(int)category];
        }

        public void SetUpgrade(ENGINE_UPGRADE_CATEGORY category, int upgradeIndex)
        {
            _engineUpgradeList[(int)category] = upgradeIndex;
        }

        public void ResetAllEngineUpgrades()
        {
            // Also clears the delivery timers, so a part on its way is dropped along with the
            // levels.
            for (int i = 0; i < _engineUpgradeList.Length; i++)
            {
                _engineUpgradeList[i] = -1;
                _upgradeTimesList[i] = 0;
            }
        }

        // Levels below stock and visual upgrades the table doesn't know are dropped.
        public void SanitizeRecipe()
        {
            for (int i = 0; i < _engineUpgradeList.Length; i++)
            {
                // Raises any level below -1 to -1 and leaves higher levels as they are.
                _engineUpgradeList[i] = Mathf.Max(-1, _engineUpgradeList[i]);
            }
            for (int i = 0; i < _visualUpgradeList.Length; i++)
            {
                // Relies on Initialize having filled the visual upgrade table first; with an empty
                // table every set slot would be cleared.
                if (_visualUpgradeList[i] != -1 && GetVisualUpgradeMetaData(_visualUpgradeList[i]) == null)
                {
                    _visualUpgradeList[i] = -1;
                }
            }
        }

        public int GetVisualUpgradeHash(VISUAL_UPGRADE_CATEGORY category)
        {
            return _visualUpgradeList[(int)category];
        }

        public void SetVisualUpgrade(VisualUpgradeMetaData visualUpgrade)
        {
            // Indexes by the row's raw integer category, so a category outside the enum's range
            // throws IndexOutOfRangeException.
            _visualUpgradeList[visualUpgrade.visualUpgradeCategory] = visualUpgrade.Hash;
        }

        public void RemoveVisualUpgrade(VISUAL_UPGRADE_CATEGORY category)
        {
            _visualUpgradeList[(int)category] = -1;
        }

        public string GetVisualUpgradeString()
        {
            // Writes one value per category in enum order, -1 where a slot is empty;
            // GetVisualUpgradeHashFromString reads this format back.
            return string.Join("&", Array.ConvertAll(_visualUpgradeList, h => h.ToString()));
        }

        // Parts whose delivery time has come are installed: the level goes up by one and the
        // timer is cleared. The active car's recipe is then saved through the profile, and the
        // delivered-part panel announces its parts.
        public void savingUpgrades(EB.Action<bool> cb)
        {
            List<int> delivered = new List<int>();
            for (int i = 0; i < _upgradeTimesList.Length; i++)
            {
                // Zero means no delivery is pending; a time at or before now means the part has
                // arrived.
                if (_upgradeTimesList[i] > 0 && _upgradeTimesList[i] <= EB.Time.Now)
                {
                    _engineUpgradeList[i]++;
                    _upgradeTimesList[i] = 0;
                    delivered.Add(i);
                }
            }
            // Only the profile's active recipe, compared by reference, is saved and announced. Any
            // other recipe has its levels raised in memory only, and its callback reports success.
            if (delivered.Count > 0 && Profile.Instance != null && Profile.Instance.Recipe == this)
            {
                Profile.Instance.SaveActiveRecipe(this, cb);
                GameObject panel = ScreenManager.Instance.FindScreen("ItemDeliveredPanelUI", true);
                foreach (int i in delivered)
                {
                    if (panel != null)
                    {
                        // Passes the new level plus one, so a first delivery from stock (now level
                        // 0) is announced as 1.
                        panel.GetComponent<ItemDeliveredPanelUI>().ShowDelivered((ENGINE_UPGRADE_CATEGORY)i, _engineUpgradeList[i] + 1);
                    }
                }
            }
            else
            {
                // Reached when nothing arrived or when this is not the active recipe; the
                // delivered levels stay raised locally either way.
                cb(true);
            }
        }

        public bool IsEliteCar()
        {
            return _elite;
        }

        public bool IsCurrentlyElite()
        {
            return _elite;
        }

        public int RequiredEliteLicenses
        {
            // Clamps the class index to the table's last entry, so classes past the end of the
            // tuning list use that last requirement; with 4 entries, class 6 reads index 3.
            get { return Tuning.Instance.EliteRequiredLicensesPerClass[Mathf.Min((int)CarClass, Tuning.Instance.EliteRequiredLicensesPerClass.Length - 1)]; }
        }

        public int CurrentEliteLicense
        {
            // The player's count of the elite licence item in the Sparx inventory.
            get { return EB.Sparx.Hub.Instance.InventoryManager.GetCount(InventoryListener.EliteCarLicenseName); }
        }

        public bool EliteLicenseComplete()
        {
            return CurrentEliteLicense >= RequiredEliteLicenses;
        }

        public string GetEliteStatusString()
        {
            return IsEliteCar() ? "elite" : "none";
        }
    }

    /// <summary>
    /// Catalogue in load order; GetCars returns this list itself, so callers share it.
    /// </summary>
    static List<CarMetaData> _cars = new List<CarMetaData>();
    /// <summary>
    /// The same entries keyed by name hash; a later car with the same hash replaces the entry here
    /// but stays in _cars as well.
    /// </summary>
    static Dictionary<int, CarMetaData> _carsByHash = new Dictionary<int, CarMetaData>();
    /// <summary>
    /// Default visual upgrade string per car hash, or empty when the prefab has no
    /// CarModelAttributes. Initialize does not clear this table; AddCar overwrites each car's entry
    /// by key.
    /// </summary>
    static Dictionary<int, string> _defaultVisualUpgrades = new Dictionary<int, string>();
    static Dictionary<int, VisualUpgradeMetaData> _visualUpgrades = new Dictionary<int, VisualUpgradeMetaData>();

    // The car list names each car's prefab; the prefab's CarData and CarClass describe the car.
    // The same file lists the visual upgrades ("vumt").
    public static void Initialize()
    {
        _cars.Clear();
        _carsByHash.Clear();
        _visualUpgrades.Clear();
        string text;
        LoadTextAsset("Bundles/cars/cardb", out text);
        object json = EB.JSON.Parse(text);
        // Each entry names a car; a missing prefab or a missing CarData or CarClass component
        // throws here and stops the load.
        foreach (object name in EB.Dot.Array("cars", json, new ArrayList()))
        {
            GameObject prefab = EB.Assets.Load<GameObject>(GetPrefabPath(name.ToString()));
            AddCar(prefab.name, prefab.GetComponent<CarData>(), prefab.GetComponent<CarClass>()._class, prefab.GetComponent<CarModelAttributes>());
        }
        List<VisualUpgradeMetaData> visualUpgrades = null;
        // Cars are registered first; if deserialization reports failure, the visual upgrade table
        // stays empty.
        if (EB.Serialization.Deserialize(EB.Dot.Array("vumt", json, null), ref visualUpgrades))
        {
            foreach (VisualUpgradeMetaData visualUpgrade in visualUpgrades)
            {
                // Keyed by Hash, so a later row with the same hash replaces an earlier one.
                _visualUpgrades[visualUpgrade.Hash] = visualUpgrade;
            }
        }
    }

    static void AddCar(string name, CarData data, CarClass.CAR_CLASS carClass, CarModelAttributes attributes)
    {
        CarMetaData md = new CarMetaData();
        md.name = name;
        md.hash = EB.Hash.StringHash(name);
        md.carClass = (int)carClass;
        md.friendlyName = data.FriendlyName;
        md.logoSpriteName = data.logoSpriteName;
        md.softCost = data.SoftCost;
        md.softCostSale = data.SoftCostSale;
        md.hardCost = data.HardCost;
        md.hardCostSale = data.HardCostSale;
        md.isHero = data.IsHero;
        md.isLegendary = data.IsLegendary;
        md.isHidden = data.IsHidden;
        // The tier maps onto two flags that exclude each other; any other tier leaves both false.
        md.isUsed = data.ClassTier == CarData.Tier.Used;
        md.isFurious = data.ClassTier == CarData.Tier.Furious;
        md.isPrestige = data.IsPrestige;
        md.isDefault = data.IsDefault;
        md.isUnlockedByDefault = data.IsUnlockedByDefault;
        md.ShowHeroFlag = data.ShowHeroFlag;
        md.unlockName = data.UnlockName;
        md.unlockPrereq = data.UnlockPrereq;
        md.sortPriority = data.SortPriority;
        md.prestigeUpgradeList.AddRange(data.PrestigeUpgradeCarNames);
        if (data.NonCustomizableVUpgrades != null)
        {
            md.nonCustomizableVUpgradeList.AddRange(data.NonCustomizableVUpgrades);
        }
        // Accepts '&' or ',' as separators and ignores empty pieces, so '12&,-5' gives 12 and -5;
        // a non-numeric piece makes int.Parse throw.
        foreach (string hashText in data.NonCustomizableVUpgradeHashes.Split(new char[] { '&', ',' }, StringSplitOptions.RemoveEmptyEntries))
        {
            md.nonCustomizableVUpgradeHashList.Add(int.Parse(hashText));
        }
        _cars.Add(md);
        _carsByHash[md.hash] = md;
        // GetRecipe reads this table by car hash and needs an entry for every car it is asked
        // about.
        _defaultVisualUpgrades[md.hash] = attributes != null ? attributes._defaultVisualUpgrade : string.Empty;
    }

    // Server tuning may reprice a car under "car.<name>".
    public static void LoadTuningData()
    {
        EB.Sparx.TuningManager tuningManager = EB.Sparx.Hub.Instance.TuningManager;
        foreach (CarMetaData md in _cars)
        {
            // Runs over the already loaded catalogue, so it only affects cars that Initialize
            // added; each car's metadata goes to the tuning manager under its SafeKey form.
            tuningManager.Apply(md, "car." + EB.StringUtil.SafeKey(md.name));
        }
    }

    // The out value is the asset's text.
    public static TextAsset LoadTextAsset(string path, out string text)
    {
        TextAsset asset = EB.Assets.Load<TextAsset>(path);
        // A missing asset gives empty text for the caller to parse and a null return value.
        text = asset != null ? asset.text : string.Empty;
        return asset;
    }

    public static List<CarMetaData> GetCars()
    {
        return _cars;
    }

    public static List<string> GetStartingCars()
    {
        // Names come back in catalogue order.
        return _cars.FindAll(md => md.isUnlockedByDefault).ConvertAll(md => md.name);
    }

    public static int GetDefaultCarRecipeHash()
    {
        // The first car flagged as default; 0 when there is none.
        CarMetaData md = _cars.Find(car => car.isDefault);
        return md != null ? md.hash : 0;
    }

    public static CarMetaData GetCarMetaData(string carName)
    {
        return GetCarMetaData(EB.Hash.StringHash(carName));
    }

    public static CarMetaData GetCarMetaData(int hash)
    {
        CarMetaData md;
        // Null for an unknown hash, and through the string overload for an unknown name.
        return _carsByHash.TryGetValue(hash, out md) ? md : null;
    }

    public static List<CarMetaData> GetCarDataForClass(CarClass.CAR_CLASS carClass)
    {
        return _cars.FindAll(md => md.carClass == (int)carClass);
    }

    public static string GetPrefabPath(string carName)
    {
        // Null or empty names give an empty path rather than the bare folder.
        return string.IsNullOrEmpty(carName) ? string.Empty : "Bundles/cars/" + carName;
    }

    // A stock recipe: no engine upgrades, the car's default visual upgrades and the stock time of
    // the upgrade table (simulated, see EngineUpgradeDB).
    public static Recipe GetRecipe(CarMetaData md)
    {
        // Throws if md is null, for example when the string overload is given an unknown name.
        Recipe recipe = new Recipe(md.name, (CarClass.CAR_CLASS)md.carClass);
        // The engine table's row for the stock configuration supplies the starting time; with no
        // row the time is 0.
        EngineUpgradeDB.EngineUpgradeMetaData stock = EngineUpgradeDB.GetEngineUpgradeMetaData(md.name, CarEngineUpgrade.StockEngineUpgradeIndexString);
        recipe.quartermile = stock != null ? stock.quarterMile : 0f;
        foreach (VISUAL_UPGRADE_CATEGORY category in Enum.GetValues(typeof(VISUAL_UPGRADE_CATEGORY)))
        {
            // Only hashes found in the visual upgrade table are applied; SetVisualUpgrade files
            // each one under the row's own category, which need not be the loop's. A car missing
            // from _defaultVisualUpgrades makes the indexer throw KeyNotFoundException.
            VisualUpgradeMetaData visualUpgrade = GetVisualUpgradeMetaData(GetVisualUpgradeHashFromString(_defaultVisualUpgrades[md.hash], category));
            if (visualUpgrade != null)
            {
                recipe.SetVisualUpgrade(visualUpgrade);
            }
        }
        return recipe;
    }

    public static Recipe GetRecipe(string carName)
    {
        return GetRecipe(GetCarMetaData(carName));
    }

    // The car built with the engine upgrades whose simulated quarter mile comes closest to the
    // time asked for (see EngineUpgradeDB).
    public static Recipe GetRecipeForQuarterMile(string carName, float quarterMile, float quarterMileMin, float quarterMileMax, int minPI)
    {
        Recipe recipe = GetRecipe(carName);
        EngineUpgradeDB.EngineUpgradeMetaData md = EngineUpgradeDB.GetEngineUpgradeMetadataForQuarterMile(carName, quarterMile, quarterMileMin, quarterMileMax, minPI);
        if (md != null)
        {
            // Levels are comma-separated in ENGINE_UPGRADE_CATEGORY order, so '2,0,-1' sets ENGINE
            // 2, INTAKE 0 and EXHAUST to stock. More entries than categories throw; without a
            // matching row the stock recipe is returned.
            string[] levels = md.engineUpgradeString.Split(',');
            for (int i = 0; i < levels.Length; i++)
            {
                recipe.SetUpgrade((ENGINE_UPGRADE_CATEGORY)i, int.Parse(levels[i]));
            }
            recipe.quartermile = md.quarterMile;
        }
        return recipe;
    }

    public static string AddCarNamePrefix(string carName)
    {
        // Idempotent: a name that already has the prefix comes back unchanged.
        return carName.StartsWith(CAR_NAME_PREFIX) ? carName : CAR_NAME_PREFIX + carName;
    }

    public static string TrimCarNamePrefix(string carName)
    {
        // Strips only a leading prefix.
        return carName.StartsWith(CAR_NAME_PREFIX) ? carName.Substring(CAR_NAME_PREFIX.Length) : carName;
    }

    // The string holds one hash per category in enum order, joined by '&'; -1 when absent.
    public static int GetVisualUpgradeHashFromString(string visualUpgrades, VISUAL_UPGRADE_CATEGORY category)
    {
        string[] hashes = visualUpgrades.Split('&');
        int hash;
        // For example, '5&-1&7' with DECAL_HOOD (index 2) gives 7; a short string or unparsable
        // text gives -1.
        return (int)category < hashes.Length && int.TryParse(hashes[(int)category], out hash) ? hash : -1;
    }

    public static VisualUpgradeMetaData GetVisualUpgradeMetaData(int hash)
    {
        VisualUpgradeMetaData md;
        return _visualUpgrades.TryGetValue(hash, out md) ? md : null;
    }

    public static List<VisualUpgradeMetaData> GetVisualUpgradeMetaDataList(VISUAL_UPGRADE_CATEGORY category)
    {
        List<VisualUpgradeMetaData> list = new List<VisualUpgradeMetaData>();
        // Scans every row; the result follows the dictionary's enumeration order, which is not
        // guaranteed.
        foreach (VisualUpgradeMetaData md in _visualUpgrades.Values)
        {
            if (md.VisualUpgradeCategory == category)
            {
                list.Add(md);
            }
        }
        return list;
    }
}
