/*
 * Builds an in-memory view of the player's events and prizes from the EB.Sparx events and prizes
 * managers. LoadLeaderboardData refreshes events, then prizes, then rebuilds, while
 * SetupLeaderboardData rebuilds from whatever the managers already hold. The rebuild clears all
 * four collections, creates one Leaderboard per event keyed by its id, turns each prize box item
 * into a claim row, and for each leaderboard appends prize-range rows and top-contender rows to
 * the shared TournamentPrizeList and GlobalRankList, which the getters filter by leaderboard id.
 * The nested row classes share LeaderboardItem's score, rank, type and owning id, so mixed rows
 * can sit in one list.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class LeaderboardManager : MonoBehaviour
{
	/// <summary>
	/// Event type that IsTestTrack compares against.
	/// </summary>
	public const string TRIALS_TYPE = "fast_trials";
	
    public enum LeaderboardItemType
    {
        PLAYER,
		FRIEND,
		COMPLETE_MILESTONE,
		MILESTONE,
		PRIZE_LIST,
		GLOBAL_RANK,
        PRIZE_CLAIM
    }
    public static LeaderboardManager Instance { get; private set;}
    public Dictionary<string, Leaderboard> Leaderboards  { get; private set; }
    public string Name  { get; private set; }
    public int ExpireTime { get; private set; }  
    
    public List<PrizeListItem> TournamentPrizeList { get; private set; }
    public List<LeaderboardPlayer> GlobalRankList { get; private set; }
    public List<TournamentPrizeClaimItem> PrizeClaimList { get; private set; }
    
    private string _selectedIndex = null;
    
    public ArrayList GetMilestones()
    {
        return TournamentManager.Instance.Latest.GetPointMilestones();
    }
    
    /// <summary>
    /// Returns null for an unknown id instead of throwing; a null id still throws from ContainsKey.
    /// </summary>
    public Leaderboard GetLeaderboardByID(string id)
    {
        if(Leaderboards.ContainsKey(id))
        {
            return Leaderboards[id];
        }
        return null;
    }

    /// <summary>
    /// The keys are copied into a new list, so a later rebuild does not alter what the caller
    /// holds.
    /// </summary>
    public List<string> GetAllLeaderboardIds()
    {
        List<string> ids = new List<string>();
        foreach (KeyValuePair<string, Leaderboard> kvpLeaderboard in Leaderboards)
        {
            ids.Add(kvpLeaderboard.Key);
        }
        return ids;
    }

    /// <summary>
    /// Filters the shared prize list to one event, keeping the ranked-range order in which
    /// SetupLeaderboards appended the rows.
    /// </summary>
    public List<LeaderboardItem> GetTournamentPrizeList(string leaderboardID)
    {
        List<LeaderboardItem> list = new List<LeaderboardItem>();
        foreach(LeaderboardItem item in TournamentPrizeList)
        {
            if(item.LeaderboardID == leaderboardID)
            {
                list.Add(item);
            }
        }
        return list;
    }
    
    public List<LeaderboardItem> GetGlobalRankList(string leaderboardID)
    {
        List<LeaderboardItem> list = new List<LeaderboardItem>();
        foreach(LeaderboardItem item in GlobalRankList)
        {
            if(item.LeaderboardID == leaderboardID)
            {
                list.Add(item);
            }
        }
        return list;
    }
    
    /// <summary>
    /// The list is new but the items are shared; they are returned as base-typed rows so callers
    /// can mix them with other row types.
    /// </summary>
    public List<LeaderboardItem> GetPrizeClaimList()
    {
        List<LeaderboardItem> items = new List<LeaderboardItem>();
        foreach(TournamentPrizeClaimItem item in PrizeClaimList)
        {
            items.Add(item);
        }
        return items;
    }
    
    /// <summary>
    /// Searches the ranges of every leaderboard together and returns the first one containing the
    /// rank; bounds are inclusive and order-independent, e.g. a range from 11 and 20 matches 11
    /// through 20. Null when no range matches.
    /// </summary>
    public PrizeListItem GetPrizeByRank(int rank)
    {
        foreach(PrizeListItem i in TournamentPrizeList)
        {
            int lowRank = i.LowRank;
            int highRank = i.HighRank;
            if(lowRank <= rank && highRank >= rank)
            {
                return i;
            }
        }
        return null;
    }
	
	/// <summary>
	/// cb receives the events result and the prizes result as its two flags; the prizes refresh and
	/// the rebuild also run when the events refresh reports false.
	/// </summary>
	public void LoadLeaderboardData(EB.Action<bool,bool> cb)
	{
        EB.Action<bool> eventsDone = EB.SafeAction.Wrap<bool>(this, (result) =>
		{
				EB.Action<bool> prizesDone = EB.SafeAction.Wrap<bool>(this, (prizeResult) =>
				{
                SetupLeaderboards();
					if (cb != null) cb(result,prizeResult);
				});
                EB.Sparx.Hub.Instance.PrizesManager.Refresh(prizesDone);
		});

        EB.Sparx.Hub.Instance.EventsManager.Refresh(eventsDone);
	}
	
	public void SetupLeaderboardData()
	{
		SetupLeaderboards();
	}
	
	/// <summary>
	/// The collections are created here so the getters and SetupLeaderboards can assume non-null
	/// lists; calls made before Awake see null.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		Leaderboards = new Dictionary<string, Leaderboard>();
		TournamentPrizeList = new List<PrizeListItem>();
		GlobalRankList = new List<LeaderboardPlayer>();
		PrizeClaimList = new List<TournamentPrizeClaimItem>();
	}
	
	/// <summary>
	/// Wraps one EventsEvent; most properties read straight through to it, and LeaderboardList
	/// holds the local contender rows plus one row per milestone.
	/// </summary>
	public class Leaderboard
	{
		public int CurrentPlayerScore = 0;
		
		public List<LeaderboardItem> LeaderboardList{ get; private set; }
		public string LeaderboardID{get{return LeaderboardEvent.Id;}}
        public string Type {get{return LeaderboardEvent.Type;}}
        public EventsEvent.EventState State{get{return LeaderboardEvent.State;}}
		public string Banner{get{return LeaderboardEvent.Description.Banner;}}
		public int Start{get{return LeaderboardEvent.Start;}}
		public int End{get{return LeaderboardEvent.End;}}
        
        public EventsEvent.Messaging DescriptionData { get{return LeaderboardEvent.Description;} }
        public int PlayerCount{ get{return LeaderboardEvent.LocalContenders.Count;}}
		public LeaderboardItem CurrentPlayerData{get;set;}
		public EventsEvent LeaderboardEvent{get;private set;}
		
	    /// <summary>
	    /// Players must be set up before milestones because completion is judged against
	    /// CurrentPlayerScore, which SetupPlayers fills; in the reverse order only milestones of 0
	    /// points or fewer would count as complete.
	    /// </summary>
	    public Leaderboard(EventsEvent lbEvent)
		{
			LeaderboardEvent = lbEvent;
			SetupPlayers();
			SetupMilestones();
			// LeaderboardList stays null when the event has no contenders and no milestones, so
			// users of the list must handle null.
			if(LeaderboardList != null && LeaderboardList.Count > 0)
			{
				SortLeaderboardByScore();
			}
		}
		
		private void SetupPlayers()
		{
			if(LeaderboardEvent == null)
			{
				EB.Debug.LogError("Leaderboard even not defined in setup players");
				return;
			}
			
			LeaderboardPlayer player;
            EventsEvent.CompetitorRank comp;
            LeaderboardItemType localType;

			for(int j=0; j < LeaderboardEvent.LocalContenders.Count; j++)
			{
                comp = LeaderboardEvent.LocalContenders[j];
                // Only the local player's row is PLAYER and every other local contender is FRIEND;
                // the local score is kept for the milestone check.
                localType = comp.IsLocalPlayer ? LeaderboardItemType.PLAYER : LeaderboardItemType.FRIEND;
				
                player = new LeaderboardPlayer(comp.Score, comp.Name, comp.UserID.ToString(), comp.FacebookID, comp.Rank, localType, LeaderboardID);
				
				if(comp.IsLocalPlayer)
				{
					CurrentPlayerData = player;
					CurrentPlayerScore = player.Score;
				}
				AddItem(player);
			}
		}
		
		private void SetupMilestones()
		{
            if (LeaderboardEvent == null)
			{
				EB.Debug.LogError("Leaderboard even not defined in setup milestones");
				return;
			}
			
			LeaderboardMilestone lbMilestone;
			
			EventsEvent.MilestoneInfo.Milestone mstone;
			
			EB.Sparx.RedeemerItem reward;
			
			LeaderboardItemType type;
			for (int i = 0; i < LeaderboardEvent.Milestones.Milestones.Count; i++)
			{
				mstone = LeaderboardEvent.Milestones.Milestones[i];
				
				reward = (mstone.Prizes.Count > 0) ? mstone.Prizes[0] : null;
				
				// A milestone is complete once the score reaches it, e.g. 500 points completes
				// milestones of 500 and below; only the first prize is kept as the reward, or null
				// when there are none.
				type = (mstone.Points <= CurrentPlayerScore) ? LeaderboardItemType.COMPLETE_MILESTONE : LeaderboardItemType.MILESTONE;
				
				// Rank int.MaxValue places milestone rows after every player row in a rank sort.
				lbMilestone = new LeaderboardMilestone(mstone.Points, reward, int.MaxValue, type, LeaderboardID);
				
				AddItem(lbMilestone);
			}
		}
		
		/// <summary>
		/// The list is created lazily and null items are ignored, but _sorted is cleared on every
		/// call so the next sort does real work.
		/// </summary>
		public void AddItem(LeaderboardItem item)
		{
			if(LeaderboardList == null)
			{
				LeaderboardList = new List<LeaderboardItem>();
			}
			if(item != null)
			{
				LeaderboardList.Add(item);	
			}
			_sorted = false;
		}
		
        public bool IsOver()
        {
            // The event counts as over from End itself onward, e.g. End 1000 at time 1000 gives 0
            // and returns true.
            if ((End - EB.Time.Now) <= 0)
            {
                return true;
            }
            return false;
        }

		public bool IsTestTrack()
		{
			return Type == TRIALS_TYPE;
		}
		
		/// <summary>
		/// One flag serves both sort orders: after either sort, both are skipped until AddItem runs
		/// again.
		/// </summary>
		private bool _sorted = false;
		public void SortLeaderboardByRank()
		{
			if(!_sorted)
			{
				LeaderboardList.Sort(delegate(LeaderboardItem x, LeaderboardItem y) 
				{
				  if(x.Rank < y.Rank)
				  {
				  	return -1;
				  }
				  else if(x.Rank > y.Rank)
				  {
				  	return 1;
				  }
				  else
				  {
				  	return 0;
				  }
				});
			}
			_sorted = true;
		}	
		
		/// <summary>
		/// Higher scores come first, and ties go to the lower rank, so a milestone row with the
		/// same score as a player follows that player.
		/// </summary>
		public void SortLeaderboardByScore()
		{
			if(!_sorted)
			{	
				LeaderboardList.Sort(delegate(LeaderboardItem x, LeaderboardItem y) 
				{
				  if(x.Score > y.Score)
				  {
				  	return -1;
				  }
				  else if(x.Score < y.Score)
				  {
				  	return 1;
				  }
				  else
				  {
					//if scores are equal, sort by rank
				  	if(x.Rank < y.Rank)
				  	{
				  		return -1;
				  	}
				  	else if(x.Rank > y.Rank)
				  	{
				  		return 1;
				  	}
				  	else
				  	{
				  		return 0;
				  	}
				  }
				});
			}
			_sorted = true;
		}	
	}
	
	/// <summary>
	/// Base row; subclasses set their own GridHeight, e.g. 52 for prize ranges and 103 for claims.
	/// </summary>
	public class LeaderboardItem
	{
		public int Score = 0;
		public float GridHeight = 49f;
		
		public LeaderboardItemType Type {get; private set;}
		public int Rank  { get; private set; }
        public string LeaderboardID  { get; private set; }
        
        public LeaderboardItem(int rank, LeaderboardItemType type, string leaderboardID)
		{
			Rank = rank;
            Type = type;
            LeaderboardID = leaderboardID;
		}
	}
	
	public class LeaderboardPlayer : LeaderboardItem
	{
		/// <summary>
		/// The position argument becomes the base Rank.
		/// </summary>
		public LeaderboardPlayer(int score, string name, string playerID, string fbuid, int position, LeaderboardItemType type, string lbid) : base(position,type,lbid)
		{
            PlayerName = name;
            PlayerID = playerID;
            Score = score;
			PlayerFBUID = fbuid;
		}
        
		public string PlayerName { get; private set; }
        public string PlayerID { get; private set; }
		public string PlayerFBUID { get; private set; }
	}
	
	public class LeaderboardMilestone : LeaderboardItem
	{
		public LeaderboardMilestone(int score, RedeemerItem redeemer, int rank, LeaderboardItemType type, string lbid) : base(rank,type,lbid)
		{
			Reward = redeemer;
			Score = score;
		}
		
		public RedeemerItem Reward { get; private set; }
		
		/// <summary>
		/// Completion is fixed by Type at construction; the setter does nothing.
		/// </summary>
		public bool IsMilestoneComplete{get{return Type == LeaderboardItemType.COMPLETE_MILESTONE;} private set{}}
	}

	public class PrizeListItem : LeaderboardItem
	{
		/// <summary>
		/// SetupLeaderboards passes the range's Min as the rank, so a rank sort orders ranges by
		/// that bound.
		/// </summary>
		public PrizeListItem(int topPlace, int bottomPlace, List<RedeemerItem> prizes, int rank, string lbid): base(rank, LeaderboardItemType.PRIZE_LIST, lbid)
		{
            PlaceRange = new int[2];
            
            PlaceRange[0] = topPlace;
            PlaceRange[1] = bottomPlace;
			
			Prizes = prizes;
			GridHeight = 52f;
		}

		public int[] PlaceRange { get; private set; }
		public List<RedeemerItem> Prizes { get; private set; }

		/// <summary>
		/// Taking the min and max lets the two places be given in either order.
		/// </summary>
		public int LowRank
		{
			get { return Mathf.Min(PlaceRange[0], PlaceRange[1]); }
			private set { }
		}

		public int HighRank
		{
			get { return Mathf.Max(PlaceRange[0], PlaceRange[1]); }
			private set { }
		}

	}

	public class TournamentPrizeClaimItem : LeaderboardItem
	{
		/// <summary>
		/// The expiry time is also used as the base Rank, and the owning id is empty; Claimed is
		/// copied from the box here and does not change when ClaimPrize succeeds, only on a
		/// rebuild.
		/// </summary>
		public TournamentPrizeClaimItem(RedeemerItem prize, int expireTime, PrizeBox prizeBox, string rank, string tournamentName) : base(expireTime, LeaderboardItemType.PRIZE_CLAIM, string.Empty)
		{
            Prize = prize;
            ExpireTime = expireTime;
            TournamentRankString = rank;
            TournamentName = tournamentName;
            Claimed = prizeBox.Claimed;

            PrizeBox = prizeBox;

			GridHeight = 103f;

        }
		
		public RedeemerItem Prize { get; private set; }
		public int ExpireTime { get; private set; }
		
		public string TournamentRankString { get; private set; }
		public string TournamentName { get; private set; }

		public int Claimed { get; private set; }

		public PrizeBox PrizeBox { get; private set; }

		/// <summary>
		/// The blocking UI is hidden for both results; on success an inventory and car refresh is
		/// requested before cb is called.
		/// </summary>
		public void ClaimPrize( EB.Action<bool> cb )
		{
            ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);

            EB.Sparx.Hub.Instance.PrizesManager.ClaimPrize(PrizeBox, 
                new EB.Action<bool>( (result)=>{
                    ScreenManager.Instance.HideBlockingOperationUI();

                    if (result)
                    {
                        LeaderboardManager.Instance.SyncInventory();
                    }
                    if (cb != null)
                    {
                        cb(result);
                    }
                }));
        }
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so a row counts when its ExpireTime is positive and still
	/// ahead of now, or is exactly -1; an ExpireTime of 0 is never counted. With checkClaimed, only
	/// rows whose Claimed is zero or less are counted.
	/// </summary>
	public int GetPrizeCount(bool checkClaimed)
	{
		int count = 0;

        foreach(TournamentPrizeClaimItem i in PrizeClaimList)
		{
        	if(i.ExpireTime > 0 && i.ExpireTime - EB.Time.Now > 0 || i.ExpireTime == -1)
        	{
        		if(checkClaimed && i.Claimed <= 0 || !checkClaimed)
        		{
        			count ++;	
        		}
        	}
		}

		return count;
	}
    
    /// <summary>
    /// Indices past the end are ignored without error.
    /// </summary>
    public void RemovePrizeAt(int Index)
    {  
        if(PrizeClaimList.Count - 1 >= Index)
        {
            PrizeClaimList.RemoveAt(Index);
        }
    }
    
    public void ClearPrizeList()
    {
        PrizeClaimList.Clear();
    }

	public void SyncInventory()
	{
		EB.Sparx.Hub.Instance.InventoryManager.Sync();
		CarManager.Instance.RefreshCars();
	}

    /// <summary>
    /// Returns true when there are no leaderboards at all, otherwise only when every one reports
    /// IsOver.
    /// </summary>
    public bool AllEventsOver()
    {
        bool allEventsOver = true;
        
        foreach (KeyValuePair<string, Leaderboard> kvpLeaderboard in Leaderboards)
        {
            if (!kvpLeaderboard.Value.IsOver())
            {
                allEventsOver = false;
            }
        }
        return allEventsOver;
    }

	/// <summary>
	/// All four collections are cleared first, so each rebuild replaces earlier rows entirely and
	/// rows held by callers are no longer in them.
	/// </summary>
	private void SetupLeaderboards()
	{
		Leaderboards.Clear();
		TournamentPrizeList.Clear();
		GlobalRankList.Clear();
		PrizeClaimList.Clear();
		
		Leaderboard lb;
		
		List<EventsEvent> lbdata = EB.Sparx.Hub.Instance.EventsManager.GetAllEvents();
		
		LeaderboardItem lbi;

		foreach(EventsEvent e in lbdata)
		{
			//create leaderboards
			lb = new Leaderboard(e);
			
			// Dictionary.Add throws if two events share an id.
			Leaderboards.Add(lb.LeaderboardID, lb);
		}
		
		//create lists
		foreach (EB.Sparx.PrizeBox pbox in EB.Sparx.Hub.Instance.PrizesManager.Prizes)
		{
			foreach (EB.Sparx.RedeemerItem r in pbox.Items)
			{
				// Items with an empty type or type "unknown" are skipped; each remaining item
				// becomes its own claim row sharing its box, so one box can produce several rows.
				if (string.IsNullOrEmpty(r.Type) || r.Type == "unknown") continue;
				lbi = new TournamentPrizeClaimItem(r, pbox.Expiry, pbox, pbox.Reason, pbox.From);
				PrizeClaimList.Add(lbi as TournamentPrizeClaimItem);
			}
		}
		
		// Claim rows are built before this check, so they exist even when there are no events.
		if (Leaderboards.Count <= 0)
		{
			return;
		}
		
		foreach(KeyValuePair<string, Leaderboard> kvpLB in Leaderboards)
		{
			// A leaderboard without the local player gets a zero-score placeholder so
			// CurrentPlayerData is never null afterwards; being added after the constructor's
			// sort, it leaves the list marked unsorted.
			if(kvpLB.Value.CurrentPlayerData == null)
			{
				kvpLB.Value.CurrentPlayerData = new LeaderboardPlayer(0, string.Empty, EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value.ToString(), EB.Sparx.Hub.Instance.LoginManager.LocalUser.FacebookId, 0, LeaderboardItemType.PLAYER, kvpLB.Key);
				kvpLB.Value.AddItem(kvpLB.Value.CurrentPlayerData);
			}
			
			//create prize mapping show every leaderboard
			foreach(EventsEvent.RankedRangesInfo.RankedRange rr in kvpLB.Value.LeaderboardEvent.RankedRanges.RankedRanges)
			{
				lbi = new PrizeListItem(rr.Min,rr.Max,rr.Prizes,rr.Min,kvpLB.Key);
				TournamentPrizeList.Add(lbi as PrizeListItem);
			}
			
			LeaderboardItemType type;
			
			// Top contenders go into the shared GlobalRankList tagged with the event id; the local
			// player among them is typed PLAYER instead of GLOBAL_RANK.
			foreach(EventsEvent.CompetitorRank cr in kvpLB.Value.LeaderboardEvent.TopContenders)
			{
                type = ((cr.IsLocalPlayer) ? LeaderboardItemType.PLAYER : LeaderboardItemType.GLOBAL_RANK);

				lbi = new LeaderboardPlayer(cr.Score, cr.Name, cr.UserID.ToString(), cr.FacebookID, cr.Rank, type, kvpLB.Key);
				GlobalRankList.Add(lbi as LeaderboardPlayer);
			}
		}
	}
}
