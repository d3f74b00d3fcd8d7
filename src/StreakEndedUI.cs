/*
 * A popup shown when an online streak is ending, offering to continue it for hard currency or let
 * it go. OnStart fills the bonus, streak, cost and bonus XP labels, sets up the streak bar and
 * reveals the stamps one by one. Before ClosePopup, the chosen button goes into _pressedButton: OK
 * after a successful paid continue, CANCEL on decline, CLOSE on back or close. SetCallback stores
 * the handler that receives it.
 */
using UnityEngine;
using System.Collections;

public class StreakEndedUI : PopupScript 
{
	public StampAnimation[] stampAnimations = new StampAnimation[0];
	public float[] stampAnimationDelays = new float[0];
	
	protected override void OnStart()
	{
		base.OnStart();
		
		EB.UIUtils.SetLabelContents(EB.Util.GetObjectExactMatch(gameObject, "LabelBonusValue"), EB.Localizer.Format("ID_UI_MAP_ONLINE_BONUS", OnlineRaceUIHelper.GetCurrentDisplayBonus()));
		EB.UIUtils.SetLabelContents(EB.Util.GetObjectExactMatch(gameObject, "LabelStreakValue"), OnlineRaceManager.Instance.GetOnlineRaceTotalStreak());
		
		GameObject continueButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonContinue");
		if(continueButton != null)
		{
			// The cost depends on the current total streak. The label shows the XP that the same
			// spend grants, with no decimals, matching the amount OnContinue awards.
			int hard = Tuning.Instance.GetOnlineRaceStreakContinueCost(OnlineRaceManager.Instance.GetOnlineRaceTotalStreak());
			EB.UIUtils.SetLabelContents(continueButton, "LabelCost", hard.ToString());
			GameObject xpLabelGO = EB.Util.GetObjectExactMatch(gameObject, "XPLabel");
			if(xpLabelGO != null)
			{
				UILabel lbl = xpLabelGO.GetComponent<UILabel>();
				if(lbl != null)
				{
					lbl.text = "ID_UI_HUD_BONUS";
					lbl.text = lbl.text + " +" + string.Format("{0:0}", Economy.CalculateXPForHardSpent(hard, true));
				}
			}
		}
		
		GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "StreakProgress");
		if(obj != null)
		{
			StreakProgress sprog = obj.GetComponent<StreakProgress>();
			if(sprog != null)
			{
				// Unlike the results screen, which passes the streak minus one, this passes the
				// full streak.
				sprog.Init(4, OnlineRaceManager.Instance.GetOnlineRaceTotalStreak(), EB.Util.GetObjectExactMatch(gameObject, "bestStreak"), true, false, false);
			}
		}
		
		GameObject maxLbl = EB.Util.GetObjectExactMatch(gameObject, "LabelBonusMaxedOut");
		// The maxed-out label, like the Animate2 stamp, appears only when the multiplier is at its
		// maximum.
		NGUITools.SetActive(maxLbl, OnlineRaceManager.Instance.IsMultiplierMax);
				
		for (int i = 0; i < stampAnimations.Length; i++)
		{
			if (stampAnimations[i] != null)
			{
				NGUITools.SetActive(stampAnimations[i].gameObject, false);
			}
		}
		
		StartCoroutine("DoAnimations");
	}
	
	private IEnumerator DoAnimations()
    {
	    for (int i = 0; i < stampAnimations.Length; i++)
	    {
			float delay = 0.0f;
			if(i < stampAnimationDelays.Length)
			{
				delay = stampAnimationDelays[i];
			}
			// Each stamp waits its own delay, or none when the delays array is shorter.
			yield return new WaitForSeconds(delay);
	        if (stampAnimations[i] != null)
	        {
				if(stampAnimations[i].name != "Animate2" || OnlineRaceManager.Instance.IsMultiplierMax)
	            {
					stampAnimations[i].Begin(1.0f);	
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the callback
	/// </summary>
	public void SetCallback(EB.Action<CALLBACK_BUTTON> callback)
	{
		_callback = callback;
	}

	public void OnBackClicked()
	{
		Close(gameObject);
	}
	
	private void OnDecline(GameObject caller)
	{
		// Declining clears all online race state before reporting CANCEL.
		OnlineRaceManager.Instance.ResetAll();
		_pressedButton = CALLBACK_BUTTON.CANCEL;
		ClosePopup();
	}

	private void OnContinue(GameObject caller)
	{
		// The blocking overlay covers the wallet request. The result callback hides it first, on
		// success and on failure.
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
		
		// The XP granted here comes from the cost of the current streak, matching the button.
		int cost = Tuning.Instance.GetOnlineRaceStreakContinueCost(OnlineRaceManager.Instance.GetOnlineRaceTotalStreak());
		int xpAward = Economy.CalculateXPForHardSpent(cost, true);
		
		// On success the race is marked WON and the expiry timer restarts, so the streak carries
		// on. On failure the store popup opens and this popup stays open with no button recorded.
		WalletListener.Instance.Debit(cost, "extend_streak", xpAward, EB.SafeAction.Wrap<bool>(this,
            (result) =>
            {
            	ScreenManager.Instance.HideBlockingOperationUI();
            	if (result)
				{
					_pressedButton = CALLBACK_BUTTON.OK;
					
					// Update client state to "WON"
					OnlineRaceManager.Instance.RaceState = OnlineRaceManager.RACE_STATE.WON;
					// Add time expiry
					OnlineRaceManager.Instance.ResetTimer();
					
					Hashtable eventArgs = new Hashtable();
					eventArgs["hard"] = cost;
					eventArgs["xp"] = xpAward;
					eventArgs["totalXp"] = Profile.Instance.XP;
					eventArgs["totalCoins"] = Profile.Instance.SoftCurrency;

					Telemetry.Event("custom/online_race_streak_continue", 1, eventArgs);
					
					ClosePopup();
				}
				else
				{
					ScreenManager.Instance.OpenPopup("StoreCurrencyUI");
				}
			}));
	}
	
	protected override void Close(GameObject caller) 
	{
		// Back and close both report CLOSE, which the results screen's restart handler treats as
		// neither continue nor decline.
		_pressedButton = CALLBACK_BUTTON.CLOSE;
		ClosePopup();
	}
}
