/*
 * Tracks a premium membership whose expiry time is stored as the inventory count of a token, and
 * sells it either for hard currency or through a real-money wallet offer. GetAccountStatus and the
 * time helpers compare that stored value with EB.Time.Now, and the Is* helpers also require the
 * PremiumAccountOn tuning flag. BuyMembership runs the hard-currency purchase directly with its
 * completion callback, or starts a wallet offer and leaves completion to the listener methods. For
 * the offer, the state field and saved callback carry the purchase across OnInventoryUpdated
 * calls: a granted catalog item is consumed and exchanged for token time, and the next update
 * reports success.
 */
using System;
using System.Collections;
using UnityEngine;
using EB.Sparx;
using EB.IAP;

public class PremiumAccountManager : MonoBehaviour, FastWalletListener
{
    public enum AccountStatus { Virgin, Member, Offer, Lapsed }

    // ============== //
    //  DATA oO________
    // ------------------

    // Tokens
    string premiumAccountToken = "premium_account";
    /// <summary>
    /// Matched against the wallet's payouts to find the real-money offer item.
    /// </summary>
    string premiumAccountProductId = "com.privetor.fast.vip.199";
    /// <summary>
    /// Catalog item that arrives in inventory after a real-money purchase; OnInventoryUpdated
    /// consumes it and grants token time.
    /// </summary>
    string premiumAccountCatalogItem = "vipclub";

    // Transaction state
    enum TRANSACTION_STATE { NONE = 0, PURCHASE_TOKEN, CONSUME_TOKEN }
    /// <summary>
    /// Progress of a real-money purchase: PURCHASE_TOKEN while waiting on the wallet, CONSUME_TOKEN
    /// after the catalog item was exchanged, NONE otherwise.
    /// </summary>
    TRANSACTION_STATE state = TRANSACTION_STATE.NONE;
    /// <summary>
    /// Caller's callback for a pending real-money purchase; OnTransactionFailed or the
    /// CONSUME_TOKEN step invokes it once and then clears it.
    /// </summary>
    EB.Action<InventoryListener.PurchaseResult> _callback;

    // Cache
    string _localizedCost = string.Empty;


    // Manager methods
    public static PremiumAccountManager Instance { get; private set; }


    // ============== //
    //  MOM ^____^
    // ------------------

    void Awake()
    {
        PremiumAccountManager.Instance = this;

        TelemetryManager.getPremiumAccountType = delegate { return GetAccountStatus().ToString(); };

        // Registers for wallet events so the listener methods at the end of the class receive
        // purchase and inventory results.
        Setup.Instance.WalletListener.RegisterListener(this);

        _callback = null;
    }

	/// Status & State:
	/// GetAccountStatus() gets the status of the account
	public AccountStatus GetAccountStatus()
	{
		// A count of zero means never bought. Example: expiry 1000 and offer duration 500 give
		// Offer at Now 1200 if PremiumAccountUseOffer is off, and Lapsed at Now 1600.
		int silverExpire = Hub.Instance.InventoryManager.GetCount(premiumAccountToken);
		int goldExpire = silverExpire + Tuning.Instance.PremimumAccountOfferDuration;

		if(silverExpire == 0)
			return AccountStatus.Virgin;
		else if(silverExpire - EB.Time.Now > 0)
			return AccountStatus.Member;
		else if(goldExpire - EB.Time.Now > 0 && !Tuning.Instance.PremiumAccountUseOffer)
			return AccountStatus.Offer;
		else
			return AccountStatus.Lapsed;
	}

    // How much time left in active membership
	public int GetTimeRemaining()
	{
		int silverExpire = Hub.Instance.InventoryManager.GetCount(premiumAccountToken);
		int timeLeft = silverExpire - EB.Time.Now;

        // Clamped so a lapsed account reports 0 rather than a negative span.
        return (timeLeft > 0 ? timeLeft : 0);
	}

    // How much time left to take advantage of offer
	public int GetOfferTimeRemaining()
	{
		int silverExpire = Hub.Instance.InventoryManager.GetCount(premiumAccountToken);
		int offerDuration = Tuning.Instance.PremimumAccountOfferDuration;
		// The offer window ends one offer duration after the membership expiry.
		int timeLeft = silverExpire + offerDuration - EB.Time.Now;

        return (timeLeft > 0 ? timeLeft : 0);
    }

	// general membership status
	public bool IsMember()
	{
		// With the feature off, every account reads as a non-member whatever the token holds.
		if (Tuning.Instance.PremiumAccountOn == false) return false;

		return (GetAccountStatus() == AccountStatus.Member)? true:false;
	}

	public bool IsOffer()
	{
		if (Tuning.Instance.PremiumAccountOn == false) return false;
		
		return (GetAccountStatus() == AccountStatus.Offer)? true:false;
	}

	public bool UseRealMoney()
	{
        // Real money is used only when the offer item is present and the tuning flag is on.
        if (PremiumAccountOffer != null)
		    return Tuning.Instance.PremiumAccountUseOffer;
        return false;
	}

	// Offer Cost. Offer item is required for this.
	public string GetLocalizedCost()
	{
		// Caches the first non-empty cost; while the offer item is missing it returns empty and
		// looks again on the next call.
		if (string.IsNullOrEmpty(_localizedCost))
		{
			Item offer = PremiumAccountOffer;
			if (offer != null)
			{
				_localizedCost = offer.localizedCost;
				return _localizedCost;
			}
		}
		
		return _localizedCost;
	}

    // Product offer item
    public Item PremiumAccountOffer
    {
        get
        {
            WalletManager wm = Hub.Instance.WalletManager;
            Item[] items = wm.Payouts;
            if (items != null)
            {
                // Linear scan that returns the first payout with the matching product id.
                foreach (Item i in items)
                {
                    if (i.productId == premiumAccountProductId)
                        return i;
                }
            }
            return null;
         }
    }

    // Buy Process. Hard currency purchase by default, real money purchase if PremiumAccountUseOffer is true
    public void BuyMembership( EB.Action<InventoryListener.PurchaseResult> cb )
    {
        // Active members cannot buy again; the call then does nothing and cb is never invoked.
        if (!IsMember())
        {
            Hashtable props = new Hashtable();
            // The amount to add so the stored expiry becomes Now plus the duration: count 1000,
            // Now 5000 and duration 3600 give 7600, making the count 8600.
            int silverToken = Math.Min(EB.Time.Now + Tuning.Instance.PremiumAccountDuration - Hub.Instance.InventoryManager.GetCount(premiumAccountToken), Int32.MaxValue);
            props[premiumAccountToken] = silverToken;

            if( Tuning.Instance.PremiumAccountUseOffer == true )
            {
                Item offerItem = PremiumAccountOffer;
                if (offerItem != null)
                {
                    // The result arrives later through the listener methods, which rely on this
                    // saved callback and state.
                    _callback = cb;
                    state = TRANSACTION_STATE.PURCHASE_TOKEN;
                    Hub.Instance.WalletManager.PurchaseOffer(offerItem);
                    return;
                }
            }

            // Also reached when the real-money flag is on but no offer item was found; Offer
            // status is charged the offer cost.
            int cost = IsOffer() ? Tuning.Instance.PremiumAccountOfferCost : Tuning.Instance.PremiumAccountCost;

			InventoryListener.PurchaseHard(props, premiumAccountToken, cost, 0, EB.SafeAction.Wrap<InventoryListener.PurchaseResult>(this, (result) => 
                {                    
                    if (result == InventoryListener.PurchaseResult.Ok)
					{
						OnMembershipPurchased (cost);
					} 
					else 
					{
                        // A failed hard purchase opens the currency store popup, and the callback
                        // still receives the failure.
                        ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
					}
					
					if (cb != null) cb (result); 
				}));
		}
	}
    private void OnMembershipPurchased( int cost )
    {
        int silverToken = Math.Min(EB.Time.Now + Tuning.Instance.PremiumAccountDuration - Hub.Instance.InventoryManager.GetCount(premiumAccountToken), Int32.MaxValue);

        int telemStart = EB.Time.Now;
        int telemEnd = silverToken;
        
        StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.PREMIUM_ACCOUNT_PURCHASE);
        if (IsOffer())
        {
            StatManager.Instance.IncrementStat(StatManager.STAT_TYPE.PREMIUM_ACCOUNT_OFFER_PURCHASE);
        }
        
        if (Tuning.Instance.PremiumAccountIgnoresFuel)
        {
            Profile.Instance.RefillEnergy();
        }
        
        SendTelemetryForMembershipPurchase(telemStart, telemEnd, cost);

        ScreenManager.Instance.BroadcastMessage("OnBannerStateChange", SendMessageOptions.DontRequireReceiver);
    }

    public void ResetMembership()
    {
        // Consumes the full stored count, the amount needed to bring the token to zero, which
        // GetAccountStatus reads as Virgin.
        int intenaflToken = Math.Min(Hub.Instance.InventoryManager.GetCount(premiumAccountToken), Int32.MaxValue);
        Hub.Instance.InventoryManager.UseItem(premiumAccountToken, intenaflToken);

        StatManager.Instance.ResetStat(StatManager.STAT_TYPE.PREMIUM_ACCOUNT_PURCHASE, true);

        ScreenManager.Instance.BroadcastMessage("OnBannerStateChange", SendMessageOptions.DontRequireReceiver);
    }

    public int GetPurchaseCount()
    {
        return (int)StatManager.Instance.GetStat(StatManager.STAT_TYPE.PREMIUM_ACCOUNT_PURCHASE);
    }

	/// Telemetry
	/// use a hashtable to send off the initial state of membership (start, end, cost);
	void SendTelemetryForMembershipPurchase( int startTimestamp, int endTimestamp, int hardPaid)
    {
        Hashtable telemetryParams = new Hashtable ();
        telemetryParams["start"]	= startTimestamp;
        telemetryParams["end"]		= endTimestamp;
        telemetryParams["hardPaid"]	= hardPaid;
        Telemetry.Event ("custom/membership_purchase", Telemetry.LogLevel.Normal, telemetryParams);
    }


    // ======================================= //
    //  Fast Wallet Listener INTERFACE oO_____
    // ---------------------------------------

    void OnTransactionFailed()
    {
        // State is cleared first so later wallet events are ignored, then failure is reported
        // once.
        state = TRANSACTION_STATE.NONE;
        if (_callback != null)
        {
            _callback(InventoryListener.PurchaseResult.Failed);
            _callback = null;
        }
    }

    public void OnInventoryUpdated()
    {
        switch (state)
        {
            // NONE falls through as well, so a catalog item that appears without a purchase
            // started here is still exchanged for membership time.
            case TRANSACTION_STATE.NONE:
            case TRANSACTION_STATE.PURCHASE_TOKEN:
                int realMoneyToken = Hub.Instance.InventoryManager.GetCount(premiumAccountCatalogItem);
                if (realMoneyToken > 0)
                {
                    // State moves to CONSUME_TOKEN before the inventory changes, so the update
                    // that follows takes the completion branch instead of exchanging again.
                    state = TRANSACTION_STATE.CONSUME_TOKEN;
                    Hub.Instance.InventoryManager.UseItem(premiumAccountCatalogItem,1);

                    int silverRewardToken = Math.Min(EB.Time.Now + Tuning.Instance.PremiumAccountDuration - Hub.Instance.InventoryManager.GetCount(premiumAccountToken), Int32.MaxValue);
                    Hub.Instance.InventoryManager.AddItem(premiumAccountToken, silverRewardToken);
                }
                else if (state == TRANSACTION_STATE.PURCHASE_TOKEN)
                {
                    // An inventory update without the catalog item during a pending purchase
                    // counts as a failed purchase.
                    OnTransactionFailed();
                }
                break;

            case TRANSACTION_STATE.CONSUME_TOKEN:
                state = TRANSACTION_STATE.NONE;

                // -1 goes into the hardPaid telemetry field for a real-money purchase.
                OnMembershipPurchased(-1);

                if (_callback != null)
                {
                    _callback(InventoryListener.PurchaseResult.Ok);
                    _callback = null;
                }
                break;
        }
    }

	public void OnOffersFetched()
	{
    }

    public void OnOfferPurchaseFailed(string error)
    {
        // Ignored when no real-money purchase is pending, such as after completion or an earlier
        // failure.
        if (state != TRANSACTION_STATE.NONE)
        {
            OnTransactionFailed();
        }
    }

	public void OnOfferPurchaseSucceeded(Item item)
	{
    }

    public void OnOfferPurchaseCanceled()
    {
        if (state != TRANSACTION_STATE.NONE)
        {
            OnTransactionFailed();
        }
    }
}
