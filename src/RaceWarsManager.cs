/*
 * Every server call goes through Call. On success, Call hands the response table to Apply, which
 * replaces the event fields, rebuilds both milestone lists, works out the player's next milestones
 * and then rolls for a challenge. So a refresh, a reset or a result report can each bring up a
 * challenge. PrepareRaceWarsChallenge fills the current ChallengeInfo with opponents built by
 * MakeOpponent. Callers set CurrentOpponent through its public setter, and SetNextRacewarsTrack
 * picks that opponent's track. Setting RaceWarsChallengeState to WON or LOST reports the result
 * and starts a fresh ChallengeInfo. Awake sets Instance and the info objects, so it must run
 * before Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

// Race Wars: a timed server event. After enough races a challenge comes up against other racers'
// cars of the player's class; winning it earns event points and streak, whose milestones pay
// rewards. The event, the player's standing and the milestones are the server's (/racewars/*);
// the challenge and its opponents (difficulty, NOS, race type) are rolled here from tuning.
public class RaceWarsManager : MonoBehaviour
{
    public enum RACEWARS_CHALLENGE_STATE
    {
        NONE,
        WON,
        LOST
    }

    public enum REWARD_TYPE
    {
        POINTS,
        STREAK
    }

    public enum RewardType
    {
        Currency,
        Components,
        InterstitialAd,
        Race,
        ActivatableRepairKit,
        ActivatableEliteBonus
    }

    public class MileStoneReward
    {
        public static class PacketTypes
        {
            /// <summary>
            /// Every other packet type starts at 10, above every RewardType value, so type can hold
            /// either kind without two meanings sharing one number.
            /// </summary>
            public const int TYPE_PART = (int)RewardType.Components;
            public const int TYPE_CAR = 10;
            public const int TYPE_HERO = 11;
            public const int TYPE_CAR_PROMO = 12;
            public const int TYPE_BOOST = 13;
        }

        public int type;
        public int quantity;
        readonly RedeemerItem _item;

        // From a server reward, a redeemer item: currency, a car ("car", or "elite" for a hero car), an
        // elite license ("ecl..."), a boost (fuel) or other parts and tokens.
        public MileStoneReward(object reward)
        {
            _item = new RedeemerItem(reward);
            quantity = _item.Quantity;
            // An "item" reward carries its kind in Data, and any other reward uses its Type as the
            // kind: an item with Data "fuel" becomes a boost, the same as a reward whose Type is
            // "fuel".
            string kind = _item.Type == "item" ? _item.Data : _item.Type;
            if (kind == "currency" || kind == "sc" || kind == "hc")
            {
                type = (int)RewardType.Currency;
            }
            else if (kind == "car" || kind == "elite")
            {
                type = kind == "car" ? PacketTypes.TYPE_CAR : PacketTypes.TYPE_HERO;
            }
            else if (kind.StartsWith("ecl"))
            {
                type = PacketTypes.TYPE_CAR_PROMO;
            }
            else
            {
                // Anything not matched above counts as a part, unless it is one of the three boost
                // kinds.
                type = kind == "fuel" || kind == "jcan" || kind == "refill" ? PacketTypes.TYPE_BOOST : PacketTypes.TYPE_PART;
            }
        }

        public string GetRewardIconName()
        {
            return Hub.Instance.RedeemerManager.GetTextureName(_item, false);
        }

        public Vector3 GetImgScale()
        {
            // Cars and hero cars get a wide 128x64 picture, and every other reward gets a 48x48
            // square.
            return type == PacketTypes.TYPE_CAR || type == PacketTypes.TYPE_HERO ? new Vector3(128f, 64f, 1f) : new Vector3(48f, 48f, 1f);
        }
    }

    public class RaceWarsPlayerInfo
    {
        public int currentStreak;
        public int eventPoints;
        public int rank;
        public int nextPtsMStone;
        public List<MileStoneReward> nextPtsRewards;
        public List<MileStoneReward> nextStkRewards;
    }

    public class RaceWarsOpponent
    {
        public CarManager.CarRecord carRecord;
        public int opponentPI;
        public bool doubleNOS;
        public int eventPointScore;
        public UserSettings.DIFFICULTY opponentDiff;
        public CarManager.TrackType raceType;
    }

    public class ChallengeInfo
    {
        public bool challengeActive;
        public bool wasChallengeDisplayed;
        public int challengeDisplayedTime;
        public int racesBeforeChallenge;
        public CarClass.CAR_CLASS carClass;
        public List<RaceWarsOpponent> currOpponents = new List<RaceWarsOpponent>();
        /// <summary>
        /// This is set once by SetRaceStarted and never cleared; only a new ChallengeInfo starts
        /// over with it false.
        /// </summary>
        bool _raceStarted;

        public int GetChallengeTimeRemaining()
        {
            // The countdown stays at the full tuned time until the challenge is shown, and again
            // once its race starts. Otherwise it counts down and goes negative after expiry: shown
            // at 1000 with a tuned time of 300, it returns -100 at 1400.
            if (challengeDisplayedTime == 0 || _raceStarted)
            {
                return Tuning.Instance.RaceWarsChallengeTime;
            }
            return challengeDisplayedTime + Tuning.Instance.RaceWarsChallengeTime - EB.Time.Now;
        }

        public void SetChallengeDisplayedTimeNow()
        {
            challengeDisplayedTime = EB.Time.Now;
        }

        public void SetRaceStarted()
        {
            _raceStarted = true;
        }
    }

    class Milestone
    {
        public int at;
        public List<MileStoneReward> rewards = new List<MileStoneReward>();
    }

    /// <summary>
    /// GetCurrentMileStoneIndex scans from the front and stops at the first threshold above the
    /// player's value, so these lists are read as ascending in server order.
    /// </summary>
    List<Milestone> _pointMilestones = new List<Milestone>();
    List<Milestone> _streakMilestones = new List<Milestone>();
    /// <summary>
    /// This rotates through the race list across calls and is never reset, so the next challenge
    /// carries on where the last one stopped.
    /// </summary>
    int _trackIndex;

    public static RaceWarsManager Instance { get; private set; }

    public string EventID { get; private set; }
    public int RaceWarsEventEndTime { get; private set; }
    public bool CompletedFTE { get; private set; }

    public bool RuningLastTutorial
    {
        get { return TutorialManager.Instance.CurrentTutorialId == TutorialManager.TOTAL_TUTORIALS; }
    }

    public bool Reporting { get; private set; }
    public bool ErrorReporting { get; private set; }
    public bool ShowedDifficultyWarning { get; set; }
    public ArrayList PointMilestones { get; private set; }
    public RaceWarsPlayerInfo PlayerInfo { get; private set; }
    public ChallengeInfo RWChallengeInfo { get; private set; }
    public RaceWarsOpponent CurrentOpponent { get; set; }

    /// <summary>
    /// With the default end of 0, or an empty id, the event counts as off.
    /// </summary>
    public bool RaceWarsOn
    {
        get { return !string.IsNullOrEmpty(EventID) && RaceWarsEventEndTime > EB.Time.Now; }
    }

    public float EliteCarMulti
    {
        get { return Tuning.Instance.EliteCarEventPointBonus; }
    }

    public RACEWARS_CHALLENGE_STATE RaceWarsChallengeState
    {
        set
        {
            // NONE does nothing, and each assignment of WON or LOST sends its own report.
            if (value != RACEWARS_CHALLENGE_STATE.NONE)
            {
                ReportResult(value == RACEWARS_CHALLENGE_STATE.WON);
            }
        }
    }

    void Awake()
    {
        Instance = this;
        PlayerInfo = new RaceWarsPlayerInfo();
        RWChallengeInfo = new ChallengeInfo();
        PointMilestones = new ArrayList();
    }

    public void Initialize()
    {
        Refresh();
    }

    public void Refresh()
    {
        // No completion callback is passed, so the result lands only through Apply.
        Call(Hub.Instance.ApiEndPoint.Get("/racewars/info"), null);
    }

    public void ReportReset()
    {
        Call(Hub.Instance.ApiEndPoint.Post("/racewars/reset"), null);
    }

    // The event's info tab shows on the map and garage once race wars are open to the player.
    public bool ShouldDisplayInfoTab()
    {
        return Tuning.Instance.RaceWarsToggle && RaceWarsOn && Profile.Instance.IsRaceWon("e_story_06");
    }

    void ReportResult(bool won)
    {
        int points = 0;
        // Points are earned only on a win against a known opponent. An elite car scales them: 20
        // points with a 1.5 multiplier gives 30.
        if (won && CurrentOpponent != null)
        {
            points = CurrentOpponent.eventPointScore;
            if (EliteCarMulti > 1f && Profile.Instance.Recipe.IsCurrentlyElite())
            {
                points = Mathf.RoundToInt(points * EliteCarMulti);
            }
        }
        // These flags stay up while the request is in flight, and the callback lowers them.
        Reporting = true;
        ErrorReporting = false;
        Request request = Hub.Instance.ApiEndPoint.Post("/racewars/result");
        request.AddData("won", won);
        request.AddData("points", points);
        request.AddData("nonce", Nonce.Generate());
        // The challenge is cleared before the request, so the Apply that runs on the response
        // rolls against a fresh record.
        RWChallengeInfo = new ChallengeInfo();
        Call(request, delegate(bool ok)
        {
            // Call has already run Apply by this point. Inventory and cars are resynced even when
            // the report failed.
            ErrorReporting = !ok;
            Reporting = false;
            Hub.Instance.InventoryManager.Sync();
            CarManager.Instance.RefreshCars();
        });
    }

    void Call(Request request, EB.Action<bool> done)
    {
        Hub.Instance.ApiEndPoint.Service(request, delegate(Response response)
        {
            // On failure nothing is applied, and the old event data stays.
            if (response.sucessful)
            {
                Apply(response.hashtable);
            }
            if (done != null)
            {
                done(response.sucessful);
            }
        });
    }

    void Apply(Hashtable data)
    {
        // Missing keys fall back to their defaults, so a response without "id" sets EventID to
        // null and turns RaceWarsOn off.
        EventID = EB.Dot.String("id", data, null);
        RaceWarsEventEndTime = EB.Dot.Integer("end", data, 0);
        CompletedFTE = EB.Dot.Bool("fte", data, false);
        PointMilestones = EB.Dot.Array("pointMilestones", data, new ArrayList());
        _pointMilestones = ReadMilestones(PointMilestones, "points");
        _streakMilestones = ReadMilestones(EB.Dot.Array("streakMilestones", data, new ArrayList()), "streak");

        PlayerInfo.currentStreak = EB.Dot.Integer("streak", data, 0);
        PlayerInfo.eventPoints = EB.Dot.Integer("points", data, 0);
        PlayerInfo.rank = EB.Dot.Integer("rank", data, 0);
        // The player's values above must be set before these index lookups, which compare against
        // them.
        int next = GetCurrentMileStoneIndex(REWARD_TYPE.POINTS);
        // When every point milestone is reached, the next threshold reads 0 and the reward list is
        // null.
        PlayerInfo.nextPtsMStone = next < _pointMilestones.Count ? _pointMilestones[next].at : 0;
        PlayerInfo.nextPtsRewards = GetRewardListAtIndex(REWARD_TYPE.POINTS, next);
        PlayerInfo.nextStkRewards = GetRewardListAtIndex(REWARD_TYPE.STREAK, GetCurrentMileStoneIndex(REWARD_TYPE.STREAK));
        RollChallenge();
    }

    static List<Milestone> ReadMilestones(ArrayList list, string key)
    {
        List<Milestone> milestones = new List<Milestone>();
        foreach (object item in list)
        {
            Milestone milestone = new Milestone();
            // The key names the threshold field, "points" or "streak", and a missing one reads as
            // 0.
            milestone.at = EB.Dot.Integer(key, item, 0);
            foreach (object reward in EB.Dot.Array("rewards", item, new ArrayList()))
            {
                milestone.rewards.Add(new MileStoneReward(reward));
            }
            milestones.Add(milestone);
        }
        return milestones;
    }

    // The first milestone not reached yet (== count when all are).
    public int GetCurrentMileStoneIndex(REWARD_TYPE type)
    {
        List<Milestone> milestones = type == REWARD_TYPE.STREAK ? _streakMilestones : _pointMilestones;
        int value = type == REWARD_TYPE.STREAK ? PlayerInfo.currentStreak : PlayerInfo.eventPoints;
        // Thresholds 10, 25, 50 with 25 points give index 2, because reaching a threshold exactly
        // counts as passing it.
        int index = 0;
        while (index < milestones.Count && milestones[index].at <= value)
        {
            index++;
        }
        return index;
    }

    public List<MileStoneReward> GetRewardListAtIndex(REWARD_TYPE type, int index)
    {
        List<Milestone> milestones = type == REWARD_TYPE.STREAK ? _streakMilestones : _pointMilestones;
        // Out-of-range indexes, including one equal to the count, give null.
        return index >= 0 && index < milestones.Count ? milestones[index].rewards : null;
    }

    // A challenge comes up with the tuned chance for the number of races run since the last one
    // (right away for the first-time flow); an expired, unstarted one is dropped first.
    void RollChallenge()
    {
        ChallengeInfo info = RWChallengeInfo;
        // Expiry is checked only for a challenge that is active and has been shown.
        if (info.challengeActive && info.challengeDisplayedTime != 0 && info.GetChallengeTimeRemaining() < 0)
        {
            RWChallengeInfo = info = new ChallengeInfo();
        }
        // An active challenge is kept, and without a current car no roll happens.
        if (!RaceWarsOn || info.challengeActive || Profile.Instance.Recipe == null)
        {
            return;
        }
        info.carClass = Profile.Instance.Recipe.CarClass;
        int[] chances = Tuning.Instance.RaceWarsChallengeProbablities;
        // The race count indexes the chance table, clamped to its end: the table {0, 20, 50} after
        // 5 races gives 50%. Before the first-time flow is done, the chance is always 100.
        int chance = CompletedFTE ? chances[Mathf.Min(info.racesBeforeChallenge, chances.Length - 1)] : 100;
        // At least one race must have passed since the last challenge. Range(0, 100) yields 0 to
        // 99, so a chance of 100 always fires and 0 never does.
        if (info.racesBeforeChallenge > 0 && UnityEngine.Random.Range(0, 100) < chance)
        {
            info.challengeActive = true;
            info.racesBeforeChallenge = 0;
        }
    }

    // Takes up the challenge on the race wars map (of the challenge's class); loads its opponents,
    // racers of that class, from the server when asked to, then opens the challenge.
    public IEnumerator PrepareRaceWarsChallenge(string mapId, bool loadOpponents)
    {
        ChallengeInfo info = RWChallengeInfo;
        // The challenge is marked active here whatever the roll said, with the class taken from
        // the map.
        info.challengeActive = true;
        info.carClass = MapManager.GetCarClassFromRaceClass(MapManager.GetClass(mapId));
        if (!loadOpponents)
        {
            yield break;
        }
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        bool done = false;
        ArrayList cars = null;
        Request request = Hub.Instance.ApiEndPoint.Post("/racewars/opponents");
        request.AddData("map", mapId);
        request.AddData("class", (int)info.carClass);
        request.AddData("count", Tuning.Instance.RaceWarsOpponentsPerChallenge);
        Hub.Instance.ApiEndPoint.Service(request, delegate(Response response)
        {
            // A failed response or a missing "cars" array ends up as no opponents.
            cars = response.sucessful ? EB.Dot.Array("cars", response.hashtable, null) : null;
            done = true;
        });
        // This polls once per frame until the service callback sets done.
        while (!done)
        {
            yield return null;
        }
        ScreenManager.Instance.HideBlockingOperationUI();

        info.currOpponents.Clear();
        foreach (object car in cars ?? new ArrayList())
        {
            // Entries that do not read as a racer are skipped.
            CarManager.CarRecord record = OnlineRaceManager.ReadRacer(car as Hashtable);
            if (record != null)
            {
                info.currOpponents.Add(MakeOpponent(record));
            }
        }
        if (info.currOpponents.Count == 0)
        {
            // As the challenge popup does with no opponent: the challenge counts as shown, and the error closes it.
            info.wasChallengeDisplayed = true;
            if (info.challengeDisplayedTime == 0)
            {
                info.SetChallengeDisplayedTimeNow();
            }
            ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", button => ScreenManager.Instance.BroadcastMessage("OnRaceWarsChallengeClosed", SendMessageOptions.DontRequireReceiver));
            yield break;
        }
        EB.Sequence.Component.Activate(gameObject, "OnChallengeClicked", typeof(SequenceEvent_GameEvent));
    }

    // The opponent grows harder along the streak: the tuning tables have one entry per streak step.
    RaceWarsOpponent MakeOpponent(CarManager.CarRecord car)
    {
        Tuning tuning = Tuning.Instance;
        // The step is the streak divided by the small step, clamped to the hard-chance table. With
        // a step size of 3, a streak of 7 gives step 2. The Max(1) guards against a zero step.
        int step = Mathf.Min(PlayerInfo.currentStreak / Mathf.Max(1, tuning.RaceWarsSmallStreakStep), tuning.RWOpponentHardChance.Length - 1);
        RaceWarsOpponent opponent = new RaceWarsOpponent();
        opponent.carRecord = car;
        opponent.opponentPI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(car.recipe);
        opponent.doubleNOS = UnityEngine.Random.Range(0f, 1f) < tuning.RaceWarsOpponentDoubleNOSChance[Mathf.Min(step, tuning.RaceWarsOpponentDoubleNOSChance.Length - 1)];
        opponent.raceType = UnityEngine.Random.Range(0f, 1f) < tuning.RaceWarsOpponentDriftRaceChance[Mathf.Min(step, tuning.RaceWarsOpponentDriftRaceChance.Length - 1)] ? CarManager.TrackType.DRIFT : CarManager.TrackType.DRAG;
        opponent.opponentDiff = UnityEngine.Random.Range(0f, 1f) < tuning.RWOpponentHardChance[step] ? UserSettings.DIFFICULTY.EXPERT : UserSettings.DIFFICULTY.HARD;
        // The player's PI is floored at 1 so the ratio below never divides by zero.
        float pi = Mathf.Max(1, CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe));
        float difficulty = opponent.opponentPI / pi * (opponent.opponentDiff == UserSettings.DIFFICULTY.EXPERT ? tuning.RWExpertOpponentDiff : tuning.RWHardOpponentDiff);
        // Opponent PI 500 against the player's 400, with an expert factor of 1.2, gives 1.5. A
        // streak of 7 with a big step of 5 adds one, an integer division, so 10 × 1.5 × 2 = 30
        // points. The result is never below 1.
        opponent.eventPointScore = Mathf.Max(1, Mathf.RoundToInt(10f * difficulty * (1 + PlayerInfo.currentStreak / Mathf.Max(1, tuning.RaceWarsBigStreakStep))));
        return opponent;
    }

    // The next race of the challenge's class on the race wars map, of the opponent's race type.
    public void SetNextRacewarsTrack()
    {
        // Without a current opponent, the race is drag.
        RaceDB.RACE_TYPE type = CurrentOpponent != null && CurrentOpponent.raceType == CarManager.TrackType.DRIFT ? RaceDB.RACE_TYPE.DRIFT : RaceDB.RACE_TYPE.DRAG;
        List<string> races = RaceDB.GetRaceIds(MapManager.GetRaceClassFromCarClass(RWChallengeInfo.carClass), RaceDB.RACE_MODE.RACE_WARS, type);
        if (races.Count > 0)
        {
            // The post-increment walks the list in turn, wrapping with the modulo. An empty list
            // leaves the current race unchanged.
            Profile.Instance.CurrentRaceId = races[_trackIndex++ % races.Count];
        }
    }
}
