/*
 * Tracks the latest tournament, its prize and message counts and the rest-XP state for the
 * signed-in player. Data arrives from the login payload on connect, from a throttled fetch of the
 * latest tournament, and from server push messages handled in Async. Report and ReportXPFromSpend
 * post scores with player attributes, and their responses refresh rest XP and may announce an XP
 * score to the UI. Disconnect clears the cached tournament and resets the throttle so the next
 * fetch is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;
using EB;
using EB.Analytics;

public class TournamentManager : SubSystem, IRaceReporingClient
{
    public class TournamentInfo {
        public string id;
        public string name;
        public string description;
        public string message;
        public string mainTexture;
        public int starts;
        public int ends;
        public int rank;
        public int score;
        public bool ended;
        public bool isTestTrackEvent;

		public bool prize;

		private List<RaceDB.RACE_TYPE> raceTypes = new List<RaceDB.RACE_TYPE>();
        private List<RaceDB.RACE_MODE> raceModes = new List<RaceDB.RACE_MODE>();

        /// <summary>
        /// Missing fields fall back to the defaults given here, so rank is -1 and ended is false
        /// when the server omits them.
        /// </summary>
        public TournamentInfo(object data) {
            id = Dot.String("id", data, string.Empty);
            name = Dot.String("name", data, string.Empty);
            message = Dot.String("message", data, string.Empty);
            starts = Dot.Integer("starts", data, 0);
            ends = Dot.Integer("ends", data, 0);
            rank = Dot.Integer("rank", data, -1);
            ended = Dot.Bool("ended", data, false);
            score = Dot.Integer("score", data, 0);
            isTestTrackEvent = Dot.Bool("isTestTrackEvent", data, false);
            ArrayList arr = Dot.Array("racemodes", data, new ArrayList());
            // Mode names are matched case-insensitively; non-string items, empty strings and names
            // that do not parse are skipped.
            foreach (object item in arr) {
                string str = item as string;
                if (!string.IsNullOrEmpty(str)) {
                    try {
                        RaceDB.RACE_MODE mode = (RaceDB.RACE_MODE)Enum.Parse(typeof(RaceDB.RACE_MODE), str, true);
                        raceModes.Add(mode);
                    } catch { }
                }
            }

            arr = Dot.Array("racetypes", data, new ArrayList());
            foreach (object item in arr) {
                string str = item as string;
                if (!string.IsNullOrEmpty(str)) {
                    try {
                        RaceDB.RACE_TYPE type = (RaceDB.RACE_TYPE)Enum.Parse(typeof(RaceDB.RACE_TYPE), str, true);
                        raceTypes.Add(type);
                    } catch { }
                }
            }

			int min = Dot.Integer("min", data, 0);
			int max = Dot.Integer("max", data, 0);

			// Prize is decided only for ended tournaments with a nonzero range, and the range is
			// inclusive: with min 1 and max 10, rank 7 wins and the default rank -1 never does.
			// Otherwise prize stays false.
			if (ended && min != 0 && max != 0)
			{
				// see if the user achieved the prize
				this.prize = ((rank >= min) && (rank <= max));
			}

        }

        public bool IsRaceModeIncluded(RaceDB.RACE_MODE mode) {
            return raceModes.Contains(mode);
        }

        public bool IsRaceTypeIncluded(RaceDB.RACE_TYPE type) {
            return raceTypes.Contains(type);
        }

        /// <summary>
        /// A race qualifies only when both its mode and its type appear in the tournament's lists,
        /// so an empty list excludes everything.
        /// </summary>
        public bool IsRaceIncluded(RaceDB.RACE_MODE mode, RaceDB.RACE_TYPE type) {
            return IsRaceModeIncluded(mode) && IsRaceTypeIncluded(type);
        }

        public bool IsActive() {
            return ends > EB.Time.Now;
        }

        /// <summary>
        /// Stored in SecurePrefs under the tournament id, so each tournament keeps its own status;
        /// an id with nothing stored reads as NOT_SEEN.
        /// </summary>
        public TOURNAMENT_SEEN_STATUS SeenStatus
        {
            get {
                return (TOURNAMENT_SEEN_STATUS) SecurePrefs.GetInt(id, ((int)TOURNAMENT_SEEN_STATUS.NOT_SEEN));
            }
            set {
                SecurePrefs.SetInt(id, ((int)value));
            }
        }

        public enum TOURNAMENT_SEEN_STATUS {
            NOT_SEEN,
            SEEN_NEW_TOURNAMENT,
            SEEN_RESULTS
        }

        public ArrayList GetPointMilestones()
        {
            // 1. it set to only return milestone info if the RaceWars event is in progress
            if (RaceWarsManager.Instance.RaceWarsOn)
            {
                // 2. get the point milestones from the RaceWars
                return RaceWarsManager.Instance.PointMilestones;
            }
            else
            {
                // Callers must handle null whenever RaceWars is off.
                return null;
            }
        }
    }

    /// <summary>
    /// Accepts either full or abbreviated keys. With {"c": 5, "e": true}, "current" is missing and
    /// yields -1, so "c" gives 5; "enabled" gives false, so "e" gives true, and Active is true.
    /// With null data, Current is 0 and Enabled is false.
    /// </summary>
    public class RestXp
    {
        public RestXp(Hashtable data = null)
        {
            Current = 0;
            Enabled = false;
            if (data != null)
            {
				// Try both property names, the full one first, then the abbreviated one.
                Current = Dot.Integer("current", data, -1);
	            if (Current == -1)
	            {
	                Current = Dot.Integer("c", data, -1);
	            }
	            Enabled = Dot.Bool("enabled", data, false);
	            if (Enabled == false)
	            {
	                Enabled = Dot.Bool("e", data, false);
	            }
            }
        }

        public int Current { get; private set; }
        public bool Enabled { get; private set; }
        /// <summary>
        /// Current stays -1 only when neither "current" nor "c" is present, which keeps Active
        /// false.
        /// </summary>
        public bool Active { get { return Current >= 0 && Enabled == true; } }
    }

    public const int TEST_TRACK_RACES_TOTAL = 6;

    /// <summary>
    /// Minimum gap between non-forced fetches, compared against differences of EB.Time.Now.
    /// </summary>
    private const int kFetchSeconds = 900;

	/// <summary>
	/// Sent as the "api" field of every report.
	/// </summary>
	private readonly int TournamentAPIVersion = 2;

	private int lastFetch = 0;

    public static TournamentManager Instance { get; private set; }


	public TournamentInfo Latest { get; private set; }

	public int PrizeCount { get; private set; }

    public int MessageCount { get; private set; }

    public RestXp RestXpInfo { get; private set; }

	public override void Initialize(Config config)
	{
        Instance = this;
	}
	
	public override void Connect()
	{
		if(Hub.LoginManager.LoginData != null)
		{
			// Also runs when the login data has no "tournaments" entry: OnFetch then clears Latest
			// and stamps lastFetch, so the throttle holds back the next non-forced Fetch.
			OnFetch(string.Empty, Dot.Object("tournaments", Hub.LoginManager.LoginData, null));
		}
		else
		{
			Fetch();
		}
		
	    State = SubSystemState.Connected;
	}
	
	public override void Disconnect(bool isLogout)
	{
		Latest = null;
        RestXpInfo = new RestXp();
		// A zero stamp makes the next non-forced Fetch pass the throttle check.
		lastFetch = 0;
	}
	
	private void OnFetch(string err, object data)
	{
		Latest = null;

        if (data != null) {
			Latest = new TournamentInfo(data);
			
			
			EB.Debug.Log("There is a latest tournament: " + Latest.name);
			// Counts keep their previous values when the payload omits them.
			PrizeCount = Dot.Integer("prizes", data, PrizeCount);
            MessageCount = Dot.Integer("messages", data, MessageCount);
            RestXpInfo = new RestXp(Dot.Object("restXp", data, null));
		} else {
            RestXpInfo = new RestXp();
        }

		// Stamped on every call, even with null data, which resets the throttle window.
		lastFetch = EB.Time.Now;
	}
	
	public void Fetch()
	{
		Fetch(false, null);
	}
			
	public void Fetch(bool force, EB.Action cb)
	{
		// Throttle: with lastFetch 1000 and Now 1500 the gap of 500 is under 900, so no request is
		// sent and the callback runs at once. A failed request never reaches OnFetch, so lastFetch
		// is unchanged and the next call tries again.
		if(!force && (EB.Time.Now - lastFetch) < kFetchSeconds)
		{
			if(cb != null)
			{
				cb();
			}
			return;
		}
		
		EndPoint endpoint = Hub.ApiEndPoint;
		Request request = endpoint.Get("/tournaments/latest");
		endpoint.Service(request,
			delegate(Response res)
			{
				if(res.sucessful)
				{
					OnFetch(string.Empty, res.result);
				}
				
				// The callback runs whether or not the request succeeded.
				if(cb != null)
				{
					cb();
				}
			}
		);
	}
	
	private void OnFetchPrizes(string err, object data)
	{
		if(data != null)
		{
			PrizeCount = Dot.Integer("prizes", data, PrizeCount);
		}
	}
	
	/// <summary>
	/// The force flag is unused here; every call sends a request.
	/// </summary>
	public void FetchPrizes(bool force = false, EB.Action cb = null)
	{
		EndPoint endpoint = Hub.ApiEndPoint;
		Request request = endpoint.Get("/tournaments/prizecount");
		endpoint.Service(request,
			delegate(Response res)
			{
				if(res.sucessful)
				{
					OnFetchPrizes(string.Empty, res.result);
				}
				
				if(cb != null)
				{
					cb();
				}
			}
		);
	}

	public int GetLastFetchTime()
	{
		return lastFetch;
	}

	#region IRaceReportingClient implementation
    public string DataLookup {
        get {
            return "tournament";
        }
    }

    public bool IsReportingComplete {
        get {
            return true;
        }
    }
    
    /// <summary>
    /// Rest XP is replaced only when data arrives; errors leave the current value in place.
    /// </summary>
    public void OnReportingData(string error, Hashtable data)
    {
        if (data != null) {
            // Update the rest xp values.
            Hashtable tournamentXpData = Dot.Object("restXp", data, null);
            RestXpInfo = new RestXp(tournamentXpData);
        }
    }
    #endregion

    public override void Async(string message, object payload) {
        base.Async(message, payload);

        switch (message.ToLower()) {
            case "addsoft": {
                int value = Dot.Integer("value", payload, 0);
                Profile.Instance.AddSoftCurrency(value);
                break;
            }
            case "addxp": {
                int value = Dot.Integer("value", payload, 0);
                Profile.Instance.AddXP(value);
                break;
            }
            case "fetch": {
                // Schedules a non-forced Fetch after the pushed delay, so the throttle can still
                // skip it.
                int seconds = Dot.Integer("value", payload, 0);
                Coroutines.SetTimeout(Fetch, seconds);
                break;
            }
            case "prizecount": {
                PrizeCount = Dot.Integer("value", payload, PrizeCount);
                break;
            }
            case "messagecount": {
                MessageCount = Dot.Integer("value", payload, MessageCount);
                break;
            }
            case "xpscore": {
                int scorePostedInAction = Dot.Integer("value", payload, 0);
                // Forwards a pushed XP score to UI listeners; having no receiver is allowed.
                ScreenManager.Instance.BroadcastMessage ("OnTournamentXPScore", scorePostedInAction, SendMessageOptions.DontRequireReceiver);
                break;
            }
        }
    }

    public void Report(Hashtable scores, Hashtable actionAttributes, Hashtable playerAttributes) {
        // These attributes always overwrite caller values; only "recipe" is kept if the caller
        // already set it.
        playerAttributes["level"] = Profile.Instance.Level;
        playerAttributes["name"] = Hub.Instance.LoginManager.LocalUser.Name;
        playerAttributes["tutorial"] = !TutorialManager.Instance.IsTutorialCompleted();
        playerAttributes["totalXp"] = Profile.Instance.XP;
        playerAttributes["totalCoins"] = Profile.Instance.SoftCurrency;
        if (!playerAttributes.ContainsKey("recipe"))
        {
            playerAttributes["recipe"] = Profile.Instance.Recipe.ToHashtable();
        }

        Request request = Hub.ApiEndPoint.Post("/tournaments/report");
        request.AddData("api", TournamentAPIVersion);
        request.AddData("scores", scores);
        request.AddData("attributes", actionAttributes);
        request.AddData("player", playerAttributes);
        // Each report carries a fresh nonce.
        request.AddData("nonce", Nonce.Generate());
        Hub.ApiEndPoint.Service(request,
            delegate(Response res) {
                // Only the first entry in "reports" is checked for an XP score. Rest XP is rebuilt
                // whenever a hashtable comes back, so a response without "restXp" resets it to
                // Current 0 and disabled.
                Hashtable result = res.hashtable;
                if (result != null) {
                    ArrayList reports = Dot.Array("reports", result, new ArrayList());
                    if (reports != null && reports.Count > 0) {
                        Hashtable subReport = reports[0] as Hashtable;
                        string type = Dot.String("type", subReport, string.Empty);
                        if (type.ToLower().Equals("xp")) { // This is a score for the XP bar, let the UI know.
                            int actionScore = Dot.Integer("score", subReport, 0);
                            ScreenManager.Instance.BroadcastMessage("OnTournamentXPScore", actionScore, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    Hashtable restXpData = Dot.Object("restXp", result, null);
                    RestXpInfo = new RestXp(restXpData);
                }
            }
        );
    }

	/// <summary>
	/// Spending is reported as an XP score with zero coins, and the purchase details go in the
	/// action attributes.
	/// </summary>
	public void ReportXPFromSpend(int xp, int spentAmount, bool spentHard, string spentOn) {

		// Don't report debug items to server as loss
		if (spentOn == "debug")
		{
			return;
		}

        Hashtable scores = new Hashtable();
        Hashtable actionAttributes = new Hashtable();
        Hashtable playerAttributes = new Hashtable();
        scores["xp"] = xp;
        scores["coins"] = 0;
        actionAttributes["purchase"] = true;
        actionAttributes["amount"] = spentAmount;
        actionAttributes["hard"] = spentHard;
        actionAttributes["bought"] = spentOn;
        Report(scores, actionAttributes, playerAttributes);
    }

	public bool ShowTestTrack()
	{
        // Requires a cached tournament that has not yet ended and is flagged as a test-track
        // event.
        if (Latest != null && Latest.IsActive() && Latest.isTestTrackEvent) 
			return true;
				 
		return false;
	}

	public bool IsEventTestTrack(string eventId)
	{
		return Latest != null && Latest.id == eventId && Latest.isTestTrackEvent;
	}

	public int GetEPForTestTrack(MapManager.Class tier, int raceIndex)
	{
		// Make sure the races are properly bounded.
		raceIndex = Mathf.Max(0, raceIndex);
		// Clamps the index into the table: with six entries, -2 becomes 0 and 9 becomes 5.
		raceIndex = Mathf.Min(Tuning.Instance.EventPointsPerTrack.Length - 1, raceIndex);

		int eventPoints = Tuning.Instance.EventPointsPerTrack[raceIndex];
		// Tier values start at 1, so tier 1 reads the first multiplier. For example, 100 points
		// times 1.5 rounds to 150.
		float eventMultiplier = Tuning.Instance.EventPointsMultipliers[(int)tier - 1]; 
		return Mathf.RoundToInt(eventPoints * eventMultiplier);
	}

	public int GetTestEventTotalEP()
	{
		// Uses the tournament score as the test-event total, or 0 when no tournament is cached.
		return Latest != null ? Latest.score : 0;
	}
}
