/*
 * Builds the daily login reward popup from DailyRewardManager data. Awake caches child widgets,
 * fills the title and description labels, and shows the chase prize either as a car with a
 * tier-coloured PI, or as the last reward in the list. Start builds a strip of reward tiles around
 * the current login position and scrolls it into place; a coroutine then shifts tiles to fit the
 * wider car tiles. OnContinue either claims the prizes and plays the collect animation, or fires
 * the close callback and closes the popup. _isCollectable and _showingCollect are shared between
 * SetupItemList, OnContinue, ShowInfo and the collect animation, and they decide which path runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;

/// <summary>
/// DailyRewardUI.
/// </summary>
public class DailyRewardUI : PopupScript 
{	
	/// <summary>
	/// The code shown only ever passes NEXT to the close callback.
	/// </summary>
	public enum REWARDS_CLOSE_ACTION
	{
		NEXT,
		COLLECT
	}
	
	//----------------
	// Serialize Members
	//----------------
	public AudioEvent RewardAudioEvent;
	public GameObject RewardItemPrefab;
	/// <summary>
	/// Awake overwrites this with DailyRewardManager's OnCloseUI, so any value assigned in the
	/// inspector is replaced.
	/// </summary>
	public EB.Action<REWARDS_CLOSE_ACTION> OnCloseCallback;
		
	//----------------
	// Members
	//----------------	
	private GameObject _rewardGameObjectList;
	private GameObject _infoPanel;
	private GameObject _collectPanel;
	private GameObject _collectItem;
	
	/// <summary>
	/// Holds the tiles created by SetupItemList in list order; RepositionAroundChasePrize walks
	/// them in that order.
	/// </summary>
	private List<GameObject> _gridObjects = new List<GameObject>();
	private List<DailyRewardManager.LoginReward> _rewardDataList;
	/// <summary>
	/// Non-null only when the chase prize name resolves to car metadata, which selects the car
	/// display over the non-car one.
	/// </summary>
	private CarDB.CarMetaData _rewardedCar;
		
	private UITexture _carTexture;
	
	private UILabel _titleLabel;
	private UILabel _topDescLabel;
	private UILabel _bottomDescLabel;
	private UILabel _carPrizeLabel;
	private UILabel _btnLabel;
	
	/// <summary>
	/// Alpha indexed by distance from the current tile: 255 for the current tile, fading to 5 at
	/// distance 4. The shown window reaches at most four tiles from the current one, so every shown
	/// tile gets an entry here.
	/// </summary>
	private int[] AlphasForNonSelectedItems = {255, 80, 40, 10, 5};
	/// <summary>
	/// X position of the list container when the first shown tile is leftmost; SetupListPosition
	/// subtracts whole cell widths from it.
	/// </summary>
	private float _listTransformXLimit = -306f;
	
	/// <summary>
	/// Border widths of the last non-car and car tiles built; their difference drives the shifts in
	/// RepositionAroundChasePrize.
	/// </summary>
	private float _normalPrizeWidth;
	private float _carPrizeWidth;
	private int _totalShowingTiles;
	/// <summary>
	/// Index of the collectable or next tile within the shown window. If no shown tile matches, it
	/// keeps the last index of the full reward list.
	/// </summary>
	private int _currentPositionInList;
	private bool _repositioned;
	/// <summary>
	/// Set when a shown tile is collectable and cleared at the end of the collect animation;
	/// OnContinue uses it to choose between claiming and closing.
	/// </summary>
	private bool _isCollectable;
	/// <summary>
	/// True from the start of ShowCollectAnimation until OnHideCollect; while true, ShowInfo does
	/// nothing and OnContinue returns early.
	/// </summary>
	private bool _showingCollect;
	
	private string _chasePrizeTextureName;
	
	/// <summary>
	/// Scale of a non-car chase prize texture; the border adds _chasePrizeBorderWidth on each axis,
	/// giving 138 by 138.
	/// </summary>
	private Vector3 _nonCarChasePrizeSize = new Vector3(112, 112, 1);
	private float _chasePrizeBorderWidth = 26;	
	
	AudioEmitter audioEmitter;
	
	private UISprite _piIcon;
	private UILabel _piLabel;
		
	/// <summary>
	/// DailyRewardUI Init.
	/// </summary>
	void Awake()
	{
		// Widgets are found by exact child name, so the prefab hierarchy must contain each of
		// these names.
		_rewardGameObjectList = Util.GetObjectExactMatch(gameObject, "RewardItemList");
		_infoPanel = Util.GetObjectExactMatch(gameObject, "InfoPopup");
		_collectPanel = Util.GetObjectExactMatch(gameObject, "CollectPopup");
		
		_rewardDataList = DailyRewardManager.Instance.GetRewards();		
		
		OnCloseCallback = DailyRewardManager.Instance.OnCloseUI;
		
		// The car lookup key is the chase prize name with a prefix. A null result switches to the
		// non-car display below.
		_rewardedCar = CarDB.GetCarMetaData("car_attribute_"+DailyRewardManager.Instance.ChasePrizeName);
		
		_carTexture = Util.GetObjectExactMatch(gameObject, "PrizeTexture").GetComponent<UITexture>();
		_titleLabel = Util.GetObjectExactMatch(gameObject, "LabelPopupTitle").GetComponent<UILabel>();
		_topDescLabel = Util.GetObjectExactMatch(gameObject, "desc").GetComponent<UILabel>();
		_bottomDescLabel = Util.GetObjectExactMatch(gameObject, "bottom_desc").GetComponent<UILabel>();	
		_carPrizeLabel = Util.GetObjectExactMatch(gameObject, "Title").GetComponent<UILabel>();
		_btnLabel = Util.GetObjectExactMatch(gameObject, "LabelBtnOk").GetComponent<UILabel>();
		
		audioEmitter = Util.FindComponent<AudioEmitter>(gameObject);
		
		// Both panels stay hidden until ShowInfo or ShowCollectAnimation activates them.
		NGUITools.SetActive(_infoPanel, false);
		NGUITools.SetActive(_collectPanel, false);
        
       	_piIcon = Util.GetObjectExactMatch(gameObject, "PI_Icon").GetComponent<UISprite>();
        _piLabel = Util.GetObjectExactMatch(gameObject, "PI_Label").GetComponent<UILabel>();
		
		_titleLabel.text = Localizer.Format("ID_UI_DAILY_REWARD_TITLE", DailyRewardManager.Instance.LoginCount);
		int nextRewardDay = DailyRewardManager.Instance.GetNextRewardDay();
		// A next reward day of zero or less leaves the bottom label blank.
		if ( nextRewardDay > 0 )
		{
			_bottomDescLabel.text = Localizer.Format("ID_UI_DAILY_REWARD_BOTTOM_DESCRIPTION", nextRewardDay);
		}
		else
		{
			_bottomDescLabel.text = string.Empty;
		}

		// Days left until the chase prize. For example, position 6 plus offset 1 gives day 7; with
		// login count 4 the label shows 3.
		int chasePrizeDay = DailyRewardManager.Instance.ChasePrizePosition + DailyRewardManager.Instance.LoginOffset;
		_topDescLabel.text = Localizer.Format("ID_UI_DAILY_REWARD_TOP_DESCRIPTION", chasePrizeDay - DailyRewardManager.Instance.LoginCount);

		if(_rewardedCar != null)
		{
			ShowCarChasePrize();
		}
		else
		{
			ShowNonCarChasePrize();
		}
	}
	
	void Start()
	{
		// Tiles must exist first, because SetupListPosition reads _currentPositionInList and
		// _totalShowingTiles, which SetupItemList sets.
		SetupItemList();
		SetupListPosition();

		// When the car prize label measures wider than 16 units, its scale is set to a fixed 28 by
		// 28.
		if( NGUIMath.CalculateRelativeWidgetBounds(_carPrizeLabel.gameObject.transform).size.x > 16f)
			_carPrizeLabel.gameObject.transform.localScale = new Vector3(28f, 28f, 1f);

		// Runs as a coroutine because it must wait for the grid's pending reposition before it
		// moves tiles by hand.
		StartCoroutine("RepositionAroundChasePrize");
		
	}
	
	/// <summary>
	/// Sets up the item list.
	/// Sets which items to show in the list.
	/// </summary>
	void SetupItemList()
	{
		// The window holds up to eight tiles: three before the current position, the current one,
		// and four after, clipped to the list. For example, with CurrentPosition 1 and 10 rewards,
		// start is 0, end is 6, and six tiles are shown.
		int startShowingIndex = Mathf.Max(0, DailyRewardManager.Instance.CurrentPosition - 3);
		int endShowingIndex = Mathf.Min(_rewardDataList.Count, DailyRewardManager.Instance.CurrentPosition + 5);
		
		_totalShowingTiles = endShowingIndex - startShowingIndex;
		
		_currentPositionInList = _rewardDataList.Count - 1;
	
		int itemPositionFromCurrentItem = 0;
		int alpha = 0xFF;
		
		for(int i = startShowingIndex; i < endShowingIndex; i++)
		{
			itemPositionFromCurrentItem = Mathf.Abs(i - DailyRewardManager.Instance.CurrentPosition);

			// The fallback of 0 applies only to distances beyond the alpha table.
			alpha = itemPositionFromCurrentItem < AlphasForNonSelectedItems.Length ? AlphasForNonSelectedItems[itemPositionFromCurrentItem] : 0;
			
			DailyRewardManager.LoginReward rewardItem = _rewardDataList[i];
			
			if(rewardItem.State == DailyRewardManager.RewardState.COLLECTABLE)
			{
				_btnLabel.text = "ID_UI_ONLINE_COLLECT";
				_isCollectable = true;
			}
			
			
			// Converts the index to a window-relative one; if several shown tiles match, the last
			// one wins.
			if(rewardItem.State == DailyRewardManager.RewardState.COLLECTABLE 
					|| rewardItem.State == DailyRewardManager.RewardState.NEXT)
			{
				_currentPositionInList = i - startShowingIndex;
			}
			
			GameObject gridObject = NGUITools.AddChild(_rewardGameObjectList, RewardItemPrefab);
			_gridObjects.Add(gridObject);
			
			DailyRewardItem dailyReward = gridObject.GetComponent<DailyRewardItem>();
			dailyReward.SetupItem(rewardItem, alpha);
			// Clicking a tile for info routes it to ShowInfo.
			dailyReward.OnClickForInfo = ShowInfo;

			if(rewardItem.State == DailyRewardManager.RewardState.COLLECTABLE)
			{
				// This tile is the one ShowCollectAnimation moves and OnHideCollect restores; the
				// last collectable tile wins.
				_collectItem = gridObject;
			}

			GameObject borderObject = Util.GetObjectExactMatch(gridObject, "Border");
			// Each kind of tile records its border width, and the last tile of each kind
			// determines the stored value.
			if (rewardItem.RewardItem.Type != "car")
			{
				_normalPrizeWidth = borderObject.transform.localScale.x;
			}
			else
			{
				_carPrizeWidth = borderObject.transform.localScale.x;
			}
		}

		// Lays the tiles out by cellWidth before SetupListPosition offsets the container.
		_rewardGameObjectList.GetComponent<UIGrid>().Reposition();
	}
	
	/// <summary>
	/// Sets up the list position.
	/// Makes the current item in the center of the list.[5 items shown]
	/// or the 3rd item in the list. [6, 7, 8 items shown]
	/// </summary>
	void SetupListPosition()
	{
		// Clamps the scroll index between 0 and total tiles minus 2. For example, position 5 with
		// 8 tiles gives index 3, so x is -306 minus 3 cell widths; position 0 gives index 0 and x
		// -306.
		int itemIndex = Mathf.Max(0, _currentPositionInList - 2);
		itemIndex = Mathf.Min(itemIndex, _totalShowingTiles - 2);
		
		float itemWidth = _rewardGameObjectList.GetComponent<UIGrid>().cellWidth;
		
		_rewardGameObjectList.transform.localPosition = new Vector3(_listTransformXLimit - itemWidth * itemIndex, 
			_rewardGameObjectList.transform.localPosition.y, 
			_rewardGameObjectList.transform.localPosition.z);
	}
	
	IEnumerator RepositionAroundChasePrize()
	{
		UIGrid grid = _rewardGameObjectList.GetComponent<UIGrid>();

		// Reposition again and wait while repositionNow is set, so the grid does not overwrite the
		// manual shifts below.
		grid.Reposition();
		
        while(grid.repositionNow)
        {
            yield return null;
        }
		
		bool previousItemWasCar = false;
		for(int i = 0; i < _gridObjects.Count; i++)
		{
			DailyRewardItem dailyReward = _gridObjects[i].GetComponent<DailyRewardItem>();
			if(dailyReward.RewardData != null && dailyReward.RewardData.RewardItem.Type == "car")
			{				
				// A car tile moves right by half the width difference so it sits centred in its
				// wider slot. With a normal width of 100 and a car width of 140, it moves by 20.
				float xPos = _gridObjects[i].transform.localPosition.x + (_carPrizeWidth - _normalPrizeWidth) / 2;
				_gridObjects[i].transform.localPosition = new Vector3(xPos, 0, 0);
				
				previousItemWasCar = true;
			}
			else if(previousItemWasCar)
			{
				// Every tile after a car moves by the full difference, 40 in that example. The y
				// and z positions are reset to 0.
				float xPos = _gridObjects[i].transform.localPosition.x + (_carPrizeWidth - _normalPrizeWidth);				
				_gridObjects[i].transform.localPosition = new Vector3(xPos, 0, 0);
			}
		}
	}
	
	/// <summary>
	/// Shows the info slideout.
	/// </summary>
	/// <param name='rewardItem'>
	/// The Clicked item.
	/// </param>
	void ShowInfo(DailyRewardManager.LoginReward rewardItem)
	{
		// Ignored while the collect animation is running.
		if(!_showingCollect)
		{
			UILabel _infoDescriptionLabel = Util.GetObjectExactMatch(_infoPanel, "InfoDescription").GetComponent<UILabel>();
			UILabel _infoTitleLabel = Util.GetObjectExactMatch(_infoPanel, "InfoTitle").GetComponent<UILabel>();
			GameObject _infoItemHolder = Util.GetObjectExactMatch(_infoPanel, "InfoRewardContainer");
							
			NGUITools.SetActive(_infoPanel, true);

			// Each call adds a new tile to the info container; OnHidePopup destroys these tiles.
			GameObject infoGridObject = NGUITools.AddChild(_infoItemHolder, RewardItemPrefab);	
			DailyRewardItem infoItem = infoGridObject.GetComponent<DailyRewardItem>();
			infoItem.SetupItem(rewardItem, 255);
			
			GameObject daysLabel = Util.GetObjectExactMatch(infoGridObject, "DaysLabel");
			GameObject collectedLabel = Util.GetObjectExactMatch(infoGridObject, "CollectedLabel");
			GameObject completeFlag = Util.GetObjectExactMatch(infoGridObject, "CompleteFlag");
			
			// Hides the days, collected and complete markers, so the info tile shows only the
			// reward.
			NGUITools.SetActive(daysLabel, false);
			NGUITools.SetActive(collectedLabel, false);
			NGUITools.SetActive(completeFlag, false);
							
			_infoTitleLabel.text = rewardItem.RewardName;
			
			_infoDescriptionLabel.text = rewardItem.RewardDescription;
		}
	}
	
	/// <summary>
	/// Shows the car chase prize.
	/// </summary>
	void ShowCarChasePrize()
	{
		//----------------
		// Car
		//----------------
		if(_rewardedCar != null)
		{
			_carPrizeLabel.text = Localizer.Format("ID_UI_DAILY_REWARD_CAR_PRIZE", _rewardedCar.friendlyName);
		}
		else
		{
			_carPrizeLabel.text = string.Empty;
		}
		
		if (_rewardedCar != null) 
		{
	    	// The tier colour is indexed by the car's class.
	    	_piIcon.color = Tuning.Instance.TierColors[(int)_rewardedCar.carClass];
    	    _piLabel.color = Tuning.Instance.TierColors[(int)_rewardedCar.carClass];
	
    	    CarDB.Recipe recipe = CarDB.GetRecipe(_rewardedCar);
    	    int pi = CarStatsDisplayHelper.Instance.GetPIFromRecipe(recipe);
    	    _piLabel.text = pi.ToString();
		}
		// The texture name is stored so that OnDestroy can release it.
		_chasePrizeTextureName = GetCarThumbnail();
		TexturePoolManager.Instance.LoadTexture(_chasePrizeTextureName, this, SafeAction.Wrap(this, (Texture2D t) => 
		{
			// Only a non-null loaded texture replaces the current one.
			if(t != null)
			{
		   		_carTexture.mainTexture = t;
			}
		}));
	}
	
	void ShowNonCarChasePrize()
	{
		GameObject prizeBox = Util.GetObjectExactMatch(gameObject, "PrizeBox");
		GameObject prizeBorder = Util.GetObjectExactMatch(prizeBox, "Border");
		
		GameObject prizeTextureObj = Util.GetObjectExactMatch(gameObject, "PrizeTexture");
		
		// Treats the last reward in the list as the chase prize. With an empty list, the prize
		// widgets are left as they are.
		if(_rewardDataList.Count > 0)
		{
			DailyRewardManager.LoginReward rewardItem = _rewardDataList[_rewardDataList.Count - 1];
			
			
			// A non-car prize has no PI, so the PI widgets are hidden.
			NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "PI_BG"), false);
			NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "PI_Icon"), false);
			NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "PI_Label"), false);
			NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "PrizeBG"), true);
			
			
			prizeBox.transform.localPosition = new Vector3(-190, prizeBox.transform.localPosition.y, transform.localPosition.z); 
			
			string chasePrizeDescription = Localizer.Format( "ID_UI_DAILY_REWARD_CAR_PRIZE",rewardItem.RewardName);
			_carPrizeLabel.text = chasePrizeDescription.ToUpper();
			
			prizeTextureObj.transform.localScale = _nonCarChasePrizeSize;
			// The border is the texture size plus 26 on each axis.
			prizeBorder.transform.localScale = new Vector3(_nonCarChasePrizeSize.x + _chasePrizeBorderWidth, _nonCarChasePrizeSize.y + _chasePrizeBorderWidth, 1);
			
			_chasePrizeTextureName = rewardItem.RewardTextureName;
			
			TexturePoolManager.Instance.LoadTexture(_chasePrizeTextureName, this, SafeAction.Wrap(this, (Texture2D t) => 
			{
				if(t != null)
				{
			   		_carTexture.mainTexture = t;
				}
			}));
		}
	}
	
	/// <summary>
	/// Hides the info popup.
	/// </summary>
	void OnHidePopup()
	{
		GameObject _infoItemHolder = Util.GetObjectExactMatch(_infoPanel, "InfoRewardContainer");
		
		// Removes the info tiles that ShowInfo added before hiding the panel.
		foreach(Transform child in _infoItemHolder.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
		
		NGUITools.SetActive(_infoPanel, false);
	}
	
	void OnHideCollect()
	{
		_showingCollect = false;
		// Marks the tile as collected, moves it back to its TweenPosition start with z 0, and
		// recentres its inner container.
		_collectItem.GetComponent<DailyRewardItem>().SetAsCollected();
		
		Vector3 pos = _collectItem.GetComponent<TweenPosition>().from;
		_collectItem.transform.localPosition = new Vector3(pos.x, pos.y, 0);
		
		GameObject container = Util.GetObjectExactMatch(_collectItem, "Container");
		container.transform.localPosition = Vector3.zero;
		
		GameObject daysLabel = Util.GetObjectExactMatch(_collectItem, "DaysLabel");
		NGUITools.SetActive(daysLabel, true);
		
		NGUITools.SetActive(_collectPanel, false);
	}
	
	IEnumerator ShowCollectAnimation()
	{
		// Set first, so presses on OnContinue and tile clicks are ignored while the animation
		// plays.
		_showingCollect = true;
		DailyRewardManager.LoginReward reward = _collectItem.GetComponent<DailyRewardItem>().RewardData;
		
		NGUITools.SetActive(_collectPanel, true);
		
		ParticleSystem particles = Util.GetObjectExactMatch(_collectPanel, "fx_p_reward").GetComponent<ParticleSystem>();
		
		GameObject blocker = Util.GetObjectExactMatch(_collectPanel, "Blocker");
		GameObject header = Util.GetObjectExactMatch(_collectPanel, "CollectHeader");
		GameObject flare = Util.GetObjectExactMatch(_collectPanel, "Flare");
		GameObject continueButton = Util.GetObjectExactMatch(_collectPanel, "Continue_btn");
		GameObject collectDesc = Util.GetObjectExactMatch(_collectPanel, "CollectDescription");
		
		TweenAlpha blockerTA = blocker.GetComponent<TweenAlpha>();
		TweenAlpha headerTA = header.GetComponent<TweenAlpha>();
		TweenAlpha descTA = collectDesc.GetComponent<TweenAlpha>();
		
		blockerTA.enabled = true;
		// Names containing "ID_" are treated as localisation keys; other names are shown as they
		// are.
		string rewardName = reward.RewardName.Contains("ID_") ? Localizer.GetString(reward.RewardName) : reward.RewardName;
		collectDesc.GetComponent<UILabel>().text = rewardName.ToUpper();
		
		_collectItem.GetComponent<DailyRewardItem>().AnimateToCenter();
		
		// Gives AnimateToCenter 1.3 seconds, then starts the particles and audio; 0.75 seconds
		// later, the header and description fade in and the continue button appears.
		yield return new WaitForSeconds(1.3f);
		
		NGUITools.SetActive(particles.gameObject, true);
		particles.Play();
		
		PlayRewardAudio();

		yield return new WaitForSeconds(0.75f);

		descTA.enabled = true;
		headerTA.enabled = true;
		
		NGUITools.SetActive(continueButton, true);
		_btnLabel.text = "ID_UI_CONTINUE";
		
		// Refreshes the inventory and cars after the prizes have been claimed.
		SyncInventory();
		
		
		// Cleared here, so the next OnContinue takes the close path.
		_isCollectable = false;
	}

	private void PlayRewardAudio()
	{
		if(audioEmitter != null && RewardAudioEvent != null)
		{
			audioEmitter.Play(RewardAudioEvent);
		}
	}

	/// <summary>
	/// Gets the car thumbnail.
	/// </summary>
	/// <returns>
	/// The car thumbnail.
	/// </returns>
	private string GetCarThumbnail()
	{
		if(_rewardedCar == null)
		{
			// With no car, the name is empty.
			return string.Empty;
		}

		return "ui_thumbnails/" + _rewardedCar.name;
	}
	
	private void SyncInventory()
	{
		EB.Sparx.Hub.Instance.InventoryManager.Sync();
		CarManager.Instance.RefreshCars();
	}
	
	void OnBackClicked()
	{
		OnContinue();
	}
	
	public void OnContinue()
	{
		// Marked as seen on every press, on either path.
		DailyRewardManager.Instance.UserHasSeenRewards = true;
		if(_isCollectable)
		{
			// Pressing during the collect animation does nothing.
			if(_showingCollect)
			{
				return;
			}
			// Claims the prizes before the animation starts; SyncInventory runs near the end of
			// the animation.
			EB.Sparx.Hub.Instance.LoginRewardsManager.ClaimPrizes();
			
			StartCoroutine("ShowCollectAnimation");
		}
		else
		{
			if(OnCloseCallback != null)
			{
				OnCloseCallback(REWARDS_CLOSE_ACTION.NEXT);
			}
			
			ScreenManager.Instance.ClosePopup("DailyRewardUI");
		}
	}
	
	void OnDestroy()
	{
		// Releases whichever texture name either chase prize display stored.
		TexturePoolManager.Instance.ReleaseTexture(_chasePrizeTextureName);
	}
}
