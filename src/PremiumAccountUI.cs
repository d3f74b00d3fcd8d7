/*
 * A premium account popup. OnStart wires the Join, No and Ok buttons, builds perk lines from
 * Tuning, and fills the cost and duration labels. It then shows containers and buttons by account
 * status. Offer shows the limited offer, Member shows the confirmation state, and any other status
 * shows either the Tuning cost or the localized real money cost. OnUpdate refreshes the membership
 * or offer countdown every frame. OnJoin buys behind a blocking UI and switches to the
 * confirmation state when the purchase succeeds; No and Ok only close the popup.
 */
using UnityEngine;

public class PremiumAccountUI : PopupScript
{
    /// <summary>
    /// Seconds per day (24 × 60 × 60), used to turn durations and remaining times into whole days.
    /// </summary>
    const int secondsInDay = 86400;

	/// <summary>
	/// These objects are cached in OnStart so the status branches, DisplayPurchaseConfirm and the
	/// countdowns can toggle or relabel them later.
	/// </summary>
	GameObject _initialCostContainer;
    GameObject _limitedOfferContainer;
    GameObject _realMoneyCostContainer;
    GameObject _labelSubTitle;

    GameObject _joinButton;
    GameObject _noButton;
    GameObject _okButton;
    
    protected override void OnStart()
    {
        base.OnStart();

        _joinButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonJoin");
        if (_joinButton != null)
        {
            ButtonScript button = EB.Util.FindComponent<ButtonScript>(_joinButton);
            button.onButtonClick += OnJoin;
        }

        _noButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonNo");
        if (_noButton != null)
        {
            ButtonScript button = EB.Util.FindComponent<ButtonScript>(_noButton);
            button.onButtonClick += OnNo;
        }

        _okButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonOk");
        if (_okButton != null)
        {
            ButtonScript button = EB.Util.FindComponent<ButtonScript>(_okButton);
            button.onButtonClick += OnOk;
        }

        string perkBullets = string.Empty;

        // Each enabled perk adds one localized line ending in a newline. If no perk is enabled,
        // the description stays empty.
        if (Tuning.Instance.PremiumAccountIgnoresFuel)
        {
            perkBullets += EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_FUEL") + "\n";
        }

        if (Tuning.Instance.PremiumAccountInstantDelivery)
        {
            perkBullets += EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_DELIVERY") + "\n";
        }

        if (Tuning.Instance.PremiumAccountXpBonus > 0)
        {
            // Fraction values are scaled by 100 for display; for example, an XP bonus of 0.25 is
            // passed as 25.
            perkBullets += EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_BONUS", Tuning.Instance.PremiumAccountXpBonus * 100f) + "\n";
        }

        if (Tuning.Instance.PremiumAccountDiscount > 0)
        {
            perkBullets += EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_DISCOUNT", Tuning.Instance.PremiumAccountDiscount * 100f) + "\n";
        }

        if (Tuning.Instance.PremiumAccountCoinsBonus > 0f)
        {
            perkBullets += EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_BONUS_SOFT", Tuning.Instance.PremiumAccountCoinsBonus * 100f) + "\n";
        }
       
        EB.UIUtils.SetLabelContents(this.gameObject, "LabelDescription", perkBullets);
		
		_initialCostContainer = EB.Util.GetObjectExactMatch(this.gameObject, "InitialCostContainer");
		EB.UIUtils.SetLabelContents(_initialCostContainer, "LabelCost", Tuning.Instance.PremiumAccountCost);

        _realMoneyCostContainer = EB.Util.GetObjectExactMatch(this.gameObject, "RealMoneyCostContainer");
        EB.UIUtils.SetLabelContents(_realMoneyCostContainer, "LabelCost", PremiumAccountManager.Instance.GetLocalizedCost());

        _limitedOfferContainer = EB.Util.GetObjectExactMatch(this.gameObject, "LimitedOfferContainer");

        _labelSubTitle = EB.Util.GetObjectExactMatch(this.gameObject, "LabelSubtitle");

        // Integer division drops partial days: 259200 seconds gives 3, and 300000 seconds also
        // gives 3.
        int durationInDays = Tuning.Instance.PremiumAccountDuration / secondsInDay;
		EB.UIUtils.SetLabelContents(_initialCostContainer, "LabelDuration", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_MEMBERSHIP_LENGTH", durationInDays));
        EB.UIUtils.SetLabelContents(_realMoneyCostContainer, "LabelDuration", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_MEMBERSHIP_LENGTH", durationInDays));

		// Show different screens based on premium status
		if(PremiumAccountManager.Instance.GetAccountStatus() == PremiumAccountManager.AccountStatus.Offer) // if the player is viewing PA as a potential buyer
		{
			NGUITools.SetActive(_initialCostContainer, false);
            NGUITools.SetActive(_realMoneyCostContainer, false);

            // The offer container shows both the offer cost and the regular cost.
            EB.UIUtils.SetLabelContents(_limitedOfferContainer, "LabelOfferCost", Tuning.Instance.PremiumAccountOfferCost);

            EB.UIUtils.SetLabelContents(_limitedOfferContainer, "LabelCost", Tuning.Instance.PremiumAccountCost);
            EB.UIUtils.SetLabelContents(_limitedOfferContainer, "LabelDuration", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_DESC_MEMBERSHIP_LENGTH", durationInDays));
            EB.UIUtils.SetLabelContents(_labelSubTitle, "ID_UI_PREMIUM_ACCOUNT_SUBTITLE_OFFER");

			// Ok appears only in the Member state, where Join and No are hidden.
			NGUITools.SetActive(_okButton, false);
		}
		else if(PremiumAccountManager.Instance.GetAccountStatus() == PremiumAccountManager.AccountStatus.Member)
		{
			DisplayPurchaseConfirm();

            NGUITools.SetActive(_limitedOfferContainer, false);
            NGUITools.SetActive(_realMoneyCostContainer, false);
            NGUITools.SetActive(_initialCostContainer, false);
            EB.UIUtils.SetLabelContents(_labelSubTitle, "ID_UI_PREMIUM_ACCOUNT_SUBTITLE_JOIN");
		}
		else // not a premium account and not in offer state
		{
            NGUITools.SetActive(_limitedOfferContainer, false);
            // Exactly one of the two cost containers is shown, chosen by UseRealMoney.
            NGUITools.SetActive(_realMoneyCostContainer, PremiumAccountManager.Instance.UseRealMoney());
            NGUITools.SetActive(_initialCostContainer, !PremiumAccountManager.Instance.UseRealMoney());
            EB.UIUtils.SetLabelContents(_labelSubTitle, "ID_UI_PREMIUM_ACCOUNT_SUBTITLE_JOIN");

			NGUITools.SetActive(_okButton, false);
		}

        string textureName = "ui_misc/" + "VIP_Image";
        if(!string.IsNullOrEmpty(textureName))
        {
            TexturePoolManager.Instance.LoadTexture(textureName, this, OnVipImageLoaded);
        }
	}

	/// <summary>
	/// Members see their expiry countdown in the subtitle, and offer viewers see the offer
	/// countdown. Any other status keeps the labels set in OnStart.
	/// </summary>
	protected override void OnUpdate()
	{
		if(PremiumAccountManager.Instance.IsMember())
		{
			UpdateTimeRemaining();
		}
		else if(PremiumAccountManager.Instance.IsOffer())
		{
			UpdateOfferTimeRemaining();
		}
	}

    void UpdateTimeRemaining()
    {
        int secondsRemaining = PremiumAccountManager.Instance.GetTimeRemaining();
        // Splits the time into whole days and the rest of the day. For example, 90000 seconds
        // gives 1 day plus 3600 seconds formatted as a time.
        int daysRemaining = secondsRemaining / secondsInDay;
        string timeString = EB.Localizer.FormatTime(secondsRemaining % secondsInDay, true);

        EB.UIUtils.SetLabelContents(this.gameObject, "LabelSubtitle", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_EXPIRE", daysRemaining, timeString));
    }

    void UpdateOfferTimeRemaining()
    {
        int secondsRemaining = PremiumAccountManager.Instance.GetOfferTimeRemaining();
        // Only the remainder within a day is formatted; for example, 90000 seconds is shown as
        // 3600 seconds.
        string timeString = EB.Localizer.FormatTime(secondsRemaining % secondsInDay, true);

        EB.UIUtils.SetLabelContents(_limitedOfferContainer, "LabelTimeCounter", EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_RENEW_TIME", timeString));
    }

	/// <summary>
	/// Used both for existing members in OnStart and after a successful purchase in OnJoin.
	/// </summary>
	void DisplayPurchaseConfirm()
	{
		NGUITools.SetActive(_initialCostContainer, false);
        NGUITools.SetActive(_realMoneyCostContainer, false);
        NGUITools.SetActive(_noButton, false);
		NGUITools.SetActive(_joinButton, false);
		NGUITools.SetActive(_okButton, true);
	}

    void OnVipImageLoaded(Texture2D texture)
    {
        GameObject go = EB.Util.GetObjectExactMatch(this.gameObject, "VIPTexture");
        UITexture tex = EB.Util.FindComponent<UITexture>(go);
        if (tex != null)
        {
            tex.mainTexture = texture;
        }
    }
    
    void OnJoin(GameObject caller)
    {
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);

		// On any result other than Ok the popup keeps its previous state. The blocking UI is
		// hidden in every case once the result arrives.
		PremiumAccountManager.Instance.BuyMembership(EB.SafeAction.Wrap<InventoryListener.PurchaseResult>(this, (result) =>
        {
			if(result == InventoryListener.PurchaseResult.Ok)
			{
				DisplayPurchaseConfirm();
			}

            ScreenManager.Instance.HideBlockingOperationUI();
        }));

    }
    
    /// <summary>
    /// No is shown to prospective buyers and closes without purchasing.
    /// </summary>
    void OnNo(GameObject caller)
    {
        ClosePopup();
    }
    
    /// <summary>
    /// Ok is only visible in the confirmation state.
    /// </summary>
    void OnOk(GameObject caller)
    {
        ClosePopup();
    }
}
