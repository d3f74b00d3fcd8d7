/*
 * Drives one tile in a car list: Awake caches child objects by exact name, and Init, called with
 * the owning MyCarsUI and a MyCarInfo, fills in the labels, tier color, prices, sale and
 * test-track widgets, then calls UpdateState to switch visibility by the car's state. UpdateState
 * picks a thumbnail through UpdateCarThumbnail, whose texture-pool callbacks fall back from the
 * user snapshot to an older snapshot to the stock image. Each callback records the loaded path so
 * that OnDestroy can release it. The tile registers as a wallet listener in Awake and unregisters
 * in OnDestroy; fetched offers re-run UpdateState, and CarTokensUpdated re-runs Init with the
 * stored parent and info. Update, OnClick and the callbacks all read carInfo, so Init has to be
 * called first.
 */
using UnityEngine;
using System.Collections;

public class MyCarsCarItem : MonoBehaviour, FastWalletListener
{
	/// <summary>
	/// Bundles what one tile needs: the static metadata, the display state and the record holding
	/// the recipe and car id. The same object is passed on to CarDetailsUI.Init when the tile is
	/// clicked.
	/// </summary>
	public class MyCarInfo
	{
		/// <summary>
		/// Selects the branch taken in UpdateState. Init skips the PI labels for Unknown and treats
		/// Unselected and Locked alike when laying out sale banners.
		/// </summary>
		public enum CarState
		{
			Unselected = 0,
			Selected   = 1,
			Locked     = 2,
			Owned      = 3,
            Unknown    = 4,
		}

		public CarDB.CarMetaData    carMetaData;
		public CarState             state;
		public CarManager.CarRecord record;
	}

    private UILabel labelName = null;
    private UILabel lockedLabelName = null;
	private UILabel _timerLabel = null;
	/// <summary>
	/// Set by Init and read by every other method, including the per-frame Update.
	/// </summary>
	private MyCarInfo carInfo;
	private GameObject bannerObj = null;
	private GameObject unknownObj = null;
	private GameObject knownObj = null;
	private GameObject lockedObj = null;
	private GameObject selectedObj = null;
	private GameObject unselectedObj = null;
	private GameObject hardcurrencyobj = null;
	private GameObject softcurrencyobj = null;
	private GameObject tokencurrencyobj = null;
	private GameObject saleBannerObj = null;
    private GameObject _prestigeObj = null;
    private GameObject _testTrackCheckmark = null;
    private GameObject _testTrackCheckmarkBorder = null;
    private GameObject _testTrackBox = null;
    private GameObject _eliteIcon = null;

	private GameObject legendaryCarHint = null;
	private GameObject _timerObj = null;
    /// <summary>
    /// Font swapped onto the name labels when their text grows taller than the threshold tested in
    /// Init.
    /// </summary>
    public UIFontBase fontSelector;

    public Color ownedColor = Color.cyan;
    public Color selectedColor = Color.green;
    public Color heroCarColor = new Color(1.0f, 0.6509804f, 0.0f); //FFA600;
    /// <summary>
    /// Used both for legendary cars and for cars with ShowHeroFlag set; it takes precedence over
    /// heroCarColor.
    /// </summary>
    public Color legendaryCarColor = new Color(0.6235294f, 1.0f, 1.0f); //9FFFFF
    public Color ownedLabelColor = Color.green;
    public Color saleColor = Color.red;

    /// <summary>
    /// Cleared in Awake and supplied by Init; OnClick falls back to SendMessageUpwards while it is
    /// null.
    /// </summary>
    MyCarsUI parent;
    UILabel _trialProgressLabel;

	private UITexture		_thumbnailTexture;
	/// <summary>
	/// Path of the last thumbnail that loaded successfully; OnDestroy hands it back to the texture
	/// pool.
	/// </summary>
	private string			_curTexturePath;
	private UISprite		_bgSprite;
	/// <summary>
	/// Baseline frame color captured in Awake, restored at the start of every UpdateState before a
	/// state color is applied.
	/// </summary>
	private Color			_originalColor;
	private bool			_isHeroOrLegend;
	
	/// <summary>
	/// Rebuilds the whole tile by re-running Init with the stored parent and info, so prices, sale
	/// widgets and visibility are all recomputed.
	/// </summary>
	public void CarTokensUpdated()
	{
		Init (parent, carInfo);
	}
	
	void Awake ()
	{	
		// Paired with UnregisterListener in OnDestroy, so the wallet callbacks only reach live
		// tiles.
		Setup.Instance.WalletListener.RegisterListener(this);
        labelName = EB.Util.GetObjectExactMatch(gameObject, "Label").GetComponent<UILabel>();

		// Different states of the car item
        unknownObj = EB.Util.GetObjectExactMatch(gameObject, "Unknown");
        knownObj = EB.Util.GetObjectExactMatch(gameObject, "Known");

        bannerObj = EB.Util.GetObjectExactMatch(gameObject, "MiniBanner");
        saleBannerObj = EB.Util.GetObjectExactMatch(gameObject, "SaleBanner");

        // Locked, Selected and Unselected are searched under Known, and the currency groups under
        // Unselected, so the prefab's nesting must match these lookups.
        lockedObj = EB.Util.GetObjectExactMatch(knownObj, "Locked");
        lockedLabelName = EB.Util.GetObjectExactMatch(lockedObj, "LabelName").GetComponent<UILabel>();
        selectedObj = EB.Util.GetObjectExactMatch(knownObj, "Selected");
        unselectedObj = EB.Util.GetObjectExactMatch(knownObj, "Unselected");
        hardcurrencyobj = EB.Util.GetObjectExactMatch(unselectedObj, "HardCurrency");
        softcurrencyobj = EB.Util.GetObjectExactMatch(unselectedObj, "SoftCurrency");
        tokencurrencyobj = EB.Util.GetObjectExactMatch(unselectedObj, "CarTokenCurrency");

        _prestigeObj = EB.Util.GetObjectExactMatch(gameObject, "PrestigeIcon");

        _testTrackBox              = EB.Util.GetObjectExactMatch(gameObject, "bgTestTrack_scale");
        // The checkmark and its border are looked up inside the test-track box, not at the tile
        // root.
        _testTrackCheckmark        = EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(gameObject, "bgTestTrack_scale"), "CompletedCheckmark");
        _testTrackCheckmarkBorder  = EB.Util.GetObjectExactMatch(EB.Util.GetObjectExactMatch(gameObject, "bgTestTrack_scale"), "CheckBoxBorder");

		legendaryCarHint = EB.Util.GetObjectExactMatch(gameObject, "LegendaryCarHint");

        _eliteIcon = EB.Util.GetObjectExactMatch(gameObject, "EliteIcon");

        _timerObj = EB.Util.GetObjectExactMatch(gameObject, "Timer");

        _trialProgressLabel = EB.Util.GetObjectExactMatch(gameObject, "ProgressLabel").GetComponent<UILabel>();

		_thumbnailTexture = EB.Util.GetObjectExactMatch(knownObj, "Texture").GetComponent<UITexture>();
		// The first UILabel under Timer receives the countdown written each frame by Update.
		_timerLabel = EB.Util.FindComponent<UILabel>(_timerObj);
		
		// bg frame
		GameObject bgObj = EB.Util.GetObjectExactMatch(this.gameObject, "frameRegular");
		// The frame is looked up by name; when found, its sprite color becomes the baseline that
		// UpdateState restores.
		if(bgObj != null)
		{
			_bgSprite = bgObj.GetComponent<UISprite>();
			if(_bgSprite != null)
			{
				_originalColor = _bgSprite.color;
			}
		}
        parent = null;
	}

	void Start ()
	{
		// This has to be done at runtime, for some reason it doesn't work from prefab
		EB.Coroutines.NextFrame(
            EB.SafeAction.Wrap(this,
                delegate {
			        // UpdateState writes the sale title into this label; this resizes the label to
			        // fit its text.
			        UILabel label = EB.Util.GetObjectExactMatch(bannerObj, "LabelName").GetComponent<UILabel>();
			        EB.UIUtils.ResizeLabelForText(label);
		        }));
	}

	/// <summary>
	/// Can run more than once on the same tile, as CarTokensUpdated shows, so each widget is set
	/// explicitly rather than relying on the prefab's defaults. The tutorial hook is keyed by the
	/// car's internal name.
	/// </summary>
	public void Init(MyCarsUI parentScreen, MyCarInfo info)
	{
        parent = parentScreen;
        EB.Debug.Log("Creating tutorial hook for " + info.carMetaData.name);
        TutorialHook hook = GetComponent<TutorialHook>();
        if (hook != null) hook._tutorialId = info.carMetaData.name;
        
        
		carInfo = info;	
		_isHeroOrLegend = carInfo.carMetaData.isLegendary || carInfo.carMetaData.isHero;
		
        labelName.text = carInfo.carMetaData.friendlyName;
        // A relative height above 1.1 switches the label to fontSelector. For example, a label
        // measuring 1.3 swaps fonts, while 1.0 keeps the prefab font.
        if (labelName.relativeSize.y > 1.1)
        {
            labelName.font = fontSelector;
            labelName.MakePixelPerfect();
        }
        lockedLabelName.text = carInfo.carMetaData.friendlyName;
        if (lockedLabelName.relativeSize.y > 1.1)
        {
            lockedLabelName.font = fontSelector;
            lockedLabelName.MakePixelPerfect();
        }
		
		EB.UIUtils.CenterSpriteAndLabel(lockedObj, "IconLock", "LabelName");
		EB.UIUtils.CenterSpriteAndLabel(hardcurrencyobj, "spriteHardCurrency", "LabelHardCurrency");
		EB.UIUtils.CenterSpriteAndLabel(softcurrencyobj, "spriteSoftCurrency", "LabelSoftCurrency");
		EB.UIUtils.CenterSpriteAndLabel(unselectedObj, "HardCurrency", "SoftCurrency");
		
		// Set PI Number and Color
        int index = (int)carInfo.record.recipe.CarClass;
		index = (int)Mathf.Clamp(index, 0, Tuning.Instance.TierColors.Length-1);	
        GameObject pi = EB.Util.GetObjectExactMatch(knownObj, "PI");
        if (pi != null)
        {
            GameObject piIcon = EB.Util.GetObjectExactMatch(pi, "iconPI");
			if(piIcon != null)
			{
				UISprite sprite = piIcon.GetComponent<UISprite>();
				if(sprite != null)
				{
					sprite.color = Tuning.Instance.TierColors[index];
				}
			}
			
			GameObject piLabel = EB.Util.GetObjectExactMatch(pi, "LabelPI");
			if(piLabel != null)
			{
				UILabel label = piLabel.GetComponent<UILabel>();
				// Unknown cars keep whatever PI text the prefab holds.
				if(label != null && info.state != MyCarInfo.CarState.Unknown)
				{
					label.text = CarStatsDisplayHelper.Instance.GetPI(info.carMetaData.name, info.record.carId, info.carMetaData.hash).ToString();
				}
			}

			GameObject maxPiLabel = EB.Util.GetObjectExactMatch(pi, "LabelMaxPI");
			if(maxPiLabel != null)
			{
				UILabel label = maxPiLabel.GetComponent<UILabel>();
				if(label != null && info.state != MyCarInfo.CarState.Unknown)
				{
                    // An empty PrestigeCar string means the default class ceiling applies;
                    // otherwise the ceiling comes from the record's prestige data.
                    int maxPi = string.IsNullOrEmpty(info.record.recipe.PrestigeCar) ? 
                        CarStatsDisplayHelper.Instance.GetMaxPiForDefaultClass(info.carMetaData) :
                        CarStatsDisplayHelper.Instance.GetMaxPIForPrestigeCar(info.record);
					label.text = "/" + maxPi.ToString();
				}
			}
        }

        GameObject imgCarBrand = EB.Util.GetObjectExactMatch(gameObject, "iconLogo");
        if (imgCarBrand  != null)
        {
            UISprite carBrand = imgCarBrand.GetComponent<UISprite>();

            if (carBrand != null)
            {
                carBrand.spriteName = carInfo.carMetaData.logoSpriteName;
                carBrand.MakePixelPerfect();
                // MakePixelPerfect resets the scale to the sprite's size, so the shrink must
                // follow it: a 100-pixel logo ends at 63.
                carBrand.transform.localScale *= 0.63f;
            }
        }
		
		// A currency sale needs either sale cost above zero, while a token sale needs both a
		// positive expiry and a positive sale price. An expiry of 0 with a price of 50 is not a
		// token sale.
		bool isCarSale = (carInfo.carMetaData.softCostSale > 0 || carInfo.carMetaData.hardCostSale > 0);
		bool isCarTokenSale = (carInfo.carMetaData.carTokenSaleExpiryTime > 0 && carInfo.carMetaData.carTokenOnSalePrice > 0);
		
		// True for Unselected and Locked only; Selected, Owned and Unknown take the else branch
		// below.
		bool isCarStateLocked = (info.state == MyCarInfo.CarState.Unselected || info.state == MyCarInfo.CarState.Locked);

        // UpdateState runs first, and the branches below override part of it. For a Locked car on
        // token sale, UpdateState turns bgBottom on and the first branch turns it off again.
        UpdateState();
		
		if((isCarTokenSale || isCarSale) && isCarStateLocked)
		{
			GameObject bgBottom = EB.Util.GetObjectExactMatch(gameObject, "bgBottom");
			if(bgBottom != null) { NGUITools.SetActive(bgBottom, false); }
			
			GameObject timerObj = EB.Util.GetObjectExactMatch(gameObject, "Timer");
			// The countdown is kept only for token sales; a currency-only sale hides it.
			if(timerObj != null && !isCarTokenSale) { NGUITools.SetActive(timerObj, false); }
			
			GameObject newObj = EB.Util.GetObjectExactMatch(gameObject, "NewBanner");
			// In both branches, NewBanner is hidden unless the car is gacha-only.
			if(!info.carMetaData.IsGachaOnly()) { NGUITools.SetActive(newObj, false); }
		}
		else
		{
			if(saleBannerObj != null) {
                NGUITools.SetActive(saleBannerObj, false);
            }
			GameObject bgBottom = EB.Util.GetObjectExactMatch(gameObject, "bgBottomSale");
			if(bgBottom != null) { NGUITools.SetActive(bgBottom, false); }
			
			GameObject timerObj = EB.Util.GetObjectExactMatch(gameObject, "Timer");
			if(timerObj != null) { NGUITools.SetActive(timerObj, false); }
			
			GameObject newObj = EB.Util.GetObjectExactMatch(gameObject, "NewBanner");
			if(!info.carMetaData.IsGachaOnly()) { NGUITools.SetActive(newObj, false); }
		}

       bool tutorialCompleted = TutorialManager.Instance.IsTutorialCompleted();
       // The test-track box appears only while the latest tournament exists, is a test-track
       // event, is active, and the tutorial is completed.
       if (TournamentManager.Instance.Latest != null && TournamentManager.Instance.Latest.isTestTrackEvent && TournamentManager.Instance.Latest.IsActive() && tutorialCompleted)
       {
           NGUITools.SetActive(_testTrackBox, true);
           bool isCarTestFlagComplete = false;

           if(TournamentManager.Instance.Latest.IsActive())
           {
               isCarTestFlagComplete = TournamentCarUseTracker.Instance.IsCarComplete(carInfo.record.carId);
               NGUITools.SetActive(_testTrackCheckmark, isCarTestFlagComplete);
               NGUITools.SetActive(_testTrackCheckmarkBorder, isCarTestFlagComplete);
               // The progress label shows only while the car is incomplete. A progress of 2 reads
               // "2/6".
               NGUITools.SetActive(_trialProgressLabel.gameObject, !isCarTestFlagComplete);
               if (!isCarTestFlagComplete)
               {
                   _trialProgressLabel.text = TournamentCarUseTracker.Instance.GetCarProgress(carInfo.record.carId).ToString() + "/" + 6.ToString();
               }
           }
           
       }
       else
       {
           NGUITools.SetActive(_testTrackBox, false);
       }

        if (info.record.recipe.IsCurrentlyElite())
        {
            NGUITools.SetActive(_eliteIcon, true);
            // The badge texture is delivered to OnEliteIconLoaded.
            TexturePoolManager.Instance.LoadTexture("ui_misc/Elite_badge", this, OnEliteIconLoaded);
        }

        // A prestige icon shows when the recipe is owned and its class is above the base class of
        // the metadata for that recipe hash. An owned recipe of class 3 on a base class of 2 shows
        // it.
        bool isCarPrestigeCar = Profile.Instance.IsRecipeOwned(carInfo.record.carId, carInfo.record.recipe.hash) && (int)carInfo.record.recipe.CarClass > (int)CarDB.GetCarMetaData(carInfo.record.recipe.hash).carClass;
        NGUITools.SetActive(_prestigeObj, isCarPrestigeCar);
	
        GameObject imgSoftCurrency = EB.Util.GetObjectExactMatch(gameObject, "LabelSoftCurrency");
        if (imgSoftCurrency != null)
        {
            UILabel label = imgSoftCurrency.GetComponent<UILabel>();

            if (label != null)
            {
                bool isCarSoftSale = (carInfo.carMetaData.softCostSale > 0);
                // A positive sale price replaces the normal one: a softCost of 5000 with a
                // softCostSale of 3500 shows 3500.
                int softCost = isCarSoftSale ? carInfo.carMetaData.softCostSale : carInfo.carMetaData.softCost;
                    label.text = EB.Localizer.FormatNumber(softCost, true);
            }
        }
        //define hard currency
        GameObject imgHardCurrency = EB.Util.GetObjectExactMatch(gameObject, "LabelHardCurrency");
        if (imgHardCurrency != null)
        {
            UILabel label = imgHardCurrency.GetComponent<UILabel>();
            if (label != null)
            {
                bool isCarHardSale = (carInfo.carMetaData.hardCostSale > 0);
                int hardCost = isCarHardSale ? carInfo.carMetaData.hardCostSale : carInfo.carMetaData.hardCost;
                label.text = EB.Localizer.FormatNumber(hardCost, true);
            }
        }

        //define car token currency
        GameObject carTokenObj = EB.Util.GetObjectExactMatch(gameObject, "CarTokenCurrency");
		GameObject carTokenProgress = EB.Util.GetObjectExactMatch(carTokenObj, "CarTokenProgress");
        if (carTokenObj != null)
        {
			// During a token sale the sale price is shown; otherwise the regular token buy price
			// is shown.
			int carTokenCurrency = isCarTokenSale ? carInfo.carMetaData.carTokenOnSalePrice : carInfo.carMetaData.carTokenBuyPrice;
			UILabel label = EB.Util.FindComponent<UILabel>(carTokenObj);
			string currencyToString = EB.Localizer.FormatNumber(carTokenCurrency, true);
			string finalString = currencyToString;
            label.text = finalString;
			EB.UIUtils.CenterSpriteAndLabel(carTokenObj, "spriteCarTokenCurrency", "CarTokenLabel");
        }

		// Don't show unavailable currencies.
		NGUITools.SetActive(softcurrencyobj, false);
		// This test uses the base hardCost, so a car with a hard sale price but zero base cost
		// still hides the group.
		if(carInfo.carMetaData.hardCost <= 0) { NGUITools.SetActive(hardcurrencyobj, false); }
		// The token price is hidden for heroes and for a zero buy price, except during a token
		// sale. A hero on token sale keeps it visible.
		if((carInfo.carMetaData.isHero && !isCarTokenSale) || (carInfo.carMetaData.carTokenBuyPrice <= 0 && !isCarTokenSale)) { NGUITools.SetActive(tokencurrencyobj, false); }

		// Only show Legendary car hint if the car is not available for car tokens
		if(!carInfo.carMetaData.isHero || isCarTokenSale)
		{
			if(!carInfo.carMetaData.IsGachaOnly()) // don't remove the legendary coin from this object if it's exclusively a gacha car
			{
				NGUITools.SetActive(legendaryCarHint, false);
			}
		}
		
		// Turn on/off the Hero Car banner obj
		GameObject heroTagObj = EB.Util.GetObjectExactMatch(gameObject, "HeroTag");
		// The tag shows when the internal name contains the literal substring "ff6" or when
		// ShowHeroFlag is set.
		NGUITools.SetActive(heroTagObj, carInfo.carMetaData.name.Contains("ff6") || carInfo.carMetaData.ShowHeroFlag);
    }

	/// <summary>
	/// Chooses the image source by priority: elite artwork first, then the user's own snapshot for
	/// an owned recipe, otherwise stock artwork. The user branch falls back further inside its
	/// callbacks.
	/// </summary>
	private void UpdateCarThumbnail ()
	{
		if ( carInfo.record.recipe.IsEliteCar() )
		{
			TexturePoolManager.Instance.LoadTexture( EliteThumbnailTexturePath, this, OnEliteTextureLoaded );
		}
		else if ( Profile.Instance.IsRecipeOwned( carInfo.record.carId, carInfo.record.recipe.hash ) )
		{
			TexturePoolManager.Instance.LoadTexture( UserThumbnailTexturePath, this, OnUserTextureLoaded );
		}
		else
		{
			TexturePoolManager.Instance.LoadTexture( StockThumbnailTexturePath, this, OnTextureLoaded );
		}
	}

	private string StockThumbnailTexturePath { get { return "ui_thumbnails/" + carInfo.carMetaData.name; } }
	private string EliteThumbnailTexturePath { get { return "ui_elite_thumbnails/" + carInfo.carMetaData.name; } }
	/// <summary>
	/// A file URL in persistent storage, keyed by local user id, car id and visual upgrade string,
	/// so a change of visual upgrades looks for a different file.
	/// </summary>
	private string UserThumbnailTexturePath { get { return "file://" + Application.persistentDataPath + "/CarThumb_" + EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value + "_" + carInfo.record.carId + "_" + carInfo.record.recipe.GetVisualUpgradeString() + ".jpg"; } }
	/// <summary>
	/// An alternate snapshot name keyed by recipe hash instead, tried only when the current user
	/// snapshot fails to load.
	/// </summary>
	private string UserOldThumbnailTexturePath { get { return "file://" + Application.persistentDataPath + "/CarThumb_" + EB.Sparx.Hub.Instance.LoginManager.LocalUserId.Value + "_" + carInfo.record.recipe.hash + ".jpg"; } }

	/// <summary>
	/// Each frame while a token sale is active, the timer text is rewritten from the expiry time,
	/// so the countdown stays current.
	/// </summary>
	void Update()
	{
		if(carInfo.carMetaData.carTokenSaleExpiryTime > 0 && carInfo.carMetaData.carTokenOnSalePrice > 0)
		{
			if(_timerLabel != null)
			{
				_timerLabel.text = EB.Localizer.FormatTime(carInfo.carMetaData.carTokenSaleExpiryTime, true);
			}
		}
	}
	
	/// <summary>
	/// Sets the frame color and the visible sub-objects for the current CarState. It is called by
	/// Init and again whenever wallet offers are fetched.
	/// </summary>
	private void UpdateState()
	{
		bool showBanner = false;
		
		EB.Sparx.WalletManager walletMan = EB.Sparx.Hub.Instance.WalletManager;

		// The banner shows only if the sale's payouts include one "car" redeemer named after the
		// car with the "car_attribute_" prefix removed; the state branches also require
		// SaleManager to report a sale.
		if(walletMan.Sale != null)
		{
			EB.Sparx.RedeemerItem redeemerItem = new EB.Sparx.RedeemerItem("car", carInfo.carMetaData.name.Replace("car_attribute_", string.Empty), 1);
			showBanner = walletMan.PayoutsContainRedeemer(redeemerItem);
			
			EB.UIUtils.SetLabelContents(bannerObj, "LabelName", walletMan.Sale.Banner.Title);
		}
		
		// default the color here, then only set the hero car color below if the car is a hero car
		_bgSprite.color = _originalColor;
    
		// Set labels for unknown / known
		NGUITools.SetActive(labelName.gameObject, true);
		
		// if the car is ff6 or Legendary, it is Legendary
		if(carInfo.carMetaData.isLegendary || carInfo.carMetaData.ShowHeroFlag)
		{
			_bgSprite.color = legendaryCarColor;
		}
		// normal heroes
		else if(carInfo.carMetaData.isHero)
		{
			_bgSprite.color = heroCarColor;
		}
		else
		{
			_bgSprite.color = _originalColor;
		}

		bool isCarTokenSale = (carInfo.carMetaData.carTokenSaleExpiryTime > 0 && carInfo.carMetaData.carTokenOnSalePrice > 0);
		switch (carInfo.state)
		{
			case MyCarInfo.CarState.Unselected:
                NGUITools.SetActive(bannerObj, SaleManager.Instance.IsSaleAvailable && showBanner);
                NGUITools.SetActive(unknownObj, false);
                NGUITools.SetActive(knownObj, true);
				NGUITools.SetActive(lockedObj, false);
				// The timer and the sale banner follow the token-sale flag here; Init may hide
				// them again afterwards.
				NGUITools.SetActive(_timerObj, isCarTokenSale);
				NGUITools.SetActive(saleBannerObj, isCarTokenSale);
				NGUITools.SetActive(selectedObj, false);
				NGUITools.SetActive(unselectedObj, true);
                UpdateCarThumbnail();
                break;
			case MyCarInfo.CarState.Selected:
				_bgSprite.color = selectedColor;
				NGUITools.SetActive(unknownObj, false);
                NGUITools.SetActive(knownObj, true);
				NGUITools.SetActive(lockedObj, false);
	            NGUITools.SetActive(selectedObj, true);
	            NGUITools.SetActive(unselectedObj, false);
				NGUITools.SetActive(bannerObj, false);
                UpdateCarThumbnail();
                break;
			case MyCarInfo.CarState.Locked:
				NGUITools.SetActive(unknownObj, false);
                NGUITools.SetActive(knownObj, true);
				NGUITools.SetActive(_timerObj, isCarTokenSale);
				// A locked hero shows its name and price group instead of the lock, plus the
				// legendary hint unless a token sale is running; non-heroes show the lock.
				NGUITools.SetActive(lockedObj, !carInfo.carMetaData.isHero);
				NGUITools.SetActive(labelName.gameObject, carInfo.carMetaData.isHero);
	            NGUITools.SetActive(selectedObj, false);
	            NGUITools.SetActive(unselectedObj, carInfo.carMetaData.isHero);
                NGUITools.SetActive(bannerObj, SaleManager.Instance.IsSaleAvailable && showBanner);
				NGUITools.SetActive(legendaryCarHint, carInfo.carMetaData.isHero && !isCarTokenSale);
				NGUITools.SetActive(tokencurrencyobj, isCarTokenSale);
				
				{
					GameObject bgBottom = EB.Util.GetObjectExactMatch(gameObject, "bgBottom");
					if(bgBottom != null) { NGUITools.SetActive(bgBottom, true); }
				}
				
				{
					GameObject bgBottom = EB.Util.GetObjectExactMatch(gameObject, "bgBottomSale");
					if(bgBottom != null && isCarTokenSale) { NGUITools.SetActive(bgBottom, true); }
					else { NGUITools.SetActive(bgBottom, false); }
				}
				
				
                 UpdateCarThumbnail();
                break;
			case MyCarInfo.CarState.Owned:
				NGUITools.SetActive(unknownObj, false);
                NGUITools.SetActive(knownObj, true);
				NGUITools.SetActive(_timerObj, false);
				NGUITools.SetActive(lockedObj, false);
	            NGUITools.SetActive(selectedObj, true);
	            NGUITools.SetActive(unselectedObj, false);
				NGUITools.SetActive(bannerObj, false);
				_bgSprite.color = ownedColor;
				// Owned reuses the Selected object, replacing its label with a fixed localization
				// key tinted ownedLabelColor.
				GameObject labelObj = EB.Util.GetObjectExactMatch(selectedObj, "LabelSelected");
				if(labelObj != null)
				{
					UILabel label = labelObj.GetComponent<UILabel>();
					if(label != null)
					{
						label.text = "ID_UI_MYCAR_OWNED";
						label.color = ownedLabelColor;
					}
				}
                 UpdateCarThumbnail();
                break;
            // Unknown only swaps the two subtrees and loads no thumbnail.
            case MyCarInfo.CarState.Unknown:
                NGUITools.SetActive(unknownObj, true);
                NGUITools.SetActive(knownObj, false);
                break;
		}


	}
	
	/// <summary>
	/// Does nothing for an empty car name. A missing recipe is replaced by the default one for the
	/// metadata, with the record's quartermile copied in, and stored back on the record so later
	/// readers see it.
	/// </summary>
	void OnClick()
	{		
		if(string.IsNullOrEmpty(carInfo.carMetaData.name) == false)
		{
			CarDB.Recipe recipe = carInfo.record.recipe;
			if (recipe == null)
			{
				EB.Debug.LogWarning("Getting default recipe!");
				carInfo.record.recipe = CarDB.GetRecipe(carInfo.carMetaData);
				recipe = carInfo.record.recipe;
				recipe.quartermile = carInfo.record.quartermile;
			}

            // The parent swaps the car before the details screen opens, so that screen starts from
            // the chosen recipe.
            if (parent != null)
            {
                parent.SwapCar(recipe, false);
            }
            else
            {
                EB.Debug.LogError("No parent screen! Sending message instead, but this will break the details screen!");
                SendMessageUpwards("SwapCar", recipe);
            }
			Hashtable hash = new Hashtable();
			hash.Add("CarSelected", true);
            //come back to MyCarsUI.
            UICameraController.Instance.SendMessage("BackSelectedParam", hash);
			// Open into the new flow
			GameObject openObj = ScreenManager.Instance.OpenScreen("CarDetailsUI", false);
			if (openObj != null)
			{
				CarDetailsUI carUI = openObj.GetComponent<CarDetailsUI>();
				if (carUI != null)
				{
					carUI.Init(carInfo);
				}
			}
		}
	}

	/// <summary>
	/// A missing user snapshot falls back to the older file name; on success, the path is kept for
	/// release.
	/// </summary>
	public void OnUserTextureLoaded(Texture2D texture)
	{
		if(texture == null)
		{
			TexturePoolManager.Instance.LoadTexture( UserOldThumbnailTexturePath, this, OnUserOldTextureLoaded );
		}
		else
		{
			_thumbnailTexture.mainTexture = texture;
			_thumbnailTexture.MakePixelPerfect();
			_curTexturePath = UserThumbnailTexturePath;
		}
	}

	/// <summary>
	/// If the older snapshot is also missing, the stock artwork is requested instead.
	/// </summary>
	public void OnUserOldTextureLoaded(Texture2D texture)
	{
		if(texture == null)
		{
			TexturePoolManager.Instance.LoadTexture( StockThumbnailTexturePath, this, OnTextureLoaded );
		}
		else
		{
			_thumbnailTexture.mainTexture = texture;
			_thumbnailTexture.MakePixelPerfect();
			_curTexturePath = UserOldThumbnailTexturePath;
		}
	}

	/// <summary>
	/// On failure the stock callback only logs, so the texture the thumbnail already had stays in
	/// place. Unlike the user paths, it skips MakePixelPerfect.
	/// </summary>
	public void OnTextureLoaded (Texture2D texture)
	{
		if ( texture != null )
		{
			_thumbnailTexture.mainTexture = texture;
			_curTexturePath = StockThumbnailTexturePath;
		}
		else
		{
            EB.Debug.LogWarning("failed to load thumbnail for " + carInfo.carMetaData.name);
		}
	}

	public void OnEliteTextureLoaded (Texture2D texture)
	{
		if ( texture != null )
		{
			_thumbnailTexture.mainTexture = texture;
			_curTexturePath = EliteThumbnailTexturePath;
		}
		else
		{
            EB.Debug.LogWarning("failed to load thumbnail for " + carInfo.carMetaData.name );
		}
	}
	
    /// <summary>
    /// Puts the loaded badge into the elite icon's UITexture; a missing texture only logs a
    /// warning.
    /// </summary>
    private void OnEliteIconLoaded(Texture2D texture)
    {
        if (texture != null)
        {
            _eliteIcon.GetComponent<UITexture>().mainTexture = texture;
        }
        else
        {
            EB.Debug.LogWarning("Could not load elite car Icon texture");
        }
    }

	void ReleaseTexture ()
	{
		// Returns the path recorded by the last successful thumbnail load.
		TexturePoolManager.Instance.ReleaseTexture(_curTexturePath);
	}
	
	void OnDestroy()
	{
		ReleaseTexture();
		Setup.Instance.WalletListener.UnregisterListener(this);
	}
	
	#region Listener functions

	/// <summary>
	/// New offers can change which cars appear in the sale payouts, so the banner and the state
	/// visibility are recomputed.
	/// </summary>
	public void OnOffersFetched()
	{
		UpdateState();
	}
	
	public void OnOfferPurchaseFailed(string error)
	{
		// unused
	}
	
	public void OnOfferPurchaseSucceeded(EB.IAP.Item item)
	{
		// unused
	}
	
	public void OnOfferPurchaseCanceled()
	{
		// unused
	}
	
	#endregion
}
