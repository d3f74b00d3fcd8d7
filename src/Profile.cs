/*
 * Keeps the player's saved progress and the rules for changing it: currency, XP and levels,
 * respect, two regenerating fuel tanks, the active car, race results, visual-upgrade ownership,
 * and rewards held in a cache until granted. Every mutator updates a field and then calls Save,
 * which writes through the save manager only after the first Load, so defaults never overwrite
 * account data before it arrives. Fuel is stored as a value plus a timestamp and topped up lazily
 * whenever it is read. Load also measures the time since the last save and tells registered
 * listeners to reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The player's progress, saved with the account under "profile": soft currency, XP, respect,
// fuel, the active car, races won and the visual upgrades bought for soft currency. Hard
// currency is the wallet's balance.
public class Profile : MonoBehaviour, EB.Sparx.ISaveLoadInterface, IRaceReporingClient
{
    public enum CURRENCY_TYPE
    {
        SOFT,
        HARD,
    }

    public enum DLC_TYPE
    {
        SUPER_NOS,
    }

    public static Profile Instance { get; private set; }

    /// <summary>
    /// Set only by Load. Until then Save does nothing.
    /// </summary>
    bool _loaded;
    int _softCurrency;
    int _xp;
    int _respect;
    /// <summary>
    /// Respect held back during a race. Load adds it to the balance, while granting or caching race
    /// respect clears it.
    /// </summary>
    int _failsafeRespect;
    int _energy;
    int _energyTime;
    bool _energyUpgraded;
    int _onlineFuel;
    int _onlineFuelTime;
    bool _onlineFuelUpgraded;
    /// <summary>
    /// The number of seconds between the last save and this load, computed in Load.
    /// </summary>
    int _awayTime;
    /// <summary>
    /// Per race id, _won holds [count, last win time] and _lost holds a plain count.
    /// </summary>
    Hashtable _won = new Hashtable();
    Hashtable _lost = new Hashtable();
    Hashtable _pinkSlipExpiry = new Hashtable();
    /// <summary>
    /// Reward totals per key, each a table of "sc", "xp" and "rp" amounts waiting for
    /// GrantCachedRewards.
    /// </summary>
    Hashtable _cachedRewards = new Hashtable();
    /// <summary>
    /// Keys of visual upgrades bought with soft currency, as built by ItemKey and RimKey.
    /// </summary>
    List<string> _items = new List<string>();
    List<IProfileListenerInterface> _listeners = new List<IProfileListenerInterface>();
    /// <summary>
    /// The stock recipe cached by the Recipe getter. It is cleared whenever the active car changes
    /// or data is loaded.
    /// </summary>
    CarDB.Recipe _recipe;

    public string ActiveCarId { get; private set; }
    public int ActiveRecipeHash { get; private set; }
    public string CurrentMapId { get; set; }
    public string CurrentRaceId { get; set; }
    public string JustFinishedRaceId { get; private set; }
    public EB.Language Language { get; set; }
    public int LastCompletedTutorialId { get; set; }
    public int NewGoalsCompleted { get; set; }
    public int NumOfLevelUpPopups { get; private set; }
    public bool ShowedControlsUI { get; set; }
    public bool SamsungRewarded { get; set; }
    public bool SonyRewarded { get; set; }
    public int LastPrizeCheckTime { get; private set; }

    void Awake()
    {
        Instance = this;
        ActiveCarId = string.Empty;
    }

    // The hub is created after this component, so the profile joins the save data on its first
    // frame.
    void Start()
    {
        EB.Sparx.Hub.Instance.SaveLoadManager.Register(this);
    }

    public void Save()
    {
        // Before the first load the in-memory values are only defaults, so saving them is skipped.
        if (_loaded)
        {
            EB.Sparx.Hub.Instance.SaveLoadManager.Save(this);
        }
    }

    public void RegisterListener(IProfileListenerInterface listener)
    {
        // Listeners are reset after each load. Load iterates over a copy, so a listener may
        // unregister itself during Reset.
        _listeners.Add(listener);
    }

    public void UnregisterListener(IProfileListenerInterface listener)
    {
        _listeners.Remove(listener);
    }

    // Level and tank sizes are read from Tuning when asked for, so new tuning needs no
    // conversion here.
    public void UpdateTuningData()
    {
    }

    #region currency

    public int SoftCurrency { get { return _softCurrency; } }
    /// <summary>
    /// Not stored in the profile, but read live from the wallet every time.
    /// </summary>
    public int HardCurrency { get { return EB.Sparx.Hub.Instance.WalletManager.Balance; } }

    public int GetCurrency(CURRENCY_TYPE type)
    {
        return type == CURRENCY_TYPE.HARD ? HardCurrency : SoftCurrency;
    }

    public void AddSoftCurrency(int amount)
    {
        _softCurrency += amount;
        Save();
    }

    public IEnumerator DebitSoftCurrency(int amount, string reason, int xp, EB.Action<bool> cb)
    {
        // The debit fails without any change when the balance is short. XP, reporting and saving
        // (through AddXP, even with zero XP) happen only on a paid debit. The callback runs before
        // the coroutine's first yield.
        bool paid = amount <= _softCurrency;
        if (paid)
        {
            _softCurrency -= amount;
            AddXP(xp);
            ReportSpend(xp, amount, false, reason);
        }
        cb(paid);
        yield break;
    }

    public void HardCurrencySpent(int amount, string reason, int xp)
    {
        // The wallet is charged elsewhere. This only credits the purchase's XP and reports it.
        AddXP(xp);
        ReportSpend(xp, amount, true, reason);
    }

    void ReportSpend(int xp, int amount, bool hard, string reason)
    {
        // Only spends that earned XP are reported, and only when a tournament manager exists.
        if (xp > 0 && TournamentManager.Instance != null)
        {
            TournamentManager.Instance.ReportXPFromSpend(xp, amount, hard, reason);
        }
    }

    #endregion

    #region xp and respect

    public int XP { get { return _xp; } }

    public int Level
    {
        get { return LevelForXp(_xp); }
    }

    // The level of an XP total: the last entry of Tuning's level table whose XP has been reached.
    public static int LevelForXp(int xp)
    {
        Tuning.LevelInfo[] levels = Tuning.Instance.Levels;
        int level = 1;
        // Entries must be ordered by rising XP, because the loop stops at the first level not
        // reached. For example, thresholds 0, 100 and 250 with 180 XP give level 2. An empty table
        // gives level 1.
        for (int i = 0; i < levels.Length && xp >= levels[i].XP; i++)
        {
            level = i + 1;
        }
        return level;
    }

    // Each level gained queues a level-up popup: the start-up popups run again and wait at the level up for the garage.
    public void AddXP(int xp)
    {
        int level = Level;
        _xp += xp;
        // A jump of several levels queues one popup per level, so going from level 2 to 4 queues
        // two.
        NumOfLevelUpPopups += Mathf.Max(0, Level - level);
        if (Level > level)
        {
            ShowLevelUps();
        }
        Save();
    }

    void ShowLevelUps()
    {
        // Removing LevelUpUI from the shown set lets the sequence show it again.
        PopupSequenceManager.PopupsShown.Remove("LevelUpUI");
        PopupSequenceManager.Instance.StartSequence();
    }

    // The server reports the XP a purchase earned as its tally before and after.
    public void UpdateXP(int oldXp, int newXp)
    {
        // Only the difference is applied, so the local total keeps its own base.
        AddXP(newXp - oldXp);
    }

    // A level up claimed; the next one queued shows in turn once its popup has closed.
    public IEnumerator TimesLeveledUp()
    {
        // The count never drops below zero. The one-frame wait lets the closing popup finish
        // before the next sequence starts.
        NumOfLevelUpPopups = Mathf.Max(0, NumOfLevelUpPopups - 1);
        Save();
        yield return null;
        if (NumOfLevelUpPopups > 0)
        {
            ShowLevelUps();
        }
    }

    public int RespectPoints { get { return _respect; } }

    public void AddRespectPoints(int respect)
    {
        // Respect never goes below zero, so 10 with -25 added becomes 0.
        _respect = Mathf.Max(0, _respect + respect);
        Save();
    }

    // Held back while a race runs; only applied if the race is never finished (see Load).
    public void AddFailsafeRespect(int respect)
    {
        _failsafeRespect += respect;
        Save();
    }

    Hashtable CachedReward(string key)
    {
        // Creates the key's table on first use, so the caching methods below can always add to it.
        Hashtable reward = _cachedRewards[key] as Hashtable;
        if (reward == null)
        {
            reward = new Hashtable();
            _cachedRewards[key] = reward;
        }
        return reward;
    }

    void Cache(string key, string kind, int value)
    {
        Hashtable reward = CachedReward(key);
        // Amounts add up across calls, so two caches of 50 coins under one key grant 100.
        reward[kind] = EB.Dot.Integer(kind, reward, 0) + value;
        Save();
    }

    public void CacheSoftCurrency(string key, int value) { Cache(key, "sc", value); }
    public void CacheXp(string key, int value) { Cache(key, "xp", value); }
    /// <summary>
    /// Caching race respect replaces the held-back failsafe amount, so the same respect is not
    /// applied twice.
    /// </summary>
    public void CacheRespect(string key, int value) { _failsafeRespect = 0; Cache(key, "rp", value); }

    public void GrantCachedRewards(string key)
    {
        Hashtable reward = _cachedRewards[key] as Hashtable;
        // The key is removed before granting, so a second grant for the same key gives nothing.
        // The failsafe is cleared even for an unknown key.
        _cachedRewards.Remove(key);
        _failsafeRespect = 0;
        if (reward != null)
        {
            _softCurrency += EB.Dot.Integer("sc", reward, 0);
            _respect = Mathf.Max(0, _respect + EB.Dot.Integer("rp", reward, 0));
            // XP goes last, through AddXP, so level-ups are counted and the save happens. Currency
            // and respect are set directly.
            AddXP(EB.Dot.Integer("xp", reward, 0));
        }
        Save();
    }

    public void GrantAllCachedRewards()
    {
        // Iterates over a copy of the keys because each grant removes its key from the table.
        foreach (string key in new ArrayList(_cachedRewards.Keys))
        {
            GrantCachedRewards(key);
        }
    }

    #endregion

    #region fuel

    public int EnergyMax { get { return Tuning.Instance.EnergyMax + (_energyUpgraded ? Tuning.Instance.EnergyUpgrade : 0); } }
    public int OnlineFuelMax { get { return Tuning.Instance.OnlineFuelMax + (_onlineFuelUpgraded ? Tuning.Instance.OnlineFuelUpgrade : 0); } }
    public bool IsEnergyUpgraded { get { return _energyUpgraded; } }
    public bool IsOnlineFuelUpgraded { get { return _onlineFuelUpgraded; } }
    /// <summary>
    /// Reading either tank applies regeneration and moves its stamp, which is why the fields are
    /// passed by ref.
    /// </summary>
    public int Energy { get { return Regenerate(ref _energy, ref _energyTime, EnergyMax, Tuning.Instance.EnergyRegenTime); } }
    public int OnlineFuel { get { return Regenerate(ref _onlineFuel, ref _onlineFuelTime, OnlineFuelMax, Tuning.Instance.OnlineFuelRegenTime); } }
    public bool IsEnergyFull { get { return Energy >= EnergyMax; } }
    public bool IsOnlineFuelFull { get { return OnlineFuel >= OnlineFuelMax; } }
    /// <summary>
    /// The seconds until the next unit are the stamp plus one regen period minus now, or 0 when the
    /// tank is full.
    /// </summary>
    public int TimeToNextEnergy { get { return IsEnergyFull ? 0 : _energyTime + Tuning.Instance.EnergyRegenTime - EB.Time.Now; } }
    public int TimeToNextOnlineFuel { get { return IsOnlineFuelFull ? 0 : _onlineFuelTime + Tuning.Instance.OnlineFuelRegenTime - EB.Time.Now; } }

    // One unit comes back every regenTime seconds until the tank is full; the stamp is the time
    // the next unit started to fill.
    static int Regenerate(ref int value, ref int stamp, int max, int regenTime)
    {
        int now = EB.Time.Now;
        if (value >= max)
        {
            // A full or overfilled tank keeps its value while its stamp follows now, so
            // regeneration counts from the moment it drops below full.
            stamp = now;
            return value;
        }
        // Only whole periods count, and the remainder stays in the stamp. For example, with regen
        // 300 s, stamp 1000 and now 1750, two units come back and the stamp becomes 1600, so 150 s
        // toward the next unit carry over.
        int gained = (now - stamp) / regenTime;
        if (gained > 0)
        {
            value = Mathf.Min(max, value + gained);
            // On reaching full, the stamp snaps to now instead of keeping the leftover time.
            stamp = value >= max ? now : stamp + gained * regenTime;
        }
        return value;
    }

    public bool UseEnergy(int amount, string raceId, bool unusedA, bool unusedB)
    {
        // Checked against the regenerated value, and that read also updates _energy before it is
        // lowered.
        if (Energy < amount)
        {
            return false;
        }
        _energy -= amount;
        Save();
        return true;
    }

    public bool UseOnlineFuel(int amount, string raceId, bool unused)
    {
        if (OnlineFuel < amount)
        {
            return false;
        }
        _onlineFuel -= amount;
        Save();
        return true;
    }

    public void AddOnlineFuel(int amount)
    {
        // Added on top of the regenerated amount with no cap, so the tank can go above its
        // maximum.
        _onlineFuel = OnlineFuel + amount;
        Save();
    }

    public void RefillEnergy()
    {
        // Max keeps an amount already above the cap rather than lowering it.
        _energy = Mathf.Max(Energy, EnergyMax);
        Save();
    }

    public void RefillOnlineFuel()
    {
        _onlineFuel = Mathf.Max(OnlineFuel, OnlineFuelMax);
        Save();
    }

    public void UpgradeEnergyCap()
    {
        _energyUpgraded = true;
        Save();
    }

    public void UpgradeOnlineFuelCap()
    {
        _onlineFuelUpgraded = true;
        Save();
    }

    #endregion

    #region cars

    // The active car's record when the car list holds it, otherwise a stock recipe of the active
    // car (the default car for a new player).
    public CarDB.Recipe Recipe
    {
        get
        {
            // Looks the car up by id and recipe hash. With no car manager or no match, it builds a
            // stock recipe instead.
            CarManager.CarRecord car = CarManager.Instance != null ? CarManager.Instance.GetCar(ActiveCarId, ActiveRecipeHash) : null;
            if (car != null)
            {
                return car.recipe;
            }
            // An unknown hash falls back to the default car. The stock recipe is rebuilt only when
            // the cached one belongs to another car.
            CarDB.CarMetaData md = CarDB.GetCarMetaData(ActiveRecipeHash) ?? CarDB.GetCarMetaData(CarDB.GetDefaultCarRecipeHash());
            if (md != null && (_recipe == null || _recipe.hash != md.hash))
            {
                _recipe = CarDB.GetRecipe(md);
            }
            return _recipe;
        }
    }

    public float QuarterMileTime { get { return Recipe.quartermile; } }

    public void SetActiveRecipe(int recipeHash, string carId)
    {
        ActiveRecipeHash = recipeHash;
        ActiveCarId = carId;
        // Dropping the cache makes the Recipe getter rebuild for the new car before the change is
        // broadcast.
        _recipe = null;
        Save();
        RecipeChanged(Recipe);
    }

    // The top bar and the parts screen follow the active car and its build.
    public static void RecipeChanged(CarDB.Recipe recipe)
    {
        ScreenManager.Instance.BroadcastMessage("OnRecipeChange", recipe, SendMessageOptions.DontRequireReceiver);
    }

    public void SaveActiveRecipe(CarDB.Recipe recipe, EB.Action<bool> cb)
    {
        // Only an owned active car can be saved. Otherwise the callback gets false at once.
        CarManager.CarRecord car = CarManager.Instance.GetCar(ActiveCarId, ActiveRecipeHash);
        if (car == null)
        {
            cb(false);
            return;
        }
        // The car's PI comes from its quarter-mile time, simulated again for its installed parts.
        recipe.quartermile = recipe.SimulateQuarterMile();
        car.recipe = recipe;
        CarManager.Instance.SaveCar(car, success =>
        {
            // The change is broadcast whether or not the save succeeded.
            RecipeChanged(recipe);
            cb(success);
        });
    }

    public CarDB.Recipe GetRecipe(string carId, int recipeHash)
    {
        CarManager.CarRecord car = CarManager.Instance.GetCar(carId, recipeHash);
        return car != null ? car.recipe : null;
    }

    public bool IsRecipeOwned(string carId, int recipeHash)
    {
        return CarManager.Instance.GetCar(carId, recipeHash) != null;
    }

    public bool IsMinOneRecipeOwned(int recipeHash)
    {
        // True when any owned car uses the recipe, whatever its id.
        return CarManager.Instance.OwnedCars.Exists(car => car.recipe.hash == recipeHash);
    }

    public int TimeToDelivery(int deliveryTime)
    {
        // Negative once the delivery time has passed.
        return deliveryTime - EB.Time.Now;
    }

    #endregion

    #region items

    static string ItemKey(string carName, CarDB.VisualUpgradeMetaData item)
    {
        // The key is the car name without its prefix plus the item hash. Rims also add the paint
        // hash, so each rim and paint pairing is owned separately.
        return CarDB.TrimCarNamePrefix(carName) + "_" + item.Hash;
    }

    static string RimKey(string carName, CarDB.VisualUpgradeMetaData rim, CarDB.VisualUpgradeMetaData paint)
    {
        return ItemKey(carName, rim) + "_" + paint.Hash;
    }

    // Bought with hard currency the item sits in the account's inventory, under the same key.
    static bool Owns(string key)
    {
        // Checks the local list first, then the account inventory.
        return Instance._items.Contains(key) || EB.Sparx.Hub.Instance.InventoryManager.GetCount(key) > 0;
    }

    static void Add(string key)
    {
        // A duplicate is ignored and causes no save.
        if (!Instance._items.Contains(key))
        {
            Instance._items.Add(key);
            Instance.Save();
        }
    }

    public static void AddItemToInventory(string carName, CarDB.VisualUpgradeMetaData item) { Add(ItemKey(carName, item)); }
    public static void AddRimToInventory(string carName, CarDB.VisualUpgradeMetaData rim, CarDB.VisualUpgradeMetaData paint) { Add(RimKey(carName, rim, paint)); }
    public static bool ItemOwned(string carName, CarDB.VisualUpgradeMetaData item) { return Owns(ItemKey(carName, item)); }
    public static bool RimOwned(string carName, CarDB.VisualUpgradeMetaData rim, CarDB.VisualUpgradeMetaData paint) { return Owns(RimKey(carName, rim, paint)); }

    public static bool DlcItemOwned(DLC_TYPE type)
    {
        // The enum name in lower case is the inventory key, so SUPER_NOS becomes super_nos.
        return EB.Sparx.Hub.Instance.InventoryManager.GetCount(type.ToString().ToLower()) > 0;
    }

    public static void UseDlcItem(DLC_TYPE type)
    {
        EB.Sparx.Hub.Instance.InventoryManager.UseItem(type.ToString().ToLower(), 1);
    }

    public void SetLastPrizeCheckTimeNow()
    {
        LastPrizeCheckTime = EB.Time.Now;
        Save();
    }

    #endregion

    #region races

    public int TotalWon(string raceId)
    {
        ArrayList won = _won[raceId] as ArrayList;
        return won != null ? Convert.ToInt32(won[0]) : 0;
    }

    public int LastWonTime(string raceId)
    {
        ArrayList won = _won[raceId] as ArrayList;
        return won != null ? Convert.ToInt32(won[1]) : 0;
    }

    public int TotalLost(string raceId)
    {
        return EB.Dot.Integer(raceId, _lost, 0);
    }

    public bool IsRaceWon(string raceId)
    {
        return TotalWon(raceId) > 0;
    }

    public bool IsRacePlayed(string raceId)
    {
        return TotalWon(raceId) + TotalLost(raceId) > 0;
    }

    public void AddRaceWon(string raceId)
    {
        // Each win replaces the entry with the new count and the current time.
        _won[raceId] = new ArrayList { TotalWon(raceId) + 1, EB.Time.Now };
        // Either result records the race as the one just finished.
        JustFinishedRaceId = raceId;
        Save();
    }

    public void AddRaceLost(string raceId)
    {
        _lost[raceId] = TotalLost(raceId) + 1;
        JustFinishedRaceId = raceId;
        Save();
    }

    // A class's story is complete once its last story race is won.
    public MapManager.Class GetLastCompletedStoryClass()
    {
        MapManager.Class completed = MapManager.Class.ZERO;
        // Checks classes ONE to SIX and keeps the highest whose last story race is won, even if a
        // lower class is incomplete.
        for (MapManager.Class raceClass = MapManager.Class.ONE; raceClass <= MapManager.Class.SIX; raceClass++)
        {
            List<string> races = RaceDB.GetRaceIds(raceClass, RaceDB.RACE_MODE.STORY);
            if (races != null && IsRaceWon(races[races.Count - 1]))
            {
                completed = raceClass;
            }
        }
        return completed;
    }

    public MapManager.Class GetHighestUnlockedClass()
    {
        // One past the last completed class, kept between ONE and the tuned maximum.
        return (MapManager.Class)Mathf.Clamp((int)GetLastCompletedStoryClass() + 1, (int)MapManager.Class.ONE, (int)Tuning.Instance.MaxClass);
    }

    public string GetCurrentStoryRace()
    {
        List<string> races = RaceDB.GetRaceIds(GetHighestUnlockedClass(), RaceDB.RACE_MODE.STORY);
        // The first unwon story race of that class, or an empty string when all are won.
        string race = races != null ? races.Find(id => !IsRaceWon(id)) : null;
        return race ?? string.Empty;
    }

    public string GetLastStoryWon()
    {
        List<string> races = RaceDB.GetRaceIds(RaceDB.RACE_MODE.STORY);
        // FindLast gives the last won story race in RaceDB's order.
        string race = races != null ? races.FindLast(IsRaceWon) : null;
        return race ?? string.Empty;
    }

    // Tuning pairs story races with the car each one requires.
    public CarDB.CarMetaData GetStoryCar(string raceId)
    {
        // Both tuning strings are "&"-separated lists matched by position: the race's index in one
        // picks the car name in the other.
        int index = Array.IndexOf(Tuning.Instance.StoryRacesWithCarReq.Split('&'), raceId);
        string[] cars = Tuning.Instance.StoryRacesCarReq.Split('&');
        return index >= 0 && index < cars.Length ? CarDB.GetCarMetaData(CarDB.AddCarNamePrefix(cars[index])) : null;
    }

    public int GetBossPinkSlipExpiryTime(MapManager.Class raceClass)
    {
        // Keyed by the class's integer as a string, the same form the setter writes.
        return EB.Dot.Integer(((int)raceClass).ToString(), _pinkSlipExpiry, 0);
    }

    public void AddBossPinkSlipExpiryTime(MapManager.Class raceClass, int expiryTime)
    {
        _pinkSlipExpiry[((int)raceClass).ToString()] = expiryTime;
        Save();
    }

    public int TotalAwayTimeSinceLastLogout { get { return _awayTime; } }

    #endregion

    #region save load

    public string Key { get { return "profile"; } }
    public bool PostLoadSaveRequired { get { return false; } }

    public IEnumerator Save(EB.Sparx.Id userId, Hashtable data)
    {
        // These short keys must match the ones read in Load.
        data["sc"] = _softCurrency;
        data["xp"] = _xp;
        data["rp"] = _respect;
        data["frp"] = _failsafeRespect;
        data["en"] = _energy;
        data["ent"] = _energyTime;
        data["enu"] = _energyUpgraded;
        data["of"] = _onlineFuel;
        data["oft"] = _onlineFuelTime;
        data["ofu"] = _onlineFuelUpgraded;
        data["car"] = ActiveCarId;
        data["recipe"] = ActiveRecipeHash;
        data["map"] = CurrentMapId;
        data["race"] = CurrentRaceId;
        data["last"] = JustFinishedRaceId;
        data["won"] = _won;
        data["lost"] = _lost;
        data["pink"] = _pinkSlipExpiry;
        data["cache"] = _cachedRewards;
        data["items"] = new ArrayList(_items);
        data["lang"] = (int)Language;
        data["tut"] = LastCompletedTutorialId;
        data["goals"] = NewGoalsCompleted;
        data["levelups"] = NumOfLevelUpPopups;
        data["controls"] = ShowedControlsUI;
        data["samsung"] = SamsungRewarded;
        data["sony"] = SonyRewarded;
        data["prize"] = LastPrizeCheckTime;
        // The save time. The next Load subtracts it from the current time to get the time away.
        data["ts"] = EB.Time.Now;
        yield break;
    }

    // A new player starts with Tuning's soft currency and full tanks in the default car. Respect
    // held back for a race that never finished is applied now.
    public IEnumerator Load(EB.Sparx.Id userId, Hashtable data)
    {
        int now = EB.Time.Now;
        // Missing keys take new-player defaults.
        _softCurrency = EB.Dot.Integer("sc", data, Tuning.Instance.DefaultSoftCurrency);
        _xp = EB.Dot.Integer("xp", data, 0);
        // For example, 40 saved plus -60 held back gives 0.
        _respect = Mathf.Max(0, EB.Dot.Integer("rp", data, 0) + EB.Dot.Integer("frp", data, 0));
        _failsafeRespect = 0;
        // The upgrade flags load before their tanks because EnergyMax and OnlineFuelMax, the
        // defaults for a missing tank value, depend on them.
        _energyUpgraded = EB.Dot.Bool("enu", data, false);
        _energy = EB.Dot.Integer("en", data, EnergyMax);
        _energyTime = EB.Dot.Integer("ent", data, now);
        _onlineFuelUpgraded = EB.Dot.Bool("ofu", data, false);
        _onlineFuel = EB.Dot.Integer("of", data, OnlineFuelMax);
        _onlineFuelTime = EB.Dot.Integer("oft", data, now);
        ActiveCarId = EB.Dot.String("car", data, string.Empty);
        ActiveRecipeHash = EB.Dot.Integer("recipe", data, CarDB.GetDefaultCarRecipeHash());
        CurrentMapId = EB.Dot.String("map", data, string.Empty);
        CurrentRaceId = EB.Dot.String("race", data, null);
        JustFinishedRaceId = EB.Dot.String("last", data, null);
        _won = EB.Dot.Object("won", data, new Hashtable());
        _lost = EB.Dot.Object("lost", data, new Hashtable());
        _pinkSlipExpiry = EB.Dot.Object("pink", data, new Hashtable());
        _cachedRewards = EB.Dot.Object("cache", data, new Hashtable());
        _items = new List<string>();
        foreach (object item in EB.Dot.Array("items", data, new ArrayList()))
        {
            _items.Add(item.ToString());
        }
        // A missing language keeps the current one.
        Language = (EB.Language)EB.Dot.Integer("lang", data, (int)Language);
        LastCompletedTutorialId = EB.Dot.Integer("tut", data, 0);
        NewGoalsCompleted = EB.Dot.Integer("goals", data, 0);
        NumOfLevelUpPopups = EB.Dot.Integer("levelups", data, 0);
        ShowedControlsUI = EB.Dot.Bool("controls", data, false);
        SamsungRewarded = EB.Dot.Bool("samsung", data, false);
        SonyRewarded = EB.Dot.Bool("sony", data, false);
        LastPrizeCheckTime = EB.Dot.Integer("prize", data, 0);
        // A save with no timestamp gives zero away time.
        _awayTime = now - EB.Dot.Integer("ts", data, now);
        _recipe = null;
        _loaded = true;
        // Listeners are reset only after every field has loaded and saving is enabled.
        foreach (IProfileListenerInterface listener in _listeners.ToArray())
        {
            listener.Reset();
        }
        yield break;
    }

    public IEnumerator PostLoad(EB.Sparx.Id userId)
    {
        yield break;
    }

    #endregion
}
