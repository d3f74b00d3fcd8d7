/*
 * Shows what the player's cars won in online races while the player was away, and holds helpers
 * that turn streak multipliers into display numbers. On Start the screen adds one scroll row per
 * car, totals the wins, losses, coins and respect, and caches the rewards in the Profile without
 * granting them. It then reports telemetry and tournament stats and marks the screen as shown. The
 * cached rewards are granted only when the player collects or goes back. SetClipping and Update
 * work together to clip and recenter the list after it has been laid out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using EB;
using EB.Sparx;

public static class OnlineRaceUIHelper
{
	public static int GetCurrentDisplayBonus()
	{
		// Uses the current total streak.
		return GetDisplayBonusForStreak(OnlineRaceManager.Instance.GetOnlineRaceTotalStreak());
	}
	
	public static int GetPreviousDisplayBonus()
	{
		// Clamped at zero, so with a streak of 0 the previous bonus equals the current one.
		int streak = OnlineRaceManager.Instance.GetOnlineRaceTotalStreak() - 1;
		if(streak < 0)
			streak = 0;
		return GetDisplayBonusForStreak(streak);
	}
	
	/// <summary>
	/// Turns a multiplier into a whole percentage. For example, a multiplier of 0.25 gives 25.
	/// </summary>
	public static int GetDisplayBonusForStreak(int streak)
	{
		float multiplier = OnlineRaceManager.Instance.GetMultiplierForStreak(streak);
		int displayBonusRounded = Mathf.RoundToInt(multiplier * 100);
		return displayBonusRounded;
	}
	
	public static float GetCurrentMultiplier()
	{
		float current = OnlineRaceManager.Instance.Multiplier;
		// The manager stores only the bonus part. For example, a stored 0.3 returns 1.3.
		float multBase = 1f + current;
		return multBase;
	}
	
	public static float GetMultiplierForStreak(int streak)
	{
		float multiplier = OnlineRaceManager.Instance.GetMultiplierForStreak(streak);
		float multBase = 1f + multiplier;
		return multBase;
	}
	
	public static int GetDisplayBonusPerStreakIncrease()
	{
		// A tuning step of 0.05 per win displays as 5.
		return Mathf.RoundToInt(Tuning.Instance.OnlineRaceMultiplierIncPerWin * 100f);
	}
}

public class OnlineRaceWhileAwayUI : MonoBehaviour 
{
	public GameObject _scrollListItem;
	
	private ScrollListPanel _scrollBar;
	private List<ScrollListItemOnline> _scrollItemList = new List<ScrollListItemOnline>();
	private bool _repositionNow;
	
	private int _totalRewardedCurrency;
	private int _totalRewardedRespect;
	
	private void Awake()
	{
		// The scroll list is built in Awake so that PopulateScreenData in Start can add rows to
		// it.
		InitializeOnlineAwayScrollList(_scrollListItem);
	}
	
	// Use this for initialization
	private void Start () 
	{
		PopulateScreenData();		
		// Apply currency / respect earned to the cache awarding it. 
		Profile.Instance.CacheSoftCurrency("OnlineWAwayCur", _totalRewardedCurrency);
		// The rewards are only cached here. OnCollect grants them.
		Profile.Instance.CacheRespect("OnlineWAwayResp", _totalRewardedRespect);
		
		Hashtable tTelemetry = new Hashtable();
		tTelemetry["respect"] = _totalRewardedRespect;
		tTelemetry["coins"] = _totalRewardedCurrency;
		tTelemetry["totalXp"] = Profile.Instance.XP;
		// The balance does not yet include the cached coins, so they are added to report the total
		// after collection.
		tTelemetry["totalCoins"] = Profile.Instance.SoftCurrency + _totalRewardedCurrency;
		
		// Report while away results to Telemetry
		EB.Telemetry.Event("custom/online_while_away", 1, tTelemetry);
		
		// Report tournament stats
		ReportTournamentStats();
		OnlineRaceManager.Instance.SetWhileAwayRewardScreenDisplayed();
		StartCoroutine(SetClipping());
	}
	
	private void ReportTournamentStats()
	{
		Hashtable tResult = new Hashtable();
		Hashtable tBoxes = new Hashtable();
		Hashtable tPerf = new Hashtable();
		tResult["coins"] = _totalRewardedCurrency;
		tResult["respect"] = _totalRewardedRespect;
		// Send coins and respect as rewards but no boxes til we've defined boxes for online race
		TournamentManager.Instance.Report(tResult, tBoxes, tPerf);
	}
	
	private void InitializeOnlineAwayScrollList(GameObject scrollListItem)
	{
		// Destroy scroll bar if it already exists
		if(_scrollBar != null)
		{
			GameObject.Destroy(_scrollBar.gameObject);
		}
	
		// Any earlier panel was destroyed above, and a fresh copy is loaded from Resources,
		// parented to this screen at unit scale with a fixed local position.
		GameObject panelResource = UnityEngine.Object.Instantiate(Resources.Load("UI/Widgets/ScrollList/ScrollListPanelSimplified")) as GameObject;
		_scrollBar = panelResource.GetComponent<ScrollListPanel>();
		_scrollBar.GridItemPrefab = scrollListItem;
		
		_scrollBar.gameObject.transform.parent = gameObject.transform;
		_scrollBar.gameObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		_scrollBar.gameObject.transform.localPosition = new Vector3(-380, -530, -10.0f);
		
		UIAnchor anchorCenter = _scrollBar.gameObject.AddComponent<UIAnchor>();
		// Looks up the scene object named "Camera" for the anchor. The anchor centres the panel
		// with a 0.06 relative offset.
		anchorCenter.uiCamera = GameObject.Find("Camera").camera;
		anchorCenter.side = UIAnchor.Side.Center;
		anchorCenter.relativeOffset = new Vector2(0.0f, 0.06f);
	}
	
	private void PopulateScreenData()
	{
				int wins = 0;
				int losses = 0;
				// The totals are reset on each call, so the labels and the cached rewards reflect
				// only this run's results.
				_totalRewardedCurrency = 0;
				_totalRewardedRespect = 0;
				
		List<OnlineRaceManager.AwayRaceResult> awayRaces =
			OnlineRaceManager.Instance.CalculateAwayWinLoss(Profile.Instance.TotalAwayTimeSinceLastLogout);
		
		foreach (OnlineRaceManager.AwayRaceResult raceRecord in awayRaces)
		{
			// Thumbnail paths are built from the persistent data folder and the local user id,
			// using the car id for one image and the recipe hash for the other.
			string image = "file://" + Application.persistentDataPath + "/CarThumb_" + Hub.Instance.LoginManager.LocalUserId.Value.ToString () + "_" + raceRecord.CarRecord.carId.ToString() + ".jpg";
			string profileImage = "file://" + Application.persistentDataPath + "/CarThumb_" + Hub.Instance.LoginManager.LocalUserId.Value.ToString () + "_" + raceRecord.CarRecord.recipe.hash.ToString() + ".jpg";
			ScrollListItemOnline newItem = _scrollBar.AddItemToPanel(raceRecord.Wins, raceRecord.Losses, raceRecord.RewardedCurrency, raceRecord.RewardedRespect, image, profileImage, raceRecord.CarRecord.recipe.Name, 2f);
			
			_scrollItemList.Add(newItem);
			
			wins += raceRecord.Wins;
			losses += raceRecord.Losses;
			_totalRewardedCurrency += raceRecord.RewardedCurrency;
			_totalRewardedRespect += raceRecord.RewardedRespect;
		}
		
		if(_scrollItemList.Count > 0)
		{
			// The last row hides its separator.
			_scrollItemList[_scrollItemList.Count - 1].ToggleSeparator(false);
		}
		EB.Util.GetObjectExactMatch(this.gameObject, "LabelMessageWon").GetComponent<UILabel>().text = EB.Localizer.FormatNumber(wins, true);
		EB.Util.GetObjectExactMatch(this.gameObject, "LabelMessageLost").GetComponent<UILabel>().text = EB.Localizer.FormatNumber(losses, true);
		EB.Util.GetObjectExactMatch(this.gameObject, "LabelMessageCurrency").GetComponent<UILabel>().text = EB.Localizer.FormatNumber(_totalRewardedCurrency, true);
		EB.Util.GetObjectExactMatch(this.gameObject, "LabelMessageRespect").GetComponent<UILabel>().text = EB.Localizer.FormatNumber(_totalRewardedRespect, true);
	}
	
	void Update()
	{
		// A one-shot flag set by SetClipping: the list is recentered and the grid repositioned on
		// the next frame after clipping is applied.
		if(_repositionNow)
		{
			_repositionNow = false;
			UIGrid grid = _scrollBar.GetComponentInChildren<UIGrid>();
			UICenterOnChild centeringComponent = _scrollBar.GetComponentInChildren<UICenterOnChild>();
			centeringComponent.Recenter();
			grid.repositionNow = true;
		}
	}
	
	private IEnumerator SetClipping()
	{
		// Delay until container has been set up
		yield return new WaitForEndOfFrame();
		GameObject contents = EB.Util.GetObjectExactMatch(this.gameObject, "contents");
		UIPanel panel = EB.Util.FindComponent<UIPanel>(contents);
		panel.clipping = UIDrawCall.Clipping.SoftClip;
		// clip area x,y = 0 since everything is centered
		// z = 1024 is the panels width though it is 1070 due to the bar magic extending it cropping is taking care of this
		// w = 0 since we are cropping by width
		// x and y are enough to clip it
		panel.clipRange = new Vector4(0.0f, 0.0f, 1024.0f, 0.0f);
		// Hands off to Update, which performs the reposition.
		_repositionNow = true;
	}
	
	private void OnCollect()
	{
		Profile.Instance.GrantAllCachedRewards();
		ScreenManager.Instance.ClosePopup();
	}
	
	/// <summary>
	/// Going back also collects, so the cached rewards are granted whichever way the popup is
	/// closed.
	/// </summary>
	void OnBackClicked()
	{
		OnCollect();
	}
}
