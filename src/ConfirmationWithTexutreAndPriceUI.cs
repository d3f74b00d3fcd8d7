/*
 * Purchase confirmation popup with a picture, an optional currency amount and up to three buttons:
 * hard purchase on the OK object, soft purchase on the cancel object, and leave. SetParameters
 * fills the base popup, then shows or hides the currency label and re-centres the text when no
 * texture is given. The Toggle methods and the sale setup adjust buttons, icons and banners
 * afterwards. Each button handler records the choice made before closing, and the callback
 * receives it.
 */
using UnityEngine;
using EB;

public class ConfirmationWithTexutreAndPriceUI : PopupScript
{
	public void SetParameters(
			string titleStringId,
			string subtitleStringId, 
			string description,
			string textureName, 
			int currency, 
			bool disableBackButton, 
			POPUP_TYPE popupType,
			Action<PopupScript.CALLBACK_BUTTON> callback)
	{
		// The three string IDs are passed as the hardCurrencyPrice, softCurrencyPrice and
		// leaveLabel arguments of the longer overload.
		SetParameters(titleStringId,
				subtitleStringId,
				description,
				textureName,
				currency,
				disableBackButton,
				popupType,
				"ID_UI_COMMON_OK", "ID_UI_COMMON_CANCEL", "ID_UI_VISUALCONFIRM_LEAVE", callback);
	}

	public void SetParameters(
			string titleStringId,
			string subtitleStringId,
			string description,
			string textureName,
			int currency,
			bool disableBackButton,
			POPUP_TYPE popupType,
			string hardCurrencyPrice,
			string softCurrencyPrice,
			string leaveLabel,
			Action<PopupScript.CALLBACK_BUTTON> callback)
	{
		// Only the three-button type gets this layout: buttons at x -273, 0 and 273, all at y
		// -254, assigned before the base call.
		if (popupType == PopupScript.POPUP_TYPE.LEAVE_SOFT_HARD)
		{
			// Re-arrange button positions for 3 button popup
			_rightButtonPosition = new Vector3(273f, -254f, 0f);
			_leftButtonPosition = new Vector3(-273f, -254f, 0f);
			_centerButtonPosition = new Vector3(0f, -254f, 0f);
		}
		SetParameters(titleStringId, subtitleStringId, description, popupType, textureName,hardCurrencyPrice, softCurrencyPrice, leaveLabel);
		_disableBackButton = disableBackButton;

		GameObject currencyGameObject = EB.Util.GetObjectExactMatch(gameObject, "Currency");
		if (currencyGameObject != null)
		{
			// Zero or negative amounts hide the currency label entirely.
			if (currency > 0)
			{
				NGUITools.SetActive(currencyGameObject, true);
				UIUtils.SetLabelContents(currencyGameObject, Localizer.FormatNumber(currency, true));
			}
			else
			{
				NGUITools.SetActive(currencyGameObject, false);
			}
		}

		// The base overload takes no callback, so it is stored here.
		_callback = callback;

		// If the texture we supply is blank, default to proper label centering text
		if (string.IsNullOrEmpty(textureName))
		{
			// The description gets a top pivot and the subtitle a centre pivot; both move to x 0
			// and keep their y and z.
			GameObject labelDesc = EB.Util.GetObjectExactMatch(gameObject, "LabelDesc");
			if (labelDesc != null)
			{
				UILabel descLab = labelDesc.GetComponent<UILabel>();
				if (descLab != null) descLab.pivot = UIWidget.Pivot.Top;
				labelDesc.transform.localPosition = new Vector3(0, labelDesc.transform.localPosition.y, labelDesc.transform.localPosition.z);
			}

			GameObject labelSubtitle = EB.Util.GetObjectExactMatch(gameObject, "LabelSubtitle");
			if (labelSubtitle != null)
			{
				UILabel subtitleLab = labelSubtitle.GetComponent<UILabel>();
				if (subtitleLab != null) subtitleLab.pivot = UIWidget.Pivot.Center;
				labelSubtitle.transform.localPosition = new Vector3(0, labelSubtitle.transform.localPosition.y, labelSubtitle.transform.localPosition.z);
			}
		}
	}

	public void ToggleButton(PopupScript.CALLBACK_BUTTON button, bool enable)
	{
		// OK and HARD_PURCHASE share the OK object, and CANCEL and SOFT_PURCHASE share the cancel
		// object; other values change nothing.
		switch (button)
		{
			case PopupScript.CALLBACK_BUTTON.OK:
			case PopupScript.CALLBACK_BUTTON.HARD_PURCHASE:
				NGUITools.SetActive(_okGameObject, enable);
				break;
			case PopupScript.CALLBACK_BUTTON.CANCEL:
			case PopupScript.CALLBACK_BUTTON.SOFT_PURCHASE:
				NGUITools.SetActive(_cancelGameObject, enable);
				break;
			case PopupScript.CALLBACK_BUTTON.CLOSE:
				NGUITools.SetActive(_leaveGameObject, enable);
				break;
		}
	}

	public void ToggleCurrencyIcon(PopupScript.CALLBACK_BUTTON button, bool enable)
	{
		// Same button mapping as ToggleButton; the label shifts aside to make room for the icon
		// when it shows and re-centres when it hides.
		if (button == PopupScript.CALLBACK_BUTTON.OK || button == PopupScript.CALLBACK_BUTTON.HARD_PURCHASE)
		{
			NGUITools.SetActive(EB.Util.GetObjectExactMatch(_okGameObject, "Icon"), enable);
			FixButtonLabelPosition(EB.Util.GetObjectExactMatch(_okGameObject, "LabelBtnOk").GetComponent<UILabel>(), enable);
		}
		else if (button == PopupScript.CALLBACK_BUTTON.CANCEL || button == PopupScript.CALLBACK_BUTTON.SOFT_PURCHASE)
		{
			NGUITools.SetActive(EB.Util.GetObjectExactMatch(_cancelGameObject, "Icon"), enable);
			FixButtonLabelPosition(EB.Util.GetObjectExactMatch(_cancelGameObject, "LabelBtnCancel").GetComponent<UILabel>(), enable);
		}
	}

	public void TogglePrestigeIcon(PopupScript.CALLBACK_BUTTON button, bool enable)
	{
		UILabel okLabel = EB.Util.GetObjectExactMatch(_okGameObject, "LabelBtnOk").GetComponent<UILabel>();
		GameObject prestigeIcon;
		if (button == PopupScript.CALLBACK_BUTTON.OK || button == PopupScript.CALLBACK_BUTTON.HARD_PURCHASE)
		{
			prestigeIcon = EB.Util.GetObjectExactMatch(_okGameObject, "PrestigeIcon");
			if (prestigeIcon != null)
			{
				// On the OK side, the icon position, the background width (0.8) and the left-pivot
				// label at x -36 are set whatever enable is; only the icon's visibility follows
				// enable.
				prestigeIcon.transform.localPosition = new Vector3(-90, prestigeIcon.transform.localPosition.y, prestigeIcon.transform.localPosition.z);
				GameObject bg = EB.Util.GetObjectExactMatch(_okGameObject, "BG_scale");
				bg.transform.localScale = new Vector3(0.8f, bg.transform.localScale.y, bg.transform.localScale.z);
				NGUITools.SetActive(prestigeIcon, enable);
				okLabel.pivot = UIWidget.Pivot.Left;
				okLabel.gameObject.transform.localPosition = new Vector3(-36, 84, -3);
			}
		}
		else if (button == PopupScript.CALLBACK_BUTTON.CANCEL || button == PopupScript.CALLBACK_BUTTON.SOFT_PURCHASE)
		{
			prestigeIcon = EB.Util.GetObjectExactMatch(_cancelGameObject, "PrestigeIcon");
			if (prestigeIcon != null)
			{
				NGUITools.SetActive(prestigeIcon, enable);
				FixButtonLabelPosition(EB.Util.GetObjectExactMatch(_cancelGameObject, "LabelBtnCancel").GetComponent<UILabel>(), enable);
			}
		}
	}

	private void FixButtonLabelPosition(UILabel label, bool enable)
	{
		// A left pivot at x -46 leaves room for an icon, and a centre pivot at x 0 is used when
		// there is none; y 84 and z -3 stay fixed.
		if (enable)
		{
			label.pivot = UIWidget.Pivot.Left;
			label.gameObject.transform.localPosition = new Vector3(-46, 84, -3);
		}
		else
		{
			label.pivot = UIWidget.Pivot.Center;
			label.gameObject.transform.localPosition = new Vector3(0, 84, -3);
		}
	}

	public void SetXPReward(int softCurrencyXpReward, int hardCurrencyXPReward)
	{
		UILabel softXPLabel = EB.Util.GetObjectExactMatch(gameObject, "SoftXPLabel").GetComponent<UILabel>();
		UILabel hardXPLabel = EB.Util.GetObjectExactMatch(gameObject, "HardXPLabel").GetComponent<UILabel>();
		softXPLabel.text = Localizer.Format("ID_UI_HUD_BONUS_AMOUNT", string.Format("{0:0}", softCurrencyXpReward));
		hardXPLabel.text = Localizer.Format("ID_UI_HUD_BONUS_AMOUNT", string.Format("{0:0}", hardCurrencyXPReward));

		// Each reward's parent group shows only when its amount is nonzero, so negative values
		// still show.
		NGUITools.SetActive(softXPLabel.transform.parent.gameObject, softCurrencyXpReward != 0);
		NGUITools.SetActive(hardXPLabel.transform.parent.gameObject, hardCurrencyXPReward != 0);
	}

	private void OnPurchaseWithHardCurrency()
	{
		// OK-type popups report OK rather than HARD_PURCHASE, since both use the same button.
		if (_popupType == POPUP_TYPE.OK)
		{
			_pressedButton = PopupScript.CALLBACK_BUTTON.OK;
		}
		else
		{
			_pressedButton = PopupScript.CALLBACK_BUTTON.HARD_PURCHASE;
		}
		ClosePopup();
	}

	private void OnPurchaseWithSoftCurrency()
	{
		_pressedButton = PopupScript.CALLBACK_BUTTON.SOFT_PURCHASE;
		ClosePopup();
	}

	private void OnLeave()
	{
		_pressedButton = PopupScript.CALLBACK_BUTTON.CLOSE;
		ClosePopup();
	}

	public void ToggleSaleBanners(bool enable)
	{
		GameObject saleBannerSoft = EB.Util.GetObjectExactMatch(gameObject, "SaleBannerSoft");
		GameObject saleBannerHard = EB.Util.GetObjectExactMatch(gameObject, "SaleBannerHard");

		if (saleBannerSoft != null)
		{
			NGUITools.SetActive(saleBannerSoft, enable);
		}

		if (saleBannerHard != null)
		{
			NGUITools.SetActive(saleBannerHard, enable);
		}
	}

	public void SetupSalePrices(CarDB.CarMetaData carMetadata)
	{
		// The soft and hard banners are set up independently from the car's two cost pairs.
		SetupSaleBanner(carMetadata.softCost, 
				carMetadata.softCostSale,
				EB.Util.GetObjectExactMatch(gameObject, "SaleBannerSoft")
			);
		
		SetupSaleBanner(carMetadata.hardCost,
				carMetadata.hardCostSale,
				EB.Util.GetObjectExactMatch(gameObject, "SaleBannerHard")
			);
	}

	private void SetupSaleBanner(int cost, int costSale, GameObject saleBannerGameObj)
	{
		// A sale needs a positive sale price; zero or less hides the banner.
		bool hasSale = costSale > 0;
		if (!hasSale)
		{
			NGUITools.SetActive(saleBannerGameObj, false);
		}
		else
		{
			// The banner's label shows the regular cost, not costSale.
			string costDiff = string.Format("{0:0}", cost);

			GameObject labelCostSale = EB.Util.GetObjectExactMatch(saleBannerGameObj, "LabelCostSale");
			if (labelCostSale != null)
			{
				UIUtils.SetLabelContents(labelCostSale, costDiff);
			}

			GameObject scratchPanel = EB.Util.GetObjectExactMatch(saleBannerGameObj, "ScratchPanel");
			if (scratchPanel != null)
			{
				// Scale the scratchpanel size relative to the width of the cost digits
				int numDigits = costDiff.Length;
				float maxDigits = 3.0f;
				float oneCharLengthDelta = 1.2f;
				float scale = oneCharLengthDelta * numDigits / maxDigits;
				scratchPanel.transform.localScale = new Vector3(scale, 1.0f, 1.0f);
			}
		}
	}

	override protected void OnBackClicked()
	{
		// Back acts as Leave unless the caller disabled it through SetParameters.
		if (!_disableBackButton)
		{
			OnLeave();
		}
	}

}
