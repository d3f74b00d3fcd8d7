/*
 * Builds a garage screen that lists the cars of one class tier in a scrolling grid and shows the
 * chosen car as a 3D model. MyCarsUI owns a draggable panel. Choosing a tier destroys the current
 * class item, spawns a MyCarsClassItem from classPrefab and calls its Init, then sets
 * _repositionNow so the next Update lays out the panel and plays the enter animation.
 * MyCarsClassItem gathers owned and unowned cars in a coroutine, sorts them by PI and spawns car
 * item prefabs into its UIGrid in timed batches. The scroll arrow reads the class item's selected
 * and loaded indices to work out how far to scroll. SwapCar replaces the car model under the
 * player locator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One tier's block: a title label, a tier-coloured flag and a UIGrid of car items that
/// InitInternal fills over several frames.
/// </summary>
public class MyCarsClassItem : MonoBehaviour
{
	/// <summary>
	/// Bundles Init's arguments, because a coroutine started by string name receives a single
	/// object parameter.
	/// </summary>
	private class InitData
	{
		public MyCarsUI Parent;
		public CarClass.CAR_CLASS CarClass;
		public bool ShowSelected;
	}

	public GameObject carItemPrefab;
	private UIGrid grid;
	private UILabel label;
	private GameObject TierLabel;

	private int count; // how many items have been added -- used to decide how many blank to add
	/// <summary>
	/// Index in the sorted list of the first Selected entry; it stays 0 when nothing is selected.
	/// </summary>
	private int selectedIndex;
	/// <summary>
	/// The coroutine advances this while it spawns items, so callers can see how far loading has
	/// got. AnimateToSelected clamps its scroll target to it.
	/// </summary>
	private int currentlyLoadedIndex;

	void Awake()
	{
		grid = EB.Util.FindComponent<UIGrid>(gameObject);
		label = EB.Util.GetObjectExactMatch(gameObject, "Label").GetComponent<UILabel>();
		TierLabel = EB.Util.GetObjectExactMatch(gameObject, "TierLabel");
		count = 0;
		selectedIndex = 0;
		currentlyLoadedIndex = 0;
	}

	void Start()
	{
	}

	void Update()
	{
	}

	public int GetCarCount()
	{
		return count;
	}

	public int GetSelectedIndex()
	{
		return selectedIndex;
	}

	public int GetCurrentlyLoadedIndex()
	{
		return currentlyLoadedIndex;
	}

	/// <summary>
	/// Orders cars by descending sortPriority: with a=5 and b=2 the result is -3, so a sorts first.
	/// </summary>
	public static int SortByPriority(MyCarsCarItem.MyCarInfo a, MyCarsCarItem.MyCarInfo b)
	{
		return b.carMetaData.sortPriority - a.carMetaData.sortPriority;
	}

	/// <summary>
	/// Orders cars by descending PI, read from each record's recipe. Every entry therefore needs a
	/// record with a recipe before sorting.
	/// </summary>
	public static int SortByPI(MyCarsCarItem.MyCarInfo a, MyCarsCarItem.MyCarInfo b)
	{
		return CarStatsDisplayHelper.Instance.GetPIFromRecipe(b.record.recipe) - CarStatsDisplayHelper.Instance.GetPIFromRecipe(a.record.recipe);
	}

	/// <summary>
	/// Needs Awake to have run first, because InitInternal uses the grid and label found there.
	/// </summary>
	public void Init(MyCarsUI parentScreen, CarClass.CAR_CLASS carClass, bool showSelectedCar)
	{
		InitData data = new InitData();
		data.Parent = parentScreen;
		data.CarClass = carClass;
		data.ShowSelected = showSelectedCar;

		StartCoroutine("InitInternal", data);
	}

	IEnumerator InitInternal(InitData data)
	{
		// The class enum starts at zero, so the displayed number adds 1: value 0 shows "1".
		label.text = ((int)data.CarClass + 1).ToString();
		string tierlabeltext = EB.Localizer.Format("ID_UI_MYCAR_CLASSITEM_TITLE", label.text);
		EB.UIUtils.SetLabelContents(TierLabel, tierlabeltext);

		int tierIndex = (int)data.CarClass;
		// Keeps the index inside TierColors. With 4 colours, a class value of 5 uses colour index
		// 3.
		tierIndex = Mathf.Clamp(tierIndex, 0, Tuning.Instance.TierColors.Length-1);

		GameObject iconFlag = EB.Util.GetObjectExactMatch(this.gameObject, "iconFlag");
		
		if(iconFlag != null)
		{
			UISprite icon = iconFlag.GetComponent<UISprite>();
			icon.color = Tuning.Instance.TierColors[tierIndex];
		}
	
		int counter = 0;
		List<MyCarsCarItem.MyCarInfo> infos = new List<MyCarsCarItem.MyCarInfo>();

		bool includeDefaultCar = Tuning.Instance.ShowDefaultCarAsOwned;

		// A copy, so that appending gacha cars below leaves the list returned by CarDB untouched.
		List<CarDB.CarMetaData> cars = new List<CarDB.CarMetaData>();
		
		List<CarDB.CarMetaData> totalCars = CarDB.GetCarDataForClass(data.CarClass);
		for(int i =0; i < totalCars.Count; i++)
		{
			cars.Add(totalCars[i]);
		}

		// Add in owned cars that may have been gotten from 
		// gacha
		List<CarManager.CarRecord> ownedCars = CarManager.Instance.OwnedCars;

		foreach(CarManager.CarRecord carRecord in ownedCars)
		{	
			CarDB.CarMetaData ownedCarOrigMetadata = CarDB.GetCarMetaData(carRecord.recipe.hash);

			// The car is owned in this class, but its base metadata names another class. It is
			// missing from the class list, so its metadata is appended to allow matching below.
			if (carRecord.recipe.CarClass == data.CarClass && ownedCarOrigMetadata.carClass != (int)carRecord.recipe.CarClass)
			{
				EB.Debug.LogWarning("-----------------Adding " + carRecord.recipe.Name +" ---for car class: " + data.CarClass);
				cars.Add(CarDB.GetCarMetaData(carRecord.recipe.hash));
			}
		}

		// First pass: one entry per owned record in this class, matched by recipe hash. Records of
		// other classes find no match and are dropped by the null check.
		for(int i = 0; i < ownedCars.Count; ++i)
		{
			MyCarsCarItem.MyCarInfo info = new MyCarsCarItem.MyCarInfo();
			info.record = ownedCars[i];
			info.state = MyCarsCarItem.MyCarInfo.CarState.Owned;

			for(int j = 0; j < cars.Count; j++)
			{
				if(cars[j].hash == ownedCars[i].recipe.hash && ownedCars[i].recipe.CarClass == data.CarClass)
				{					
					EB.Debug.LogWarning("-------ADDING: " + cars[j].friendlyName);
					info.carMetaData = cars[j];

					if(CarDB.GetDefaultCarRecipeHash() == ownedCars[i].recipe.hash)
					{
						// Clearing this stops the second pass from adding a second, synthetic
						// default-car entry.
						includeDefaultCar = false; // default car is already included, ignore other default car
					}

					break;
				}
			}

			if (info.carMetaData == null)
			{
				// Would fail on not finding info.carMetaData below.
				continue;
			}

			// Both the hash and the car id must match, so among several owned copies of one car
			// only the active copy is marked.
			bool isSelected = Profile.Instance.ActiveRecipeHash == info.record.recipe.hash && Profile.Instance.ActiveCarId == info.record.carId;

			if(isSelected)
			{
				// With ShowSelected false, the active car is left out of the list entirely.
				if(!data.ShowSelected)
					continue;

				info.state = MyCarsCarItem.MyCarInfo.CarState.Selected;
			}

			infos.Add(info);
			counter++;
		}
		
		// Second pass over all metadata for the class. It adds entries for cars the player does
		// not own as non-elite; those owned were already added by the first pass.
		for(int i = 0; i < cars.Count; ++i)
		{
			MyCarsCarItem.MyCarInfo info = new MyCarsCarItem.MyCarInfo();
			info.carMetaData = cars[i];

			// There is no record here, so selection is judged by the profile recipe's name and
			// class.
			bool isSelected = (Profile.Instance.Recipe.Name == cars[i].name && Profile.Instance.Recipe.CarClass == (CarClass.CAR_CLASS)cars[i].carClass);
			
			// Figures out if you own or have any access to this car.
			bool isOwned = false;
			bool isElitePrestige = false;
			// A non-elite record means the car is owned, and it is skipped. An elite record whose
			// class differs from the metadata class marks it as an elite prestige car instead.
			List<CarManager.CarRecord> records = CarManager.Instance.GetCars(info.carMetaData.hash, data.CarClass);
			foreach (var record in records)
			{
				if (!record.recipe.IsEliteCar())
				{
					isOwned = true;
					break;
				}
				if(record.recipe.CarClass != (CarClass.CAR_CLASS)info.carMetaData.carClass)
				{
					isElitePrestige = true;
				}
			}
			
			// When tuning allows it and the first pass found no owned default car, the default car
			// is shown as Owned or Selected. This happens only in the profile's current class.
			if(includeDefaultCar &&
			   info.carMetaData.hash == CarDB.GetDefaultCarRecipeHash() &&
				Profile.Instance.Recipe.CarClass == data.CarClass)
			{
				info.state = isSelected ? MyCarsCarItem.MyCarInfo.CarState.Selected : MyCarsCarItem.MyCarInfo.CarState.Owned;
			}
			else
			{
				if (isOwned)
				{
					continue;
				}
				// We don't show Prestige Cars and Elite Prestige Cars when we don't own them.
				if (isElitePrestige)
				{
					continue;
				}
				// Hidden and used cars appear only under debugUnlock. Unowned prestige cars never
				// appear here.
				if((info.carMetaData.isHidden && !DebugMenu.debugUnlock) || info.carMetaData.isPrestige) 
				{
					continue;
				}
				if ((info.carMetaData.isUsed && !DebugMenu.debugUnlock))
				{
					continue;
				}

				bool isLocked = UnlocksManager.Instance.IsUnlocked(info.carMetaData.name) ? false : true;
				
				// Unlocked but unowned cars get Unknown; the rest get Locked.
				info.state = isLocked ? MyCarsCarItem.MyCarInfo.CarState.Locked : MyCarsCarItem.MyCarInfo.CarState.Unknown;
			}
			
			// A fresh record holding only the recipe built from the metadata, so SortByPI can read
			// a recipe for every entry.
			info.record = new CarManager.CarRecord();
			info.record.recipe = CarDB.GetRecipe(info.carMetaData);
					
			infos.Add(info);
			counter++;
		}

		// Sort the list for cars to show properly
		infos.Sort(SortByPI);
		// This count includes no-cost entries that the spawn loop below skips.
		count = infos.Count;

		// break keeps the earliest Selected entry in sort order.
		for(int i = 0; i < infos.Count; i++)
		{
			MyCarsCarItem.MyCarInfo info = infos[i];
			if(info.state == MyCarsCarItem.MyCarInfo.CarState.Selected)
			{
				selectedIndex = i;
				break;
			}
		}

		float repositionTimer = 0.0f;

		currentlyLoadedIndex = 0;
		// Spawns items in batches. Every index that is a multiple of MyCarsBatchSize yields for
		// MyCarsBatchDelay, and the grid repositions once the summed delay passes
		// MyCarsRepositionDelay. With batch 4, delay 0.1 and reposition 0.25, it waits at indices
		// 0, 4 and 8, and repositions at the third wait (0.3 > 0.25).
		while(currentlyLoadedIndex < infos.Count)
		{
			// Do not show the no cost cars unless they are gacha only.
			// No need to add them to the index count because they are not 
			// actually added as items.
			if(infos[currentlyLoadedIndex].carMetaData.HasNoCost() && !infos[currentlyLoadedIndex].carMetaData.IsGachaOnly())
			{
				currentlyLoadedIndex++;
				continue;
			}
			
			CreateItem(currentlyLoadedIndex, infos[currentlyLoadedIndex], data.Parent);			
			
			// Index 0 matches, so the first spawned item yields at once. Skipped no-cost entries
			// never reach this check.
			if(currentlyLoadedIndex % Tuning.Instance.MyCarsBatchSize == 0)
			{
				repositionTimer += Tuning.Instance.MyCarsBatchDelay;

				if(repositionTimer > Tuning.Instance.MyCarsRepositionDelay)
				{
					repositionTimer = 0.0f;
					grid.Reposition();
				}

				yield return new WaitForSeconds(Tuning.Instance.MyCarsBatchDelay);
			}
			currentlyLoadedIndex++;
		}
		
		// counter counts entries added to infos, not items spawned. With none, remainder is 0, so
		// one full row of maxPerLine placeholder items is created.
		if(counter == 0)
		{
			// fill with dummy
			int remainder = counter % grid.maxPerLine;
			for(int i = 0; i < (grid.maxPerLine - remainder); i++)
			{
				MyCarsCarItem.MyCarInfo info = new MyCarsCarItem.MyCarInfo();
				CarDB.CarMetaData padMd = new CarDB.CarMetaData();
				padMd.friendlyName = "ID_UI_MYCAR_PADDED_ITEM";
				info.carMetaData = padMd;
				info.state = MyCarsCarItem.MyCarInfo.CarState.Unknown;
				info.record = new CarManager.CarRecord();
				// The placeholder gets a recipe with an empty name in this class, so item code
				// that reads record.recipe has a value.
				info.record.recipe = new CarDB.Recipe(string.Empty, data.CarClass);

				// Placeholder names carry on the numbering after the real entries.
				CreateItem(counter+i, info, data.Parent);
			}
		}

		// A last reposition lays out the items spawned since the previous timed reposition.
		grid.Reposition();
	}

	/// <summary>
	/// Parents a prefab instance under the grid, names it with a one-based index and starts it
	/// off-screen until the grid repositions. It initializes the MyCarsCarItem only if the prefab
	/// has one.
	/// </summary>
	void CreateItem(int counter, MyCarsCarItem.MyCarInfo info, MyCarsUI parentScreen)
	{
		GameObject go = NGUITools.AddChild(grid.gameObject, carItemPrefab);
		
		go.name = string.Format("MyCar_CarItem[{0}]",counter + 1);
		go.transform.localPosition = new Vector3(0f, -1000f, -5f);
		
		MyCarsCarItem item = go.GetComponent<MyCarsCarItem>();
		if(item != null)
		{
			item.Init(parentScreen, info);
		}
	}
}

/// <summary>
/// Screen controller. _classItems holds at most one class item, because OnSelectTier clears the
/// list before InitGrid adds to it.
/// </summary>
public class MyCarsUI : MonoBehaviour
{
	public GameObject classPrefab;
	public float spaceBetweenTiers = 80f;
	public Vector2 InitialGridPosition = new Vector2(30f, -40f);
	GameObject panel;
	/// <summary>
	/// Deferred layout request, consumed and cleared by the next Update.
	/// </summary>
	bool _repositionNow;
	List<GameObject> _classItems;
	private List<MyCarsTabButton> _tabButtons = new List<MyCarsTabButton>();

	GameObject _playerCarLocator;
	GameObject _playerCar;

	CarCreator _carCreator;
	/// <summary>
	/// Captured in Awake and restored on each tier change to reset scrolling.
	/// </summary>
	Vector3 _panelOrigPos;
	public float _scrollDampFactor = .01f;
	UIDraggablePanel _draggablePanel;
	GameObject _arrowObj;

	UIPanel _panel;
	/// <summary>
	/// Original clip range. AnimateToSelected offsets it, and OnSelectTier restores it.
	/// </summary>
	Vector4 _panelClipRange;
	/// <summary>
	/// Set while a panel animation runs, so arrow holds don't start another one.
	/// </summary>
	bool isAnimating;
	bool isArrowPressed;
	/// <summary>
	/// Latches once the arrow has been hidden after the tutorial; OnSelectTier clears it.
	/// </summary>
	bool hideArrow;

	/// <summary>
	/// The tier shown first. Awake takes it from the profile, or uses ONE before the tutorial is
	/// done. SetInitialCarTier can override it before Start's refresh callback runs.
	/// </summary>
	CarClass.CAR_CLASS _carTier;
	
	void Awake()
	{
		panel = EB.Util.GetObjectExactMatch(this.gameObject, "Draggable Panel");

		_arrowObj = EB.Util.GetObjectExactMatch(this.gameObject, "Arrow");
		ButtonScript but = EB.Util.FindComponent<ButtonScript>(_arrowObj);
		if(_arrowObj != null)
		{
			but.onButtonPress += OnArrowPress;
		}
		_classItems = new List<GameObject>();
		_repositionNow = false;

		_draggablePanel = EB.Util.FindComponent<UIDraggablePanel>(panel);
		_panelOrigPos = panel.transform.localPosition;

		GameObject go = EB.Util.GetObjectExactMatch(panel, "Label");
		NGUITools.SetActive(go, false);
		
		// Buttons are added in order, so a list index equals the CAR_CLASS integer value.
		// OnSelectTier and the banner loop rely on this.
		GameObject tier1Button = EB.Util.GetObjectExactMatch(this.gameObject, "tierButton1");
		_tabButtons.Add(tier1Button.GetComponent<MyCarsTabButton>());

		tier1Button = EB.Util.GetObjectExactMatch(this.gameObject, "tierButton2");
		_tabButtons.Add(tier1Button.GetComponent<MyCarsTabButton>());

		tier1Button = EB.Util.GetObjectExactMatch(this.gameObject, "tierButton3");
		_tabButtons.Add(tier1Button.GetComponent<MyCarsTabButton>());

		tier1Button = EB.Util.GetObjectExactMatch(this.gameObject, "tierButton4");
		_tabButtons.Add(tier1Button.GetComponent<MyCarsTabButton>());
		tier1Button = EB.Util.GetObjectExactMatch(this.gameObject, "tierButton5");
		_tabButtons.Add(tier1Button.GetComponent<MyCarsTabButton>());
		tier1Button = EB.Util.GetObjectExactMatch(this.gameObject, "tierButton6");
		_tabButtons.Add(tier1Button.GetComponent<MyCarsTabButton>());

		_panel = panel.GetComponent<UIPanel>();
		_panelClipRange = _panel.clipRange;

		bool isTutorialCompleted = TutorialManager.Instance.IsTutorialCompleted();
		_carTier = isTutorialCompleted ? Profile.Instance.Recipe.CarClass : CarClass.CAR_CLASS.ONE;
	}

	/// <summary>
	/// A class is on sale if any car has a positive soft or hard sale cost, or a token sale with
	/// both a positive expiry time and a positive price.
	/// </summary>
	bool DoesClassHaveSale(CarClass.CAR_CLASS cc) {
		List<CarDB.CarMetaData> carsDatas = CarDB.GetCarDataForClass(cc);
		foreach (var carData in carsDatas) {
			bool hasHardOrSoftSale = carData.softCostSale > 0 || carData.hardCostSale > 0;
			bool hasCarTokenSale = carData.carTokenSaleExpiryTime > 0 && carData.carTokenOnSalePrice > 0;
			if (hasHardOrSoftSale || hasCarTokenSale) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The "new" banner means the class has at least one gacha-only car.
	/// </summary>
	bool DoesClassHaveNew(CarClass.CAR_CLASS cc) {
		List<CarDB.CarMetaData> carsDatas = CarDB.GetCarDataForClass(cc);
		foreach (var carData in carsDatas) {
			bool hasGachaOnly = carData.IsGachaOnly();
			if (hasGachaOnly) {
				return  true;
			}
		}
		return false;
	}

	// Use this for initialization
	void Start()
	{
		ScreenManager.Instance.AddPersistentScreen("TopBarUI", 0.0f);

		InitializePlayerCar();

		// The blocking UI stays up until the token refresh calls back. The banners and the first
		// tier grid are built only inside that callback.
		ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_LOADING", true, true);
		CarTokenManager.Instance.Refresh(EB.SafeAction.Wrap<bool>(this, (success) => {
			ScreenManager.Instance.HideBlockingOperationUI();

			// Update banners for each class if they have a car on sale
			var carClasses = EB.Util.GetEnumValues<CarClass.CAR_CLASS>();
			// Bounded by both counts, pairing enum values with tab buttons by position.
			for (int cc = 0; cc < carClasses.Length && cc < _tabButtons.Count; cc++) {
				bool hasSale = DoesClassHaveSale(carClasses[cc]);
				// Sale wins: the New banner shows only when the class has no sale.
				bool hasNew = !hasSale && DoesClassHaveNew(carClasses[cc]);
				GameObject button = _tabButtons[cc].gameObject;
				if (button) {
					GameObject saleBanner = EB.Util.GetObjectExactMatch(button, "SaleBanner");
					if (saleBanner != null) {
						NGUITools.SetActive(saleBanner, hasSale);
					}
					GameObject newBanner = EB.Util.GetObjectExactMatch(button, "NewBanner");
					if (newBanner != null) {
						NGUITools.SetActive(newBanner, hasNew);
					}
				}
			}

			OnSelectTier(_carTier);
			bool isTutorialCompleted = TutorialManager.Instance.IsTutorialCompleted();
			// Before the tutorial is complete, only the first tab stays enabled.
			if(!isTutorialCompleted && _tabButtons.Count > 1)
			{
				for(int i = 1; i < _tabButtons.Count; i++)
				{	
					MyCarsTabButton tabButton = _tabButtons[i];
					tabButton.Disable();
				}
			}

			EB.Sequence.Component.Activate(this.gameObject, "MyCarsUIOpened", typeof(SequenceEvent_GameEvent));
		}));
	}

	/// <summary>
	/// If no locator is found, the fields stay null and SwapCar logs an error and returns.
	/// </summary>
	void InitializePlayerCar()
	{
		_playerCarLocator = GameObject.Find("LOCATOR_PLAYER");
		if (_playerCarLocator == null) { return; }

		_playerCar = _playerCarLocator.GetComponentInChildren<CarEngine>().gameObject;

		_carCreator = _playerCar.GetComponent<CarCreator>();
	}

	/// <summary>
	/// Shows the profile's car and stops main-camera input and rendering. OnBackClicked turns them
	/// back on.
	/// </summary>
	void OnOpenScreen()
	{
		if(_playerCarLocator != null)
		{	
			SwapCar(Profile.Instance.Recipe);
		}
		if ((Camera.mainCamera != null)) {
			Camera.mainCamera.SendMessage ("DisableInput");
			Camera.mainCamera.SendMessage ("DisableRender");
		}
	}

	void OnBackClicked()
	{
		// The screen closes only while GarageUI is open.
		bool srceenOpen = ScreenManager.Instance.IsScreenOpen("GarageUI");
		if (srceenOpen) {
			if ((Camera.mainCamera != null)) {
				Camera.mainCamera.SendMessage ("EnableRender");
				Camera.mainCamera.SendMessage ("EnableInput");
			}
			ScreenManager.Instance.CloseScreen ();
			UICameraController.Instance.SendMessage("BackSelected");
		}
	}

	void OnArrowPress(GameObject go, bool isPressed)
	{
		// Update polls this flag, so holding the arrow keeps asking for the scroll-to-selected
		// animation.
		isArrowPressed = isPressed;
	}
	
	public void OnTier1Clicked()
	{
		OnSelectTier(CarClass.CAR_CLASS.ONE);
	}
	public void OnTier2Clicked()
	{
		OnSelectTier(CarClass.CAR_CLASS.TWO);
	}
	public void OnTier3Clicked()
	{
		OnSelectTier(CarClass.CAR_CLASS.THREE);
	}
	public void OnTier4Clicked()
	{
		OnSelectTier(CarClass.CAR_CLASS.FOUR);
	}
	public void OnTier5Clicked()
	{
		OnSelectTier(CarClass.CAR_CLASS.FIVE);
	}
	public void OnTier6Clicked()
	{
		OnSelectTier(CarClass.CAR_CLASS.SIX);
	}

	void OnSelectTier(CarClass.CAR_CLASS tier)
	{
		// Destroying the old class item also stops its loading coroutine along with its object.
		foreach(GameObject itemObj in _classItems)
		{
			GameObject.Destroy(itemObj);
		}
		_classItems.Clear();

		hideArrow = false;
		// Clears drag momentum and resets the panel before restoring the clip range and position,
		// so a leftover drag cannot shift the new grid.
		_draggablePanel.currentMomentum = Vector3.zero;
		_draggablePanel.ResetPosition();
		_panel.clipRange = _panelClipRange;
		panel.transform.localPosition = _panelOrigPos;

		InitGrid(tier);

		foreach(MyCarsTabButton button in _tabButtons)
		{
			button.Deselect();
		}

		// Tiers past the number of buttons leave every tab deselected.
		if((int)tier < _tabButtons.Count)
		{
			_tabButtons[(int)tier].Select();
		}

		_repositionNow = true;
	}

	/// <summary>
	/// Affects the first tier only if called before Start's refresh callback runs OnSelectTier.
	/// </summary>
	public void SetInitialCarTier(CarClass.CAR_CLASS tier)
	{
		EB.Debug.LogWarning("Setting Initial Car Tier to " + tier);

		_carTier = tier;
	}

	void InitGrid(CarClass.CAR_CLASS carClass)
	{
		GameObject go = NGUITools.AddChild(panel, classPrefab);
		// Held far off-screen until Update positions it.
		go.transform.localPosition =  new Vector3(10000f,10000f,1f);
		MyCarsClassItem item = go.GetComponent<MyCarsClassItem>();
		item.Init(this, carClass, true);
		_classItems.Add(go);

		_repositionNow = true;
	}

	void Update()
	{
		if(_repositionNow)
		{
			_repositionNow = false;

			// reset position
			GameObject viewCarLabel = EB.Util.GetObjectExactMatch(panel, "Label");
			NGUITools.SetActive(viewCarLabel, true);

			// Stacks class items downward from InitialGridPosition.y, stepping by each item's
			// height plus spaceBetweenTiers. With y -40, height 300 and spacing 80, the next item
			// sits at -420.
			float currY = InitialGridPosition.y;

			foreach(GameObject go in _classItems)
			{
				Bounds bb = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
				
				GameObject labelObj = EB.Util.GetObjectExactMatch(go, "Label");
				Bounds labelBb = NGUIMath.CalculateRelativeWidgetBounds(labelObj.transform);

				GameObject gridObj = EB.Util.GetObjectExactMatch(go, "Grid");
				Bounds gridBb = NGUIMath.CalculateRelativeWidgetBounds(gridObj.transform);

				// Only bb sets the layout; labelBb and gridBb do not affect it.
				go.transform.localPosition = new Vector3(InitialGridPosition.x, currY,-1f);
				currY -= bb.size.y + spaceBetweenTiers;
			}


			// The drag collider is resized to the panel's content bounds, so dragging works across
			// the whole list.
			BoxCollider dragPanelBoxCollider = panel.GetComponent<BoxCollider>();

			Bounds clipBounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform);
			dragPanelBoxCollider.center = new Vector3(clipBounds.center.x, clipBounds.center.y, 0f);
			dragPanelBoxCollider.size = new Vector3(clipBounds.size.x, clipBounds.size.y, 0f);

			// offset everything
			this.transform.localPosition = new Vector3(22f, 0f, 0f);

			// Runs after layout so the panel slides in with its final positions.
			EnterAnimation();
		}

		if(isArrowPressed && !isAnimating)
		{
			AnimateToSelected();
		}
	
		ManageArrow();
	}

	/// <summary>
	/// Shows the arrow only after the tutorial, and only while the panel has not yet scrolled down
	/// to the selected row.
	/// </summary>
	void ManageArrow()
	{
		if(hideArrow)
			return;

		// invisible until tutorial is completed
		bool isTutorialCompleted = TutorialManager.Instance.IsTutorialCompleted();
		if(isTutorialCompleted)
		{
			float topOffset = 0f;
			bool containsPastRows = false;
			
			if(_classItems.Count > 0)
			{
				MyCarsClassItem itemInScroll = _classItems[0].GetComponent<MyCarsClassItem>();
				if(itemInScroll != null)
				{
					int selectedIndex = itemInScroll.GetSelectedIndex();
					UIGrid gridInScroll = _classItems[0].GetComponentInChildren<UIGrid>();
					if(gridInScroll != null)
					{
						// Row of the selected item minus one, times the cell height. Index 10 with
						// 4 per line gives row 2, so one cellHeight. Indices in the first two rows
						// give 0, which hides the arrow.
						topOffset = Mathf.Max(0, (selectedIndex / gridInScroll.maxPerLine) - 1) * gridInScroll.cellHeight;
					}
				}

				if(topOffset > 0f)
				{
					// A panel y below this target means the selected row is still out of view.
					if(panel.transform.localPosition.y < _panelOrigPos.y + topOffset)
					{
						containsPastRows = true;
					}
				}
			}

			if(!containsPastRows)
			{
				
				NGUITools.SetActive(_arrowObj, false);
				isArrowPressed = false;
				// Stays hidden until the next tier selection clears hideArrow.
				hideArrow = true;
			}
			else
			{
				NGUITools.SetActive(_arrowObj, true);
			}
		}
		else
		{
			NGUITools.SetActive(_arrowObj, false);
		}
	}

	void EnterAnimation()
	{
		// Drag is disabled while the panel drops 650 units and animates back up over one second.
		// The callback then re-enables drag and snaps the panel to its original position.
		_draggablePanel.enabled = false;
		isAnimating = true;
		panel.transform.localPosition += new Vector3(0f, -650f, 0f); // offset further down
		AnimatePosition.Do(panel, EZAnimation.ANIM_MODE.By, new Vector3(0f, 650f, 0f), EZAnimation.expInOut, 1f, 0f, null, EB.SafeAction.Wrap<EZAnimation>(this, (anim) => {
			isAnimating = false;
			_draggablePanel.enabled = true;
			panel.transform.localPosition = _panelOrigPos;
		}));
	}

	void AnimateToSelected()
	{
		float topOffset = 0f;
			
		if(_classItems.Count > 0)
		{
			MyCarsClassItem itemInScroll = _classItems[0].GetComponent<MyCarsClassItem>();
			if(itemInScroll != null)
			{
				// Clamped to currentlyLoadedIndex so the scroll target does not pass items not yet
				// spawned.
				int selectedIndex = Mathf.Min(itemInScroll.GetSelectedIndex(), itemInScroll.GetCurrentlyLoadedIndex());
				UIGrid gridInScroll = _classItems[0].GetComponentInChildren<UIGrid>();
				if(gridInScroll != null)
				{
					topOffset = Mathf.Max(0, (selectedIndex / gridInScroll.maxPerLine) - 1) * gridInScroll.cellHeight;
				}
			}
		}

		Vector3 toPos = new Vector3(_panelOrigPos.x, _panelOrigPos.y + topOffset, _panelOrigPos.z);
		isAnimating = true;
		AnimatePosition.Do(panel, EZAnimation.ANIM_MODE.To, toPos, EZAnimation.expInOut, 1f, 0f, null, EB.SafeAction.Wrap<EZAnimation>(this, (anim) => {
			isAnimating = false;
			_draggablePanel.enabled = true;
			// The clip range moves down by the same offset the panel moved up, keeping the clipped
			// window over the same screen area.
			_panel.clipRange = new Vector4(_panelClipRange.x, _panelClipRange.y - topOffset, _panelClipRange.z, _panelClipRange.w);
		}));
	}

	/// <summary>
	/// Needs the locator. If the car was destroyed, it looks the car up again before replacing it.
	/// </summary>
	public void SwapCar(CarDB.Recipe recipe, bool waitOneFrame = false)
	{
		if(_playerCarLocator == null)
		{
			EB.Debug.LogError("car locator is null");
			return;
		}
		
		if(_playerCar == null)
		{
			InitializePlayerCar();
		}

		Object prefabObj = EB.Assets.Load(recipe.PrefabPath);

		// The old model is destroyed and the new one is instantiated at the locator's pose, then
		// parented to the locator.
		Destroy(_playerCar);
	
		_playerCar = (GameObject)Instantiate(prefabObj, _playerCarLocator.transform.position, _playerCarLocator.transform.rotation);
		_playerCar.transform.parent = _playerCarLocator.transform;
		
		EB.Debug.LogWarning("Instantiating new car " + _playerCar.name);

		// Turns off every behaviour on the root and its children, so none of the car's scripts run
		// in the garage view.
		MonoBehaviour[] carMbsInChildren = _playerCar.GetComponents<MonoBehaviour>();
		foreach(MonoBehaviour mb in carMbsInChildren)
		{
			mb.enabled = false;
		}

		MonoBehaviour[] carMbsInStartingChildren = _playerCar.GetComponentsInChildren<MonoBehaviour>();
		foreach(MonoBehaviour mb in carMbsInStartingChildren)
		{
			mb.enabled = false;
		}
		
		Renderer[] carRenderersInChildren = _playerCar.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in carRenderersInChildren)
		{
			// Renderers whose name contains "blur" are hidden.
			if(r.name.Contains("blur"))
				r.enabled = false;
		}
		
		_carCreator = _playerCar.GetComponent<CarCreator>();
		_carCreator.BuildVisualUpgrade(recipe, _playerCar, CarDB.ENVIRONMENT_TYPE.GARAGE, false, waitOneFrame);
		_playerCar.GetComponent<CarEngine>().TurnFrontWheels(Tuning.Instance.GarageFrontWheelAngle);

		// Prestige recipes load their prestige upgrade. Otherwise every object tagged Prestige in
		// the scene is destroyed, including leftovers from a previous prestige car, before normal
		// engine upgrades are applied.
		if(!string.IsNullOrEmpty(recipe.PrestigeCar))
		{
			_playerCar.GetComponent<CarEngineUpgrade>().LoadPrestigeUpgrade(recipe);
		}
		else
		{
			GameObject[] goWithPrestigeTagInScene = GameObject.FindGameObjectsWithTag("Prestige");

			foreach(GameObject go in goWithPrestigeTagInScene)
			{
				Destroy(go);
			}

			_playerCar.GetComponent<CarEngine>().SetupEngineUpgrades(recipe, true);
		}

		LightProbeAnchor.Instance.UpdateLightProbes(_playerCar);

		// Destroys the first object named Headlight found in the scene.
		Destroy(GameObject.Find("Headlight"));
	}
	
}
