using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// UI script for the Flash Sale UI
public class FlashSaleUI : MonoBehaviour 
{
	// visual helpers
	public GameObject _topHolder;
	public GameObject _midHolder;
	public GameObject _botHolder;
	public GameObject _carItemPrefab;

	private bool _allowInput = false;
	// Grid
	private UIGrid _grid;
	private UIDraggablePanel _draggablePanel;
	private GameObject _panel;
	private Vector3 _panelOrigPos;
	private ChooseCarCarItem _selectedCarItem;
	private Texture2D _checkmarkTexture;
	// buttons
	private GameObject _fakeSelectBtn;
	private GameObject _hardCurrBtn;
	// costs
	private int _originalCost;
	private int _costAfterDiscount;
	private int _xpReward;
	// text
	private UILabel _descLabel;
	private UILabel _originalCostLabel;
	private UILabel _hardCurLabel;
	private UILabel _discountLabel;
	private UILabel _topDiscountLabel;
	private UILabel _xpRewardLabel;	

	public FlashSaleManager.FlashSale SaleInfo
	{
		get;
		private set;
	}

	/// <summary>
	/// Resolves the active sale and UI references once. If the sale is no longer active the screen
	/// closes straight away and no references are looked up, so Start repeats the check before
	/// touching any of them.
	/// </summary>
	void Awake()
	{
		// Early out if the active sale got destroyed
		if (FlashSaleManager.Instance.ActiveSale.IsActive)
		{
			SaleInfo = FlashSaleManager.Instance.ActiveSale;
		}
		else
		{	// i.e. Cancel
			OnClose();
			return;
		}

		// Inspector-assigned holders win; only an unassigned holder is searched for by exact child
		// name.
		_topHolder = _topHolder == null ? EB.Util.GetObjectExactMatch(gameObject, "TopHolder") : _topHolder;
		_midHolder = _midHolder == null ? EB.Util.GetObjectExactMatch(gameObject, "MidHolder") : _midHolder;
		_botHolder = _botHolder == null ? EB.Util.GetObjectExactMatch(gameObject, "BotHolder") : _botHolder;


		_fakeSelectBtn = EB.Util.GetObjectExactMatch(_botHolder, "Select_btn");
		_hardCurrBtn   = EB.Util.GetObjectExactMatch(_botHolder, "HardCur_btn");

		// The purchase button stays hidden until a car is picked; the placeholder select button
		// shows until then.
		NGUITools.SetActive(_hardCurrBtn, false);
		_panel = EB.Util.GetObjectExactMatch(_midHolder, "Draggable Panel");
		_grid = EB.Util.GetObjectExactMatch(_midHolder, "Grid").GetComponent<UIGrid>();
		_draggablePanel = EB.Util.FindComponent<UIDraggablePanel>(_panel);

		_descLabel = EB.Util.GetObjectExactMatch(_topHolder, "LabelDesc").GetComponent<UILabel>();
		_originalCostLabel = EB.Util.GetObjectExactMatch(_botHolder, "LabelCostSale").GetComponent<UILabel>();
		_hardCurLabel = EB.Util.GetObjectExactMatch(_botHolder, "Amount").GetComponent<UILabel>();
		_discountLabel = EB.Util.GetObjectExactMatch(_botHolder, "DiscountLabel").GetComponent<UILabel>();
		_xpRewardLabel = EB.Util.GetObjectExactMatch(_botHolder, "XPLabel").GetComponent<UILabel>();
		_topDiscountLabel = EB.Util.GetObjectExactMatch(_topHolder, "DiscountLabel").GetComponent<UILabel>();
	}

	// Use this for initialization
	void Start () 
	{
		// Early out if the active sale got destroyed
		if (!FlashSaleManager.Instance.ActiveSale.IsActive)
		{	// i.e. Cancel
			// The sale can expire between Awake and Start, so the check is repeated here before
			// building any items.
			OnClose();
			return;
		}

		bool isEnrolled = false;
		int highestDiscountIndex = -1;
		CarDB.CarMetaData highestDiscountCarMetaData = null;
		// Entries whose car is not found in CarDB are skipped, so no item is built for them, but
		// the indexes keep their place in Discounts and SaleIndex still points at the right entry.
		for (int i = 0; i < SaleInfo.Discounts.Length; ++i)
		{
			KeyValuePair<string, int> discount = SaleInfo.Discounts[i];
			CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(discount.Key);

			if (carMetaData != null)
			{
				// Initialize variables to track which car to show in the preselected slot
				if (highestDiscountIndex == -1)
				{
					highestDiscountIndex = i;
					highestDiscountCarMetaData = carMetaData;
				}
				else if (discount.Value > SaleInfo.Discounts[highestDiscountIndex].Value)
				{
					highestDiscountIndex = i;
					highestDiscountCarMetaData = carMetaData;
					// Only set when a later car beats the first one found, so it decides whether
					// the "up to" wording is kept.
					isEnrolled = true;
				}

				// Create the car item
				CreateItem(i, carMetaData);
			}
		}

		// If no discount entry resolves to a car, the labels keep their prefab text and the costs
		// stay zero.
		if (highestDiscountIndex >= 0 && highestDiscountCarMetaData != null)
		{
			KeyValuePair<string, int> highestDiscount = SaleInfo.Discounts[highestDiscountIndex];
			
			// Update text accordingly
			_descLabel.text = EB.Localizer.Format("ID_UI_FLASH_SALE_DESC", new object[] { highestDiscount.Value });
			
			// Update the discounted price header
			_discountLabel.text = highestDiscount.Value.ToString() + "%";
			_topDiscountLabel.text = highestDiscount.Value.ToString() + "%";
			
			// Update cost
			_originalCostLabel.text = highestDiscountCarMetaData.hardCost.ToString();
			_costAfterDiscount = CalculateDiscountedPrice(highestDiscountCarMetaData.hardCost, highestDiscount.Value);
			_hardCurLabel.text = _costAfterDiscount.ToString();
			
			// Update xp gifts
			_xpReward = Economy.CalculateXPForHardSpent(_costAfterDiscount, true);
			_xpRewardLabel.text = EB.Localizer.Format("ID_UI_HUD_BONUS_AMOUNT", new object[] { _xpReward });
			
			// Remove 'up to' text unless a later car has a higher discount than the first one
			if (!isEnrolled)
			{
				GameObject upToTextObj = EB.Util.GetObjectExactMatch(_topHolder, "UpToLabel");
				
				if (upToTextObj != null)
				{
					NGUITools.SetActive(upToTextObj, false);
				}
			}
		}
		// Items are added unsorted; Reposition lays them out in name order.
		_grid.Reposition();
		
		_allowInput = true;
	}

	// NOTE: first numeric value in name will determine sort order
	private void CreateItem(int counter, CarDB.CarMetaData carData)
	{
		GameObject itemObj = NGUITools.AddChild(_grid.gameObject, _carItemPrefab);
		itemObj.name = string.Format("MyCar_CarItem[{0}]", (counter+1));
		// Vector3.back puts the item one unit towards the camera on z.
		itemObj.transform.localPosition = Vector3.back;

		ChooseCarCarItem carItem = itemObj.GetComponent<ChooseCarCarItem>();
		if (carItem != null)
		{
			carItem.Init(carData, counter);
		}

		UICallback uiCallback = itemObj.GetComponentInChildren<UICallback>();
		if (uiCallback != null)
		{
			// Routes the item's click callbacks to this screen, which is where OnCarItemSelected
			// is handled.
			uiCallback.Target = this;
		}
	}
	
	/// <summary>
	/// Switches the selection and reprices from that car's own discount. The index bounds check
	/// keeps a stale item from reading past Discounts.
	/// </summary>
	public void OnCarItemSelected(GameObject caller)
	{
		if (!_allowInput)
		{
			return;
		}

		if (_selectedCarItem != null)
		{
			_selectedCarItem.Deselect();
		}
		
		NGUITools.SetActive(_fakeSelectBtn, false);
		NGUITools.SetActive(_hardCurrBtn, true);
		
		_selectedCarItem = caller.GetComponent<ChooseCarCarItem>();
		
		_selectedCarItem.Select();
		
		// Update cost
		if (_selectedCarItem.SaleIndex >= 0 && _selectedCarItem.SaleIndex < SaleInfo.Discounts.Length)
		{
			KeyValuePair<string, int> selectedDiscount = SaleInfo.Discounts[_selectedCarItem.SaleIndex];
			
			_costAfterDiscount = CalculateDiscountedPrice(_selectedCarItem.CarMetaData.hardCost, selectedDiscount.Value);
			_xpReward = Economy.CalculateXPForHardSpent(_costAfterDiscount, true);
			
			_originalCostLabel.text = _selectedCarItem.CarMetaData.hardCost.ToString();
			_hardCurLabel.text = _costAfterDiscount.ToString();
			_discountLabel.text = selectedDiscount.Value.ToString() + "%";
			_xpRewardLabel.text = EB.Localizer.Format("ID_UI_HUD_BONUS_AMOUNT", new object[] { _xpReward });
		}
	}


	public void OnPurchaseClicked()
	{
		if (!_allowInput)
		{
			return;
		}
		
		if (_selectedCarItem != null)
		{
			OnPurchaseHard();
		}
	}
	
	public void OnCancelClicked()
	{
		if (!_allowInput)
		{
			return;
		}

		GameObject confirmationObj = ScreenManager.Instance.OpenPopup("ConfirmationUI", true);
		if (confirmationObj != null)
		{
		    ConfirmationUI confirmation = confirmationObj.GetComponent<ConfirmationUI>();
			// Only the CANCEL button ("no thanks") closes the screen and so ends the sale; the
			// other button just dismisses the popup.
			confirmation.SetParameters("ID_UI_DETAILS_CONFIRM_PURCHASE_TITLE", "ID_UI_FLASH_SALE_OFFER", PopupScript.POPUP_TYPE.OK_CANCEL, "ID_UI_CAR_REWARD_FREE_TITLE", "ID_UI_BEGINNERSALE_NO_THANKS", EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (PopupScript.CALLBACK_BUTTON btn) => { if (btn == PopupScript.CALLBACK_BUTTON.CANCEL) { OnClose(); } }));
		}
	}
	
	private void OnPurchaseHard()
	{
		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_DETAILS_CONFIRM_PURCHASE_TITLE", 
		                                                EB.Localizer.Format("ID_UI_DETAILS_CONFIRM_PURCHASE_DESC", new object[] { _selectedCarItem.CarMetaData.friendlyName }), 
		                                                true, 
		                                                EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (PopupScript.CALLBACK_BUTTON callbackButton) => 
		{
			if (callbackButton == PopupScript.CALLBACK_BUTTON.OK)
			{
				DoPurchaseHard();
			}
		}));	
	}
	
	/// <summary>
	/// Input stays off until the server replies. Cost and XP are copied so that a new selection
	/// made meanwhile can't change what is sent.
	/// </summary>
	private void DoPurchaseHard()
	{
		// disable input
		_allowInput = false;
		
		// Make a copy of cost before callback is called
		int cost = _costAfterDiscount;
		int xp = _xpReward;
		
		// check that we have enough hard to buy the car
		if (Profile.Instance.HardCurrency >= cost)
		{
			// tell the screen manager, that we're about to hand over to queued UI so things don't get opened in the middle of my confirmation screen before we're done
			ScreenManager.Instance.EnableQueue = false;
			
			// show a waiting screen
			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
			
			// call the server to buy the car, the server increases the xp and saves it to the player
			EB.Sparx.Hub hub = EB.Sparx.Hub.Instance;
			EB.Sparx.Request request = hub.ApiEndPoint.Post("/cars/buyCarWithCurrency");
			string carName = CarDB.TrimCarNamePrefix(_selectedCarItem.CarMetaData.name);	// Sparx has the names without the car_attribute prefix.
			request.AddData("carName", carName);
			request.AddData("nonce", EB.Sparx.Nonce.Generate());
			// The client sends the price and XP it worked out; the XP it uses afterwards comes
			// from the server's oldXp/newXp.
			request.AddData("price", cost);
			request.AddData("payment", "hc");
			request.AddData("xp", xp);
			hub.ApiEndPoint.Service(request, EB.SafeAction.Wrap<EB.Sparx.Response>(this, (EB.Sparx.Response response) => 
			{
				EB.Debug.Log("Got a server response - successful? " + response.sucessful);
				ScreenManager.Instance.HideBlockingOperationUI();
				
				int xpPickedUp = 0;
				if (response.sucessful)
				{
					// If the car is bought find the xp gained and counts how much xp hc gains for car purchases
					Hashtable xpTable = EB.Dot.Object("xp", response.hashtable, null);
					
					if (xpTable != null)
					{
						int oldXp = EB.Dot.Integer("oldXp", xpTable, 0);
						int newXp = EB.Dot.Integer("newXp", xpTable, 0);
						EB.Debug.Log("original xp is " + oldXp);
						EB.Debug.Log("new xp is " + newXp);
						// With no "xp" table in the reply, no XP is applied and xpPickedUp stays
						// 0.
						xpPickedUp = newXp - oldXp;
						
						// Update the xp
						Profile.Instance.UpdateXP(oldXp, newXp);
					}
					
					// Telemetry
					Hashtable eventData = new Hashtable();
					eventData["car"] = _selectedCarItem.CarMetaData._friendlyName;
					eventData["hard"] = cost;
					eventData["saleid"] = SaleInfo.SaleId;
					eventData["lastrace"] = Profile.Instance.GetLastStoryWon();
					Telemetry.Event("custom/flashSale_purchase", 1, eventData);
					
					// Passing an empty Hashtable as the default means carTable is never null here,
					// so a reply without "car" still runs ProcessCarBuy with an empty id.
					Hashtable carTable = EB.Dot.Object("car", response.hashtable, new Hashtable());
					
					if (carTable != null)
					{
						// NOTE: The car mongo will give you back is return the actual mongo _id on that user
						// (although this only matters in the multi-car scenario).
						string carId = (EB.Dot.String("_id", carTable, string.Empty));
						
						EB.Debug.Log("> buyCarWithCurrency granted car with _id: '" + carId + "'");
						StartCoroutine(ProcessCarBuy(_selectedCarItem.CarMetaData.hash, carId));
					}
				}

				ScreenManager.Instance.EnableQueue = true;
				// Set right after the coroutine starts; ProcessCarBuy turns input off again the
				// moment it runs.
				_allowInput = true;
			}));
		}
		else
		{
			// warning need more hard! invoke store interface
			ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);
			// Not enough premium currency: nothing is sent to the server, the store popup opens
			// and input comes back on.
			_allowInput = true;
		}
	}

	/// <summary>
	/// Makes the bought car the active recipe, waits for the car refresh, then swaps the garage
	/// model before closing the screen and showing the purchase popup.
	/// </summary>
	private IEnumerator ProcessCarBuy(int carHash, string carId)
	{
		_allowInput = false;

		// show a waiting screen
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);

		Profile.Instance.SetActiveRecipe(carHash, carId);
		Profile.Instance.Recipe.SanitizeRecipe();
		yield return CarManager.Instance.RefreshCars();
		
		// Runs after RefreshCars so the swap uses the updated recipe.
		SwapCar(Profile.Instance.Recipe);
		
		ScreenManager.Instance.HideBlockingOperationUI();
		
		Hashtable eventData = new Hashtable();
		eventData["car"] = _selectedCarItem.CarMetaData.name.Replace("car_attribute_", string.Empty);
		Telemetry.Event("custom/flashsalecar", _costAfterDiscount, eventData);
		// Closing expires the sale. The purchase popup opens afterwards and still reads
		// _selectedCarItem.
		OnClose();
		
		GameObject confirmObj = ScreenManager.Instance.OpenPopup("CarPurchasedUI", true);
		if (confirmObj != null)
		{
			CarPurchasedUI confirm = confirmObj.GetComponent<CarPurchasedUI>();
			if (confirm != null)
			{
				confirm.SetParams(_selectedCarItem.CarMetaData);
			}
		}
	}

	/// <summary>
	/// Replaces the car under LOCATOR_PLAYER with the new recipe's prefab as a static display
	/// model. Every behaviour on it is disabled, and CarCreator is then called on it directly.
	/// </summary>
	void SwapCar(CarDB.Recipe recipe)
	{
		// Find the car under the player locator
		GameObject go = GameObject.Find("LOCATOR_PLAYER");
		GameObject obj = go.GetComponentInChildren<CarEngine>().gameObject;
		CarCreator creator = obj.GetComponent<CarCreator>();

		// Load prefab
		Object objPrefab = EB.Assets.Load(recipe.PrefabPath);

		// Destroy existing objects
		Destroy(obj);

		// Instantiate and set parent
		obj = (GameObject)Instantiate(objPrefab, go.transform.position, go.transform.rotation);
		obj.transform.parent = go.transform;

		EB.Debug.LogWarning("Instantiating new car " + obj.name);

		// Disable multiplayer components on clones
		foreach (MonoBehaviour component in obj.GetComponents<MonoBehaviour>())
			component.enabled = false;

		// GetComponentsInChildren also includes the root, so this loop covers the previous one as
		// well.
		foreach (MonoBehaviour component in obj.GetComponentsInChildren<MonoBehaviour>())
			component.enabled = false;

		// Disable LOD blur
		foreach (Renderer rend in obj.GetComponentsInChildren<Renderer>()) {
			if (rend.name.Contains("blur"))
				rend.enabled = false;
		}

		// Get new created car object
		creator = obj.GetComponent<CarCreator>();

		// Build visuals
		creator.BuildVisualUpgrade(recipe, obj, CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);

		// Turn wheels to starting position
		obj.GetComponent<CarEngine>().TurnFrontWheels(Tuning.Instance.GarageFrontWheelAngle);

		// Apply upgraded speed / engine sounds
		if (!string.IsNullOrEmpty(recipe.PrestigeCar)) {
			// Load prestige recipe if exists
			obj.GetComponent<CarEngineUpgrade>().LoadPrestigeUpgrade(recipe);
		} else {
			// A car without a prestige recipe would otherwise keep the earlier car's prestige
			// effects.
			GameObject[] prestEffects = GameObject.FindGameObjectsWithTag("Prestige");
			foreach (GameObject obj2 in prestEffects)
				Destroy(obj2);
			
			// Just set the engine upgrades if it isnt a prestige car
			obj.GetComponent<CarEngine>().SetupEngineUpgrades(recipe, true);
		}

		// Update light probes data
		LightProbeAnchor.Instance.UpdateLightProbes(obj);

		Destroy(GameObject.Find("Headlight"));
	}
	
	private void OnClose()
	{
		// Force the sale to expire when the screen closes, whether cancelled or after a purchase.
		if (SaleInfo.IsActive)
		{
			FlashSaleManager.Instance.ExpireFlashSale(SaleInfo.SaleId);
		}
		
		if (_hardCurrBtn != null)
		{
			NGUITools.SetActive(_hardCurrBtn, false);
		}
		
		if (_panel != null)
		{
			NGUITools.SetActive(_panel, false);
		}
		
		// Closes the popup by the GameObject's name, so that name must match the one the popup was
		// opened under.
		ScreenManager.Instance.ClosePopup(name);
	}
	
	/// <summary>
	/// Rounds up. For 999 at 15%: 999 * 0.85 = 849.15, which becomes 850. A 100% discount gives 0.
	/// </summary>
	private int CalculateDiscountedPrice(int originalPrice, int discount)
	{
		return Mathf.CeilToInt(originalPrice * (1.0f - ((float)discount / 100.0f)));
	}
}
