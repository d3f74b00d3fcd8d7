/*
 * Drives the car details screen: it fills a car's prices, sale state, performance index and stat
 * bars, and handles buying with soft currency, hard currency or car tokens, plus selling for
 * tokens. Init or CarTokensUpdated starts the DoInit coroutine, which stores the car in _carInfo;
 * every later handler reads that field, so DoInit must run first. Purchases follow the same path:
 * a confirmation popup, a blocking wait UI, a server or manager call, then ProcessCarBuy or
 * DoPurchase to make the car active and return to the home view. _allowInput is cleared while a
 * purchase is pending so OnBackClicked cannot leave mid-transaction. Update refreshes the
 * token-sale and event countdown labels every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class CarDetailsUI : MonoBehaviour {

	/// <summary>
	/// Line width given to the car name label, applied in DoInit only while SaleManager reports a
	/// sale.
	/// </summary>
	public int _carNameMaxLineWidth = 260;
	public AudioEvent _purchaseSoft;
	public AudioEvent _purchaseHard;
	public AudioEvent _purchaseCar;
	public bool _colorPILabel = false;	
	public UIFontBase _smallerFont;

	/// <summary>
	/// The car being shown; DoInit assigns it and nearly every method here dereferences it, so
	/// handlers called before DoInit would throw.
	/// </summary>
	public MyCarsCarItem.MyCarInfo _carInfo = null;
	/// <summary>
	/// Full width of a stat bar, read in Awake from the XPBar's FirstBar local x scale; stat fill
	/// fractions are multiplied by it, so it stays 0 and all bars draw empty when no XPBar exists.
	/// </summary>
	private float _progressBarMaxLength = 0f;

	/// <summary>
	/// Checked by the XP glow callbacks; none of the shown code changes it from true, so the glow
	/// always follows the XP count animation.
	/// </summary>
	private bool _doGlowAfterTextAnimationsComplete = true;
	private GameObject _lockPanel;
	private AudioEmitter _audioEmitter;
	private GameObject _eliteIcon;
	private UILabel _tokenSaleTimer;

	private GameObject _flareAnimationHolder;

	/// <summary>
	/// Texture paths requested from TexturePoolManager; OnDestroy releases each one so the pool can
	/// free them once this screen is gone.
	/// </summary>
	List<string> texturesLoaded = new List<string>();

	private const int secondsInDay = 86400;
	/// <summary>
	/// Event gacha box whose possible prizes include this car, found by FindInEventBox; when set,
	/// the gacha buttons open the event tab and the event countdown is shown.
	/// </summary>
	private EB.Sparx.GachaBox _eventBox = null;

	private GameObject _eventInfoHolder;
	private UILabel _eventTimerLbl;

	private bool _isHeroOrLegend = false;

	private UILabel softXPReward;
	private UILabel hardXPReward;
	private CarDetailsBanner _banner;

	public CarDB.Recipe CarRecipe
	{
		get
		{
			return _carInfo.record.recipe;
		}
	}

	/// <summary>
	/// Cleared while a token or hard-currency purchase is pending and set again when it ends, so
	/// OnBackClicked does nothing in between.
	/// </summary>
	bool _allowInput = true;

	void Awake()
	{
		// Looks up the child objects the rest of the class needs by exact name, hides the elite
		// icon, flare and event panels until DoInit decides to show them, and asks the main camera
		// to resume rendering and input.
		_banner = EB.Util.GetObjectExactMatch(gameObject, "Banner").GetComponent<CarDetailsBanner>();

		_tokenSaleTimer = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "LabelTokenSaleTimer"));

		GameObject goXPBar = EB.Util.GetObjectExactMatch(gameObject, "XPBar");
		if (goXPBar != null)
		{
			GameObject goFirstBar = EB.Util.GetObjectExactMatch(goXPBar, "FirstBar");
			_progressBarMaxLength = goFirstBar.transform.localScale.x;
		}

		_lockPanel = EB.Util.GetObjectExactMatch(gameObject, "Locked");

		_eliteIcon = EB.Util.GetObjectExactMatch(gameObject, "EliteIcon");
		NGUITools.SetActive(_eliteIcon, false);

		_audioEmitter = GetComponent<AudioEmitter>();
		if (Camera.mainCamera != null)
		{
			((Camera)Camera.mainCamera).SendMessage("EnableRender");
			((Camera)Camera.mainCamera).SendMessage("EnableInput");
		}

		string texture = "ui_gacha/car_keys";
		texturesLoaded.Add(texture);
		// The key texture loads asynchronously; OnKeyTextureLoaded assigns it to the keyTexture
		// child when it arrives, and the path is recorded first so OnDestroy releases it even if
		// the load has not finished.
		TexturePoolManager.Instance.LoadTexture(texture, this, OnKeyTextureLoaded);

		_flareAnimationHolder = EB.Util.GetObjectExactMatch(gameObject, "FlareAnimation");
		if (_flareAnimationHolder != null)
			NGUITools.SetActive(_flareAnimationHolder, false);

		_eventInfoHolder = EB.Util.GetObjectExactMatch(gameObject, "Event");
		_eventTimerLbl = EB.Util.GetObjectExactMatch(_eventInfoHolder, "Label_Timer").GetComponent<UILabel>();
		// The event panel starts hidden; DoInit activates it only for a gacha-only or hero car
		// that is a prize in an event box, and Update hides it again once the box ends.
		NGUITools.SetActive(_eventInfoHolder, false);

	}

	void OnDestroy()
	{
		foreach (var t in texturesLoaded)
		{
			TexturePoolManager.Instance.ReleaseTexture(t);
		}
	}

	/// <summary>
	/// Runs the set-up as a coroutine because the stat bars need a frame of waiting before
	/// CarStatsDisplayHelper can be initialised.
	/// </summary>
	public void Init(MyCarsCarItem.MyCarInfo info)
	{
		StartCoroutine(DoInit(info));
	}

	public string GetCarViewed()
	{
		return _carInfo.carMetaData.name;
	}

	/// <summary>
	/// Re-runs the full set-up with the car already stored, so the token price, the GetTokensPanel
	/// and the sale labels reflect the new token balance; Init must have been called before this.
	/// </summary>
	public void CarTokensUpdated()
	{
		StartCoroutine(DoInit(_carInfo));
	}

	/// <summary>
	/// Walks the "events" gacha boxes in order and keeps the first one whose possible prizes list
	/// this car's recipe name. It reads _carInfo rather than its argument, so DoInit assigns
	/// _carInfo before calling it.
	/// </summary>
	void FindInEventBox(MyCarsCarItem.MyCarInfo info)
	{
		int numEventBoxes = FastGachaManager.Instance.GetNumBoxes( "events");
		for(int i = 0; i < numEventBoxes; ++i)
		{
			var eventBox = FastGachaManager.Instance.GetBox("events", i);
			var prizes = FastGachaManager.Instance.GetBoxPossiblePrizes("events", eventBox.Name);
			if(prizes.Contains(_carInfo.record.recipe.Name))	
			{
				_eventBox = eventBox;
				break;
			}
		}
	}

	/// <summary>
	/// Everything before the WaitForFixedUpdate yield runs immediately when the coroutine starts:
	/// lock panel, buttons, prices, sale labels, XP bonus, purchase button visibility, the
	/// gacha/legendary panel and the PI display. After one fixed update the stat rows are filled
	/// from CarStatsDisplayHelper.
	/// </summary>
	protected IEnumerator DoInit(MyCarsCarItem.MyCarInfo info)
	{
		EB.Debug.Log("Car JSON:\n" + info.record.recipe.ToJson());

		string bonus = EB.Localizer.GetString("ID_UI_HUD_BONUS");

		bool isMember = PremiumAccountManager.Instance.IsMember();

		_carInfo = info;

		FindInEventBox(_carInfo);

		_isHeroOrLegend = (_carInfo.carMetaData.isLegendary || _carInfo.carMetaData.isHero);

		// A token sale counts only when both the sale price and the sale expiry are positive; for
		// example a sale price of 40 with expiry 0 leaves the normal token buy price in effect.
		bool tokenSale = _carInfo.carMetaData.carTokenOnSalePrice > 0 &&  _carInfo.carMetaData.carTokenSaleExpiryTime > 0;
		// Hero cars never show the lock panel even when locked; their purchase path is decided by
		// the token-sale and legendary logic further down.
		if (info.state == MyCarsCarItem.MyCarInfo.CarState.Locked && _carInfo.carMetaData.isHero == false)
		{
			// Falls back to a default unlock text key when the car gives no prerequisite string.
			string unlockPrereq = string.IsNullOrEmpty(info.carMetaData.unlockPrereq) ? "ID_UI_CAR_UNLOCK_DEFAULT" : info.carMetaData.unlockPrereq;
			NGUITools.SetActive(_lockPanel, true);
			EB.UIUtils.SetLabelContents(_lockPanel, unlockPrereq);

			StartCoroutine(DisplayLockedMessage());

			Sequence.Component.Activate(gameObject, "OnLockedCarSelected", typeof(SequenceEvent_GameEvent));
		}
		else
		{
			NGUITools.SetActive(_lockPanel, false);
		}

		//Disable the buy btn if the player has already bought this car.
		GameObject purchaseBtn = EB.Util.GetObjectExactMatch(gameObject, "Purchase");
		GameObject selectBtn = EB.Util.GetObjectExactMatch(gameObject, "Select_btn");
		GameObject sellBtn = EB.Util.GetObjectExactMatch(gameObject, "Sell_btn");
		// Owned cars keep Select and Sell and lose Purchase; unowned cars keep Purchase and lose
		// Select and Sell. The Sell button can still be hidden below when the sell value is zero.
		bool isOwned = Profile.Instance.IsRecipeOwned(info.record.carId, info.carMetaData.hash);
		if (isOwned)
		{
			NGUITools.SetActive(purchaseBtn, false);
		}
		else
		{
			NGUITools.SetActive(selectBtn, false);
			NGUITools.SetActive(sellBtn, false);
		}

		//Labels.
		GameObject labelCarNameObj = EB.Util.GetObjectExactMatch(gameObject, "LabelCarName");
		if (labelCarNameObj != null)
		{
			UILabel labelCarName = labelCarNameObj.GetComponent<UILabel>();
			if (labelCarName != null)
			{
				labelCarName.text = _carInfo.carMetaData.friendlyName;
				if (SaleManager.Instance.IsSaleAvailable)
				{
					labelCarName.lineWidth = _carNameMaxLineWidth;
				}
			}
		}

		//Logo.
		GameObject iconLogoObj = EB.Util.GetObjectExactMatch(gameObject, "iconLogo");
		if (iconLogoObj != null)
		{
			UISprite iconLogo = iconLogoObj.GetComponent<UISprite>();
			if (iconLogo != null)
			{
				iconLogo.spriteName = _carInfo.carMetaData.logoSpriteName;
				iconLogo.MakePixelPerfect();
				// MakePixelPerfect sizes the sprite to its source pixels, and the logo is then
				// drawn at 80% of that size.
				iconLogo.transform.localScale *= 0.8f;
			}
		}

		//Set the hard cost.
		bool hardSale = _carInfo.carMetaData.hardCostSale > 0;

		GameObject hardObj = EB.Util.GetObjectExactMatch(gameObject, "LabelHardCost");
		if (hardObj != null)
		{
			UILabel hardLabel = hardObj.GetComponent<UILabel>();
			if (hardLabel != null)
			{
				hardLabel.text = hardSale ? _carInfo.carMetaData.hardCostSale.ToString() : _carInfo.carMetaData.hardCost.ToString();
			}
		}

		//sale
		GameObject hardSaleObj = EB.Util.GetObjectExactMatch(gameObject, "LabelHardCostSale");
		if (hardSaleObj != null)
		{
			//sale
			if (hardSale)
			{
				UILabel saleLabel = hardSaleObj.GetComponent<UILabel>();
				if (saleLabel != null)
				{
					saleLabel.text = _carInfo.carMetaData.hardCost.ToString();
				}
			}
			else
			{
				NGUITools.SetActive(hardSaleObj, false);
			}
		}

		GameObject hardBannerObj = EB.Util.GetObjectExactMatch(gameObject, "SaleBannerHard");
		if(hardBannerObj != null)
		{
			if(!hardSale) NGUITools.SetActive(hardBannerObj, false);
		}

		//Set the token cost
		GameObject tokenObj = EB.Util.GetObjectExactMatch(gameObject, "LabelTokenCost");
		if (tokenObj != null)
		{
			UILabel tokenLabel = tokenObj.GetComponent<UILabel>();
			// The token price shown is the sale price only during a token sale; the same rule is
			// repeated in OnPurchaseWithTokens and DoPurchaseWithTokens so the shown and charged
			// amounts match.
			int cost = tokenSale ? _carInfo.carMetaData.carTokenOnSalePrice : _carInfo.carMetaData.carTokenBuyPrice;

			if (tokenLabel != null)
			{
				tokenLabel.text = cost.ToString();
			}

			// The get-more-tokens panel is hidden only when the current token count covers the
			// price; with fewer tokens it stays as found in the prefab.
			if (Setup.Instance.InventoryListener.NumCarTokens >= cost)
			{
				GameObject getTokensPanel = EB.Util.GetObjectExactMatch(gameObject, "GetTokensPanel");
				if (getTokensPanel != null)
				{
					NGUITools.SetActive(getTokensPanel, false);
				}
			}
		}			

		GameObject tokensBannerObj = EB.Util.GetObjectExactMatch(gameObject, "SaleBannerTokens");
		if(tokensBannerObj != null)
		{
			if(!tokenSale) NGUITools.SetActive(tokensBannerObj, false);
		}

		//Sale
		GameObject tokenSaleObj = EB.Util.GetObjectExactMatch(gameObject, "LabelTokenCostSale");
		if (tokenSaleObj != null)
		{
			if (tokenSale)
			{
				UILabel saleLabel = tokenSaleObj.GetComponent<UILabel>();
				if (saleLabel != null)
				{
					// During a token sale the original-price label is shown for non-hero cars
					// only, and hero cars also lose the HeroCarException object.
					NGUITools.SetActive(saleLabel.gameObject, _carInfo.carMetaData.isHero == false);
					saleLabel.text = _carInfo.carMetaData.carTokenBuyPrice.ToString();
				}

				GameObject heroException = EB.Util.GetObjectExactMatch(gameObject, "HeroCarException");
				if(heroException != null && _carInfo.carMetaData.isHero)
				{
					NGUITools.SetActive(heroException, false);
				}
			}
			else
			{
				NGUITools.SetActive(tokenSaleObj, false);
			}
		}

		// Prestige cars take their sell value from CarTokenManager instead of the car's own
		// carTokenSellValue; a value of 0 or less hides the Sell button entirely.
		UILabel sellValueLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(sellBtn, "TokenValueLabel"));
		int value = _carInfo.carMetaData.carTokenSellValue;
		if (!string.IsNullOrEmpty(_carInfo.record.recipe.PrestigeCar))
		{
			value = CarTokenManager.Instance.GetCarTokenInfo(_carInfo.record.recipe.PrestigeCar).sellValue;
		}

		if (value > 0)
		{
			// Only one of SellAllowed and SellNotAllowed stays visible, depending on whether
			// another owned car shares this car's class.
			if (CanSell())
			{
				sellValueLabel.text = value.ToString();

				GameObject sellNotAllowed = EB.Util.GetObjectExactMatch(gameObject, "SellNotAllowed");
				NGUITools.SetActive(sellNotAllowed, false);
			}
			else
			{
				GameObject sellAllowed = EB.Util.GetObjectExactMatch(gameObject, "SellAllowed");
				NGUITools.SetActive(sellAllowed, false);
			}
		}
		else
		{
			NGUITools.SetActive(sellBtn, false);
		}

		GameObject hardXPRewardObj = EB.Util.GetObjectExactMatch(gameObject, "LabelHardXP");
		if (hardXPRewardObj != null)
		{			
			UILabel hardLabel = hardXPRewardObj.GetComponent<UILabel>();
			// The hard XP label first shows the base XP for the hard cost; for premium members it
			// is animated from the base to the premium amount, and cbGlow then spawns a fading
			// copy showing the premium number.
			var xpRewardBase = Economy.CalculateXPForHardSpent(_carInfo.carMetaData.hardCost, false);
			if (hardLabel != null)
			{
				hardLabel.text = bonus + " +" + xpRewardBase.ToString();
				if (isMember)
				{
					var xpRewardPremium = Economy.CalculateXPForHardSpent(_carInfo.carMetaData.hardCost, true);
					EB.Action<UILabel> cbGlow = EB.SafeAction.Wrap<UILabel>(this, (l) => {
						if (_doGlowAfterTextAnimationsComplete)
							GlowText(l, xpRewardPremium.ToString(), true);
					});

					AnimateText.Do(hardLabel, xpRewardBase, xpRewardPremium, bonus + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, cbGlow);
				}
			}
		}

		// A locked car without a token sale makes the Soft, Hard (with its Bonus child) and
		// CarTokens panels fully transparent and hides the get-tokens panel, so no purchase route
		// is offered.
		if (info.state == MyCarsCarItem.MyCarInfo.CarState.Locked && tokenSale == false)
		{
			GameObject btn = EB.Util.GetObjectExactMatch(gameObject, "Soft");
			if (btn != null)
			{
				UIPanel panel = btn.GetComponent<UIPanel>();
				if (panel != null)
					panel.alpha = 0;
			}
			btn = EB.Util.GetObjectExactMatch(gameObject, "Hard");
			if (btn != null)
			{
				UIPanel panel = btn.GetComponent<UIPanel>();
				if (panel != null)
					panel.alpha = 0;

				panel = EB.Util.GetObjectExactMatch(btn, "Bonus").GetComponent<UIPanel>();
				if (panel != null)
					panel.alpha = 0;
			}
			btn = EB.Util.GetObjectExactMatch(gameObject, "CarTokens");
			if (btn != null)
			{
				UIPanel panel = btn.GetComponent<UIPanel>();
				if (panel != null)
				{
					panel.alpha = 0;

					GameObject tokensPanel = EB.Util.GetObjectExactMatch(btn, "GetTokensPanel");
					if (tokensPanel != null)
						NGUITools.SetActive(tokensPanel, false);
				}
			}
		}

		//Set the soft cost for both this and the soft sale U.I. 
		GameObject softButton = EB.Util.GetObjectExactMatch(gameObject, "Soft");
		// Both the regular and the beginner-sale soft panels get their prices filled, then the
		// beginner soft, beginner hard and regular Soft objects are all deactivated, so from this
		// block only Hard and CarTokens can remain visible.
		SetSoftPrice(softButton);

		GameObject softBeginner = EB.Util.GetObjectExactMatch(gameObject, "SoftBeginnerSale");
		SetSoftPrice(softBeginner);
		NGUITools.SetActive(softBeginner, false);

		// BeginnerSale Hard
		GameObject hardBeginner = EB.Util.GetObjectExactMatch(gameObject, "HardBeginnerSale");
		NGUITools.SetActive(hardBeginner, false);
		GameObject soft = EB.Util.GetObjectExactMatch(gameObject, "Soft");
		NGUITools.SetActive(soft, false);

		// A hard cost of 0 or less means the car cannot be bought with hard currency, so its
		// button is removed.
		if (_carInfo.carMetaData.hardCost <= 0)
		{		
			GameObject hard = EB.Util.GetObjectExactMatch(gameObject, "Hard");
			NGUITools.SetActive(hard, false);
		}

		//Show or hide the token cost...
		GameObject carTokens = EB.Util.GetObjectExactMatch(gameObject, "CarTokens");
		// The token panel is removed when neither a buy price nor a sale price is set, and for
		// hero cars that are not currently on token sale.
		if (_carInfo.carMetaData.carTokenBuyPrice <= 0 && _carInfo.carMetaData.carTokenOnSalePrice <= 0)
		{
			NGUITools.SetActive(carTokens, false);
		}
		else
		{	
			if(!tokenSale && _carInfo.carMetaData.isHero)
			{
				NGUITools.SetActive(carTokens, false);
			}
		}

		// The Legendary panel starts visible. It is hidden for cars that are buyable normally (not
		// hero, or on token sale, and not gacha-only) and for locked gacha-only cars; otherwise
		// its label points the player to the regular or event gacha.
		GameObject legendary = EB.Util.GetObjectExactMatch(gameObject, "Legendary");
		NGUITools.SetActive(legendary, true);
		if ((_carInfo.carMetaData.isHero == false || tokenSale == true) && _carInfo.carMetaData.IsGachaOnly() == false)
		{
			NGUITools.SetActive(legendary, false);
		}
		else if (_carInfo.carMetaData.IsGachaOnly())
		{
			if (info.state != MyCarsCarItem.MyCarInfo.CarState.Locked)
			{
				UILabel winCarLabel = EB.Util.GetObjectExactMatch(legendary, "LabelWinThisCar").GetComponent<UILabel>();
				winCarLabel.text = "ID_INVENTORY_ONLY_IN_GACHA";

				if(_eventBox != null)
				{
					winCarLabel.text = "ID_INVENTORY_WIN_IN_EVENT_GACHA";
					NGUITools.SetActive(_eventInfoHolder, true);
				}
			}
			else
			{
				NGUITools.SetActive(legendary, false);
			}
		}
		else	
		{
			NGUITools.SetActive(_lockPanel, false);
			// For the remaining case, a hero car without a token sale, the lock panel is hidden
			// again; the win-in-gacha text is set only when the car is not among the base box
			// reward cars, and an event box overrides it.
			var rewardCars = FastGachaManager.Instance.GetRewardCars("base");
			if ( !rewardCars.Contains(_carInfo.record.recipe.Name) )
				EB.UIUtils.SetLabelContents(legendary, "LabelWinThisCar", "ID_INVENTORY_WIN_IN_GACHA");

			if(_eventBox != null)
			{
				EB.UIUtils.SetLabelContents(legendary, "LabelWinThisCar", "ID_INVENTORY_WIN_IN_EVENT_GACHA");
				NGUITools.SetActive(_eventInfoHolder, true);
			}
		}

		int tierIndex = _carInfo.carMetaData.carClass;
		// Keeps the class inside the TierColors array: with 5 colours, class 7 becomes 4 and class
		// -1 becomes 0.
		tierIndex = Mathf.Clamp(tierIndex, 0, Tuning.Instance.TierColors.Length - 1);

		int pi = CarStatsDisplayHelper.Instance.GetPI(info.carMetaData.name, info.record.carId, info.carMetaData.hash);

		// Non-prestige cars use the max PI of their default class; prestige cars ask for the max
		// PI of the prestige record.
		int maxPI = string.IsNullOrEmpty(info.record.recipe.PrestigeCar) ? CarStatsDisplayHelper.Instance.GetMaxPiForDefaultClass(info.carMetaData) : CarStatsDisplayHelper.Instance.GetMaxPIForPrestigeCar(info.record);

		GameObject iconObj = EB.Util.GetObjectExactMatch(gameObject, "IconPI");
		if (iconObj != null)
		{
			UISprite icon = iconObj.GetComponent<UISprite>();
			if (icon != null)
			{
				icon.color = Tuning.Instance.TierColors[tierIndex];
			}
		}

		GameObject labelObj = EB.Util.GetObjectExactMatch(gameObject, "LabelPI");
		if (labelObj != null)
		{
			UILabel label = labelObj.GetComponent<UILabel>();
			if (label != null && _colorPILabel)
			{
				label.color = Tuning.Instance.TierColors[tierIndex];
			}
			label.text = pi.ToString();
		}
		labelObj = EB.Util.GetObjectExactMatch(gameObject, "LabelMaxPI");
		if (labelObj != null)
		{
			UILabel label = labelObj.GetComponent<UILabel>();
			if (label != null)
			{
				// Produces text of the form "/" then the max PI then the localized max word, shown
				// beside the current PI label.
				label.text = "/" + maxPI.ToString() + " " + EB.Localizer.Format("ID_UI_GACHAINFO_MAX");
			}
		}

		// Elite cars show the elite icon and push the PI icon, PI label and PI background 32 units
		// right to make room for it.
		if(_carInfo.record.recipe.IsCurrentlyElite())
		{
			NGUITools.SetActive(_eliteIcon, true);
			iconObj.transform.localPosition = new Vector3(iconObj.transform.localPosition.x + 32.0f, iconObj.transform.localPosition.y, iconObj.transform.localPosition.z);
			labelObj.transform.localPosition = new Vector3(labelObj.transform.localPosition.x + 32.0f, labelObj.transform.localPosition.y, labelObj.transform.localPosition.z);

			GameObject piBG = EB.Util.GetObjectExactMatch(gameObject, "PI_bg");
			piBG.transform.localPosition = new Vector3(piBG.transform.localPosition.x + 32.0f, piBG.transform.localPosition.y, piBG.transform.localPosition.z);
		}
		// CarStatsDisplayHelper needs a frame skip before its values can be initialised
		yield return new WaitForFixedUpdate();
		// Stat rows below read values that exist only after this Init; OnCloseScreen calls the
		// matching Deinit.
		CarStatsDisplayHelper.Instance.Init();		
		// set stat values on the progress bars
		GameObject gripObj = EB.Util.GetObjectExactMatch(gameObject, "SpecItem_grip");
		if (gripObj != null)
		{
			int grip = CarStatsDisplayHelper.Instance.GetGrip();
			EB.UIUtils.SetLabelContents(gripObj, "Value_lbl", grip.ToString());
			GameObject Bar = EB.Util.GetObjectExactMatch(gripObj, "XPBar");
			if (Bar != null)
			{
				var progBar = Bar.GetComponent<ProgressBar>();
				if (progBar != null)
				{
					float fillAmt = CarStatsDisplayHelper.Instance.GetFillAmount(PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.GRIP, grip);	// percentage filled in bar
					// For a bar length of 200 and a fill fraction of 0.5 the first bar is set to
					// 100.
					progBar.SetFirstBarValue(_progressBarMaxLength * fillAmt, 0.0f, 0.0f);	// convert to scalar distance from min to max bar
				}
			}
		}
		GameObject hpObj = EB.Util.GetObjectExactMatch(gameObject, "SpecItem_power");
		if (hpObj != null)
		{
			// Power is derived from the recipe's quartermile value, while suspension below is
			// derived from the PI computed earlier.
			int hp = CarStatsDisplayHelper.Instance.GetHP(_carInfo.record.recipe.quartermile);
			EB.UIUtils.SetLabelContents(hpObj, "Value_lbl", hp.ToString());
			GameObject Bar = EB.Util.GetObjectExactMatch(hpObj, "XPBar");
			if (Bar != null)
			{
				var progBar = Bar.GetComponent<ProgressBar>();
				if (progBar != null)
				{					
					float fillAmt = CarStatsDisplayHelper.Instance.GetFillAmount(PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.POWER, hp);  // percentage filled in bar					
					progBar.SetFirstBarValue(_progressBarMaxLength * fillAmt, 0.0f, 0.0f);  // convert to scalar distance from min to max bar					
				}
			}
		}
		GameObject weightObj = EB.Util.GetObjectExactMatch(gameObject, "SpecItem_weight");
		if (weightObj != null)
		{
			int weight = CarStatsDisplayHelper.Instance.GetWeight();
			EB.UIUtils.SetLabelContents(weightObj, "Value_lbl", weight.ToString());
			GameObject Bar = EB.Util.GetObjectExactMatch(weightObj, "XPBar");
			if (Bar != null)
			{
				var progBar = Bar.GetComponent<ProgressBar>();
				if (progBar != null)
				{					
					float fillAmt = CarStatsDisplayHelper.Instance.GetFillAmount(PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.WEIGHT, weight);  // percentage filled in bar				
					progBar.SetFirstBarValue(_progressBarMaxLength * fillAmt, 0.0f, 0.0f);  // convert to scalar distance from min to max bar
				}
			}
		}
		GameObject gearObj = EB.Util.GetObjectExactMatch(gameObject, "SpecItem_gearbox");
		if (gearObj != null)
		{
			int gb = CarStatsDisplayHelper.Instance.GetGearBox();
			EB.UIUtils.SetLabelContents(gearObj, "Value_lbl", gb.ToString());
			GameObject Bar = EB.Util.GetObjectExactMatch(gearObj, "XPBar");
			if (Bar != null)
			{
				var progBar = Bar.GetComponent<ProgressBar>();
				if (progBar != null)
				{					
					float fillAmt = CarStatsDisplayHelper.Instance.GetFillAmount(PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.GEARBOX, gb);  // percentage filled in bar					
					progBar.SetFirstBarValue(-1.0f, 0.0f, 0.0f); //need to give a negative value because "gearbox" can be 0
					progBar.SetFirstBarValue(_progressBarMaxLength * fillAmt, 0.0f, 0.0f);  // convert to scalar distance from min to max bar					
				}
			}
		}
		GameObject suspObj = EB.Util.GetObjectExactMatch(gameObject, "SpecItem_suspension");
		if (suspObj != null)
		{
			int susp = CarStatsDisplayHelper.Instance.GetSuspension(pi);
			EB.UIUtils.SetLabelContents(suspObj, "Value_lbl", susp.ToString());				
			GameObject Bar = EB.Util.GetObjectExactMatch(suspObj, "XPBar");				
			if (Bar != null)				
			{
				var progBar = Bar.GetComponent<ProgressBar>();
				if (progBar != null)
				{		
					float fillAmt = CarStatsDisplayHelper.Instance.GetFillAmount(PerformanceUpgradeUI.PERFORMANCE_BAR_TYPE.SUSPENSION, susp);  // percentage filled in bar				
					progBar.SetFirstBarValue(_progressBarMaxLength * fillAmt, 0.0f, 0.0f);  // convert to scalar distance from min to max bar
				}
			}
		}

		// Re-enables the top bar's back button once set-up has finished.
		GameObject.Find("TopBarUI").GetComponent<TopBarUI>().ToggleEnableBackButton(true);
	}

	/// <summary>
	/// Fills the soft price, soft sale label, sale banner and soft XP bonus inside the given panel,
	/// so the same logic serves both the regular and the beginner-sale soft panels. A positive
	/// softCostSale is a sale, with LabelSoftCost showing the sale price and LabelSoftCostSale the
	/// original.
	/// </summary>
	private void SetSoftPrice(GameObject go)
	{
		bool sale = _carInfo.carMetaData.softCostSale > 0;
		GameObject priceObj = EB.Util.GetObjectExactMatch(go, "LabelSoftCost");
		if (priceObj != null)
		{
			UILabel priceLabel = priceObj.GetComponent<UILabel>();
			if (priceLabel != null)
			{
				priceLabel.text = sale ? _carInfo.carMetaData.softCostSale.ToString() : _carInfo.carMetaData.softCost.ToString();
			}
		}

		//sale label
		GameObject saleObj = EB.Util.GetObjectExactMatch(go, "LabelSoftCostSale");
		if (saleObj != null)
		{
			if (sale)
			{
				UILabel saleLabel = saleObj.GetComponent<UILabel>();
				if (saleLabel != null)
				{
					saleLabel.text = _carInfo.carMetaData.softCost.ToString();
				}
			}
			else
			{
				NGUITools.SetActive(saleObj, false);
			}
		}

		// sale banner
		GameObject bannerObj = EB.Util.GetObjectExactMatch(go, "SaleBannerSoft");
		if (bannerObj != null)
		{
			if (!sale)
			{
				NGUITools.SetActive(bannerObj, false);
			}
		}


		// Xp bonus, premium has special handling
		string bonus = EB.Localizer.GetString("ID_UI_HUD_BONUS");
		bool isMember = PremiumAccountManager.Instance.IsMember();

		var labelSoftXP = EB.Util.GetObjectExactMatch(go, "LabelSoftXP");

		if (labelSoftXP != null)
		{
			UILabel softLabel = labelSoftXP.GetComponent<UILabel>();
			// XP is computed from the full soft cost, not the sale price; premium members get the
			// same base-to-premium animation and glow as the hard XP label in DoInit.
			var xpRewardBase = Economy.CalculateXPForSoftSpent(_carInfo.carMetaData.softCost, false);
			if (softLabel != null)
			{								
				softLabel.text = EB.Localizer.GetString("ID_UI_HUD_BONUS");
				softLabel.text = softLabel.text + " +" + xpRewardBase.ToString();
				if (isMember)
				{
					var xpRewardPremium = Economy.CalculateXPForSoftSpent(_carInfo.carMetaData.softCost, true);
					EB.Action<UILabel> cbGlow = EB.SafeAction.Wrap<UILabel>(this, (l) => {
						if (_doGlowAfterTextAnimationsComplete)
							GlowText(l, xpRewardPremium.ToString(), true);
					});

					AnimateText.Do(softLabel, xpRewardBase, xpRewardPremium, bonus + " +", null, AnimateText.Formatting.Int, 0.4f, 0f, cbGlow);
				}
			}
		}
	}

	/// <summary>
	/// Callback from TexturePoolManager; a null texture leaves the key texture unchanged.
	/// </summary>
	void OnKeyTextureLoaded(Texture2D texture)
	{
		if (texture != null)
		{
			GameObject texObj = EB.Util.GetObjectExactMatch(gameObject, "keyTexture");
			UITexture tex = texObj.GetComponent<UITexture>();
			tex.mainTexture = texture;
		}
	}

	IEnumerator DisplayLockedMessage()
	{
		yield break;
	}

	/// <summary>
	/// Runs every frame. While a token sale is active the countdown label shows whole days plus the
	/// remaining time, e.g. an expiry of 90061 seconds gives 1 day and FormatTime of 3661; any
	/// value at or below 0 is shown as 0 days.
	/// </summary>
	void Update()
	{
		if (_carInfo.carMetaData.carTokenSaleExpiryTime > 0 && _carInfo.carMetaData.carTokenOnSalePrice > 0 && _tokenSaleTimer != null)
		{
			_tokenSaleTimer.text = EB.Localizer.FormatTime(_carInfo.carMetaData.carTokenSaleExpiryTime);
			int beginnerTimerInSeconds = _carInfo.carMetaData.carTokenSaleExpiryTime;

			int days = beginnerTimerInSeconds / secondsInDay;

			if (beginnerTimerInSeconds <= 0)
			{
				beginnerTimerInSeconds = 0;
				days = 0;
			}

			int seconds = beginnerTimerInSeconds % secondsInDay;
			string timeString = EB.Localizer.FormatTime(seconds);

			_tokenSaleTimer.text = EB.Localizer.Format("ID_UI_RACEWARS_INFO_TIME_LEFT", days, timeString);
		}

		// The event countdown updates only while the event panel is active and the box has not
		// ended; once either fails the panel is hidden, and it is shown again only by the next
		// DoInit.
		if (_eventBox != null && _eventInfoHolder.activeInHierarchy && _eventBox.EndTime > EB.Time.Now)
			UpdateTimerLabel();
		else
			NGUITools.SetActive(_eventInfoHolder, false);
	}

	/// <summary>
	/// Splits the rounded seconds left into days and a remainder, e.g. 172800.4 seconds rounds to
	/// 172800, giving 2 days and a remainder of 0. A negative remaining time replaces the text with
	/// the expired key, though Update only calls this while time remains.
	/// </summary>
	void UpdateTimerLabel()
	{
		float t = (_eventBox.EndTime-EB.Time.Now);

		if(_eventTimerLbl==null)
			return;

		int secondsPerDay = secondsInDay;
		int days = Mathf.RoundToInt(t) / secondsPerDay;
		string timeString = EB.Localizer.FormatTime(Mathf.RoundToInt(t) % secondsPerDay);

		_eventTimerLbl.text = EB.Localizer.Format("ID_UI_PREMIUM_ACCOUNT_SUBTITLE_EXPIRE", days, timeString);

		if(t<0.0f)
		{
			_eventTimerLbl.text = "ID_UI_BEGINNERSALE_EXPIRED" ;
		}
	}

	/// <summary>
	/// Token purchase entry point. Locked cars can only be bought during an active token sale;
	/// otherwise the click is ignored.
	/// </summary>
	protected void OnPurchaseWithTokens()
	{
		if (_carInfo.state == MyCarsCarItem.MyCarInfo.CarState.Locked)
		{
			if (_carInfo.carMetaData.carTokenOnSalePrice <= 0 || _carInfo.carMetaData.carTokenSaleExpiryTime <= 0)
				return;
		}

		int numTokens = Setup.Instance.InventoryListener.NumCarTokens;

		// check if sale token price is available, use that if so
		int costInTokens = (_carInfo.carMetaData.carTokenOnSalePrice > 0 && _carInfo.carMetaData.carTokenSaleExpiryTime > 0)
																		   ? _carInfo.carMetaData.carTokenOnSalePrice : _carInfo.carMetaData.carTokenBuyPrice;
		// With enough tokens the player confirms, a blocking wait UI is shown and
		// DoPurchaseWithTokens runs on the next frame; with too few, OK on the popup opens the
		// gacha screen on the event tab when the car is an event prize, otherwise on the bonus
		// tab.
		if (numTokens >= costInTokens)
		{
			ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_DETAILS_CONFIRM_PURCHASE_TITLE",
				EB.Localizer.Format("ID_UI_DETAILS_CONFIRM_PURCHASE_DESC", _carInfo.carMetaData.friendlyName),
				true,
				(PopupScript.CALLBACK_BUTTON callbackButton) =>
				{
					if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
					{
						ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
						EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => {

							ScreenManager.Instance.HideBlockingOperationUI();
							DoPurchaseWithTokens();
						}));
					}
				}
			);
		}
		else
		{
			ScreenManager.Instance.ShowConfirmationOkCancel(
				"ID_UI_INSUFFICIENT_TOKENS_TITLE",
				"ID_UI_INSUFFICIENT_TOKENS_BODY",
				true,
				(PopupScript.CALLBACK_BUTTON callbackButton) =>
				{
					if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
					{
						GameObject go = ScreenManager.Instance.OpenScreen("NewGachaUI", false);
						if(go != null)
						{
							NewGachaUI gachaScreen = go.GetComponent<NewGachaUI>();
							gachaScreen.DefaultBoxType = _eventBox==null ? GachaBoxObject.BOX_TYPE.BONUS : GachaBoxObject.BOX_TYPE.EVENT;

							foreach(GachaTab.TabInfo tab in gachaScreen._tabs)
							{
								if(tab.boxType == gachaScreen.DefaultBoxType)
									gachaScreen.ActiveTab = tab.TabComponent;
							}
						}
					}
				}
			);
		}
	}


	/// <summary>
	/// Checks the token balance again at confirmation time, since it may have changed while the
	/// popup was open, and repeats the sale-or-buy-price rule from OnPurchaseWithTokens.
	/// </summary>
	void DoPurchaseWithTokens()
	{
		int costInTokens = (_carInfo.carMetaData.carTokenOnSalePrice > 0 && _carInfo.carMetaData.carTokenSaleExpiryTime > 0)
														   ? _carInfo.carMetaData.carTokenOnSalePrice : _carInfo.carMetaData.carTokenBuyPrice;
		if (Setup.Instance.InventoryListener.NumCarTokens >= costInTokens)
		{
			_allowInput = false;
			// While the profile is at or before tutorial step 7 the sale banner is turned off
			// during the purchase and, on failure, turned back on only if a sale is still
			// available.
			if(Profile.Instance.LastCompletedTutorialId <= 7 && _banner !=null)
				_banner.Enable(false);

			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);

			// On success the granted car id goes to ProcessCarBuy, which restores input at its
			// end; on error input is restored here and the error shown.
			CarTokenManager.Instance.BuyCar(_carInfo.carMetaData.name, EB.SafeAction.Wrap(this, (string error, string givenCarId) => {
				ScreenManager.Instance.HideBlockingOperationUI();
				if (string.IsNullOrEmpty(error))
				{
					StartCoroutine(ProcessCarBuy(_carInfo.carMetaData.hash, givenCarId));
				}
				else
				{
					_allowInput = true;
					if(Profile.Instance.LastCompletedTutorialId <= 7 && _banner !=null && SaleManager.Instance.IsSaleAvailable)
						_banner.Enable(true);

					ScreenManager.Instance.ShowError(error);
				}
			}));
			// The purchase sound plays as soon as the request is sent, before the result arrives.
			_audioEmitter.Play(_purchaseHard);
		}
		else
		{
			ScreenManager.Instance.ShowConfirmation("ID_UI_INSUFFICIENT_TOKENS_TITLE",
			                                  "ID_UI_INSUFFICIENT_TOKENS_BODY",
											  true, delegate (PopupScript.CALLBACK_BUTTON callbackButton) {});
		}
	}

	/// <summary>
	/// Shared finish for token and hard-currency purchases: makes the new car active, sanitizes its
	/// recipe, waits for the car list to refresh, closes the garage and map screens, moves the
	/// camera home, fires OnCarPurchased, shows the purchase popup for this car and finally
	/// restores input.
	/// </summary>
	private IEnumerator ProcessCarBuy(int carHash, string carId)
	{
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);

		Profile.Instance.SetActiveRecipe(carHash, carId);

		Profile.Instance.Recipe.SanitizeRecipe();
		
		yield return CarManager.Instance.RefreshCars();

		ScreenManager.Instance.HideBlockingOperationUI();

		ScreenManager.Instance.CloseScreen("MyCarsUI");

		if (ScreenManager.Instance.IsScreenOpen("MapUI"))
		{
			ScreenManager.Instance.CloseScreen("MapUI");
		}

		UICameraController.Instance.SelectionMade("HOME");

		Sequence.Component.Activate(gameObject, "OnCarPurchased", typeof(SequenceEvent_GameEvent));

		GameObject confirmObj = ScreenManager.Instance.OpenPopup("CarPurchasedUI", true);
		if (confirmObj != null)
		{
			CarPurchasedUI confirm = confirmObj.GetComponent<CarPurchasedUI>();
			if (confirm != null)
			{
				confirm.SetParams(_carInfo.carMetaData);
			}
		}

		_allowInput = true;
	}


	/// <summary>
	/// Soft purchases are refused outright for locked cars, then require a confirmation before
	/// DoPurchaseSoft runs.
	/// </summary>
	protected void OnPurchaseSoft()
	{
		if (_carInfo.state == MyCarsCarItem.MyCarInfo.CarState.Locked)
		{
			return;
		}

		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_DETAILS_CONFIRM_PURCHASE_TITLE",
			EB.Localizer.Format("ID_UI_DETAILS_CONFIRM_PURCHASE_DESC", _carInfo.carMetaData.friendlyName),
			true,
			(PopupScript.CALLBACK_BUTTON callbackButton) =>
			{
				if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
				{
					DoPurchaseSoft();
				}
			}
		);
	}

	void DoPurchaseSoft()
	{	
		_allowInput = false;
		if (_carInfo.state == MyCarsCarItem.MyCarInfo.CarState.Locked)
		{
			StopAllCoroutines();
			StartCoroutine(DisplayLockedMessage());
			return;
		}

		// The sale price is charged when set, but the XP sent with the debit is the premium XP for
		// the full soft cost.
		int cost = _carInfo.carMetaData.softCostSale > 0 ? _carInfo.carMetaData.softCostSale : _carInfo.carMetaData.softCost;
		int xpFromSpend = Economy.CalculateXPForSoftSpent(_carInfo.carMetaData.softCost, true);

		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);

		string trimmedCarName = CarDB.TrimCarNamePrefix(_carInfo.carMetaData.name);
		// Profile.DebitSoftCurrency reports success as a bool; success plays the sound and saves
		// the car through DoPurchase, failure opens the currency store popup. Input is restored in
		// both cases.
		StartCoroutine(Profile.Instance.DebitSoftCurrency(cost, trimmedCarName, xpFromSpend, EB.SafeAction.Wrap(this, (bool result) => 
		{
			_allowInput = true;
			ScreenManager.Instance.HideBlockingOperationUI();
			if (result)
			{
				_audioEmitter.Play(_purchaseSoft);
				DoPurchase(cost, 0);
			}
			else
			{
				EB.Debug.LogWarning("Insufficient funds. Bring up the buy more screen");
				ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
			}
		})));
	}

	/// <summary>
	/// Completes a soft-currency purchase by saving the car record. The recipe and record
	/// quartermile are first reset to the stock engine upgrade's value so the new car is saved at
	/// stock performance.
	/// </summary>
	void DoPurchase(int softPaid, int hardPaid)
	{
		_carInfo.record.recipe.quartermile = EngineUpgradeDB.GetEngineUpgradeMetaData(_carInfo.record.recipe.Name, CarEngineUpgrade.StockEngineUpgradeIndexString).quarterMile;
		_carInfo.record.quartermile = _carInfo.record.recipe.quartermile;

		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
		CarManager.Instance.SaveCar(_carInfo.record,
				EB.SafeAction.Wrap(this, (bool success) => {
					ScreenManager.Instance.HideBlockingOperationUI();
					if (success)
					{
						Profile.Instance.SetActiveRecipe(_carInfo.carMetaData.hash, _carInfo.record.carId);

						// ad hoc implementation for purchase redirection to garage. move to something more generic later.
						// close garage screen
						ScreenManager.Instance.CloseScreen("MyCarsUI");

						// close map if previously opened from map
						if (ScreenManager.Instance.IsScreenOpen("MapUI"))
						{
							ScreenManager.Instance.CloseScreen("MapUI");
						}

						UICameraController.Instance.SelectionMade("HOME");

						Sequence.Component.Activate(gameObject, "OnCarPurchased", typeof(SequenceEvent_GameEvent));
						GameObject confirmObj = ScreenManager.Instance.OpenPopup("CarPurchasedUI", true);
						if (confirmObj != null)
						{
							CarPurchasedUI confirm = confirmObj.GetComponent<CarPurchasedUI>();
							if (confirm != null)
							{
								confirm.SetParams(_carInfo.carMetaData);
							}
						}

						// telemetry for tracking store purchases
						Hashtable data = new Hashtable();
						// Telemetry removes the car_attribute_ prefix from the recipe name and
						// reports the currencies paid, the premium XP for both amounts, and the
						// player's XP and coin totals after the purchase.
						data["car"] = _carInfo.record.recipe.Name.Replace("car_attribute_", string.Empty);
						data["soft"] = softPaid;
						data["hard"] = hardPaid;
						data["xp"] = Economy.CalculateXPForHardSpent(hardPaid, true) + Economy.CalculateXPForSoftSpent(softPaid, true);
						data["totalXp"] = Profile.Instance.XP;
						data["totalCoins"] = Profile.Instance.SoftCurrency;
						Telemetry.Event("custom/car_purchased", 1, data);
					}
				}
		));

		// The car purchase sound plays when the save request is sent, not when it succeeds.
		_audioEmitter.Play(_purchaseCar);
	}

	void OnOpenScreen()
	{
		Sequence.Component.Activate(gameObject, "CarDetailsUIOpened", typeof(SequenceEvent_GameEvent));
	}

	protected void OnPurchaseHard()
	{
		if (_carInfo.state == MyCarsCarItem.MyCarInfo.CarState.Locked)
		{
			return;
		}

		// Uses the hard sale price when set, matching the price shown by DoInit.
		int cost = _carInfo.carMetaData.hardCostSale > 0 ? _carInfo.carMetaData.hardCostSale : _carInfo.carMetaData.hardCost;

		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_DETAILS_CONFIRM_PURCHASE_TITLE",
			EB.Localizer.Format("ID_UI_DETAILS_CONFIRM_PURCHASE_DESC", _carInfo.carMetaData.friendlyName),
			true,
			(PopupScript.CALLBACK_BUTTON callbackButton) =>
			{
				if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
				{
					DoPurchaseHard();
				}
			}
		);
	}

	/// <summary>
	/// Buys with hard currency through a direct server request. The request carries the trimmed car
	/// name, a generated nonce, the price, the payment type "hc" and the premium XP for the full
	/// hard cost.
	/// </summary>
	void DoPurchaseHard()
	{
		if (_carInfo.state == MyCarsCarItem.MyCarInfo.CarState.Locked)
		{
			StopAllCoroutines();
			StartCoroutine(DisplayLockedMessage());
			return;
		}

		int cost = _carInfo.carMetaData.hardCostSale > 0 ? _carInfo.carMetaData.hardCostSale : _carInfo.carMetaData.hardCost;
		int xpFromSpend = Economy.CalculateXPForHardSpent(_carInfo.carMetaData.hardCost, true);

		// ScreenManager.ShowError() is queued up, causing carId to be undefined from response
		ScreenManager.Instance.EnableQueue = false;

		// The local balance check only decides whether to send the request or open the currency
		// store popup; the server response decides the outcome.
		if (Profile.Instance.HardCurrency >= cost)
		{
			_allowInput = false;
			ScreenManager.Instance.EnableQueue = false;

			Hub instance = Hub.Instance;
			Request req = instance.ApiEndPoint.Post("/cars/buyCarWithCurrency");
			string trimmedCarName = CarDB.TrimCarNamePrefix(_carInfo.carMetaData.name);
			req.AddData("carName", trimmedCarName);
			req.AddData("nonce", Nonce.Generate());
			req.AddData("price", cost);
			req.AddData("payment", "hc");
			req.AddData("xp", xpFromSpend);

			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
			instance.ApiEndPoint.Service(req, EB.SafeAction.Wrap(this, (Response response) =>
			{
				EB.Debug.Log("Got a server response - successful? " + response.sucessful);
				ScreenManager.Instance.HideBlockingOperationUI();

				_allowInput = true;

				int xpIncrease = 0;

				if (response.sucessful)
				{
					// The XP gained is the difference between newXp and oldXp in the response;
					// with no xp object the increase stays 0 and the profile XP is left alone.
					Hashtable xpdelta = EB.Dot.Object("xp", response.hashtable, null);
					if (xpdelta != null)
					{
						int initialXp = EB.Dot.Integer("oldXp", xpdelta, 0);
						int newXp = EB.Dot.Integer("newXp", xpdelta, 0);

						EB.Debug.Log("original xp is " + initialXp);
						EB.Debug.Log("new xp is " + newXp);

						xpIncrease = (newXp - initialXp);

						Profile.Instance.UpdateXP(initialXp, newXp);
					}

					// telemetry for tracking store purchases
						Hashtable data = new Hashtable();
						data["car"] = _carInfo.record.recipe.Name.Replace("car_attribute_", string.Empty);
						data["soft"] =  0;
						data["hard"] = cost;
						data["carTokens"] = 0;
						data["xp"] = xpIncrease;
					Telemetry.Event("custom/car_purchased", 1, data);

					// The default passed here is an empty table and _id falls back to an empty
					// string, so ProcessCarBuy is started whenever the response is successful.
					Hashtable carData = EB.Dot.Object("car", response.hashtable, new Hashtable());
					if (carData != null)
					{
						string carId = EB.Dot.String("_id", carData, string.Empty);
						EB.Debug.Log("> buyCarWithCurrency granted car with _id: '" + carId + "'");
						StartCoroutine(ProcessCarBuy(_carInfo.carMetaData.hash, carId));
					}
				}

				// Re-enables the popup queue turned off before the request, whether or not the
				// response was successful.
				ScreenManager.Instance.EnableQueue = true;
			}));

			_audioEmitter.Play(_purchaseHard);
		}
		else
		{
			ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
		}
	}

	/// <summary>
	/// Opens the gacha screen and selects the tab matching the default box type, event when this
	/// car is an event prize, otherwise bonus.
	/// </summary>
	protected void OnBonusBoxClicked()
	{
		GameObject go = ScreenManager.Instance.OpenScreen("NewGachaUI", false);
		if(go != null)
		{
		    NewGachaUI gachaScreen = go.GetComponent<NewGachaUI>();
			gachaScreen.DefaultBoxType = _eventBox==null ? GachaBoxObject.BOX_TYPE.BONUS : GachaBoxObject.BOX_TYPE.EVENT;

			foreach(GachaTab.TabInfo tab in gachaScreen._tabs)
			{
				if(tab.boxType == gachaScreen.DefaultBoxType)
					gachaScreen.ActiveTab = tab.TabComponent;
			}
		}
	}

	/// <summary>
	/// Makes this car the active one, closes the garage and map screens if open, re-enables input
	/// on an open gacha screen, closes this screen and moves the camera home.
	/// </summary>
	void OnSelect()
	{
		Profile.Instance.SetActiveRecipe(_carInfo.carMetaData.hash, _carInfo.record.carId);

		if (ScreenManager.Instance.IsScreenOpen("MyCarsUI"))
		{
			ScreenManager.Instance.CloseScreen("MyCarsUI");
		}

		if (ScreenManager.Instance.IsScreenOpen("MapUI"))
		{
			ScreenManager.Instance.CloseScreen("MapUI");
		}

		GameObject go = ScreenManager.Instance.FindScreen("NewGachaUI", false);
		if(go != null)
		{
			NewGachaUI gachaUI = go.GetComponent<NewGachaUI>();
			gachaUI.AllowInput = true;
		}

		ScreenManager.Instance.CloseScreen("CarDetailsUI");

		UICameraController.Instance.SelectionMade("HOME");
	}

	/// <summary>
	/// Selling is allowed only when CanSell passes; OK on the confirmation sells for tokens, any
	/// other button closes the popup.
	/// </summary>
	void OnSell()
	{
		if (!CanSell())
			return;

		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_MYCAR_SELL", "ID_UI_MYCAR_SELL_CONFIRM", true, EB.SafeAction.Wrap(this, (PopupScript.CALLBACK_BUTTON btn) =>
		{
			if (btn == PopupScript.CALLBACK_BUTTON.OK)
			{
				DoSellForTokens();
			}
			else
			{
				ScreenManager.Instance.ClosePopup();
			}
		}));
	}

	void DoSellForTokens()
	{
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);

		// CarTokenManager reports failure as a non-empty error string, which is shown; on success
		// the sale animation and clean-up run in ProcessCarSale.
		CarTokenManager.Instance.SellCar(_carInfo.record,
			EB.SafeAction.Wrap(this, (string error) => 
			{
				ScreenManager.Instance.HideBlockingOperationUI();

				if (string.IsNullOrEmpty(error)) // No error.
				{	
					StartCoroutine(ProcessCarSale());
				}
				else
				{
					ScreenManager.Instance.ShowError(error);
				}
		}));
	}

	/// <summary>
	/// Counts owned cars in this car's class, stopping at 2, and allows the sale only when at least
	/// two exist, so the player keeps at least one car of the class; e.g. one owned car in the
	/// class gives false.
	/// </summary>
	bool CanSell()
	{
		int numInGroup = 0;
		foreach (CarManager.CarRecord c in CarManager.Instance.OwnedCars)
		{
			if (c.recipe.CarClass == _carInfo.record.recipe.CarClass)
				numInGroup++;

			if (numInGroup > 1)
				break;
		}

		if (numInGroup <= 1)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Plays the sale sequence: the car rotation runs for 1.5 seconds while the flare appears
	/// halfway through, then the active car is switched and the car list is refreshed before the
	/// screens close.
	/// </summary>
	IEnumerator ProcessCarSale()
	{
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", false, false);

		//	Start selling animation
		float timer = 1.5f;
		EB.Coroutines.Run(Camera.main.GetComponentInChildren<CameraRotation>().RotateCarToSell(timer));

		//	Delay displaying flare
		yield return new WaitForSeconds(0.75f);

		if (_flareAnimationHolder != null)
			NGUITools.SetActive(_flareAnimationHolder, true);

		Animation anim = EB.Util.FindComponent<Animation>(_flareAnimationHolder);
		anim.Play();

		yield return new WaitForSeconds(0.75f);


		// The active car is kept unless it is the one being sold; then the first other owned car
		// of the same class replaces it, which CanSell guaranteed exists.
		CarManager.CarRecord carToSwap = CarManager.Instance.GetCar(Profile.Instance.ActiveCarId, Profile.Instance.ActiveRecipeHash);
		if (_carInfo.record.carId == Profile.Instance.ActiveCarId)
		{
			foreach (CarManager.CarRecord c in CarManager.Instance.OwnedCars)
			{
				if (c.recipe.CarClass == _carInfo.record.recipe.CarClass && c.carId != Profile.Instance.ActiveCarId)
				{
					carToSwap = c;
					break;
				}
			}
		}

		Profile.Instance.SetActiveRecipe(carToSwap.recipe.hash, carToSwap.carId);

		Profile.Instance.Recipe.SanitizeRecipe();
		
		// The car model is swapped to the new active recipe before the flare object is hidden and
		// inventory is synced.
		CarSwapper.Instance.SwapCar(Profile.Instance.Recipe, false);

		NGUITools.SetActive(anim.gameObject, false);

		Hub instance = Hub.Instance;
		instance.InventoryManager.Async("sync", null);

		yield return CarManager.Instance.RefreshCars();

		ScreenManager.Instance.HideBlockingOperationUI();

		if (ScreenManager.Instance.IsScreenOpen("MyCarsUI"))
		{
			ScreenManager.Instance.CloseScreen("MyCarsUI");
		}

		if (ScreenManager.Instance.IsScreenOpen("MapUI"))
		{
			ScreenManager.Instance.CloseScreen("MapUI");
		}

		GameObject screen = ScreenManager.Instance.FindScreen("NewGachaUI", false);
		if (screen != null)
		{
		    NewGachaUI gachaUI = screen.GetComponent<NewGachaUI>();
		    gachaUI.AllowInput = true;
		}

		ScreenManager.Instance.CloseScreen("CarDetailsUI");

		UICameraController.Instance.SelectionMade("HOME");

		//Remove flare animation holder and its children
		if (_flareAnimationHolder != null)
			NGUITools.SetActive(_flareAnimationHolder, false);
	}

	/// <summary>
	/// Ignored while a purchase is pending. Without a gacha screen it returns the camera to the car
	/// list; with one it swaps the shown car back to the active recipe and re-enables the gacha
	/// screen's input.
	/// </summary>
	void OnBackClicked()
	{
		if (!_allowInput)
			return;

		ScreenManager.Instance.CloseScreen();

		GameObject go = ScreenManager.Instance.FindScreen("NewGachaUI", false);
		if (go == null)
		{
			UICameraController.Instance.SelectionMade("MY_CARS");
		}
		else
		{
			Profile.Instance.Recipe.SanitizeRecipe();
			
			CarSwapper.Instance.SwapCar(Profile.Instance.Recipe, false);
			NewGachaUI gachaUI = go.GetComponent<NewGachaUI>();
			gachaUI.AllowInput = true;
		}
	}

	/// <summary>
	/// Releases what CarStatsDisplayHelper.Init set up in DoInit.
	/// </summary>
	void OnCloseScreen()
	{
		CarStatsDisplayHelper.Instance.Deinit();
	}

	void OnClickBanner(GameObject button)
	{
		ScreenManager.Instance.OpenPopup("SaleUI", true);
	}

	/// <summary>
	/// Creates a temporary copy of the label under the same parent and transform, optionally with
	/// new text, and fades it out over 0.4 seconds. Tweens copied from the original are destroyed
	/// so only the new ones run; with scaleGlow the copy also grows to 2.5 times its size over the
	/// same time.
	/// </summary>
	private void GlowText(UILabel label, string labelText = null, bool scaleGlow = false)
	{
		if (label == null)
			return;

		GameObject go = label.gameObject;
		GameObject clone = Object.Instantiate(go) as GameObject;
		clone.name = go.name + "GlowClone";
		clone.transform.parent = go.transform.parent;
		clone.transform.localPosition = go.transform.localPosition;
		clone.transform.localScale = go.transform.localScale;
		clone.transform.localRotation = go.transform.localRotation;

		if (labelText != null)
			clone.GetComponent<UILabel>().text = labelText;

		UITweener[] tweens = clone.GetComponents<UITweener>();
		foreach (UITweener tw in tweens)
			UnityEngine.Object.Destroy(tw);

		if (scaleGlow)
		{
			TweenScale scale = clone.AddComponent<TweenScale>();
			scale.from = clone.transform.localScale * 1.0f;
			scale.to = clone.transform.localScale * 2.5f;
			scale.duration = 0.4f;
			scale.enabled = true;
		}

		TweenAlpha alpha = clone.AddComponent<TweenAlpha>();
		alpha.from = 1.0f;
		alpha.to = 0.0f;
		alpha.duration = 0.4f;
		alpha.enabled = true;
		// The copy destroys itself when the alpha tween finishes, so each call leaves nothing
		// behind.
		alpha.onFinished = EB.SafeAction.Wrap<UITweener>(alpha, (tween) => {
			Object.Destroy(tween.gameObject);
		});
	}
}
