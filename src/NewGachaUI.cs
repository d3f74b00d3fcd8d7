/*
 * Drives the gacha screen: it builds tabs of boxes, slides its header and footer panels in and
 * out, and runs a purchase chosen by clicking a box. Awake finds child widgets and registers box
 * prefabs. Start locks input and calls RefreshInfo(true), which builds the tabs, starts the
 * opening animation and syncs token counts with the server. A box click goes through
 * SetSelectedBox, optionally through a confirmation popup, and then into DoPurchase. DoPurchase
 * charges soft currency, hard currency or tokens and asks the server for a pick via
 * RequestServerPick. The _allowInput and _allowBack flags are switched off during animations and
 * transactions and switched back on when they finish or fail.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class NewGachaUI : MonoBehaviour
{
	public GachaBoxObject.BOX_TYPE DefaultBoxType = GachaBoxObject.BOX_TYPE.EVENT;
	public GachaTab.TabInfo[] _tabs = new GachaTab.TabInfo[0];
	/// <summary>
	/// Only box types with an entry here get their tab initialised in InitTabs. Awake fills it from
	/// the two prefab fields.
	/// </summary>
	public Dictionary<GachaBoxObject.BOX_TYPE, GameObject> _boxTypeToPrefab = new Dictionary<GachaBoxObject.BOX_TYPE, GameObject>();
	public GameObject _bonusBoxPrefab;
	public GameObject _eventBoxPrefab;
	public GameObject _tabPrefab;
	public GameObject _selectedBox;
	public GachaTab ActiveTab;
	GachaTabButton[] _tabButtons;
	/// <summary>
	/// Copied from Tuning in Awake. When false, a selected box is bought at once, without asking.
	/// </summary>
	private bool _showConfirmationPopup = true;
	private bool _allowBack = true;
	private bool _allowInput = true;
	
	public AudioEvent _boxClickedAudioEvent;
	private AudioEmitter _audioEmitter;
	private GameObject _infoBtnHolder;
	private GameObject _tabHolder;
	private GameObject _headerHolder;
	private GameObject _footerHolder;
	private UILabel _titleLabel;
	private UILabel _descLabel;
	private TopBarUI _topBarUi;
	private GoalProgressPanel _goalProgressUi;
	private ItemDeliveredPanelUI _itemDeliveredUi;
	
	public bool AllowInput { get { return _allowInput; } set { _allowInput = value; } }
	
	//----------------------------------------------------------------------
	public void SetSelectedBox(GachaBoxObject box)
	{
		// The purchase paths below do not use box directly. They look up the first box in
		// ActiveTab still marked selected, so the caller has to mark the box before calling.
		// Passing null clears every selection in the active tab, which is how the popups reset the
		// screen.
		if (ActiveTab == null || !_allowInput || ScreenManager.Instance.GetActiveScreen() != gameObject)
		{
			return;
		}
		// deselect all other boxes
		List<GachaBoxObject> otherSelectedBoxes = ActiveTab.Boxes.FindAll(item => item.Selected != GachaBoxObject.Selection.Unselected && item != box);
		foreach (GachaBoxObject otherBox in otherSelectedBoxes)
		{
			otherBox.Selected = GachaBoxObject.Selection.Unselected;
		}
		
		if (box != null)
		{
			if (_showConfirmationPopup)
			{
				ConfirmPurchase();
			}
			else
			{
				DoPurchase();
			}
		}
	}
	
	private void Awake()
	{
		_showConfirmationPopup = Tuning.Instance.ShowGachaConfirmationPopUp;
		// get UI elements
		_infoBtnHolder = EB.Util.GetObjectExactMatch(this.gameObject, "Button_Info");
		_tabHolder =	EB.Util.GetObjectExactMatch(this.gameObject, "Tab_Holder");
		_headerHolder =	EB.Util.GetObjectExactMatch(this.gameObject, "Panel_Header");
		_footerHolder =	EB.Util.GetObjectExactMatch(this.gameObject, "Panel_TabSelector");
		_titleLabel =	EB.Util.GetObjectExactMatch(this.gameObject, "Label_Title").GetComponent<UILabel>();
		_descLabel =	EB.Util.GetObjectExactMatch(this.gameObject, "Label_Description").GetComponent<UILabel>();
		
		// A prefab field left empty simply leaves that box type out. Tabs of that type are then
		// skipped by InitTabs.
		if(_bonusBoxPrefab != null)
			_boxTypeToPrefab.Add(GachaBoxObject.BOX_TYPE.BONUS, _bonusBoxPrefab);
		if(_eventBoxPrefab != null)
			_boxTypeToPrefab.Add(GachaBoxObject.BOX_TYPE.EVENT, _eventBoxPrefab);
		
		_tabButtons = this.gameObject.GetComponentsInChildren<GachaTabButton>();
		
		_topBarUi = EB.Util.FindComponent<TopBarUI>( ScreenManager.Instance.gameObject );
		_goalProgressUi = EB.Util.FindComponent<GoalProgressPanel>( ScreenManager.Instance.gameObject );
		_itemDeliveredUi = EB.Util.FindComponent<ItemDeliveredPanelUI>( ScreenManager.Instance.gameObject );
		
		_audioEmitter = EB.Util.FindComponent<AudioEmitter>(this.gameObject);
		
		// move panels off-screen, relative to their default locations
		_headerHolder.transform.localPosition += Vector3.right * 2500f;
		_footerHolder.transform.localPosition += Vector3.down * 128f;
	}
	
	private void Start()
	{
		// Back and input stay locked until DoAnimations(true) finishes and turns them on again.
		_allowBack = false;
		_allowInput = false;
		_topBarUi.DisableBanners();
		RefreshInfo(true);
	}

	/// <summary>
	/// Opening and closing share this coroutine. On open, the footer tween starts 0.5 s after the
	/// header tween. After any tab intro, it re-enables input, fires the start sequence event and
	/// selects the default tab. On close, it waits out the footer tween and then closes the screen.
	/// </summary>
	IEnumerator DoAnimations(bool open = true)
	{
		// hide info button, will toggle back on at end of tween if needed
		ToggleInfoButton(false);
		
		// apply position tweens
		TweenPosition animation;
		animation = _headerHolder.GetComponent<TweenPosition>();
		animation.Toggle();
		
		animation = _footerHolder.GetComponent<TweenPosition>();
		animation.delay = open ? 0.5f : 0f;
		animation.Toggle();
		
		if (open)
		{
			// ActiveTab is only set by OnGachaTabButtonClicked, which runs a few lines later. Here
			// it may still be null or hold an inspector value.
			if (ActiveTab != null)
				yield return StartCoroutine(ActiveTab.DoInitalAnimations());
			
			_allowBack = true;
			_allowInput = true;
			
			EB.Sequence.Component.Activate(gameObject, "OnGachaStart", typeof(SequenceEvent_GameEvent));
			
			OnGachaTabButtonClicked(DefaultBoxType);
		}
		else
		{
			// wait for tweens to finish before raising close screen event
			yield return new WaitForSeconds(animation.duration + animation.delay);
			ScreenManager.Instance.CloseScreen();
		}
	}
	
	public void UpdateHeaderLabels(string title, string description)
	{
		if (_titleLabel != null)
			_titleLabel.text = title;
		if (_descLabel != null)
			_descLabel.text = description;
	}
	
	/// <summary>
	/// The token sync runs on every call and keeps the blocking UI up until its callback has
	/// refreshed costs and token counts. Only later calls ask GachaManager whether the box set
	/// changed. If it did, the tabs are rebuilt and the default tab is reselected.
	/// </summary>
	public void RefreshInfo(bool initalLoad = false)
	{
		// once states are synced, we can update the displayed tokens
		if (initalLoad)
		{
			InitTabs();
			
			StartCoroutine(DoAnimations(true));
		}
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
		EB.Sparx.Hub.Instance.GachaManager.SyncTokens(
			(Dictionary<string, int> tokens) => {
				RefreshBoxes();
				UpdateTokenDisplays();
				
				ScreenManager.Instance.HideBlockingOperationUI();
			});
		
		if (!initalLoad)
		{
			EB.Sparx.Hub.Instance.GachaManager.Refresh( (bool shouldRefresh) => {
				if (shouldRefresh)
				{
					InitTabs();
					
					// reset current tab
					OnGachaTabButtonClicked(DefaultBoxType);
				}
			});
		}
	}
	
	/// <summary>
	/// Each failure path sets _allowBack before calling OnBackClicked, because OnBackClicked
	/// returns at once while it is false.
	/// </summary>
	public void InitTabs()
	{
		if (_tabPrefab == null)
		{
			EB.Debug.LogError("Could not init tabs because _tabPrefab is not set. Returning to Garage.");
			ScreenManager.Instance.ShowError("ID_UI_GACHA_NOT_AVAILABLE");
			_allowBack = true;
			OnBackClicked();
			return;
		}
		
		if (_tabs.Length == 0)
		{
			EB.Debug.LogError("Could not init tabs because _tabs[] is empty. Returning to Garage.");
			ScreenManager.Instance.ShowError("ID_UI_GACHA_NOT_AVAILABLE");
			_allowBack = true;
			OnBackClicked();
			return;
		}
		
		// instantiate tabs
		foreach (GachaTab.TabInfo tabInfo in _tabs)
		{
			// An existing TabComponent is reused. Otherwise a new tab is instantiated under
			// _tabHolder.
			GachaTab tab = tabInfo.TabComponent;
			if(tab == null)
			{
				// tab prefab attaches itself to the parent, so no need to explicitly do so here
				GameObject tabObj = NGUITools.AddChild(_tabHolder, _tabPrefab);
				tab = tabObj.GetComponent<GachaTab>();
			}

			// A tab whose box type has no registered prefab is still instantiated above, but it is
			// never initialised or linked to a button.
			if(_boxTypeToPrefab != null && _boxTypeToPrefab.ContainsKey(tabInfo.boxType))
			{
				tab.Init(tabInfo, this);
				// Every tab button whose _BoxType matches is linked to this tab and given its
				// name.
				foreach(GachaTabButton tabButton in _tabButtons)
				{
					if(tabButton._BoxType == tabInfo.boxType)
					{
						tabInfo.TabComponent._myButton = tabButton;
						tabButton.SetNameLabels(tabInfo.name);
					}	
				}
			}
		}
	}
	
	//----------------------------------------------------------------------
	public void ToggleInfoButton(bool enable)
	{
		if (_infoBtnHolder == null)
			return;
		NGUITools.SetActive(_infoBtnHolder, enable);
	}
	
	//----------------------------------------------------------------------
	private void OnInfoClicked()
	{
		ScreenManager.Instance.OpenPopup("GachaInfoUI");
	}
	
	//----------------------------------------------------------------------
	public void OnEventBoxesClicked()
	{
		OnGachaTabButtonClicked(GachaBoxObject.BOX_TYPE.EVENT);
	}
	
	//----------------------------------------------------------------------
	public void OnBonusBoxesClicked()
	{
		OnGachaTabButtonClicked(GachaBoxObject.BOX_TYPE.BONUS);
	}
	
	//----------------------------------------------------------------------
	// Not to be confused with the OnClick functions for the Button/Tab sprites
	public void OnGachaTabButtonClicked(GachaBoxObject.BOX_TYPE boxType)
	{
		// toggle visibility of boxes depending on button
		foreach (GachaTab.TabInfo tabInfo in _tabs)
		{
			// If several TabInfo entries share the box type, the last one becomes ActiveTab. If
			// none matches, ActiveTab keeps its previous value.
			if(tabInfo.boxType == boxType)
			{
				ActiveTab = tabInfo.TabComponent;
				if(tabInfo.TabComponent != null)
					tabInfo.TabComponent.ToggleSelected(true);
			}
			else
			{
				if(tabInfo.TabComponent != null)
						tabInfo.TabComponent.ToggleSelected(false);
			}
		}
			
		// if there are no boxes in the current tab, disable the tab and switch to one that has boxes...
		if(ActiveTab != null && ActiveTab.Boxes.Count == 0)
		{
			GachaTab oldActiveTab = ActiveTab;
			ActiveTab.ToggleSelected(false);
			
			foreach (GachaTab.TabInfo tabInfo in _tabs)
			{
				if (tabInfo.TabComponent == null)
					continue;
				if(tabInfo.TabComponent == oldActiveTab || tabInfo.TabComponent.Boxes.Count == 0)
				{
					tabInfo.TabComponent._myButton.ToggleActive(false);
				}
				else if(tabInfo.TabComponent.Boxes.Count > 0)
				{
					tabInfo.TabComponent._myButton.ToggleActive(true);
					ActiveTab = tabInfo.TabComponent;
					ActiveTab.ToggleSelected(true);
				}
			}
			
			// If ActiveTab is unchanged, no tab had any boxes.
			if(ActiveTab == oldActiveTab)
			{
				EB.Debug.LogError("All tabs are empty, where are all the boxes? Returning to garage.");
				ScreenManager.Instance.ShowError("ID_UI_GACHA_NOT_AVAILABLE");
				_allowBack = true;
				OnBackClicked();
				return;
			}
		}
		
		// toggle visibility of the info button
		ToggleInfoButton(ActiveTab != null && ActiveTab.Info.boxType == GachaBoxObject.BOX_TYPE.BONUS);
	}
	
	//----------------------------------------------------------------------
	private void RefreshBoxes()
	{
		foreach (GachaTab.TabInfo tabInfo in _tabs)
		{
			if (tabInfo.TabComponent == null)
				continue;
			foreach (GachaBoxObject box in tabInfo.TabComponent.Boxes)
			{
				// update cost amounts
				box.RefreshCost();
			}
		}
	}
	
	/// <summary>
	/// Adds up _availableTokens over a tab's boxes. For example, two boxes holding 3 and 1 show 4
	/// on that tab's button.
	/// </summary>
	private void UpdateTokenDisplays()
	{
		foreach (GachaTab.TabInfo tabInfo in _tabs)
		{
			if (tabInfo.TabComponent == null)
				continue;
			// work out # amount of tokens...
			int tokenAmount = 0;
			foreach (GachaBoxObject box in tabInfo.TabComponent.Boxes)
			{
				tokenAmount += box._availableTokens;
			}
			// ...then update the button's display
			tabInfo.TabComponent._myButton.UpdateTokenCountDisplay(tokenAmount);
		}
	}
	
	//----------------------------------------------------------------------
	private void ConfirmPurchase()
	{
		if (ActiveTab == null)
			return;
		
		GachaBoxObject box = ActiveTab.Boxes.Find(item => item.Selected != GachaBoxObject.Selection.Unselected);
		if (box == null)
		{
			return;
		}
		
		// ignore input if screen is open
		// we may have had to close the _known screens_ + popup due to a connection problem during the spin
		if(ScreenManager.Instance.GetActivePopup() != null)
		{
			SetSelectedBox(null);
			return;
		}
		
		string cost = EB.Localizer.GetString("ID_UI_GACHA_PURCHASE_NAME");
		string description = EB.Localizer.Format("ID_UI_DETAILS_CONFIRM_PURCHASE_DESC", cost);
		ScreenManager.Instance.ShowConfirmationOkCancel("ID_UI_DETAILS_CONFIRM_PURCHASE_TITLE", description, true,
		                                                EB.SafeAction.Wrap<PopupScript.CALLBACK_BUTTON>(this, (PopupScript.CALLBACK_BUTTON btn) => {
			// performing a DoPurchase function was causing a jam in the Input stack preventing further input so now on next Frame
			EB.Coroutines.NextFrame( EB.SafeAction.Wrap(this, () => {  
				if (btn == PopupScript.CALLBACK_BUTTON.OK)
				{
					DoPurchase();
				}
				else
				{
					SetSelectedBox(null);
				}
			}));
		})
		);
	}
	
	//----------------------------------------------------------------------
	private void DoPurchase()
	{
		if (ActiveTab == null)
			return;
		
		GachaBoxObject selected = ActiveTab.Boxes.Find(item => item.Selected != GachaBoxObject.Selection.Unselected);
		if (selected == null)
			return;
		
		_allowInput = false;
		_selectedBox = selected.gameObject;
		
		string telemetry = "gachaspin_" + selected._box.Index;
		switch (selected.Selected)
		{
		// soft pick
		case GachaBoxObject.Selection.SelectedSoft:
			// The sale price is used instead of the cost when the box is on sale.
			int cost = selected._box.SoftCurrency.IsOnSale ? selected._box.SoftCurrency.Sale : selected._box.SoftCurrency.Cost;
				
			// The screen queue stays off for the whole transaction. The failure branch and
			// RequestServerPick's error path switch it back on.
			ScreenManager.Instance.EnableQueue = false;
			
			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
			
			StartCoroutine(Profile.Instance.DebitSoftCurrency( cost, telemetry, 0, EB.SafeAction.Wrap<bool>(this, (bool result) => {
				if(true == result)
				{
					// Leave time for the spent currency to remove from the balance before continuing
					EB.Coroutines.NextFrame( EB.SafeAction.Wrap(this, () => {  
						RequestServerPick(ActiveTab.Info.gachaSet, selected._box, cost, "sc");
						
						// the box reward includes an XP payout so we send this to the profile
						// gets added to the profile level bar
						Profile.Instance.AddXP( selected._box.SoftCurrency.Xp);
					}));
				}
				else
				{
					ScreenManager.Instance.HideBlockingOperationUI();
					
					SetSelectedBox(null);
					ScreenManager.Instance.OpenPopup("StoreCurrencyUI");
					
					ScreenManager.Instance.EnableQueue = true;
					_allowInput = true;
				}
			})));
			break;
		
		// hard pick
		case GachaBoxObject.Selection.SelectedHard:
			int cost2 = selected._box.HardCurrency.IsOnSale ? selected._box.HardCurrency.Sale : selected._box.HardCurrency.Cost;
			
			ScreenManager.Instance.EnableQueue = false;
			
			// Hard currency is checked against the local balance, and RequestServerPick receives 0
			// for the soft amount paid.
			if(Profile.Instance.HardCurrency >= cost2)
			{
				ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
				
				RequestServerPick(ActiveTab.Info.gachaSet, selected._box, 0, "hc");
				
				// the box reward includes an XP payout so we send this to the profile
				// gets added to the profile level bar
				Profile.Instance.AddXP( selected._box.HardCurrency.Xp);
			}
			else
			{
				SetSelectedBox(null);
				ScreenManager.Instance.OpenPopup("StoreCurrencyUI");
				_allowInput = true;
			}
			break;
			
		case GachaBoxObject.Selection.SelectedTokens:
			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_TRANSACTION_IN_PROGRESS", true, true);
			
			// Tokens get no client-side balance check and are charged by the server pick.
			RequestServerPick(ActiveTab.Info.gachaSet, selected._box, 0, "token");
			
			// update displays again
			UpdateTokenDisplays();
			break;
		default:
			EB.Debug.LogError("GachaUI > DoPurchase > Unhandled selection: " + selected.Selected);
			_allowInput = true;
			break;
		}
		
		// Runs after every branch, failures included. For the soft branch it runs before the debit
		// callback, so the token sync overlaps the transaction.
		RefreshInfo();
		PlayAudioEvent(_boxClickedAudioEvent);
	}
	
	private void RequestServerPick(string group, EB.Sparx.GachaBox box, int softPaid, string payment)
	{
		// The blocking UI is hidden whatever the outcome. The pick fails if there is no result, if
		// the rewards popup fails to open or if it lacks a GachaRewardsUI. A non-empty error
		// string shows the error popup even when the rewards popup did open. Closing the error
		// popup restores input and clears the selection.
		EB.Sparx.Hub.Instance.GachaManager.PickFromBox(group, box.Name, payment, (string error, EB.Sparx.GachaPickResult pickResult)=>{
			bool fail = false;
				ScreenManager.Instance.HideBlockingOperationUI();
			if (pickResult != null)
			{
				// spawn rewards panel
				GameObject popup = ScreenManager.Instance.OpenPopup("GachaRewardsUI");
				if (popup != null)
				{
					GachaRewardsUI rewardsUI = popup.GetComponent<GachaRewardsUI>();
					if (rewardsUI != null)
					{
						rewardsUI.Init(pickResult, box);
						rewardsUI._gachaUI = this;
					}
					else
					{						
						fail = true;
					}
				}
				else
				{
					fail = true;
				}
			}
			else
			{
				fail = true;
			}
			
			if(fail || !string.IsNullOrEmpty(error)) // show an error
			{
				ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", (PopupScript.CALLBACK_BUTTON callbackButton) => {
					_allowInput = true;
					SetSelectedBox(null);
				});
				ScreenManager.Instance.EnableQueue = true;
			}
		});
	}
	
	void PlayAudioEvent(AudioEvent audioEvent)
	{
		if (_audioEmitter != null && audioEvent != null)
		{
			_audioEmitter.Play(audioEvent);
		}
	}
	
	//----------------------------------------------------------------------
	void OnBackClicked()
	{
		if (!_allowBack)
		{
			return;
		}
		_allowInput = false;
		_allowBack = false;
		
		ScreenManager.Instance.EnableQueue = true;
		
		EB.Sequence.Component.Activate(gameObject, "OnGachaBackClicked", typeof(SequenceEvent_GameEvent));
		
		// hide back button until animation has finished
		EB.Coroutines.NextFrame( EB.SafeAction.Wrap(this, () => {  
			// The back button is broadcast off only when neither PerformanceUpgradeUI nor
			// CarDetailsUI is open. The close animation then calls CloseScreen once its tweens are
			// done.
			if(!ScreenManager.Instance.IsScreenOpen("PerformanceUpgradeUI") && !ScreenManager.Instance.IsScreenOpen("CarDetailsUI"))
				ScreenManager.Instance.gameObject.BroadcastMessage("ToggleEnableBackButton", false);
			StartCoroutine(DoAnimations(false));
		}));
			
		// Undoes the DisableBanners call made in Start.
		_topBarUi.EnableBanners();
	}
}
