/*
 * Decides, for each intro popup, whether it may open now. The abstract base checks the shared
 * rules: the tutorial is finished, the named background screen is active, and the show-once rule
 * against PopupSequenceManager.PopupsShown. Each subclass adds its own feature check and sets
 * SkipThisPopup when the popup should be passed over. Returning false without that flag leaves the
 * sequence rechecking the same entry on later frames.
 */
using UnityEngine;

public class ShowMOTD : PopupShowConditions
{
	public override bool CheckShowConditions ()
	{
		if(!base.CheckShowConditions())
		{
			return false;
		}

		if(EB.Sparx.Hub.Instance.MOTDManager.Templates.Count > 0)
		{
			return true;
		}
		SkipThisPopup = true;
		return false;
	}
}

public class ShowDailyReward : PopupShowConditions {
    public override bool CheckShowConditions() {
        if (!base.CheckShowConditions()) {
            return false;
        }
		// While the first gacha tutorial step is unlocked but the second is not, false is returned
		// without the skip flag, so the sequence waits instead of moving past the reward.
		bool isGachaTutorialActive = UnlocksManager.Instance.IsUnlocked("tutorial_gacha_1") && !UnlocksManager.Instance.IsUnlocked("tutorial_gacha_2");

		if (isGachaTutorialActive) {
			return false;
		}

        DailyRewardManager.Instance.GetRewards();

        if (DailyRewardManager.Instance.UserHasSeenRewards || !DailyRewardManager.Instance.IsCollectable) {
            SkipThisPopup = true;
            return false;
        }

        return true;
    }
}

public class ShowTournament : PopupShowConditions {
    public override bool CheckShowConditions() {
        if (!base.CheckShowConditions()) {
            return false;
        }

		// Tournaments popup disabled
		SkipThisPopup = true;
        return false;
    }
}

public class ShowFlashSale : PopupShowConditions
{
	public override bool CheckShowConditions ()
	{
		if(!base.CheckShowConditions())
		{
			return false;
		}

		if(!FlashSaleManager.Instance.ActiveSale.IsActive)
		{
			SkipThisPopup = true;
			return false;
		}
		return true;
	}
}

public class ShowLevelUp : PopupShowConditions
{
    public override bool CheckShowConditions() {
        if (!base.CheckShowConditions()) {
            return false;
        }

        if (Profile.Instance.NumOfLevelUpPopups <= 0) {
            SkipThisPopup = true;
            return false;
        }

        return true;
    }
}

public class ShowControlUI : PopupShowConditions 
{
	public virtual EBGamepad.GAMEPAD_TYPE controlType { get { return EBGamepad.GAMEPAD_TYPE.KEYBOARD | EBGamepad.GAMEPAD_TYPE.MOUSE; } }

	public override bool CheckShowConditions()
	{
		if(!base.CheckShowConditions() )
		{
			return false;
		}

		// A bit test against the mask: with GamepadType MOUSE, the default KEYBOARD|MOUSE mask
		// gives nonzero and passes, while the keyboard-only subclass gives zero and skips.
		bool controlAvailable = ((EBGamepad.Instance.GamepadType & controlType) != 0);

		if(Profile.Instance.ShowedControlsUI == false && controlAvailable == true)
		{
			// The flag is saved before returning true, so later checks on this profile skip both
			// control popups, since they share ShowedControlsUI.
			Profile.Instance.ShowedControlsUI = true;
			Profile.Instance.Save();
			return true;
		}
		SkipThisPopup = true;
		return false;
	}
}

public class ShowKeyboardControlUI : ShowControlUI
{
	public override EBGamepad.GAMEPAD_TYPE controlType{ get { return EBGamepad.GAMEPAD_TYPE.KEYBOARD; } }

	public override bool CheckShowConditions ()
	{
		return base.CheckShowConditions();
	}
}


public abstract class PopupShowConditions
{
	
	public string PopupName  {get; protected set; }

	public string ShowDurringScreen  {get; protected set; }

	public bool ShowOnce  {get; protected set; }

	public bool SkipThisPopup  { get; protected set; }

	protected PopupShowConditions()
	{
	}

	public void SetConditions(string name, string showDurring, bool showOnce)
	{
		PopupName = name;
		ShowDurringScreen = showDurring;
		ShowOnce = showOnce;
	}

	public virtual bool CheckShowConditions()
	{
		bool show = false;
		if(!TutorialManager.Instance.IsTutorialCompleted())
		{
			return false;
		}
		// An empty screen name never passes, and neither does a null active screen.
		if(!string.IsNullOrEmpty(ShowDurringScreen) 
			&& ScreenManager.Instance.GetActiveScreen() != null  
			&& ScreenManager.Instance.GetActiveScreen().name == ShowDurringScreen)
		{
			show = true;
		}
		// A popup skipped by the manager is also recorded in PopupsShown, so ShowOnce blocks it as
		// well.
		if(PopupSequenceManager.PopupsShown.Contains(PopupName) && ShowOnce)
		{
			show = false;
		}
		return show;
	}
}
