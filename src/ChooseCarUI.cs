/*
 * Lets the player pick one free car from the class after their last completed story class, then
 * saves it on the server and puts it in the garage scene. OnAwake finds the widgets, reads the
 * completed class and calls SetParams, which fills a sorted, draggable grid of item prefabs.
 * OnCarItemSelected tracks one selection and enables the OK button on the first pick. OK closes
 * the popup, and OnClose routes through AwardCar. The base close runs only after a successful
 * save, which also swaps the garage car, shows CarAwardedUI and sends telemetry. If no car of that
 * class is usable, the popup closes and ClassUnlockUI opens instead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ChooseCarUI : PopupScript
{
	public UILabel _flagTitleLabel;
	public UILabel _descLabel;

	public GameObject _carItemPrefab;

	private UIGrid _grid;
	private UIDraggablePanel _draggablePanel;
	private GameObject _panel;
	private Vector3 _panelOrigPos;
	private bool _repositionNow;

	private ChooseCarCarItem _selectedCarItem;

	private Texture2D _checkmarkTexture;

    /// <summary>
    /// Last completed story class. It picks the reward class and sets how many class unlocks
    /// AwardCar grants.
    /// </summary>
    private MapManager.Class _mapClass;
	
	private BoxCollider _okActiveCollider;
	private BoxCollider _okInactiveCollider;
	private GameObject _okButtonActiveBg;
	private GameObject _okButtonInactiveBg;
	private GameObject _okButtonLabelObj;
	private GameObject _okButtonWarningObj;

	/// <summary>
	/// Every spawned grid item. The count widens the clip range, and the list is used to hide the
	/// items after a successful award.
	/// </summary>
	private List<GameObject> _carItemInstances;

	/// <summary>
	/// Cleared when OK closes with a selection, so repeat clicks can't start a second award. It is
	/// set again only if the save fails.
	/// </summary>
	private bool _allowInput = true;


	protected override void OnAwake()
	{
		base.OnAwake();
		
		_panel = EB.Util.GetObjectExactMatch(gameObject, "Draggable Panel");
		_grid = EB.Util.GetObjectExactMatch(gameObject, "Grid").GetComponent<UIGrid>();

		_draggablePanel = EB.Util.FindComponent<UIDraggablePanel>(_panel);
		
		// _okGameObject comes from the base popup; all OK button parts are looked up under it by
		// exact name.
		_okButtonActiveBg = EB.Util.GetObjectExactMatch(_okGameObject, "bg_active");
		_okActiveCollider = EB.Util.FindComponent<BoxCollider>(_okButtonActiveBg);
		_okButtonInactiveBg = EB.Util.GetObjectExactMatch(_okGameObject, "bg_inactive");
		_okInactiveCollider = EB.Util.FindComponent<BoxCollider>(_okButtonInactiveBg);

		_okButtonLabelObj = EB.Util.GetObjectExactMatch(_okGameObject, "LabelBtnOk");

		_okButtonWarningObj = EB.Util.GetObjectExactMatch(_okGameObject, "LabelBtnOkWarning");
		
		
		_panelOrigPos = _panel.transform.localPosition;

		_repositionNow = false;


		_selectedCarItem = null;

		_mapClass = Profile.Instance.GetLastCompletedStoryClass();
		_carItemInstances = new List<GameObject>();
		
		// Shown class number is one-based, so an enum value of 0 displays as 1.
		_descLabel.text = EB.Localizer.Format("ID_UI_CAR_REWARD_DESCRIPTION", (int)_mapClass + 1);		
		
		// Set Warning text
		UILabel warningBtnTextLabel = EB.Util.FindComponent<UILabel>(_okButtonWarningObj);
		warningBtnTextLabel.text = "*" + EB.Localizer.GetString("ID_UI_CAR_REWARD_SUBTITLE");

		// Set which Class the player will receive a car from
        switch (_mapClass)
        {
            case MapManager.Class.ONE:
                SetParams(CarClass.CAR_CLASS.TWO);
                break;
            case MapManager.Class.TWO:
				SetParams(CarClass.CAR_CLASS.THREE);
		        break;
			case MapManager.Class.THREE:
				SetParams(CarClass.CAR_CLASS.FOUR);
		        break;
			case MapManager.Class.FOUR:
				SetParams(CarClass.CAR_CLASS.FIVE);
		        break;
            default:
                SetParams(CarClass.CAR_CLASS.ONE);
                break;
        }

	}
	protected override void OnStart()
	{
		base.OnStart();

		// The OK button starts disabled until a car is selected.
		ToggleOkButton(false);
	}
	
	public void SetParams(CarClass.CAR_CLASS carClass)
	{
		Init(carClass);
		
		// hide the draggablePanel outside the widget holder
		_draggablePanel.transform.localPosition += new Vector3(1000f,0,0);
	}
	
    
	void Update()
	{
		// A one-shot flag: it is cleared first so the collider refit and enter animation run once
		// per request.
		if( _repositionNow )
		{
			_repositionNow = false;
			
			GameObject objLabel = EB.Util.GetObjectExactMatch(_panel,"Label");
			NGUITools.SetActive(objLabel, true);
			
			
			// update the collider
			BoxCollider boxCollider = _panel.GetComponent<BoxCollider>();
			// Recentres the panel's collider on the current bounds of its widgets, so drag input
			// matches the visible content.
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(_panel.transform);
			boxCollider.center = new Vector3(bounds.center.x, bounds.center.y, 0);


			transform.localPosition = new Vector3(22,0,0);
			
			EnterAnimation();
			
            
		}
	}

    private void EnterAnimation()
    {
		// Dragging is off during the slide so user input can't fight the animation. The completion
		// callback turns it back on.
		_draggablePanel.enabled = false;

		_panel.transform.localPosition += new Vector3(1500,0,0);
		AnimatePosition.Do(	_panel,
								EZAnimation.ANIM_MODE.By, 
								_panelOrigPos,
								EZAnimation.expInOut, 1.0f, 0, null, 
			EB.SafeAction.Wrap(this, delegate(EZAnimation anim) {
			    // Snaps to the exact original position after the animation, dropping any drift
			    // left by the relative By move.
			    this._draggablePanel.enabled = true; this._panel.transform.localPosition = this._panelOrigPos;
			})
		);
	}

	private void OnOk(GameObject caller)
	{
		// check if a car has been chosen, 
		if(_allowInput == false)
			return;

		// A selection closes the popup, and OnClose then performs the award.
		if(_selectedCarItem != null)
		{
			_allowInput = false;
			ClosePopup();
		}
		else
		{
			TweenAlpha ta = EB.Util.FindComponent<TweenAlpha>(_okButtonWarningObj);
			UILabel btnText = EB.Util.FindComponent<UILabel>(_okButtonWarningObj);
			// Restarts the warning fade from its first value, so repeated clicks replay the full
			// pulse instead of continuing a half-finished tween.
			btnText.alpha = ta.from;
			ta.enabled = false;
			ta.Reset();
			ta.Play(true);
		}
	}

	private void OnCarItemSelected(GameObject caller)
	{
		ChooseCarCarItem carItem = caller.GetComponent<ChooseCarCarItem>();
		if(carItem != null)
		{
			// Clicking the item that is already selected does nothing; a caller without
			// ChooseCarCarItem is ignored.
			if(carItem != _selectedCarItem)
			{
				// This is our very first selection
				if(_selectedCarItem == null)
				{
					// make ok button active
					ToggleOkButton(true);
				}
				else
				{
					// deselect the previous one
					_selectedCarItem.Deselect();
				}
				
				carItem.Select();
				
				_selectedCarItem = carItem;
			}
		}
	}


    /// <summary>
    /// Ascending by sortPriority. For priorities 3 and 7 it returns -4, so the priority-3 car comes
    /// first.
    /// </summary>
    public static int SortByPriority(MyCarsCarItem.MyCarInfo a, MyCarsCarItem.MyCarInfo b)
    {
        return a.carMetaData.sortPriority - b.carMetaData.sortPriority;
    }
	
	
	public void Init(CarClass.CAR_CLASS carClass)
	{
		
		// Clamping protects the TierColors lookups. With 5 tier colors, a class index of 6 becomes
		// 4.
		_flagTitleLabel.text = ((int)carClass + 1).ToString();
        int classIndex = (int)carClass;
        classIndex = Mathf.Clamp(classIndex, 0, Tuning.Instance.TierColors.Length - 1);

        GameObject icon = EB.Util.GetObjectExactMatch(gameObject, "Flag_icon");
        if (icon != null)
        {
            UISprite sprite = icon.GetComponent<UISprite>();
            sprite.color = Tuning.Instance.TierColors[classIndex];
        }

        GameObject iconGlow = EB.Util.GetObjectExactMatch(gameObject, "Flag_Glow");
        if (iconGlow != null)
        {
            UISprite spriteGlow = iconGlow.GetComponent<UISprite>();
            spriteGlow.color = Tuning.Instance.TierColors[classIndex];
        }

        GameObject title = EB.Util.GetObjectExactMatch(gameObject, "Class_title");
        if (title != null)
        {
            UILabel spriteTitle = title.GetComponent<UILabel>();
            spriteTitle.color = Tuning.Instance.TierColors[classIndex];
        }
		// not draggable if less than 4 items
		int availableCarItems = 0;
		
		List<MyCarsCarItem.MyCarInfo> carInfoList = new List<MyCarsCarItem.MyCarInfo>();
		
		List<CarDB.CarMetaData> carDataForClass = CarDB.GetCarDataForClass(carClass);
		for(int i = 0; i < carDataForClass.Count; i++)
		{
			MyCarsCarItem.MyCarInfo carInfo = new MyCarsCarItem.MyCarInfo();
			carInfo.carMetaData = carDataForClass[i];
			
			// Cars whose isUsed is false are skipped, so the counter and the list always hold the
			// same number.
			if(!carInfo.carMetaData.isUsed)
			{
				continue;
			}
			
			carInfoList.Add(carInfo);
			availableCarItems++;
		}

        // With nothing to offer, the popup closes itself and opens ClassUnlockUI, and no grid is
        // built.
        if (carInfoList.Count == 0)
        {
            EB.Debug.LogWarning("ChooseCarUI: No valid cars may be chosen at this time. Opening ClassUnlockUI instead");
            ClosePopup();
			ScreenManager.Instance.OpenPopup("ClassUnlockUI", true); // We don't need to provide Callback.
            return;
        }
        else
        {
		    carInfoList.Sort(ChooseCarUI.SortByPriority);

		    for (int i = 0; i < carInfoList.Count; i++)
		    {
			    CreateItem(i, carInfoList[i]);
		    }

		    _grid.Reposition();



		    // Both branches play the same slide to x = -300. Fewer than 4 items fit without
		    // scrolling, so dragging is turned off.
		    if(availableCarItems < 4)
		    {
			    AnimatePosition.Do(_draggablePanel.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(-300,_draggablePanel.transform.localPosition.y, _draggablePanel.transform.localPosition.z), EZAnimation.sinusOut, 1f, 0.75f);

			    _draggablePanel.enabled = false;
		    }
		    else
		    {
			    AnimatePosition.Do(	_draggablePanel.gameObject, EZAnimation.ANIM_MODE.To, 
					    new Vector3(-300,_draggablePanel.transform.localPosition.y, _draggablePanel.transform.localPosition.z), 
					    EZAnimation.sinusOut, 1f, 0.75f
				    );
			    _draggablePanel.enabled = true;
		    }


		    UIPanel uiPanel = _panel.GetComponent<UIPanel>();
		    // Widens the clip area by one item width per instance, for example 5 items add 1280 to
		    // the clip width.
		    uiPanel.clipRange = new Vector4(uiPanel.clipRange.x, uiPanel.clipRange.y, uiPanel.clipRange.z + _carItemInstances.Count * 256, uiPanel.clipRange.w); 
            // why 256? because we need to expand this per item by one item size (which is about 256 in this case)
		    // our clipping logic is now dependent on the above math
        }
	}
	
	
	private void CreateItem(int counter, MyCarsCarItem.MyCarInfo info)
	{
		GameObject gameObject = NGUITools.AddChild(_grid.gameObject, _carItemPrefab);
		// The name uses a one-based index, so counter 0 becomes "MyCar_CarItem[1]".
		gameObject.name = string.Format("MyCar_CarItem[{0}]", counter + 1);


		gameObject.transform.localPosition = Vector3.back * 5f; // arbitrary adjustment to match UI plane

		_carItemInstances.Add(gameObject);


		ChooseCarCarItem carItem = gameObject.GetComponent<ChooseCarCarItem>();
		if(carItem != null)
		{
            carItem.Init(info.carMetaData, -1);
		}
		
		
		// hook up the callback
		UICallback callbackButton = gameObject.GetComponentInChildren<UICallback>();
		if(callbackButton != null)
		{
			// Routes the item's UI callback to this popup.
			callbackButton.Target = this;
		}
	}

	private void OnCarTextureLoaded( Texture2D texture )
	{
		// Same thumbnail handling as the purchase popup: a null texture changes nothing, and the
		// glows sweep in from ±2000.
		if(texture != null)
		{
			GameObject textureHolder = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder");
			UITexture uiTexture = EB.Util.FindComponent<UITexture>(textureHolder);
			if(uiTexture != null)
			{
				uiTexture.mainTexture = texture;
			}
			GameObject topGlow = EB.Util.GetObjectExactMatch( gameObject, "TopGlow" );
            GameObject bottomGlow = EB.Util.GetObjectExactMatch( gameObject, "BottomGlow" );

            if( topGlow != null )
            {                
                AnimatePosition.Do( topGlow,EZAnimation.ANIM_MODE.FromTo, new Vector3( -2000,0,0 ), EZAnimation.linear, 0.9f, 0.1f );
            }
            if( bottomGlow != null )
            {
                AnimatePosition.Do( bottomGlow,EZAnimation.ANIM_MODE.FromTo, new Vector3( 2000,0,0 ), EZAnimation.linear, 0.9f, 0.1f );
            }
		}
	}

	private void ToggleOkButton(bool enable)
	{
		// Only one of the two OK colliders is enabled at a time, so clicks hit either the active
		// or the inactive background.
		_okActiveCollider.enabled = enable;
		_okInactiveCollider.enabled = !enable;
		
		if(enable == true)
        {
			float duration = 0.5f;
			
			
			UITweener.Begin<TweenAlpha>(_okButtonActiveBg, duration);
			UITweener.Begin<TweenAlpha>(_okButtonInactiveBg, duration);
			UITweener.Begin<TweenAlpha>(_okButtonLabelObj, duration);
			// The UIButton is added only after the fades finish, so the button gets no hover or
			// press feedback while it is appearing.
			StartCoroutine(AddOkButton(duration));
		}
		else
		{
			UISlicedSprite slicedBack = _okButtonActiveBg.GetComponent<UISlicedSprite>();
			// Disabling resets the background and label alpha to their tweens' start values, which
			// undoes an earlier fade-in.
			slicedBack.alpha = _okButtonActiveBg.GetComponent<TweenAlpha>().from;
			
			
			UILabel label = _okButtonLabelObj.GetComponent<UILabel>();
			label.alpha = _okButtonLabelObj.GetComponent<TweenAlpha>().from;
		}
	}
	
	private IEnumerator AddOkButton(float duration)
	{
		yield return new WaitForSeconds(duration);


		_okButtonActiveBg.AddComponent<UIButton>();
	}

    protected override void OnClose()
    {
        // With a selection, the base close is passed to AwardCar as its completion, so the popup
        // stays open until the save succeeds.
        if (_selectedCarItem != null)
        {
            DoAwardCar();
        }
        else
        {
            base.OnClose();
        }
    }

    private void DoAwardCar()
    {
        MyCarsCarItem.MyCarInfo carInfo = new MyCarsCarItem.MyCarInfo();
        carInfo.carMetaData = _selectedCarItem.CarMetaData;
        // A new record holds the recipe for the chosen car. Its car id is read from this record
        // after the save.
        carInfo.record = new CarManager.CarRecord();
        carInfo.record.recipe = CarDB.GetRecipe(carInfo.carMetaData);
        AwardCar(carInfo, new Callback(base.OnClose));
        
    }
    private void AwardCar(MyCarsCarItem.MyCarInfo carInfo, Callback onComplete )
    {

		// set quartermile record
        carInfo.record.recipe.quartermile = EngineUpgradeDB.GetEngineUpgradeMetaData(carInfo.record.recipe.Name, CarEngineUpgrade.StockEngineUpgradeIndexString).quarterMile;
        carInfo.record.quartermile = carInfo.record.recipe.quartermile;

        ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        // The save runs asynchronously. Everything in this callback happens after the server
        // answers, and the blocking overlay is hidden on both outcomes.
        CarManager.Instance.SaveCar(carInfo.record, EB.SafeAction.Wrap(this, (bool success) =>
        {
            if (success)
            {
                
                SwapCar(carInfo.record.recipe);

                // Uses carInfo.record.carId, which the success callback reads after the save
                // returns.
                Profile.Instance.SetActiveRecipe(carInfo.carMetaData.hash, carInfo.record.carId);
                
                // close our out of date MapUI!
                if(ScreenManager.Instance.IsScreenOpen("MapUI"))
                {
                    ScreenManager.Instance.CloseScreen("MapUI");
                }

                UICameraController.Instance.SelectionMade("HOME");

                for (int i = 0; i < _carItemInstances.Count; i++)
                    NGUITools.SetActive(_carItemInstances[i], false);

                _carItemInstances.Clear();
                // onComplete is base.OnClose, so the choose popup closes before CarAwardedUI
                // opens.
                onComplete();

				// show the car awarded popup
				GameObject awardedObject = ScreenManager.Instance.OpenPopup("CarAwardedUI", true); // Callback already provided.
				if (awardedObject != null)
				{
					CarAwardedUI awardedPopup = awardedObject.GetComponent<CarAwardedUI>();
					if(awardedPopup != null)
					{
						awardedPopup.SetParams(carInfo.carMetaData);
					}
				}


                EB.Sequence.Component.Activate(gameObject, "OnCarRewardConfirmed", typeof(SequenceEvent_GameEvent));

                // CarAwarded telemetry
                Hashtable data = new Hashtable();
                // Telemetry reports the recipe name without its "car_attribute_" prefix.
                data["car"] = carInfo.record.recipe.Name.Replace("car_attribute_",string.Empty);
                Telemetry.Event("custom/car_awarded", 1, data);
            }
            else
            {
                // Failure leaves the popup open and accepts OK again, so the player can retry.
                _allowInput = true;
            }

            ScreenManager.Instance.HideBlockingOperationUI();
        }));

        // unlock class next
        for (int i = 0; i <= (int)_mapClass; i++ )
        {
            string unlockClass = "class_" + (i + 1);
            EB.Debug.Log("unlocking " + unlockClass);
            UnlocksManager.Instance.Unlock(unlockClass);
        }
    }

    private void SwapCar(CarDB.Recipe recipe)
    {
        GameObject player = GameObject.Find("LOCATOR_PLAYER");
        // The current car is found as the CarEngine child of the player locator. It is destroyed
        // before the new prefab is created at the locator's position and rotation.
        GameObject car = player.GetComponentInChildren<CarEngine>().gameObject;
        CarCreator carC = car.GetComponent<CarCreator>();
        UnityEngine.Object carAsset = EB.Assets.Load(recipe.PrefabPath);
        GameObject.Destroy(car);

        // create new car
        car = (GameObject)Instantiate(carAsset, player.transform.position, player.transform.rotation);
        car.transform.parent = player.transform;
        EB.Debug.LogWarning("Instantiating new car " + car.name);

        // Every MonoBehaviour on the new car and its children is disabled. The car only needs to
        // be displayed, and its methods can still be called below.
        foreach (MonoBehaviour m in car.GetComponents<MonoBehaviour>())
        {
            m.enabled = false;
        }
        
        foreach (MonoBehaviour m in car.GetComponentsInChildren<MonoBehaviour>())
        {
            m.enabled = false;
        }
        
        foreach (Renderer r in car.GetComponentsInChildren<Renderer>())
        {
            // Renderers with "blur" in their name are hidden in the garage view.
            if (r.name.Contains("blur"))
            {
                r.enabled = false;
            }
        }

        carC = car.GetComponent<CarCreator>();
        // Builds the visual upgrades for the garage environment.
        carC.BuildVisualUpgrade(recipe,
            car,
            CarDB.ENVIRONMENT_TYPE.GARAGE, false, false);

        
        CarEngine caren = car.GetComponent<CarEngine>();
        caren.TurnFrontWheels(Tuning.Instance.GarageFrontWheelAngle);

        // A prestige car loads its prestige upgrade. Otherwise, objects tagged Prestige left from
        // an earlier car are destroyed and regular engine upgrades are set up.
        if (!string.IsNullOrEmpty(recipe.PrestigeCar))
        {
            car.GetComponent<CarEngineUpgrade>().LoadPrestigeUpgrade(recipe);
        }
        else
        {
            GameObject[] prestigeUpgrades = GameObject.FindGameObjectsWithTag("Prestige");
            foreach (GameObject pu in prestigeUpgrades)
            {
                Destroy(pu);
            }
            car.GetComponent<CarEngine>().SetupEngineUpgrades(recipe, true);
        }

        LightProbeAnchor.Instance.UpdateLightProbes(car);

        // Removes the object named "Headlight" after the swap.
        Destroy(GameObject.Find("Headlight"));
        
    }
}
