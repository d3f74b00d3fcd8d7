/*
 * Shows how many of one inventory fuel item (fuel, jcan or refill) the player holds, and uses one
 * on a button press. Awake finds the label and icon children, picks an icon path from
 * InventoryItem and loads it through the texture pool; OnDestroy releases that same path. Refresh
 * colours the label and icon by token count and full-tank state, and runs on Start, on inventory
 * updates and when a consume finishes. A press sets _inFlight, caches the current fuel, shows a
 * blocking screen, starts a polling coroutine and asks the server to consume one token. The
 * coroutine, not the success callback, clears the flag and the blocking screen.
 */
using UnityEngine;
using System.Collections;

public class FuelInventoryConsume : MonoBehaviour {

	// Name of inventory item to use
	public string InventoryItem = string.Empty;
	
	private GameObject _labelObj;
	private GameObject _iconObj;
	private UILabel _labelCount;
	private string _textureToLoad = string.Empty;
	
	// Colors
	public Color defaultLabelColor = Color.white;
	public Color emptyLabelColor = Color.red;
	public Color emptyIconColor = Color.white;
	private Color _iconColorDefault;
	
	// Full tank 
	public int fullWarningCount = 2;
	
	// UI state
	private bool _inFlight = false;
	/// <summary>
	/// Counts presses made while the tank is full and is never reset, so once it reaches
	/// fullWarningCount every later full-tank press shows the warning.
	/// </summary>
	private int fullCounter = 0;
	
	// Polling members
	private int _cachedFuelCount; // placeholder for the current count for refreshing the UI
	private string _source; // placeholder for the source of usage

	// Use this for initialization
	void Awake () 
	{		
		_labelObj = EB.Util.GetObjectExactMatch(gameObject, "LabelCount");
		_iconObj = EB.Util.GetObjectExactMatch(gameObject, "Texture");
		_source = "fuelinventory";

		// Overwritten by GetCurrentFuelCount on each press, before polling starts;
		// WaitForProfileUpdate compares against it.
		_cachedFuelCount = Profile.Instance.EnergyMax;
		
		if (_labelObj != null)
		{
			_labelCount = _labelObj.GetComponent<UILabel>();
		}
		
		if (_iconObj != null)
		{
			UIWidget iconWidget = _iconObj.GetComponent<UIWidget>();
			_iconColorDefault = iconWidget.color;
		}
		
		// Load texture
		string UI_GACHA_ICON_PATH = "ui_gacha/Gacha_Icons_";
		switch (InventoryItem)
		{
			case "fuel":
				_textureToLoad = UI_GACHA_ICON_PATH + "Fuel";
				break;
			case "jcan":
				_textureToLoad = UI_GACHA_ICON_PATH + "Jerrytank";
				break;
			case "refill":
				_textureToLoad = UI_GACHA_ICON_PATH + "Refill";
				break;			
			default:
				break;
		}
		
		LoadTexture();
	}
	
	int GetCurrentFuelCount()
	{
		switch(InventoryItem)
		{
			case "fuel":
				return Profile.Instance.Energy;
				
			case "jcan":
			case "refill":
				return Profile.Instance.OnlineFuel;

			default:
				return 0;
		}
	}
	
	// Used by other classes to set the source
	void SetSourceInternal(string source)
	{
		_source = source;
	}
	
	void LoadTexture()
	{
		TexturePoolManager.Instance.LoadTexture(_textureToLoad, this, OnTextureLoaded);
	}
	
	void OnTextureLoaded(Texture2D tex)
	{
		if (_iconObj != null)
		{
			UITexture uiTexture = _iconObj.GetComponent<UITexture>();
			if (uiTexture != null)
			{
				uiTexture.mainTexture = tex;
			}
		}
	}
	
	void OnDestroy()
	{
		TexturePoolManager.Instance.ReleaseTexture(_textureToLoad);
	}
	
	// Use this for initialization
	void Start () 
	{
		Refresh();
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	bool IsFullTank()
	{
		switch(InventoryItem)
		{
			case "fuel":
				return Profile.Instance.IsEnergyFull;
				
			case "jcan":
			case "refill":
				return Profile.Instance.IsOnlineFuelFull;
		}
		
		return false;
	}
	
	void Refresh()
	{
		// Capped at 999 for display only, so 1500 tokens shows as 999; OnButtonPressed reads the
		// uncapped count.
		int count = Mathf.Min(EB.Sparx.Hub.Instance.InventoryManager.GetCount(InventoryItem), 999);
		
		// Set count
		if (_labelCount != null)
		{
			_labelCount.text = EB.Localizer.Format("ID_UI_GACHA_MULTIPLIER", new object[] { count });
			// No tokens gives emptyLabelColor, tokens with a full tank give emptyIconColor, and
			// otherwise defaultLabelColor.
			_labelCount.color = count > 0 ? (!IsFullTank() ? defaultLabelColor : emptyIconColor) : emptyLabelColor;
		}
		
		EB.UIUtils.CenterSpriteAndLabel(gameObject, "Texture", "LabelCount");
		
		if (_iconObj != null)
		{	
			if (count > 0 && !IsFullTank())
			{
				EB.UIUtils.SetWidgetColor(_iconObj, _iconColorDefault);
			}
			else
			{
				EB.UIUtils.SetWidgetColor(_iconObj, emptyIconColor);
			}
		}
	}
	
	void OnInventoryUpdated(int requestId)
	{
		Refresh();
	}
	
	void OnButtonPressed(GameObject go)
	{
		if (!_inFlight)
		{
			int count = EB.Sparx.Hub.Instance.InventoryManager.GetCount(InventoryItem);
			if (count > 0 && !IsFullTank())
			{
				_inFlight = true;
				
				// Only "fuel" uses the energy cap; jcan, refill and any other item use the online
				// fuel cap.
				int fuelMax = InventoryItem.Equals("fuel") ? Profile.Instance.EnergyMax : Profile.Instance.OnlineFuelMax;
				Debug.LogWarning("consumeFuelToken: " + InventoryItem + ", max is " + fuelMax);
				ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
				
				// Get the current value of fuel
				_cachedFuelCount = GetCurrentFuelCount();
				
				// This is part of the effort to bolster the reliability of the actual increment in the UI. If the socket
				// stream from the server dies, this will ensure that the UI won't be stuck with the progress bar never expanding.
				StartCoroutine(WaitForProfileUpdate());
				
				// On success the blocking screen and _inFlight are left as they are;
				// WaitForProfileUpdate clears them once the profile shows the increase.
				CurrencyManager.Instance.ConsumeFuelToken(InventoryItem, fuelMax, EB.SafeAction.Wrap<string>(this, (err) => {
					
					if (string.IsNullOrEmpty(err))
					{
						Debug.LogWarning("Successfully consumed fuel token!");
						
						// Telemetry for consumption
						ReportTelemetry(count - 1);
						
						// Unlock fuel token callback
						UnlocksManager.Instance.Unlock("fuelinventory_consume");
					}
					else
					{
						ScreenManager.Instance.HideBlockingOperationUI();
						
						Debug.LogError("Error! " + err);
						_inFlight = false;
						
						// The "nsf" code is mapped to a localized key; any other error text is
						// shown as it came.
						string errorMsg = err.Equals("nsf") ? "ID_UI_FUEL_INVENTORY_ERROR_NSF" : err;
						
						ScreenManager.Instance.ShowError(errorMsg, (_) => {});
					}	
				}));
			}
			else if (IsFullTank())
			{
				// Reached only when the tank is full; a press with zero tokens and room left in
				// the tank does nothing.
				fullCounter++;
				if (fullCounter >= fullWarningCount)
				{
					ScreenManager.Instance.ShowConfirmation("ID_UI_FUEL_INVENTORY_FULLTANK_TITLE", "ID_UI_FUEL_INVENTORY_FULLTANK_DESC", true, null);
				}
			}
		}
	}
	
	IEnumerator WaitForProfileUpdate()
	{
		// Checked once at the start; OnButtonPressed sets _inFlight before starting this
		// coroutine, so the loop runs.
		if (_inFlight)
		{
			while(true)
			{
				if (IsFullTank()) 
				{
					_inFlight = false;
					ScreenManager.Instance.HideBlockingOperationUI();
					Refresh();
					break;
				}
				else if (GetCurrentFuelCount() > _cachedFuelCount)
				{
					_inFlight = false;
					ScreenManager.Instance.HideBlockingOperationUI();
					Refresh();
					break;
				}

				// Polls each fixed update with no timeout. For example, with a cached count of 3
				// the loop exits once the count reads 4 or the tank reports full.
				yield return new WaitForFixedUpdate();
			}
		}
	}
	
	void ReportTelemetry(int count)
	{
		Hashtable eventData = new Hashtable();
		eventData["totalXp"] = Profile.Instance.XP;
		eventData["totalCoins"] = Profile.Instance.SoftCurrency;
		// Receives count - 1 from the press, which is the token count expected after one is used.
		eventData["inventory"] = count;
		eventData["source"] = _source;
		
		// "jcan", for example, gives "fuel/consume_jcan".
		string subcat = "fuel/consume_" + InventoryItem.ToString().ToLower();
		Telemetry.Event(subcat, 1, eventData);
	}
}
