/*
 * Coordinates social-platform challenges: it loads achievement and leaderboard descriptions once
 * the local user is signed in, lists incoming challenges with their titles and challenger
 * profiles, and offers the player popups to challenge friends after a score or achievement is
 * reported. Reporting a score or achievement asks the hub's GameCenterManager for challengeable
 * players, and the reply fills friendProfilesForChallenge under a prefixed achievement or
 * leaderboard id. GameCenterChallengeDisplayUI then picks one pending key, opens a popup, and the
 * popup callbacks issue or drop the challenge and remove the key. The _uiDisplayed flag keeps one
 * popup chain open at a time, and MarkScreenClosed clears it half a second after the chain ends.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;

public class GameCenterChallengeManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; a later instance's Awake replaces it.
	/// </summary>
	public static GameCenterChallengeManager Instance { get; private set; }
	
	/// <summary>
	/// convenience class to hold leaderboard data
	/// </summary>
	public class Leaderboard
	{
		public string id = string.Empty;
		public string title = string.Empty;
	}

	/// <summary>
	/// Challenge inner class to remember challenge data
	/// </summary>
	public class Challenge
	{
		public enum ChallengeType
		{
			Achievement,
			Score,
		}

	    public string           challengerId;       // GameCenter Player ID for Challenger
		public IUserProfile 	challengerProfile;  // To contain the challengerID's IUserProfile
		public ChallengeType    challengeType;      // Is it a challenge for an achievement?
	    public string	        id;                 // Achievement id or leaderboard id
		public ulong 	        targetValue;        // score to beat
		public string           message;            // message sent with challenge
		public double 	        time;               // time challenge was issued
		public string 	        title;              // title to display for challenge
	}

	private EB.Sparx.GameCenterConfig _config;
	
	/// <summary>
	/// Keyed by prefixed achievement id or leaderboard id; each entry holds the friends who can be
	/// challenged and stays until the challenge is issued or declined.
	/// </summary>
	private Dictionary<string, List<IUserProfile>> 	friendProfilesForChallenge;
	private List<IAchievementDescription> 			achievementData;
	private List<Leaderboard> 						leaderboardData;
	private Dictionary<string, int>					scoresToChallenge;							// reported scores per leaderboard, kept for challenges
	private List<Challenge> 						activeChallengeData;											// to store the active challenge not yet acknowledged

	public List<Challenge> ActiveChallengeData
	{
		get { return activeChallengeData; }		
	}
	
	/// <summary>
	/// Awake
	/// </summary>
	public void Awake()
	{
		// Collections are created here rather than in Start so that callers running before Start
		// can use them; achievementData and leaderboardData stay null until loaded, which Update
		// and RefreshReceivedChallenges test for.
		Instance = this;
	
		friendProfilesForChallenge = new Dictionary<string, List<IUserProfile>>();
		scoresToChallenge = new Dictionary<string, int>();
		activeChallengeData = new List<Challenge>();
	}
	
	public void Start()
	{
		// The config supplies the prefixes that build every leaderboard and achievement key, so
		// those keys need Start to have run.
		_config = EB.Sparx.Hub.Instance.Config.GameCenterConfig;
	}
	
	/// <summary>
	/// These stay true once set, so each load is started at most once per instance even if its
	/// callback never arrives.
	/// </summary>
	private bool _initializingAchievements = false;
	private bool _initializingLeaderboards = false;
	private bool _challengesChecked = false;
	private bool _uiDisplayed = false;
	
	/// <summary>
	/// Update this instance
	/// </summary>
	void Update()
	{
		// Polled each frame so that loading starts as soon as authentication finishes, whenever
		// that happens.
		if (achievementData == null && !_initializingAchievements && UnityEngine.Social.localUser.authenticated)
		{
			InitializeAchievements();
		}

		if (leaderboardData == null && !_initializingLeaderboards && UnityEngine.Social.localUser.authenticated)
		{
			InitializeLeaderboards();
		}
	}
	
	public void RefreshReceivedChallenges()
	{
		// Titles are looked up in the loaded data, so the request is skipped until both lists
		// exist.
		if (UnityEngine.Social.localUser.authenticated&&achievementData!=null&&leaderboardData!=null)
		{
			EB.Sparx.Hub.Instance.GameCenterManager.GetActiveChallenges((res)=>OnActiveChallenges(res));
		}
	}

	void OnActiveChallenges(object res)
	{
		// Reading "challenges" as null leaves the current list untouched; otherwise the list is
		// rebuilt from scratch.
		var challenges = EB.Dot.Array("challenges", res, null);

		if (challenges != null)
		{
			List<string> challengerIds = new List<string>();
			activeChallengeData.Clear();
			foreach(var challenge in challenges)
			{
				Challenge challengeData 	= new Challenge();
				challengeData.challengerId  = EB.Dot.String("issuer", challenge, string.Empty);
				// A failed parse leaves the value at 0 rather than throwing.
				double.TryParse(EB.Dot.String("time", challenge, string.Empty), out challengeData.time);
				challengeData.id            = EB.Dot.String("identifier", challenge, string.Empty);
				challengeData.message       = EB.Dot.String("message", challenge, string.Empty);
				ulong.TryParse(EB.Dot.String("score", challenge, string.Empty), out challengeData.targetValue);

				string challengeTypeString  = EB.Dot.String("type", challenge, string.Empty);
				// The type string is matched against the enum names without regard to case, so
				// "SCORE" or "score" both select Score; any other value is logged, yet the entry
				// is still added below with the enum's default type, Achievement, and no title.
				if (challengeTypeString.ToLower().Equals(Challenge.ChallengeType.Score.ToString().ToLower()))
				{
					challengeData.challengeType = Challenge.ChallengeType.Score;
					foreach(var leaderboard in leaderboardData) {
						if (leaderboard.id.Equals(challengeData.id)) {
							// The target is formatted as hundredths of a second, so a target of
							// 12345 is passed as 12345 hundredths before it goes into the
							// localized title.
							string leaderboardScore = EB.Localizer.FormatTimeHundredthsSeconds((int)challengeData.targetValue);
							challengeData.title = EB.Localizer.Format ("ID_UI_GAMECENTERCHALLENGE_SCORE_CHALLENGER_TITLE", leaderboardScore, leaderboard.title);
							break;
						}
					}
					EB.Debug.Log("Retrieved score challenge details: challengerId = " + challengeData.challengerId +
								", issued at = " + challengeData.time + 
								", for leaderboard " + challengeData.id +
								", with score " + challengeData.targetValue ); 
				} else if (challengeTypeString.ToLower().Equals(Challenge.ChallengeType.Achievement.ToString().ToLower()))
				{
					challengeData.challengeType = Challenge.ChallengeType.Achievement;
					foreach(var achievement in achievementData)
					{
						if (achievement.id.Equals(challengeData.id))
						{
							challengeData.title = achievement.title;
							break;
						}
					}
					EB.Debug.Log("Retrieved achievement challenge details: challengerId = " + challengeData.challengerId +
								", issued at = " + challengeData.time + 
								", for achievement " + challengeData.id);
				}
				else {
					EB.Debug.LogError("Unknown challenge type: " + challengeTypeString);
				}
				
				activeChallengeData.Add(challengeData);
				challengerIds.Add(challengeData.challengerId);
			}

			string[] challengerArray = {}; 
			challengerArray = challengerIds.ToArray();
			
			// Profiles load asynchronously and are attached by matching challengerId, so
			// challengerProfile stays null until the callback runs and also if no profile comes
			// back.
			UnityEngine.Social.LoadUsers(challengerArray,  delegate (IUserProfile[] profiles) {
				
				foreach(var challenge in activeChallengeData) {
					foreach(var profile in profiles) {
						if (challenge.challengerId.Equals(profile.id)) {
							challenge.challengerProfile = profile;
							break;
						}
					}
				}
			});
			
			// Sent right away, before the profiles load.
			ScreenManager.Instance.BroadcastMessage("UpdateMessageBadge");
		}
	}
	
	public void DeclineChallenge(Challenge challenge)
	{
		// A challenge is identified by its id and challenger id together; the break right after
		// Remove keeps the enumeration from going on over a changed list.
		foreach (var challengeDatum in activeChallengeData) 
		{
			if (challenge.id.Equals(challengeDatum.id)&&challenge.challengerId.Equals(challengeDatum.challengerId))
			{
				activeChallengeData.Remove(challengeDatum);
				break;
			}
		}
		
		// The decline goes to the hub even when no matching local entry was found.
		EB.Sparx.Hub.Instance.GameCenterManager.DeclineChallenge(challenge.challengerId, challenge.id);	

		ScreenManager.Instance.BroadcastMessage("UpdateMessageBadge");
	}

	/// <summary>
	/// Initializes the achievements for the GameCenterManager 
	/// </summary>
	private void InitializeAchievements()
	{
		_initializingAchievements = true;
		Social.LoadAchievementDescriptions(delegate (IAchievementDescription[] achievements) 
	    {
			EB.Debug.Log("achievements loaded");

			// Filled inside the callback, so achievementData stays null, and challenge refreshes
			// stay blocked, until the descriptions arrive.
			achievementData = new List<IAchievementDescription>(achievements);
		});
	}


	private void InitializeLeaderboards()
	{
		_initializingLeaderboards = true;
		// The list exists before any title arrives, so OnLeaderboardTitle can match against the
		// entries added below.
		leaderboardData = new List<Leaderboard>();

		foreach(Leaderboards.LeaderboardIndex li in System.Enum.GetValues(typeof(Leaderboards.LeaderboardIndex)))
		{
			InitLeaderboard(li);
		}
	}

	/// <summary>
	/// convenience method to load global leaderboard data
	/// </summary>
	private void InitLeaderboard(Leaderboards.LeaderboardIndex leaderboardIndex)
	{
		if (leaderboardData != null)
		{
			Leaderboard leaderboardDatum = new Leaderboard();
			// The id is the config prefix followed by the enum's integer value, so with prefix P,
			// index 3 gives "P3"; score reports and challenge replies use the same form.
			leaderboardDatum.id = (_config.LeaderboardPrefix + (int)leaderboardIndex);
			leaderboardDatum.title = string.Empty;

			// Titles come back asynchronously and are matched by category id, so an entry keeps an
			// empty title until its callback arrives.
			EB.Sparx.Hub.Instance.GameCenterManager.GetLeaderboardTitle((int)leaderboardIndex, OnLeaderboardTitle);

			leaderboardData.Add(leaderboardDatum);
		
		}
		

	}

	private void OnLeaderboardTitle(string categoryId, string title)
	{
		foreach(var leaderboard in leaderboardData)
		{
		    if (leaderboard.id.Equals(categoryId))
		    {
		        leaderboard.title = title;
				break;
		    }
		}	
	}

	public void OnScoreReported(int leaderboardId, int score)
	{
		EB.Debug.Log("on score reported: " + _config.LeaderboardPrefix + leaderboardId);
		// A later score on the same leaderboard overwrites the earlier one;
		// GetLeaderboardToChallenge treats a key as a leaderboard only while an entry for it is
		// here.
		scoresToChallenge[_config.LeaderboardPrefix + leaderboardId] = score;
		string defaultMsg = EB.Localizer.Format ("ID_UI_GAMECENTERCHALLENGE_DEFAULT_MSG_SCORE");

		EB.Sparx.Hub.Instance.GameCenterManager.StartScoreChallengeFlow(leaderboardId, score, defaultMsg, (res)=>OnScoreChallengeablePlayers(res));

	}

	private void OnScoreChallengeablePlayers(object res)
	{
		if (res != null)
		{
			var lbCategory = EB.Dot.String("lbCategory", res, string.Empty);
			EB.Debug.Log("OnScoreChallengeablePlayers for: " + lbCategory);
			var players = EB.Dot.Array("players", res, null);
			if (players != null)
			{
				// The reply's lbCategory becomes the key, and a newer reply for the same key
				// replaces the earlier list.
				friendProfilesForChallenge[lbCategory] = new List<IUserProfile>();
				string[] playerIds = (string[])players.ToArray(typeof(string));
				foreach(var playerId in playerIds) {
					EB.Debug.Log("found player " + playerId);
				}

				// The profiles are added when they load, so the list may stay empty for a while
				// after the key appears.
				UnityEngine.Social.LoadUsers(playerIds, delegate (IUserProfile[] profiles) {
					EB.Debug.Log("Loaded users from Social API! Adding to friendProfilesForChallenge["+lbCategory+"]");
				
					
					foreach (var profile in profiles)
					{
						EB.Debug.Log(profile.userName);
						friendProfilesForChallenge[lbCategory].Add(profile);					
					}
					
				});
			}
		}
	}
	
    /// <summary>
    /// notification that an achievement is posted so that we can check to see if it
    /// is one that we should allow for challenges.
    /// </summary>
    public void OnAchievementPosted(string achievementId)
	{
		EB.Debug.Log("OnAchievementPosted: " + achievementId);
		char[] delimiter 	= new char[] { '&' };
		// The tuning value is a list of ids joined by '&'; empty pieces are dropped, so "a&&b"
		// yields a and b.
		string[] achievements = Tuning.Instance.achievementsToChallenge.Split(delimiter, System.StringSplitOptions.RemoveEmptyEntries);
		foreach (var achievement in achievements) {
			// an achievement for a challenge has been posted!
			if (achievement.Equals(achievementId))
			{
				// Challenge keys carry the config prefix, and GetAchievementToChallenge checks for
				// that prefix when picking keys.
				string reportedAchievementName = _config.AchievementPrefix + achievementId;
		        EB.Debug.Log("Checking for challengeable friends for achievement: " + reportedAchievementName);

				string defaultMsg = EB.Localizer.Format ("ID_UI_GAMECENTERCHALLENGE_DEFAULT_MSG_ACHIEVEMENT");
				EB.Sparx.Hub.Instance.GameCenterManager.StartAchievementChallengeFlow(reportedAchievementName, defaultMsg, (res)=>OnAchievementChallengeablePlayers(res));
				break;
			}
		}
	}

	private void OnAchievementChallengeablePlayers(object res)
	{
		if (res != null) {
			var reportedAchievement = EB.Dot.String("achievementName", res, string.Empty);
			EB.Debug.Log("OnAchievementChallengeablePlayers for: " + reportedAchievement);
			var players = EB.Dot.Array("players", res, null);
			if (players != null)
			{

			friendProfilesForChallenge[reportedAchievement] = new List<IUserProfile>();
			string[] playerIds = (string[])players.ToArray(typeof(string));
			foreach(var playerId in playerIds) {
				EB.Debug.Log("found player " + playerId);
			}

			UnityEngine.Social.LoadUsers(playerIds, delegate (IUserProfile[] profiles) {
				EB.Debug.Log("Loaded users from Social API for achievement " + reportedAchievement);

				
				foreach (var profile in profiles)
				{
					EB.Debug.Log(profile.userName);
					friendProfilesForChallenge[reportedAchievement].Add(profile);					
				}

				// The popup opens automatically only while the garage screen is open; otherwise
				// the key waits for a later call to GameCenterChallengeDisplayUI.
				if (ScreenManager.Instance.IsScreenOpen("GarageUI"))
				{
					GameCenterChallengeDisplayUI();
				}

			});
			}
		} 
		else {
			EB.Debug.Log("res is null!!!!");
		}
	}
	
	public void IssueChallengeAchievement(string reportedAchievement, IUserProfile[] players, string message)
	{
	    if (friendProfilesForChallenge.ContainsKey(reportedAchievement))
	    {
			// remove from list so we won't issue the challenge again
	        friendProfilesForChallenge.Remove(reportedAchievement);

			string friendsString = string.Empty;
			string delimiter = ";";
			foreach(var friend in players)
			{
				// Ids are joined with ';', so two friends a and b give "a;b;", which the trim
				// turns into "a;b"; an empty array gives an empty string.
				friendsString += friend.id + delimiter;	
			}
			friendsString = friendsString.TrimEnd(delimiter.ToCharArray());
			EB.Debug.LogWarning("Issuing achievement challenge with playerstring: " + friendsString);
			
			EB.Sparx.Hub.Instance.GameCenterManager.IssueChallengeAchievement(reportedAchievement, friendsString, message);	
		}
		else
		{
	        EB.Debug.LogError("Attempted to issue a challenge for an achievement that we don't about! " + reportedAchievement);
		}
	}

	public void IssueChallengeScore(string categoryId, IUserProfile[] players, string message)
	{
	    // As with achievements, the key must still be pending, and removing it stops the same
	    // leaderboard from being offered again.
	    if (friendProfilesForChallenge.ContainsKey(categoryId))
	    {
			// remove from list so we won't issue the challenge again
	        friendProfilesForChallenge.Remove(categoryId);

			string friendsString = string.Empty;
			string delimiter = ";";
			foreach(var friend in players)
			{
				friendsString += friend.id + delimiter;	
			}
			friendsString = friendsString.TrimEnd(delimiter.ToCharArray());
			EB.Debug.LogWarning("Issuing achievement challenge with playerstring: " + friendsString);
			
			EB.Sparx.Hub.Instance.GameCenterManager.IssueChallengeScore(categoryId, friendsString, message);	
		}
		else
		{
	        EB.Debug.LogError("Attempted to issue a challenge for a leaderboard that we don't about! " + categoryId);
		}
	}
	
	private void DeclineToChallenge(string id)
	{
		// Removing the key stops the item from being offered again; without an issued challenge
		// nothing goes to the hub.
		if (friendProfilesForChallenge.ContainsKey(id))
		{
			friendProfilesForChallenge.Remove(id);			
		}		
	}

	private bool ShouldDisplayChallenge()
	{
		// A popup is allowed only when none is in progress and at least one key is pending.
		return ((!_uiDisplayed) && (friendProfilesForChallenge.Count > 0));
	}
	
	/// <summary>
	/// finds the next displayable challengeable achievement
	/// </summary>
	/// <returns>
	/// The <see cref="IAchievementDescription"/>.
	/// </returns>
	IAchievementDescription GetAchievementToChallenge()
	{
		if (achievementData != null) {
			// Only the first key with the achievement prefix is checked: the break below ends the
			// search whether or not that key matches a loaded description, so any later
			// achievement keys are not reached.
			foreach (var achievementPosted in friendProfilesForChallenge.Keys) {
				EB.Debug.Log("key is " + achievementPosted);
				if (achievementPosted.StartsWith(_config.AchievementPrefix)) {
					foreach (var achievement in achievementData) {
						EB.Debug.Log ("achievement is " + achievement.id);
						if (achievement.id.Equals(achievementPosted)) {
			                return achievement;
							
						}
					}
					break;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// finds the next displayable challengeable leaderboard
	/// </summary>
	/// <returns>
	/// The <see cref="Leaderboard"/>.
	/// </returns>
	Leaderboard GetLeaderboardToChallenge()
	{
		if (leaderboardData != null) {
			foreach (var leaderboardPosted in friendProfilesForChallenge.Keys) {
	            EB.Debug.Log ("key is " + leaderboardPosted);
				// A key counts as a leaderboard only if a reported score is stored for it, which
				// also tells it apart from achievement keys.
				if (scoresToChallenge.ContainsKey(leaderboardPosted)) {
					foreach (var leaderboard in leaderboardData) {
						if (leaderboard.id.Equals(leaderboardPosted)) {
			                return leaderboard;
						}
					}
				}
			}
		}
		return null;
	}
	
// assumes called when we are in the garage
	public void GameCenterChallengeDisplayUI()
	{
		// Achievements take priority over leaderboards; if the achievement popup fails to open,
		// the leaderboard check still runs.
		if (ShouldDisplayChallenge())
		{
			IAchievementDescription aD = GetAchievementToChallenge();
			// we've found an achievement in the list of challengeable achievements
			if (aD != null) 
			{
				GameObject go = ScreenManager.Instance.OpenPopup ("GameCenterChallengePopupUI",true);
				if (go != null)
				{
					GameCenterChallengePopupUI gcCPUI = go.GetComponent<GameCenterChallengePopupUI>();
					gcCPUI.SetAchievementData(aD);
					gcCPUI._callback = OnChallengeFriendsAchievement;
					_uiDisplayed = true;
					return;
				}
			}
			

			Leaderboard ld = GetLeaderboardToChallenge(); 

			// we've found an imporved leaderboard score in the list of challengeable leaderboards
			if (ld != null) 
			{
				GameObject go = ScreenManager.Instance.OpenPopup ("GameCenterChallengePopupUI",true);
				if (go != null)
				{
					GameCenterChallengePopupUI gcCPUI = go.GetComponent<GameCenterChallengePopupUI>();
					// The popup gets the stored score for the chosen leaderboard, so the key must
					// still be in scoresToChallenge here.
					gcCPUI.SetScoreData(ld, scoresToChallenge[ld.id]);
					gcCPUI._callback = OnChallengeFriendsScore;
					_uiDisplayed = true;
					return;
				}
			}
		}
	}
	
	private void OnChallengeFriendsAchievement(PopupScript.CALLBACK_BUTTON button)
	{
		// The item is looked up again rather than stored, which relies on the pending keys being
		// unchanged since the popup opened so that the same achievement comes back.
		IAchievementDescription aD = GetAchievementToChallenge();
	    if (button == PopupScript.CALLBACK_BUTTON.OK)
	    {
			GameObject go = ScreenManager.Instance.OpenPopup ("GameCenterChallengeSelectFriendsUI", false);
			if (go != null)
			{
				GameCenterChallengeSelectFriendsUI cSFUI = go.GetComponent<GameCenterChallengeSelectFriendsUI>();
				// The first argument is true for the achievement flow and false for the score
				// flow.
				cSFUI.Init(true, friendProfilesForChallenge[aD.id], OnChallengeFriendsSelectedAchievement);
			}
	    }
	    else
	    {
			DeclineToChallenge(aD.id);			
			
			// The flag is cleared after a short delay rather than at once.
			StartCoroutine(MarkScreenClosed());
		}
	}

	void OnChallengeFriendsSelectedAchievement(List<IUserProfile> challengedFriends, string message)
	{
		// The chain ends here either way: no friends selected counts as declining, otherwise the
		// challenge is issued, and both paths close the picker and schedule the flag reset.
		IAchievementDescription aD = GetAchievementToChallenge();

		if ((challengedFriends == null)||(challengedFriends.Count == 0))
		{
			DeclineToChallenge(aD.id);
			ScreenManager.Instance.ClosePopup("GameCenterChallengeSelectFriendsUI");
			StartCoroutine(MarkScreenClosed());
			return;
		}

		IssueChallengeAchievement(aD.id, challengedFriends.ToArray(), message);

		ScreenManager.Instance.ClosePopup("GameCenterChallengeSelectFriendsUI");
		
		StartCoroutine(MarkScreenClosed());
	}

	private void OnChallengeFriendsScore(PopupScript.CALLBACK_BUTTON button)
	{
		// Re-derived the same way as in the achievement flow; this local hides the leaderboardData
		// field.
		var leaderboardData = GetLeaderboardToChallenge();
		if (button == PopupScript.CALLBACK_BUTTON.OK) {
			GameObject go = ScreenManager.Instance.OpenPopup ("GameCenterChallengeSelectFriendsUI", false);
			if (go != null) {
				GameCenterChallengeSelectFriendsUI cSFUI = go.GetComponent<GameCenterChallengeSelectFriendsUI>();
				cSFUI.Init(false, friendProfilesForChallenge[leaderboardData.id], OnChallengeFriendsSelectedScore);
			}
		}
		else {
			DeclineToChallenge(leaderboardData.id);			
			
			StartCoroutine(MarkScreenClosed());
		}
	}

	void OnChallengeFriendsSelectedScore(List<IUserProfile> challengedFriends, string message)
	{
		var leaderboardData = GetLeaderboardToChallenge();
		if ((challengedFriends == null)||(challengedFriends.Count == 0))
		{
			DeclineToChallenge(leaderboardData.id);
			ScreenManager.Instance.ClosePopup("GameCenterChallengeSelectFriendsUI");
			StartCoroutine(MarkScreenClosed());
			// Dropping the stored score as well means the leaderboard is not offered again until a
			// new score is reported.
			scoresToChallenge.Remove(leaderboardData.id);
			return;
		}
		
		IssueChallengeScore(leaderboardData.id, challengedFriends.ToArray(), message);
		
		ScreenManager.Instance.ClosePopup("GameCenterChallengeSelectFriendsUI");
		
		scoresToChallenge.Remove(leaderboardData.id);
		StartCoroutine(MarkScreenClosed());
	}
	
	private IEnumerator MarkScreenClosed()
	{
		// Half a second passes before _uiDisplayed clears, so another popup cannot open until
		// then.
		yield return new WaitForSeconds(0.5f);
		_uiDisplayed = false;
	}
}
