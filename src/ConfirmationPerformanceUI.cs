using UnityEngine;
using EB;

public class ConfirmationPerformanceUI : PopupScript
{
	public void SetParameters(
			CarDB.ENGINE_UPGRADE_CATEGORY upgradeCategory,
			string title,
			string desc,
			POPUP_TYPE popupType,
			Action<PopupScript.CALLBACK_BUTTON> callback)
	{
		// Passes no callback to the base setup and stores the caller's afterwards, so the base
		// version is not what gets called.
		SetParameters(title, string.Empty, desc, popupType, null);
		_callback = callback;
		// Get upgrade level
		int idx = Profile.Instance.Recipe._engineUpgradeList[(int)upgradeCategory];
		// Generate new upgrade level value
		int newIdx = idx + 1;
		// Generate custom CarDB.Recipe based in Profile.Instance.Recipe 
		CarDB.Recipe customRecipe = Profile.Instance.Recipe.Clone();
		// Calculate PI from player current recipe
		int PI = CarStatsDisplayHelper.Instance.GetPIFromRecipe(Profile.Instance.Recipe);
		// Upgrade custom CarDB.Recipe
		customRecipe.SetUpgrade(upgradeCategory, newIdx);
		// Calculate PI after upgrade
		int newPi = CarStatsDisplayHelper.Instance.GetPIAfterUpgrade(customRecipe);
		// Update UI Current PI
		UILabel labelCurrentPI = EB.Util.GetObjectExactMatch(gameObject, "LabelCurrentPI").GetComponent<UILabel>();
		// Both lookups call GetComponent directly, so these checks do not cover a missing child
		// object.
		if (labelCurrentPI != null)
		{
			labelCurrentPI.text = PI.ToString();
		}
		// Update UI New PI 
		UILabel labelUpdatedPI = EB.Util.GetObjectExactMatch(gameObject, "LabelUpdatedPI").GetComponent<UILabel>();
		if (labelUpdatedPI != null)
		{
			labelUpdatedPI.text = newPi.ToString();
		}
	}

	private void OnOk()
	{
		_pressedButton = PopupScript.CALLBACK_BUTTON.OK;
		ClosePopup();
	}

	override protected void OnBackClicked()
	{
		OnCancel();
	}

	private void OnCancel()
	{
		// A single-button popup has no cancel meaning, so back reports OK.
		if (_popupType == POPUP_TYPE.OK)
		{
			OnOk();
		}
		else
		{
			_pressedButton = PopupScript.CALLBACK_BUTTON.CANCEL;
			ClosePopup();
		}
	}


}
