/*
 * Tracks the online win streak per race class and uses it for several things: the bonus
 * multiplier, the AI opponent's difficulty and target quarter-mile time, and the simulated results
 * of races run while the player was away. The streak array, race state and expiry time are written
 * through the save manager whenever they change, and read back on load. FindCar is a coroutine
 * that polls the server for an opponent's car, and ReadRacer turns the reply into a car record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

// Online races: a win streak per race class (capped per class), a timer after which the streak
// runs out, the streak bonus, the online opponent's car (asked of the server) and what the
// player's cars won online while the player was away. The streak state is kept with the account (its saves).
public class OnlineRaceManager : MonoBehaviour, ISaveLoadInterface
{
    public enum RACE_STATE
    {
        INVALID,
        WON,
        LOST
    }

    /// <summary>
    /// Lets callers write State.INVALID as a short alias for the enum value.
    /// </summary>
    public static class State
    {
        public const RACE_STATE INVALID = RACE_STATE.INVALID;
    }

    public class AwayRaceResult
    {
        public CarManager.CarRecord CarRecord;
        public int Wins;
        public int Losses;
        public int RewardedCurrency;
        public int RewardedRespect;
    }

    /// <summary>
    /// Holds one slot per race class up to SPECIAL, indexed by the class's integer value.
    /// </summary>
    int[] _streaks = new int[(int)MapManager.Class.SPECIAL + 1];
    RACE_STATE _raceState = RACE_STATE.INVALID;
    bool _whileAwayShown;

    public static OnlineRaceManager Instance { get; private set; }

    public int OnlineExpiryTime { get; private set; }

    public RACE_STATE RaceState
    {
        get { return _raceState; }
        set
        {
            _raceState = value;
            Save();
        }
    }

    public float Multiplier
    {
        // The bonus grows with the sum of all class streaks, not just the current class.
        get { return GetMultiplierForStreak(GetOnlineRaceTotalStreak()); }
    }

    public bool IsMultiplierMax
    {
        get { return Multiplier >= Tuning.Instance.OnlineRaceMultiplierMax; }
    }

    void Awake()
    {
        Instance = this;
        Hub.Instance.SaveLoadManager.Register(this);
    }

    void Save()
    {
        Hub.Instance.SaveLoadManager.Save(this);
    }

    public string Key { get { return "onlinerace"; } }
    public bool PostLoadSaveRequired { get { return false; } }

    public IEnumerator Save(Id userId, Hashtable data)
    {
        // Streaks are stored as a list in class order. Load reads them back by position and zeroes
        // any class missing from older data.
        data["streaks"] = new ArrayList(_streaks);
        data["state"] = (int)_raceState;
        data["expiry"] = OnlineExpiryTime;
        yield break;
    }

    public IEnumerator Load(Id userId, Hashtable data)
    {
        ArrayList streaks = EB.Dot.Array("streaks", data, new ArrayList());
        for (int i = 0; i < _streaks.Length; i++)
        {
            _streaks[i] = i < streaks.Count ? Convert.ToInt32(streaks[i]) : 0;
        }
        // A save without a state reads as 0, which is INVALID.
        _raceState = (RACE_STATE)EB.Dot.Integer("state", data, 0);
        OnlineExpiryTime = EB.Dot.Integer("expiry", data, 0);
        yield break;
    }

    public IEnumerator PostLoad(Id userId)
    {
        yield break;
    }

    public int GetOnlineRaceTotalStreak()
    {
        int total = 0;
        foreach (int streak in _streaks)
        {
            total += streak;
        }
        return total;
    }

    public float GetMultiplierForStreak(int streak)
    {
        // The bonus is linear in the streak and capped. With an increment of 0.1 and a maximum of
        // 1.0, five wins give 0.5 and ten or more give 1.0.
        return Mathf.Min(streak * Tuning.Instance.OnlineRaceMultiplierIncPerWin, Tuning.Instance.OnlineRaceMultiplierMax);
    }

    public void AddOnlineRaceStreak(MapManager.Class raceClass)
    {
        // The class streak stops at the tier cap, so a capped class adds nothing more to the
        // total.
        _streaks[(int)raceClass] = Mathf.Min(_streaks[(int)raceClass] + 1, Tuning.Instance.OnlineRaceTierStreakCap);
        // The best-streak stat is raised by the difference, so it ends up equal to the new total
        // whenever that total beats it.
        float beyondBest = GetOnlineRaceTotalStreak() - StatManager.Instance.GetStat(StatManager.STAT_TYPE.ONLINE_RACE_BEST_STREAK);
        if (beyondBest > 0f)
        {
            StatManager.Instance.IncrementStatByValue(StatManager.STAT_TYPE.ONLINE_RACE_BEST_STREAK, beyondBest);
        }
        Save();
    }

    public void ResetTimer()
    {
        // The streak window restarts from now and lasts the tuned total time.
        OnlineExpiryTime = EB.Time.Now + Tuning.Instance.OnlineRaceTotalTime;
        Save();
    }

    public void ResetAll()
    {
        Array.Clear(_streaks, 0, _streaks.Length);
        _raceState = RACE_STATE.INVALID;
        OnlineExpiryTime = 0;
        Save();
    }

    // How far the class's streak is towards its cap, 0..1: the further, the harder the opponent.
    float StreakProgress(MapManager.Class raceClass)
    {
        // Max(1, ...) keeps a zero cap from being used as a divisor. For example, 3 wins with a
        // cap of 6 gives 0.5.
        return Mathf.Clamp01((float)_streaks[(int)raceClass] / Mathf.Max(1, Tuning.Instance.OnlineRaceTierStreakCap));
    }

    public UserSettings.DIFFICULTY GetCurOnlineRaceAiDifficulty(MapManager.Class raceClass)
    {
        // The expert chance moves from the tuned minimum at no streak to the maximum at the cap.
        // One random draw then picks expert or hard.
        float expertChance = Mathf.Lerp(Tuning.Instance.OnlineRaceAiDifficultyMinChanceForExpert, Tuning.Instance.OnlineRaceAiDifficultyMaxChanceForExpert, StreakProgress(raceClass));
        return UnityEngine.Random.Range(0f, 1f) < expertChance ? UserSettings.DIFFICULTY.EXPERT : UserSettings.DIFFICULTY.HARD;
    }

    public float GetCurOnlineRaceAiQuarterMileTime(CarClass.CAR_CLASS carClass)
    {
        Tuning.OnlineRaceAiQuarterMileTime[] table = Tuning.Instance.OnlineRaceQuarterMileTimePerTier;
        // If there is no table, or the class lies beyond it, the result is 0.
        if (table == null || (int)carClass >= table.Length)
        {
            return 0f;
        }
        Tuning.OnlineRaceAiQuarterMileTime times = table[(int)carClass];
        // Lerping from Max to Min means an empty streak gives the tier's slowest target time and a
        // capped streak gives its fastest.
        return Mathf.Lerp(times.Max, times.Min, StreakProgress(MapManager.GetRaceClassFromCarClass(carClass)));
    }

    // Asks the server for another racer's car of the class, retrying as tuned; null when none came.
    public IEnumerator FindCar(CarClass.CAR_CLASS carClass, EB.Action<CarManager.CarRecord> callback)
    {
        // At least one attempt is made even when the tuned retry count is zero or less.
        for (int attempt = 0; attempt < Mathf.Max(1, Tuning.Instance.OnlineRaceFindCarsRetry); attempt++)
        {
            bool done = false;
            Hashtable car = null;
            EndPoint endPoint = Hub.Instance.ApiEndPoint;
            Request request = endPoint.Get("/onlinerace/findcar");
            request.AddData("class", (int)carClass);
            endPoint.Service(request, delegate(Response response)
            {
                car = response.sucessful ? EB.Dot.Object("car", response.hashtable, null) : null;
                done = true;
            });
            // Waits frame by frame for the callback, which sets done whether or not the request
            // succeeded.
            while (!done)
            {
                yield return null;
            }
            // A failed request, a reply without a car, or a car this game does not know all lead
            // to another attempt.
            CarManager.CarRecord record = car != null ? ReadRacer(car) : null;
            if (record != null)
            {
                callback(record);
                yield break;
            }
        }
        // Reached only after every attempt came back empty, so the callback always fires exactly
        // once.
        callback(null);
    }

    // A racer's car as the server sends it ({_id, name, recipe}; no recipe: a stock car); null for a car
    // this game does not have.
    public static CarManager.CarRecord ReadRacer(Hashtable car)
    {
        string name = CarDB.AddCarNamePrefix(EB.Dot.String("name", car, string.Empty));
        if (CarDB.GetCarMetaData(name) == null)
        {
            return null;
        }
        Hashtable recipe = EB.Dot.Object("recipe", car, null);
        CarManager.CarRecord record = new CarManager.CarRecord();
        record.carId = EB.Dot.String("_id", car, string.Empty);
        // The record's quarter-mile time is taken from whichever recipe was used.
        record.recipe = recipe != null ? new CarDB.Recipe(recipe) : CarDB.GetRecipe(name);
        record.quartermile = record.recipe.quartermile;
        record.ownerId = EB.Dot.String("uid", car, string.Empty);
        record.ownerName = EB.Dot.String("user", car, string.Empty);
        return record;
    }

    public bool ShouldDisplayWhileAwayRewardScreen()
    {
        // The shown flag lives only in memory and is not saved, so it starts false on each run.
        return !_whileAwayShown && Profile.Instance.TotalAwayTimeSinceLastLogout >= Tuning.Instance.OnlineRaceMinAwayTime
            && CarManager.Instance.OwnedCars.Count > 0;
    }

    public void SetWhileAwayRewardScreenDisplayed()
    {
        _whileAwayShown = true;
    }

    static float RespectMultiplier(Tuning.RespectMultiplier[] table, int respect)
    {
        // Without a table, respect is not scaled.
        return table != null ? Tuning.Instance.GetRespectMultiplier(table, respect) : 1f;
    }

    // Every owned car raced online while the player was away, one race per OnlineRaceAvgAwayRaces
    // seconds of the away time (capped), shared among the cars; a car wins as often as its class
    // streak progress says, at least half the time. Rewards scale with the car's tier.
    public List<AwayRaceResult> CalculateAwayWinLoss(int awayTime)
    {
        List<AwayRaceResult> results = new List<AwayRaceResult>();
        List<CarManager.CarRecord> cars = CarManager.Instance.OwnedCars;
        if (awayTime < Tuning.Instance.OnlineRaceMinAwayTime || cars.Count == 0)
        {
            return results;
        }
        Tuning tuning = Tuning.Instance;
        // For example, 7200 seconds away (under the cap) at one race per 600 seconds gives 12
        // races, so three cars get 4 each. Every car races at least once, even when there are
        // fewer races than cars.
        int races = Mathf.Min(awayTime, tuning.OnlineRaceMaxAwayTime) / Mathf.Max(1, tuning.OnlineRaceAvgAwayRaces);
        int racesPerCar = Mathf.Max(1, races / cars.Count);
        int respect = Profile.Instance.RespectPoints;
        foreach (CarManager.CarRecord car in cars)
        {
            int carClass = CarDB.GetCarMetaData(car.recipe.Name).carClass;
            // A class streak under halfway still wins half the time.
            float winChance = Mathf.Max(0.5f, StreakProgress(MapManager.GetRaceClassFromCarClass((CarClass.CAR_CLASS)carClass)));
            AwayRaceResult result = new AwayRaceResult();
            result.CarRecord = car;
            for (int i = 0; i < racesPerCar; i++)
            {
                if (UnityEngine.Random.Range(0f, 1f) < winChance)
                {
                    result.Wins++;
                }
                else
                {
                    result.Losses++;
                }
            }
            // A missing or non-positive tier multiplier counts as 1.
            float tierMult = carClass < tuning.OnlineRaceRewardMultPerTier.Length && tuning.OnlineRaceRewardMultPerTier[carClass] > 0f ? tuning.OnlineRaceRewardMultPerTier[carClass] : 1f;
            // Currency is rounded once after scaling. For example, 3 wins at 100 and 1 loss at 20
            // with a multiplier of 1.5 gives (300 + 20) * 1.5 = 480.
            result.RewardedCurrency = Mathf.RoundToInt((result.Wins * tuning.OnlineRaceWinCurrencyReward + result.Losses * tuning.OnlineRaceLoseCurrencyReward) * tierMult);
            // Respect is not scaled by tier. Wins and losses each use their own table, looked up
            // with the player's respect as it stood before this calculation.
            result.RewardedRespect = Mathf.RoundToInt(result.Wins * tuning.OnlineRaceWinRespectReward * RespectMultiplier(tuning.RespectTableForWhileAwayWin, respect)
                + result.Losses * tuning.OnlineRaceLoseRespectReward * RespectMultiplier(tuning.RespectTableForWhileAwayLoss, respect));
            results.Add(result);
        }
        return results;
    }
}
