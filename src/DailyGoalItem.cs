/*
 * Renders one daily goal card and animates its progress and completion. Awake caches child objects
 * by exact name and sets default visibility. Setup then fills labels, reward, manufacturer banner
 * and a static progress bar from one ObjectiveData, drawing progress from LastProgressShown. The
 * owning screen later calls RunProgressBarAnimations, which tweens the bar to Objective.Current
 * and records it as shown, and RunCompleteAnimations, which plays the completion effects once and
 * marks the goal Rewarded. Both read state that Setup stores, so Setup must run first; reward
 * textures requested along the way are released in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Time = UnityEngine.Time;

using EB;
using Sparx = EB.Sparx;
using EB.Sparx;

public class DailyGoalItem : MonoBehaviour
{
	public Color RewardTokensColor;
	public Color RewardHardCurrencyColor;
	public Color RewardSoftCurrencyColor = Color.white;
	public Color RewardGachaColor;

	public GameObject CarListItemPrefab;

	private GameObject _goalView;
	private GameObject _carListView;
	private GameObject _carList;
	private GameObject _newGoalBaner;
	private GameObject _description;
	private GameObject _goalName;
	private GameObject _manufacturerBaner;
	private GameObject _manufacturerLogo;
	private GameObject _progressLabel;
	private GameObject _progressBarFG;
	private GameObject _progressBarGreen;
	private GameObject _progressBarBG;
	private GameObject _rewardLabel;
	private GameObject _rewardSprite;
	private GameObject _rewardTexture;
	private GameObject _goalCompleteText;
	private GameObject _goalCompleteLabelGlow;
	private GameObject _completeFlag;
	private GameObject _topGlow;
	private GameObject _bottomGlow;
	private GameObject _completeBlocker;
	private GameObject _infoButton;

	private List<CarListItem.CarListItemData> _usableCars;

	/// <summary>
	/// NGUI colour tags that prefix the progress number; the "[-]" after the number closes them,
	/// and AnimateComplete looks for the incomplete tag to tell whether the label still shows old
	/// progress.
	/// </summary>
	private string _progressLabelIncompleteColor = "[3AB1EA]";
	private string _progressLabelCompleteColor = "[80BD00]";
	/// <summary>
	/// Local y positions for the manufacturer banner; ToggleInfoView switches between them when the
	/// car list opens or closes.
	/// </summary>
	private float _manufacturerBannerListPosition = 124f;
	private float _manufacturerBannerGoalPosition = 34f;
	
	/// <summary>
	/// Seconds a tween filling the whole bar width takes; shorter fills get a proportional share,
	/// and AnimateComplete waits this long before starting.
	/// </summary>
	public static float TotalTimeFullBar = 1f;

	private ObjectivesManager.ObjectiveData _goalData;
	/// <summary>
	/// Taken from the background bar's x scale in Setup; AnimateProgressBar divides by it, so it is
	/// only meaningful after Setup.
	/// </summary>
	private float _progressBarTotalWidth;
	/// <summary>
	/// Every texture name passed to LoadTexture is kept so OnDestroy can release each one, whether
	/// or not the load succeeded.
	/// </summary>
	private List<string> _textureNames = new List<string>();
	private bool _inventorySynced = false;
	
	public void Awake()
	{
		_goalView = Util.GetObjectExactMatch( gameObject, "GoalView" );
		_carListView = Util.GetObjectExactMatch( gameObject, "CarListView" );
		_carList = Util.GetObjectExactMatch( _carListView, "CarList" );
		_newGoalBaner =Util.GetObjectExactMatch( gameObject, "NewGoal" );
		_description = Util.GetObjectExactMatch( gameObject, "Description" );
		_goalName = Util.GetObjectExactMatch( Util.GetObjectExactMatch( gameObject, "GoalTitle" ), "Name" );
		_manufacturerBaner = Util.GetObjectExactMatch( gameObject, "ManufacturerBaner" );
		_manufacturerLogo = Util.GetObjectExactMatch( _manufacturerBaner, "iconLogo" );
		_progressLabel = Util.GetObjectExactMatch( gameObject, "ProgressLabel" );
		_rewardLabel = Util.GetObjectExactMatch( gameObject, "qtyLabel" );
		_rewardSprite = Util.GetObjectExactMatch( gameObject, "sprite" );
		_rewardTexture = Util.GetObjectExactMatch( gameObject, "texture" );
		_progressBarFG = Util.GetObjectExactMatch( Util.GetObjectExactMatch( gameObject, "ProgressBar" ), "BlueBar" );
		_progressBarGreen = Util.GetObjectExactMatch( Util.GetObjectExactMatch( gameObject, "ProgressBar" ), "GreenBar" );
		_progressBarBG = Util.GetObjectExactMatch( Util.GetObjectExactMatch( gameObject, "ProgressBar" ), "BG" );
		_goalCompleteText = Util.GetObjectExactMatch( gameObject, "GoalCompleteText" );
		_goalCompleteLabelGlow = Util.GetObjectExactMatch( gameObject, "GoalCompleteLabelGlow" );
		_completeFlag = Util.GetObjectExactMatch( gameObject, "CompleteFlag" );
		_topGlow = Util.GetObjectExactMatch( gameObject, "TopGlow" );
		_bottomGlow = Util.GetObjectExactMatch( gameObject, "BottomGlow" );
		_completeBlocker = Util.GetObjectExactMatch( gameObject, "CompleteBlocker" );
		_infoButton = Util.GetObjectExactMatch( gameObject, "Info_btn" );
		
		NGUITools.SetActive( _completeBlocker, false );
		NGUITools.SetActive( _newGoalBaner, false );
		NGUITools.SetActive( _manufacturerBaner, false );
		NGUITools.SetActive( _carListView, false );
		NGUITools.SetActive( _infoButton, false );
		NGUITools.SetActive( _goalView, true );
	}
	
	private void Start()
	{
		// If the goal name's measured height is over 2 units, the label is shrunk to a 28 scale
		// and its line width capped at 195 so a long name fits.
		if( NGUIMath.CalculateRelativeWidgetBounds( _goalName.transform ).size.y > 2 )
		{
			_goalName.transform.localScale = new Vector3( 28f, 28f, 1 );
			_goalName.GetComponent<UILabel>().lineWidth = 195;
		}
	}
	
	private void OnDestroy()
	{
		foreach( string textureName in _textureNames )
			TexturePoolManager.Instance.ReleaseTexture( textureName );
	}
	
	public void Setup( ObjectivesManager.ObjectiveData goalData )
	{
		_goalData = goalData;
		// A goal that is complete but not yet Rewarded is drawn as incomplete here, so the
		// completion animation can play later from RunCompleteAnimations.
		bool isComplete = goalData.Objective.IsComplete && goalData.Rewarded;

		_goalName.GetComponent<UILabel>().text = _goalData.Name;
		_description.GetComponent<UILabel>().text = _goalData.Description;	
		_goalCompleteText.GetComponent<UILabel>().text = "ID_UI_DAILY_GOALS_GOAL_COMPLETE";

		int currentProgress = 0;
		
		if( !isComplete )
		{
			// The shown number is clamped to the target, e.g. LastProgressShown 7 with Target 5
			// gives "5 /5" in the incomplete colour.
			currentProgress = ( _goalData.LastProgressShown > _goalData.Objective.Target ? _goalData.Objective.Target : _goalData.LastProgressShown );
			_progressLabel.GetComponent<UILabel>().text = _progressLabelIncompleteColor + currentProgress + "[-] /" + _goalData.Objective.Target;
		}
		else 
		{
			currentProgress = ( _goalData.Objective.Current > _goalData.Objective.Target ? _goalData.Objective.Target : _goalData.Objective.Current );
			_progressLabel.GetComponent<UILabel>().text = _progressLabelCompleteColor + currentProgress + "[-] /" + _goalData.Objective.Target;
		}	
		
		ShowReward();
		
		if( _goalData.Objective.IsNew )
		{
			NGUITools.SetActive( _newGoalBaner, true );
			// Clearing IsNew on the shared objective data means the NEW banner appears only the
			// first time the goal is set up.
			_goalData.Objective.IsNew = false;
		}
		else
		{
			NGUITools.SetActive( _newGoalBaner, false );
		}
		
		// Only goals tied to a manufacturer get the logo banner and the info button that opens the
		// car list; the logo is made pixel perfect and then scaled to 63%.
		if( _goalData.Manufacturer != string.Empty )
		{
			NGUITools.SetActive( _manufacturerBaner, true );
			_manufacturerLogo.GetComponent<UISprite>().spriteName = _goalData.GetManufacturerLogoName();
			_manufacturerLogo.GetComponent<UISprite>().MakePixelPerfect();
			_manufacturerLogo.transform.localScale *= 0.63f;
			
			// activate the info button
			NGUITools.SetActive( _infoButton, true );
		}
		
		if( !isComplete )
		{
			_progressBarTotalWidth = _progressBarBG.transform.localScale.x;
			// Bar width is progress fraction times full width, plus 23 when any progress exists,
			// e.g. width 200, LastProgressShown 3, Target 10 gives 0.3 * 200 + 23 = 83; zero
			// progress gives 0.
			float currentProgressXScale = ( (float)_goalData.LastProgressShown / (float)_goalData.Objective.Target ) * _progressBarTotalWidth + ( _goalData.LastProgressShown > 0 ? 23f : 0f );
			_progressBarFG.transform.localScale = new Vector3( currentProgressXScale, _progressBarFG.transform.localScale.y, _progressBarFG.transform.localScale.z );
		}
		else
		{
			NGUITools.SetActive( _progressBarGreen, true );
			NGUITools.SetActive( _progressBarFG, false );
			NGUITools.SetActive( _description, false );
			NGUITools.SetActive( _goalCompleteText, true );
			NGUITools.SetActive( _completeFlag, true );
			NGUITools.SetActive( _completeBlocker, true );
			
			_progressBarTotalWidth = _progressBarBG.transform.localScale.x;
			// Completed goals use the green bar at its final width with no 23 offset; the blue bar
			// is hidden.
			float currentProgressXScale = ( (float)_goalData.Objective.Current / (float)_goalData.Objective.Target ) * _progressBarTotalWidth;
			_progressBarGreen.transform.localScale = new Vector3( currentProgressXScale, _progressBarGreen.transform.localScale.y, _progressBarGreen.transform.localScale.z );
		}
	}
	
	public void RunProgressBarAnimations()
	{
		// The tween only runs when there is new progress, and UpdateLastProgressShown must come
		// after AnimateProgressBar because the tween's start width is computed from the old
		// LastProgressShown.
		if( _goalData.LastProgressShown != _goalData.Objective.Current )
		{
			AnimateProgressBar();
			_goalData.UpdateLastProgressShown();
		}
	}
	
	public void RunCompleteAnimations()
	{
		if( _goalData.Objective.IsComplete )
		{
			// Rewarded is set at once, so a later Setup draws the goal as complete and
			// DailyGoalUI, which checks Rewarded, does not trigger the animation again.
			StartCoroutine( "AnimateComplete" );
			_goalData.Rewarded = true;
		}
	}
	
	// Button presses
	public void ToggleInfoView()
	{
		// infoIcon holds the "CloseSprite" child and closeIcon the "InfoSprite" child, so the
		// close sprite is the one shown while the car list is open.
		GameObject infoIcon		= Util.GetObjectExactMatch( _infoButton, "CloseSprite" );
		GameObject closeIcon	= Util.GetObjectExactMatch( _infoButton, "InfoSprite" 	);
		
		// Awake starts with the goal view on and the car list off, so flipping both keeps exactly
		// one of them visible.
		NGUITools.SetActive( _goalView, 	!_goalView.activeSelf 	);
		NGUITools.SetActive( _carListView, 	!_carListView.activeSelf );
		
		bool showCarList = _carListView.activeSelf;
		
		if( showCarList )
		{
			NGUITools.SetActive( closeIcon, false 	);
			NGUITools.SetActive( infoIcon, 	true 	);
			_manufacturerBaner.transform.localPosition = new Vector3( _manufacturerBaner.transform.localPosition.x, _manufacturerBannerListPosition, _manufacturerBaner.transform.localPosition.z );
			
			// Safe to call on every open, since BuildCarList returns early once the grid already
			// has children.
			BuildCarList();
		}
		else
		{
			NGUITools.SetActive( closeIcon, true 	);
			NGUITools.SetActive( infoIcon, 	false 	);
			_manufacturerBaner.transform.localPosition = new Vector3( _manufacturerBaner.transform.localPosition.x, _manufacturerBannerGoalPosition, _manufacturerBaner.transform.localPosition.z );
		}
	}
	// Button presses /End
	
	private void ShowReward()
	{	
		// A card whose reward is invalid deactivates its whole game object rather than showing an
		// empty reward.
		if( _goalData.Reward.IsValid )
		{
			_rewardLabel.GetComponent<UILabel>().text = _goalData.Reward.Quantity.ToString() + " X";
			string textureName = _goalData.RewardTexture;
			_rewardLabel.GetComponent<UILabel>().color = _goalData.RewardColor;
			// Loading is asynchronous; OnGachaBoxLoadComplete swaps the placeholder sprite for the
			// texture when it arrives.
			TexturePoolManager.Instance.LoadTexture( textureName, this, OnGachaBoxLoadComplete );
			_textureNames.Add( textureName );
		}
		else
		{
			NGUITools.SetActive( gameObject, false );
		}
	}
	
	private void BuildCarList()
	{
		if( CarListItemPrefab == null )
		{
			EB.Debug.LogError( "Car List Item Prefab is null. Cannot build car list." );
			return;
		}
		
		List<CarListItem.CarListItemData> carsToUse = GetManufacturerCarList();
		// Null means the goal has no manufacturer; existing children mean the list was already
		// built on an earlier toggle.
		if( carsToUse == null || _carList.transform.childCount > 0 )
		{
			return;
		}
		
		foreach( CarListItem.CarListItemData car in carsToUse )
		{
			CarListItem carItem = NGUITools.AddChild( _carList, CarListItemPrefab ).GetComponent<CarListItem>();
			UIDragPanelContents itemPanel = carItem.gameObject.GetComponent<UIDragPanelContents>();
			// Each item is pointed at the UIDraggablePanel on the grid's parent so dragging an
			// item scrolls the list.
			itemPanel.draggablePanel = _carList.transform.parent.gameObject.GetComponent<UIDraggablePanel>();
			carItem.SetCar( car );
		}
		
		// Lays out the newly added children in the grid.
		_carList.GetComponent<UIGrid>().Reposition();
	}
	
	private List<CarListItem.CarListItemData> GetManufacturerCarList()
	{
		// The list is built once per card and cached; with no manufacturer and no cached list,
		// null is returned.
		if( _goalData.Manufacturer != string.Empty && _usableCars == null )
		{
			_usableCars = new List<CarListItem.CarListItemData>();
			
			List<CarManager.CarRecord> usersCars = CarManager.Instance.OwnedCars;
			bool isOwned;
			string manufacturerInLowerCase = _goalData.Manufacturer.ToLower();
			
			List<CarDB.CarMetaData> allCarDataFlattened = new List<CarDB.CarMetaData>();
			// Each index from 0 up to the number of CAR_CLASS values is cast to the enum to fetch
			// that class's cars into one flat list.
			for( int i = 0; i < Enum.GetValues( typeof( CarClass.CAR_CLASS ) ).Length; ++i )
			{
				List<CarDB.CarMetaData> carList = CarDB.GetCarDataForClass( (CarClass.CAR_CLASS)i );
				for( int j = 0; j < carList.Count; j++ )
				{
					allCarDataFlattened.Add( carList[ j ] );
				}
			}
				
			foreach( CarDB.CarMetaData car in allCarDataFlattened )
			{
				// Hidden cars are left out unless they are also marked as used.
				if( car.isHidden && !car.isUsed )
				{
					continue;
				}
				
				// Matching is a case-insensitive substring test on the logo sprite name; for
				// "Dodge", logos containing "srt" also match.
				if( car.logoSpriteName.ToLower().Contains( manufacturerInLowerCase ) || ( manufacturerInLowerCase == "dodge" && car.logoSpriteName.ToLower().Contains( "srt" ) ) )
				{
					// A car counts as owned when any owned record's recipe name equals the car's
					// name.
					isOwned = ( usersCars.Find( (x) => x.recipe.Name == car.name ) != null );
					
					CarListItem.CarListItemData carInfo = new CarListItem.CarListItemData( car.name, car.friendlyName, isOwned );
					_usableCars.Add( carInfo );
				}
			}
		}
		
		return _usableCars;
	}
	
	// Loaders
	private void OnGachaBoxLoadComplete( Texture2D t )
	{
		// On a failed load the original reward sprite stays visible.
		if( t != null )
		{
			NGUITools.SetActive( _rewardSprite, false );
			NGUITools.SetActive( _rewardTexture, true );
			
			_rewardTexture.transform.localScale = new Vector3( 100f, 100f, 1f );
			_rewardTexture.transform.localPosition = new Vector3( 24f, -22f, -2f );
			_rewardTexture.GetComponent<UITexture>().mainTexture = t;
		}
	}
	// /Loaders
	
	// Animators
	private void AnimateProgressBar()
	{	
		// Example with width 200, Target 10, LastProgressShown 3, Current 7: end 140 + 23 = 163,
		// start 60 + 23 = 83, duration 1 * (80 / 200) = 0.4 s; unlike Setup, the 23 offset is
		// added even at zero progress.
		float newProgressBarXScale = ( (float)_goalData.Objective.Current / (float)_goalData.Objective.Target ) * _progressBarTotalWidth + 23f;
		float currentProgressBarXScale = ( (float)_goalData.LastProgressShown / (float)_goalData.Objective.Target ) * _progressBarTotalWidth + 23f;
		float tweenDuration = TotalTimeFullBar * ( (newProgressBarXScale - currentProgressBarXScale) / _progressBarTotalWidth );
		
		// A start width at or below zero is replaced by 53; the duration above was computed before
		// this change.
		if( currentProgressBarXScale <= 0 )
		{
			currentProgressBarXScale = 53f;
		}
		
		// A new TweenScale is added on each call; when it finishes, the label is rewritten with
		// the unclamped Current value and the colour for the goal's state.
		TweenScale tween = _progressBarFG.AddComponent<TweenScale>();
		tween.from = new Vector3( currentProgressBarXScale, _progressBarFG.transform.localScale.y, _progressBarFG.transform.localScale.z );
		tween.to = new Vector3( newProgressBarXScale, _progressBarFG.transform.localScale.y, _progressBarFG.transform.localScale.z );
		tween.duration = tweenDuration;
		tween.delay = 0f;
		tween.enabled = true;
		tween.onFinished = SafeAction.Wrap<UITweener>( this, 
			delegate ( UITweener obj )
			{
				if( _goalData.Objective.IsComplete )
					_progressLabel.GetComponent<UILabel>().text = _progressLabelCompleteColor + _goalData.Objective.Current + "[-] /" + _goalData.Objective.Target;
				else 
					_progressLabel.GetComponent<UILabel>().text = _progressLabelIncompleteColor + _goalData.Objective.Current + "[-] /" + _goalData.Objective.Target;
			}
		);
	}
	
	private IEnumerator AnimateComplete()
	{	
		// Waiting one full-bar time covers any progress tween no wider than the bar before the
		// completion effects start.
		yield return new WaitForSeconds( TotalTimeFullBar );
		
		// Update the progress label if it's still showing the old value
		if( _progressLabel.GetComponent<UILabel>().text.Contains( _progressLabelIncompleteColor ) )
			_progressLabel.GetComponent<UILabel>().text = _progressLabelCompleteColor + _goalData.Objective.Target + "[-] /" + _goalData.Objective.Target;
		
		Sparx.Hub.Instance.InventoryManager.Sync();
		_inventorySynced = true;
		
		// scale the progress bar to be sure
		_progressBarTotalWidth = _progressBarBG.transform.localScale.x;
		// The bar is resized and switched to green as Setup does for completed goals, whatever the
		// blue tween reached.
		float currentProgressXScale = ( (float)_goalData.Objective.Current / (float)_goalData.Objective.Target ) * _progressBarTotalWidth;
		_progressBarGreen.transform.localScale = new Vector3( currentProgressXScale, _progressBarGreen.transform.localScale.y, _progressBarGreen.transform.localScale.z );
		NGUITools.SetActive( _progressBarGreen, true );
		NGUITools.SetActive( _progressBarFG, false );
		NGUITools.SetActive( _topGlow, true );
		NGUITools.SetActive( _bottomGlow, true );
		NGUITools.SetActive( _goalCompleteText, true );
		NGUITools.SetActive( _description, false );
		NGUITools.SetActive( _goalCompleteLabelGlow, true );
		NGUITools.SetActive( _completeFlag, true );
		
		// The glow sweep runs as its own coroutine in parallel with the text pulses below.
		StartCoroutine( AnimateGlows() );
		
		yield return new WaitForFixedUpdate();
		
		// Four pulses a quarter second apart; only the first animates the real label, and the rest
		// animate clones that are destroyed when their scale tween ends.
		for( int i = 0; i < 4; i++ )
		{
			GlowText( _goalCompleteText.GetComponent<UILabel>(), (i == 0) );
			yield return new WaitForSeconds( ( 1f / 4f ) );
		}
	}
	
	protected void GlowText( UILabel label, bool useOriginal = false )
	{
		// Each pulse shrinks from 1.7 times to normal size while fading in from alpha 0 to 0.8
		// over 0.3 s.
		float startScale = 1.7f;
		float endScale = 1f;
		float startAlpha = 0f;
		float midAlpha = 0.8f;
		float duration = 0.3f;
		
		GameObject src = label.gameObject;
		GameObject bonusFX = src;
		
		// we don't want to modify the original label
		// instead clone it and work with the clone
		if( !useOriginal )
			bonusFX = UnityEngine.Object.Instantiate( src ) as GameObject;
		
		// With useOriginal these lines act on the label itself, so it is renamed with the suffix
		// too and later clones get a doubled suffix.
		bonusFX.name = src.name + "GlowClone";
		bonusFX.transform.parent = src.transform.parent;
		bonusFX.transform.localPosition = src.transform.localPosition;
		bonusFX.transform.localScale = src.transform.localScale;
		bonusFX.transform.localRotation = src.transform.localRotation;
		
		// Existing tweeners are removed so earlier pulses do not fight the new ones; Unity's
		// Destroy takes effect at the end of the frame.
		UITweener[] tweens = bonusFX.GetComponents<UITweener>();
		foreach ( UITweener tween in tweens )
			Destroy( tween );
		
		TweenScale scale = bonusFX.AddComponent<TweenScale>();
		scale.from = bonusFX.transform.localScale * startScale;
		scale.to = bonusFX.transform.localScale * endScale;
		scale.duration = duration;
		scale.enabled = true;
		scale.onFinished = SafeAction.Wrap<UITweener>( this, 
			delegate ( UITweener obj )
			{
				if( !useOriginal )
					Destroy( bonusFX );
			}
		);
		
		TweenAlpha alpha = bonusFX.AddComponent<TweenAlpha>();
		alpha.from = startAlpha;
		alpha.to = midAlpha;
		alpha.duration = duration;
		alpha.enabled = true;
	}
	
	private IEnumerator AnimateGlows()
	{
		float showRate = 0.1f;
		float hideRate = 0.1f;
		float duration = 0.6f;
		float timer = 0.0f;
		
		GameObject topGlow = Util.GetObjectExactMatch( gameObject, "TopAnimGlow");
		GameObject bottomGlow = Util.GetObjectExactMatch( gameObject, "BottomAnimGlow");
		
		// Both glow sprites reuse the top glow's RGB and start fully transparent, so activating
		// their container below shows no flash.
		Color finalColor = topGlow.GetComponent<UISprite>().color;
		topGlow.GetComponent<UISprite>().color = new Color( finalColor.r, finalColor.g, finalColor.b, 0 );
		bottomGlow.GetComponent<UISprite>().color = new Color( finalColor.r, finalColor.g, finalColor.b, 0 );
		
		NGUITools.SetActive( Util.GetObjectExactMatch( gameObject, "AnimatedGlows" ), true );
		
		// The glows slide 90 units in opposite directions over 0.6 s after a 0.1 s delay.
		if( topGlow != null ) AnimatePosition.Do( topGlow, EZAnimation.ANIM_MODE.By, new Vector3( -90, 0, 0 ), EZAnimation.linear, duration, 0.1f );
		if( bottomGlow != null ) AnimatePosition.Do( bottomGlow, EZAnimation.ANIM_MODE.By, new Vector3( 90, 0, 0 ), EZAnimation.linear, duration, 0.1f );
		
		// Alpha rises by 0.1 per fixed update while timer sums the fixed steps, e.g. ten steps at
		// 0.02 s give 0.2 s, so the hold below lasts 0.6 - 0.3 = 0.3 s.
		while( topGlow.GetComponent<UISprite>().color.a < 1.0f )
		{
			timer += Time.fixedDeltaTime;
			float newAlpha = topGlow.GetComponent<UISprite>().color.a + showRate;
			topGlow.GetComponent<UISprite>().color = new Color( finalColor.r, finalColor.g, finalColor.b, newAlpha );
			bottomGlow.GetComponent<UISprite>().color = new Color( finalColor.r, finalColor.g, finalColor.b, newAlpha );
			yield return new WaitForFixedUpdate();
		}
		
		yield return new WaitForSeconds( duration - ( timer + 0.1f ) );
		
		// Fading out uses the same 0.1 step per fixed update until alpha drops to zero or below.
		while( topGlow.GetComponent<UISprite>().color.a > 0.0f )
		{
			float newAlpha = topGlow.GetComponent<UISprite>().color.a - hideRate;
			topGlow.GetComponent<UISprite>().color = new Color( finalColor.r, finalColor.g, finalColor.b, newAlpha );					
			bottomGlow.GetComponent<UISprite>().color = new Color( finalColor.r, finalColor.g, finalColor.b, newAlpha );
			yield return new WaitForFixedUpdate();
		}
	}
}
