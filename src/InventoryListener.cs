/*
 * Mirrors the server inventory into local counters and turns certain inventory items into game
 * effects, acting as the listener the EB.Sparx inventory system calls on sync, item add and
 * purchase failure. Each of those three callbacks looks up a pending entry in _callbacks by
 * request id, removes it and resolves it with Ok or Failed, which is how PurchaseHard's coroutine
 * learns the outcome of the transaction it started. A sync also runs CheckInventory, which credits
 * coins as soft currency, grants beginner-sale cars through GiveFreeCar and refreshes the cached
 * counts. Sync and item-add then broadcast OnInventoryUpdated to screens and sequences;
 * PurchaseHard reaches the component through Instance, which Awake sets.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InventoryListener : MonoBehaviour, EB.Sparx.InventoryListener
{
	//-------------------------------------------------------------------------

	public const string CarTokensInventoryName = "ct";
	public const string FreePerformanceUpgradesInventoryName = "pu";
	public const string FreeVisualUpgradesInventoryName = "vu";
	public const string HeroCarInventoryName = "hc";
	public const string LegendaryCarInventoryName = "lc";
	public const string SoftCurrencyInventoryName = "sc";
	public const string FuelInventoryName = "fuel";
    public const string PvpFuelBasicInventoryName = "pvp_f_b";
    public const string PvpFuelPremiumInventoryName = "pvp_f_p";
	public const string GachaSpinInventoryNamePrefix = "gs_";
	public const string JerryCanInventoryName = "jcan";
	public const string ReFillInventoryName = "refill";
	public const string _eliteCarLicenseName = "ecl";
	
	//-------------------------------------------------------------------------
	
	public static string EliteCarLicenseName
	{
		// During a race-wars event the licence key becomes event-specific, e.g. EventID 7 gives
		// "ecl_7"; with no RaceWarsManager, or with RaceWarsOn false, the bare key is returned.
		get
		{
			if (RaceWarsManager.Instance != null && RaceWarsManager.Instance.RaceWarsOn)
			{
				return _eliteCarLicenseName + "_" + RaceWarsManager.Instance.EventID;
			}
			return _eliteCarLicenseName;
		}
	}
	
	public static InventoryListener Instance { get; set; }
	
	public int NumCarTokens { get { return _numCarTokens; } }
	public int NumFreePerformanceUpgrades { get { return _numFreePerformanceUpgrades; } }
	public int NumFreeVisualUpgrades { get { return _numFreeVisualUpgrades; } }
	public int NumFuelTokens { get { return _numFuelTokens; } }
	
	//-------------------------------------------------------------------------
	
	private void Awake()
	{
		// The most recently awakened instance wins; PurchaseHard dereferences Instance, so it must
		// not be called before this has run.
		Instance = this;
	}
	
	//-------------------------------------------------------------------------
	
	private EB.SafeInt _numCarTokens;
	private EB.SafeInt _numFreePerformanceUpgrades;
	private EB.SafeInt _numFreeVisualUpgrades;
	private EB.SafeInt _numFuelTokens;
	private EB.SafeInt[] _freeGachaSpins;
	
	/// <summary>
	/// Makes the car-purchased and beginner-sale sequences fire once per CheckInventory pass even
	/// when several beginner cars are granted; CheckInventory resets it.
	/// </summary>
	private bool _carGranted = false;
	
	//-------------------------------------------------------------------------
	
	private void SendInventoryUpdated(int requestId)
	{
		// The premium account refresh runs before screens are told; DontRequireReceiver lets
		// screens without an OnInventoryUpdated handler be skipped silently, and requestId is
		// passed so a screen can match its own request.
		PremiumAccountManager.Instance.OnInventoryUpdated();

		// notify screens
        ScreenManager.Instance.BroadcastMessage("OnInventoryUpdated", requestId, SendMessageOptions.DontRequireReceiver);
		
		// notify sequences
		EB.Sequence.Component.Activate(gameObject, "OnInventoryUpdated", typeof(SequenceEvent_GameEvent));
	}
	
	//-------------------------------------------------------------------------

	public void OnInventorySynced(int requestId)
	{
		// CheckInventory runs first, so coin crediting and count updates are finished before the
		// pending callback or any OnInventoryUpdated receiver runs.
		CheckInventory();
		
		EB.Action<PurchaseResult> purchaseCb;
		if (_callbacks.TryGetValue(requestId, out purchaseCb))
		{
			// Removing before invoking means each request id resolves at most once; a repeated
			// report for the same id finds no entry.
			_callbacks.Remove(requestId);
			
			if (purchaseCb != null)
			{
				purchaseCb(PurchaseResult.Ok);
			}
		}
		
		SendInventoryUpdated(requestId);
	}

	//-------------------------------------------------------------------------

	public void OnInventoryItemsAdded(int requestId, Hashtable items)
    {
        // Only the cached counts are refreshed here; coin crediting and free-car grants happen
        // only on a full sync through CheckInventory.
        UpdateGachaCounts();
		
		EB.Action<PurchaseResult> purchaseCb;
		if (_callbacks.TryGetValue(requestId, out purchaseCb))
		{
			_callbacks.Remove(requestId);
			
			if (purchaseCb != null)
			{
				purchaseCb(PurchaseResult.Ok);
			}
		}

		SendInventoryUpdated(requestId);
	}

	//-------------------------------------------------------------------------

	public void OnInventoryPurchaseFailed(int requestId)
	{
		// A failure resolves the pending callback with Failed but sends no OnInventoryUpdated
		// broadcast.
		EB.Action<PurchaseResult> purchaseCb;
		if (_callbacks.TryGetValue(requestId, out purchaseCb))
		{
			_callbacks.Remove(requestId);
			
			if (purchaseCb != null)
			{
				purchaseCb(PurchaseResult.Failed);
			}
		}
	}
	
	public enum PurchaseResult { Ok, Failed }

	/// <summary>
	/// The callback fires only after the server resolves the transaction and at least minTime real
	/// seconds have passed since the call.
	/// </summary>
	public static Coroutine PurchaseHard(Hashtable items, string src, int cost, int xp, EB.Action<PurchaseResult> callback)
	{
		return EB.Coroutines.Run(Instance._PurchaseHard(items, src, cost, xp, callback));
	}
	
	private IEnumerator _PurchaseHard(Hashtable items, string src, int cost, int xp, EB.Action<PurchaseResult> callback)
	{
        EB.Sparx.InventoryManager manager = EB.Sparx.Hub.Instance.InventoryManager;
		// Deadline for the minimum duration, e.g. started at 10.0 s the callback cannot run before
		// 10.6 s even if the server answers at once; real time is unaffected by Time.timeScale.
		float wait = Time.realtimeSinceStartup + minTime;
		PurchaseResult result = PurchaseResult.Failed;
		int transId = manager.PurchaseItems(items, cost);
		bool done = false;
		// Registered under the transaction id PurchaseItems returned; one of the listener
		// callbacks sets done, and until then the loop polls once per frame.
		_callbacks[transId] = delegate(PurchaseResult r) { result=r; done=true; };
		while (!done)
		{ 
			yield return 1; 
		}
		// Spending is recorded only on success, before the minimum wait, so the profile is updated
		// before the caller's callback runs.
		if (result == PurchaseResult.Ok)
		{
			Profile.Instance.HardCurrencySpent(cost, src, xp);
		}
		while (Time.realtimeSinceStartup < wait)
		{ 
			yield return 1; 
		}
		callback(result);
	}
	
	public void CheckInventory()
	{
		// Everything here, count refresh included, is skipped until the save/load subsystem
		// reports Completed.
		if (EB.Sparx.Hub.Instance.SaveLoadManager.State == EB.Sparx.SubSystemState.Completed)
		{
			_carGranted = false;
			
			// Beginner car names arrive as one '&'-separated string, e.g. "carA&carB" gives two
			// names checked separately; names already in _consuming are skipped so a grant in
			// progress is not started again on a later sync.
			string[] beginnerCarNames = Tuning.Instance.BeginnerSaleFreeCarName.Split('&');
			foreach (string beginnerCar in beginnerCarNames)
			{
				if (EB.Sparx.Hub.Instance.InventoryManager.GetCount(beginnerCar) <= 0 || _consuming.Contains(beginnerCar)) continue;
				EB.Debug.Log("InventoryListener > OnInventorySynced > CAR TOKEN for " + beginnerCar + " FOUND!");
				GiveFreeCar(beginnerCar);	
			}
			
			// The whole coin count is used up and added to soft currency in one step; a count of
			// zero or less is left alone.
			int numCoins = EB.Sparx.Hub.Instance.InventoryManager.GetCount("coins");
			if( numCoins > 0 )
			{
				EB.Debug.Log("Adding Coins from the inventory " + numCoins);
				EB.Sparx.Hub.Instance.InventoryManager.UseItem("coins",numCoins);
                Profile.Instance.AddSoftCurrency(numCoins);
			}
			
            UpdateGachaCounts();
		}
	}

    private void UpdateGachaCounts()
    {
        _numCarTokens = EB.Sparx.Hub.Instance.InventoryManager.GetCount(CarTokensInventoryName);
        _numFreePerformanceUpgrades = EB.Sparx.Hub.Instance.InventoryManager.GetCount(FreePerformanceUpgradesInventoryName);
        _numFreeVisualUpgrades = EB.Sparx.Hub.Instance.InventoryManager.GetCount(FreeVisualUpgradesInventoryName);
        _numFuelTokens = EB.Sparx.Hub.Instance.InventoryManager.GetCount(FuelInventoryName);

        // The spin array is created on first use with four slots, filled from "gs_0" to "gs_3";
        // later calls overwrite the same slots.
        if (_freeGachaSpins == null)
		{
            _freeGachaSpins = new EB.SafeInt[4];
		}

		for (int i=0; i<_freeGachaSpins.Length; ++i)
		{
            _freeGachaSpins[i] = EB.Sparx.Hub.Instance.InventoryManager.GetCount(GachaSpinInventoryNamePrefix + i);
		}
    }

    /// <summary>
    /// Beginner car names GiveFreeCar has started on; this class only adds to it, so each name is
    /// granted at most once during this component's lifetime.
    /// </summary>
    private List<string> _consuming = new List<string>();
	
	//-------------------------------------------------------------------------
	
	private void GiveFreeCar(string freeCarName)
	{
	    _consuming.Add(freeCarName);
	    EB.Debug.Log("InventoryListener > GiveFreeCar: " + freeCarName);
		
		CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(freeCarName);
		
		// If a recipe for this car is already owned, one token is used up and nothing else is
		// granted.
		if (Profile.Instance.IsMinOneRecipeOwned(carMetaData.hash))
		{
			EB.Debug.Log("We already have one of these cars!");
			
			if (EB.Sparx.Hub.Instance.InventoryManager.GetCount(freeCarName) > 0) 
			{
			    EB.Sparx.Hub.Instance.InventoryManager.UseItem(freeCarName, 1);
			}
			
			return;
		}
		
		CarDB.Recipe newRecipe = CarDB.GetRecipe(freeCarName);

		CarManager.CarRecord cr = new CarManager.CarRecord();

		EB.Debug.Log("Getting engine upgrade metadata");
		// The stock engine upgrade's quarter-mile value is copied onto the recipe before it is
		// saved.
		newRecipe.quartermile = EngineUpgradeDB.GetEngineUpgradeMetaData(freeCarName, CarEngineUpgrade.StockEngineUpgradeIndexString).quarterMile;
		cr.recipe = newRecipe;

        // The blocking UI stays up until SaveCar's callback hides it, whether the save succeeded
        // or not.
        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        
		CarManager.Instance.SaveCar(cr, EB.SafeAction.Wrap<bool>(this, (success) =>
		{
			// swap out the player's active recipe
            bool swapActiveRecipe = false;
			// The new car becomes active only when the save succeeded and the player still owns no
			// cars.
			if (success && CarManager.Instance.OwnedCars.Count == 0)
			{
				EB.Debug.Log("No owned cars yet - use the new recipe as our active car");
                Profile.Instance.SetActiveRecipe(newRecipe.hash, cr.carId);
                swapActiveRecipe = true;
			}

			ScreenManager.Instance.HideBlockingOperationUI();
			if (success)
	        {
				// The displayed model is replaced only when the active recipe changed and the
				// garage screen is open.
				if (swapActiveRecipe && ScreenManager.Instance.IsScreenOpen("GarageUI"))
				{
					SwapCar(newRecipe);
				}

				// While the current tutorial id is 0, MyCarsUI is closed and MapUI is closed too
				// if it is open.
				bool isDoingGarageTuts = TutorialManager.Instance.CurrentTutorialId == 0;
				if (isDoingGarageTuts && ScreenManager.Instance.IsScreenOpen("MyCarsUI"))
				{
					ScreenManager.Instance.CloseScreen("MyCarsUI");

					if (ScreenManager.Instance.IsScreenOpen("MapUI"))
					{
						ScreenManager.Instance.CloseScreen("MapUI");
					}
				}
				if (!_carGranted)
				{
					_carGranted = true;
                    EB.Sequence.Component.Activate( gameObject, "OnCarPurchased", typeof(SequenceEvent_GameEvent) ); 
	                EB.Sequence.Component.Activate( gameObject, "OnBeginnerSaleCar", typeof(SequenceEvent_GameEvent) ); 
	
				}

				// The token is used up only after a successful save, so a failed save leaves it in
				// the inventory.
				if (EB.Sparx.Hub.Instance.InventoryManager.GetCount(freeCarName) > 0) 
				{
				    EB.Sparx.Hub.Instance.InventoryManager.UseItem(freeCarName, 1);
				}
			}
		}));
	    
	}
	
    /// <summary>
    /// Replaces the car model under LOCATOR_PLAYER with a fresh instance of the recipe's prefab; it
    /// returns unchanged if the locator, a CarEngine beneath it or that car's CarCreator is
    /// missing.
    /// </summary>
    public void SwapCar(CarDB.Recipe recipe)
    {
        //localCar game object
        GameObject go = GameObject.Find("LOCATOR_PLAYER");
        if (go == null)
        {
            return;
        }
        CarEngine oldEngine = go.GetComponentInChildren<CarEngine>();
        GameObject oldPlayerCar = oldEngine != null ? oldEngine.gameObject : null;

        if (oldPlayerCar == null)
        {
            return;
        }
        CarCreator carCreator = oldPlayerCar.GetComponent<CarCreator>();

        if (carCreator == null)
        {
            return;
        }

        UnityEngine.Object newCarPrefab = EB.Assets.Load(recipe.PrefabPath);
        // Unity delays Destroy until the end of the frame, so the old car briefly coexists with
        // the new one.
        Destroy(oldPlayerCar);
        oldPlayerCar = (GameObject)Instantiate(newCarPrefab, go.transform.position, go.transform.rotation);

        oldPlayerCar.transform.parent = go.transform;

        EB.Debug.LogWarning("Instantiating new car " + oldPlayerCar.name);
        
        // Every script on the new car is disabled, leaving a static model; GetComponentsInChildren
        // also returns the root's components, so the second loop covers the first.
        foreach (MonoBehaviour m in oldPlayerCar.GetComponents<MonoBehaviour>())
        {
            m.enabled = false;
        }

        foreach (MonoBehaviour m in oldPlayerCar.GetComponentsInChildren<MonoBehaviour>())
        {
            m.enabled = false;
        }

        Renderer[] renderers = oldPlayerCar.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            // Renderers whose name contains "blur" are hidden.
            if (renderer.name.Contains("blur"))
            {
                renderer.enabled = false;
            }
        }
        // CarCreator is fetched again from the new instance; the earlier one belonged to the
        // destroyed car and served only as a presence check.
        carCreator = oldPlayerCar.GetComponent<CarCreator>();
        carCreator.BuildVisualUpgrade(recipe, oldPlayerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);
        oldPlayerCar.GetComponent<CarEngine>().TurnFrontWheels(Tuning.Instance.GarageFrontWheelAngle);

        LightProbeAnchor.Instance.UpdateLightProbes(oldPlayerCar);

        GameObject headLight = GameObject.Find("Headlight");
        Destroy(headLight);
    }
    
    //-------------------------------------------------------------------------
	
	public const float minTime = 0.6f;
    /// <summary>
    /// Pending purchase callbacks keyed by transaction id; whichever listener callback resolves an
    /// id removes its entry.
    /// </summary>
    private Dictionary<int, EB.Action<PurchaseResult>> _callbacks = new Dictionary<int, EB.Action<PurchaseResult>>();
}
