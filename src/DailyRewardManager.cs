/*
 * Loads the daily login reward list from the server once login has finished, builds one display
 * entry per day with its state, and finds the chase prize. Update starts the first load and clears
 * the loaded flag while logged out, so the next login loads again. Closing the rewards screen
 * reloads through OnCloseUI. Read derives the list position, the shown day offset and each day's
 * state from the server's streak count and claimed flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

// The daily login rewards: one reward a day along the server's list, walked on by consecutive days
// (a missed day starts again at the first); the list's car, if any, is the chase prize. The state is
// read from the server once signed in and again after the rewards screen closes.
public class DailyRewardManager : MonoBehaviour
{
    public enum RewardState
    {
        LOCKED,
        NEXT,
        COLLECTABLE,
        COLLECTED
    }

    public class LoginReward
    {
        public int Day;
        public RewardState State;
        public RedeemerItem RewardItem;

        public string RewardName
        {
            get { return Hub.Instance.RedeemerManager.GetLabel(RewardItem); }
        }

        public string RewardDescription
        {
            get { return RewardItem.Quantity + " " + EB.Localizer.GetString(RewardName); }
        }

        public string RewardTextureName
        {
            get { return Hub.Instance.RedeemerManager.GetTextureName(RewardItem, false); }
        }

        public Color RewardQuantityColour
        {
            get { return Hub.Instance.RedeemerManager.GetQuantityTextColour(RewardItem); }
        }

        public Color RewardBackgroundColour
        {
            // Only today's unclaimed reward is highlighted.
            get { return State == RewardState.COLLECTABLE ? Color.yellow : Color.white; }
        }
    }

    List<LoginReward> _rewards = new List<LoginReward>();
    bool _loaded;
    bool _loading;

    public static DailyRewardManager Instance { get; private set; }

    public int CurrentPosition { get; private set; }
    public int LoginOffset { get; private set; }
    public int LoginCount { get; private set; }
    public bool IsCollectable { get; private set; }
    public bool UserHasSeenRewards { get; set; }
    public string ChasePrizeName { get; private set; }
    public int ChasePrizePosition { get; private set; }

    /// <summary>
    /// Each get returns a new delegate that ignores how the screen was closed and simply reloads
    /// the state.
    /// </summary>
    public EB.Action<DailyRewardUI.REWARDS_CLOSE_ACTION> OnCloseUI
    {
        get { return action => Refresh(); }
    }

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        bool loggedIn = Hub.Instance != null && Hub.Instance.LoginManager.LoginState == LoginState.Finished;
        if (loggedIn && !_loaded && !_loading)
        {
            Refresh();
        }
        // Clearing the flag while logged out makes the next sign-in fetch the list again.
        _loaded &= loggedIn;
    }

    public List<LoginReward> GetRewards()
    {
        return _rewards;
    }

    // The day (as shown) of the reward after today's, 0 when today's is the list's last.
    public int GetNextRewardDay()
    {
        // Day is 1-based within the list, and LoginOffset adds the days of earlier full passes.
        // For example, streak 9 on a 7-day list gives position 2 and offset 7, so the next day
        // shown is 4 + 7 = 11.
        return CurrentPosition + 1 < _rewards.Count ? _rewards[CurrentPosition + 1].Day + LoginOffset : 0;
    }

    void Refresh()
    {
        // _loading keeps Update from sending a second request while this one is pending. A failed
        // response leaves _loaded false, so Update tries again on a later frame.
        _loading = true;
        Hub.Instance.ApiEndPoint.Service(Hub.Instance.ApiEndPoint.Get("/loginrewards"), delegate(Response response)
        {
            _loading = false;
            _loaded = response.sucessful;
            if (response.sucessful)
            {
                Read(response.hashtable);
            }
        });
    }

    // "streak": consecutive days so far (0 the first), counting today once claimed ("claimed").
    void Read(Hashtable data)
    {
        ArrayList days = EB.Dot.Array("days", data, new ArrayList());
        bool claimed = EB.Dot.Bool("claimed", data, false);
        int streak = EB.Dot.Integer("streak", data, 0);
        // An empty list leaves nothing to collect and gives zero position and offset, so the
        // modulo and division below never run on a zero count.
        IsCollectable = !claimed && days.Count > 0;
        LoginCount = streak + 1;
        // With streak 9 and 7 days, the position is 9 % 7 = 2 and the offset is 9 / 7 * 7 = 7, so
        // the third entry is today's.
        CurrentPosition = days.Count > 0 ? streak % days.Count : 0;
        LoginOffset = days.Count > 0 ? streak / days.Count * days.Count : 0;
        ChasePrizeName = null;
        // With no car in the list the chase position sits at the list's length. A later car entry
        // overwrites an earlier one, so the last car in the list is the chase prize.
        ChasePrizePosition = days.Count;
        _rewards = new List<LoginReward>();
        for (int i = 0; i < days.Count; i++)
        {
            LoginReward reward = new LoginReward();
            reward.Day = i + 1;
            ArrayList items = days[i] as ArrayList;
            // Only the first grant of each day is shown. A missing or empty day entry gives an
            // item built from null.
            reward.RewardItem = new RedeemerItem(items != null && items.Count > 0 ? items[0] : null);
            // Days before today are collected. Today is collected once claimed and collectable
            // until then. The day after today shows as next only once today is claimed, and the
            // rest stay locked.
            if (i < CurrentPosition || (i == CurrentPosition && claimed))
            {
                reward.State = RewardState.COLLECTED;
            }
            else if (i == CurrentPosition)
            {
                reward.State = RewardState.COLLECTABLE;
            }
            else
            {
                reward.State = i == CurrentPosition + 1 && claimed ? RewardState.NEXT : RewardState.LOCKED;
            }
            if (reward.RewardItem.Type == "car")
            {
                ChasePrizeName = reward.RewardItem.Data;
                ChasePrizePosition = reward.Day;
            }
            _rewards.Add(reward);
        }
    }
}
