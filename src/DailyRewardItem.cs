/*
 * Displays one day's login reward in the daily reward strip. Awake caches the child widgets by
 * exact name and hides every part that depends on state. SetupItem then fills the labels from a
 * LoginReward and colours the item by state. It either loads a pooled prize texture or switches to
 * a wider car layout. Locked and collected rewards are dimmed through SetAsInactive, which
 * rewrites every widget's alpha from a 0–255 value. SetAsCollected and AnimateToCenter change an
 * item that is already set up, and OnDestroy hands the pooled texture back.
 */
using UnityEngine;
using EB;
using System;
using System.Collections.Generic;

public class DailyRewardItem : MonoBehaviour
{
	/// <summary>
	/// Tint given to the border and day label when the reward's state is COLLECTABLE.
	/// </summary>
	public Color CollectColor;

	/// <summary>
	/// Reward last passed to SetupItem. It stays null until then, and OnShowInfo hands it to
	/// OnClickForInfo.
	/// </summary>
	public DailyRewardManager.LoginReward RewardData {get; private set;}

	private GameObject _collectedLabel;
	private GameObject _completeFlag;
	private GameObject _piPanel;

	private UILabel _dayLabel ;
	private UILabel _quantity;

	//car specific things
	private UILabel _piLabel;
	private UISprite _piIcon;
	private UISprite _piBG;

	private UITexture _prizeTexture;
	private UISprite _bgGlow;
	private UISprite _border;
	private UISprite _collectableGlow;
	private UISprite _prizeSprite;

	private Vector3 _prizeBorderSize = new Vector3(176, 176, 1);
	/// <summary>
	/// Border scale for the car layout: 10 units wider and taller than the 332 by 166 thumbnail
	/// that SetCarMode gives the prize texture.
	/// </summary>
	private Vector3 _carPrizeBorderSize = new Vector3(342, 176, 1);

	private List<string> _loadedTextures;

	//Used for resetting the item opacity back the value it should initially have as more items cascade up overriding it
	private float _alphaValue;

	//Set with the name of the chosen texture so we can release it from the texture pool upon destruction.
	private string _loadedTextureName = string.Empty;

	// Use this for initialization
	private void Awake ()
	{
		_loadedTextures = new List<string>();

		// The child names below must match the prefab exactly. The widgets are looked up once here
		// and every later method uses these cached references.
		_dayLabel 		= EB.Util.GetObjectExactMatch(this.gameObject, "DaysLabel").GetComponent<UILabel>();
		_quantity 	  	= EB.Util.GetObjectExactMatch(this.gameObject, "RewardQtyLabel").GetComponent<UILabel>();
		_prizeTexture	= EB.Util.GetObjectExactMatch(this.gameObject, "RewardTexture").GetComponent<UITexture>();
		_prizeSprite 	= EB.Util.GetObjectExactMatch(this.gameObject, "RewardSprite").GetComponent<UISprite>();
		_bgGlow 		= EB.Util.GetObjectExactMatch(this.gameObject, "BGGlow").GetComponent<UISprite>();
		_border 		= EB.Util.GetObjectExactMatch(this.gameObject, "Border").GetComponent<UISprite>();
		_collectableGlow= EB.Util.GetObjectExactMatch(this.gameObject, "CollectableGlow").GetComponent<UISprite>();
		_collectedLabel = EB.Util.GetObjectExactMatch(this.gameObject, "CollectedLabel");
		_completeFlag 	= EB.Util.GetObjectExactMatch(this.gameObject, "CompleteFlag");
		_piPanel		= EB.Util.GetObjectExactMatch(this.gameObject, "PI");
		_piLabel 		= EB.Util.GetObjectExactMatch(this.gameObject, "PI_Label").GetComponent<UILabel>();
		_piIcon 		= EB.Util.GetObjectExactMatch(this.gameObject, "PI_Icon").GetComponent<UISprite>();
		_piBG			= EB.Util.GetObjectExactMatch(this.gameObject, "PI_BG").GetComponent<UISprite>();

		// Anything that depends on the reward's state or type starts hidden. SetupItem and
		// SetCarMode turn on only the parts that apply.
		NGUITools.SetActive(_collectableGlow.gameObject, false);
		NGUITools.SetActive(_collectedLabel, false);
		NGUITools.SetActive(_completeFlag, false);
		NGUITools.SetActive(_prizeTexture.gameObject, false);
		NGUITools.SetActive(_prizeSprite.gameObject, false);
		NGUITools.SetActive(_piPanel, false);
	}
	private void OnDestroy()
	{
		// Only the non-car branch of SetupItem sets this name, so car rewards and items never set
		// up release nothing here.
		if(!string.IsNullOrEmpty(_loadedTextureName))
		{
			TexturePoolManager.Instance.ReleaseTexture(_loadedTextureName);
		}
	}
	public void SetAsCollected()
	{
		// Both colours turn white before dimming, so a collectable item loses its CollectColor
		// tint. The override of 90 gives every widget an alpha of 90/255, about 0.35.
		NGUITools.SetActive(_collectedLabel, true);
		NGUITools.SetActive(_completeFlag, true);
		_border.color  = Color.white;
		_dayLabel.color = Color.white;
		SetAsInactive(90);
	}
	public void AnimateToCenter()
	{
		NGUITools.SetActive(_dayLabel.gameObject,false);
		GameObject texture = EB.Util.GetObjectExactMatch(this.gameObject, "Container");
		TweenPosition tweenPosition = this.gameObject.GetComponent<TweenPosition>();
		TweenPosition tTween = EB.Util.GetObjectExactMatch(this.gameObject, "Container").GetComponent<TweenPosition>();
		// Local x equal to minus the parent's x puts the item at x 0 of the parent's own space,
		// assuming the parent is unscaled. The z of -250 is written before the tween start is
		// read, so the item keeps that depth for the whole slide.
		Vector3 parentPos = this.gameObject.transform.parent.transform.localPosition;
		Vector3 toPos  = new Vector3(-parentPos.x, 60, -250);
		this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x,this.gameObject.transform.localPosition.y,-250);
		tweenPosition.from	  = this.gameObject.transform.localPosition;
		tweenPosition.to 	  = new Vector3(toPos.x,this.gameObject.transform.localPosition.y, this.gameObject.transform.localPosition.z);
		// Enabling a tween starts it. The item slides only along x, while the Container child
		// moves only along y, to 60.
		tweenPosition.enabled = true;
		tTween.from 	= texture.transform.localPosition;
		tTween.to		= new Vector3(texture.transform.localPosition.x,toPos.y, texture.transform.localPosition.z);
		tTween.enabled  = true;
	}
	public void SetupItem(DailyRewardManager.LoginReward rewardData, int itemAlphaValue)
	{
		RewardData = rewardData;
		// The shown day is the reward's day plus the manager's LoginOffset, e.g. day 3 with an
		// offset of 7 shows as day 10.
		_dayLabel.text = Localizer.Format("ID_UI_DAILY_REWARD_DAY", rewardData.Day + DailyRewardManager.Instance.LoginOffset);
		_quantity.text = Localizer.FormatNumber(rewardData.RewardItem.Quantity, true);

		// Kept on the 0–255 scale for SetAsInactive, which divides it by 255, so 255 is fully
		// opaque.
		_alphaValue = itemAlphaValue;

		if(rewardData.State == DailyRewardManager.RewardState.COLLECTABLE)
		{
			_border.color  = CollectColor;
			_dayLabel.color = CollectColor;
			if(rewardData.RewardItem.Type != "car")
			{
				NGUITools.SetActive(_collectableGlow.gameObject, true);
			}
		}

		if(rewardData.State == DailyRewardManager.RewardState.COLLECTED)
		{
			NGUITools.SetActive(_collectedLabel, true);
			NGUITools.SetActive(_completeFlag, true);
		}

		// The type is compared with the exact string car; any other type takes the texture layout.
		if(rewardData.RewardItem.Type == "car")
		{
			SetCarMode();
		}
		else
		{
			string spriteName = rewardData.RewardTextureName;
			
			if(!string.IsNullOrEmpty(spriteName))
			{
				// Remembered so OnDestroy can release the pooled texture. The widget is shown
				// below straight away, and the callback only swaps in the texture once it arrives.
				_loadedTextureName = spriteName;
				TexturePoolManager.Instance.LoadTexture(_loadedTextureName, this, (tex) => OnPrizeTextureLoaded(tex));
			}
			_bgGlow.color = rewardData.RewardBackgroundColour;
			_quantity.color = rewardData.RewardQuantityColour;
			NGUITools.SetActive(_prizeTexture.gameObject, true);
		}

		
		// Runs last so the dimming also covers the colours set above and the PI widgets shown by
		// SetCarMode. A COLLECTABLE item keeps its widgets' own alpha.
		if(rewardData.State == DailyRewardManager.RewardState.LOCKED || 
		   rewardData.State == DailyRewardManager.RewardState.COLLECTED)
		{
			SetAsInactive();
		}
	}
	void SetCarMode()
	{
		// With no chase prize name the car layout is skipped entirely, and the item keeps the
		// widgets as Awake left them.
		if (string.IsNullOrEmpty (DailyRewardManager.Instance.ChasePrizeName)) {
			return;
		}

		GameObject bg = EB.Util.GetObjectExactMatch(this.gameObject, "bg");
		GameObject piLabel = EB.Util.GetObjectExactMatch(this.gameObject, "PI_Label");
		GameObject piIcon = EB.Util.GetObjectExactMatch(this.gameObject, "PI_Icon");
		UIAnchor completeFlag = _completeFlag.GetComponent<UIAnchor>();
		
		NGUITools.SetActive(bg, false);
		NGUITools.SetActive(_bgGlow.gameObject, false);
		NGUITools.SetActive(_quantity.gameObject, false);
		NGUITools.SetActive(_prizeSprite.gameObject, false);
		NGUITools.SetActive(_prizeTexture.gameObject, true);
		NGUITools.SetActive(_piPanel, true);

		// Shifts the complete flag's anchor to suit the wider car cell.
		completeFlag.relativeOffset.x = 0.074f;
		
		// Car metadata is keyed by car_attribute_ followed by the reward's Data. The metadata's
		// name also forms the thumbnail path under ui_thumbnails/.
		CarDB.CarMetaData metaData = CarDB.GetCarMetaData("car_attribute_" + RewardData.RewardItem.Data);
		string textureName = "ui_thumbnails/" + metaData.name;
		
		CarDB.Recipe recipe = CarDB.GetRecipe(metaData);
		piLabel.GetComponent<UILabel>().text = CarStatsDisplayHelper.Instance.GetPIFromRecipe(recipe).ToString();
		// Both PI widgets take the tier colour indexed by the car's class.
		piIcon.GetComponent<UISprite>().color = Tuning.Instance.TierColors[metaData.carClass];
		piLabel.GetComponent<UILabel>().color = Tuning.Instance.TierColors[metaData.carClass];

		UIGrid parentGrid = this.gameObject.transform.parent.GetComponent<UIGrid>();
		if (parentGrid != null) {
			float cellWidth = this.gameObject.transform.parent.GetComponent<UIGrid>().cellWidth;
		}

		// For a non-null texture the callback sets the thumbnail, sizes it to 332 by 166 and
		// places it at z -1. It changes no colour, so any alpha SetAsInactive applied before it
		// arrives is kept.
		TexturePoolManager.Instance.LoadTexture(textureName, this, EB.SafeAction.Wrap<Texture2D>(this, 
		                                                                                    (Texture2D t) =>
		                                        {
			                                        if (t != null)
			                                        {
				                                        _prizeTexture.mainTexture = t;
				                                        _prizeTexture.gameObject.transform.localScale = new Vector3(332, 166, 1);
				                                        _prizeTexture.gameObject.transform.localPosition = new Vector3(0, 0, -1);
			                                        }
		                                        }));
		_border.transform.localScale = _carPrizeBorderSize;

	}
	/// <summary>
	/// The default of -1 keeps the alpha stored by SetupItem, and any value above -1 replaces it.
	/// Each widget keeps its RGB and gets alpha _alphaValue/255, e.g. 90 gives about 0.353.
	/// </summary>
	void SetAsInactive(float overrideAlpha = -1)
	{
		if(overrideAlpha > -1)
			_alphaValue = overrideAlpha;

		_dayLabel.color	  = new Color(_dayLabel.color.r,_dayLabel.color.g,_dayLabel.color.b,(_alphaValue /255));
		_border.color	  = new Color(_border.color.r,_border.color.g,_border.color.b,(_alphaValue /255));
		_prizeTexture.color  = new Color(_prizeTexture.color.r,_prizeTexture.color.g,_prizeTexture.color.b,_alphaValue/255);
		_prizeSprite.color 	  = new Color(_prizeSprite.color.r,_prizeSprite.color.g,_prizeSprite.color.b,(_alphaValue /255));
		_bgGlow.color 	  = new Color(_bgGlow.color.r,_bgGlow.color.g,_bgGlow.color.b,(_alphaValue /255));
		_quantity.color 	  = new Color(_quantity.color.r,_quantity.color.g,_quantity.color.b,(_alphaValue /255));
		_piBG.color 	  = new Color(_piBG.color.r,_piBG.color.g,_piBG.color.b,(_alphaValue /255));
		_piIcon.color 	  = new Color(_piIcon.color.r,_piIcon.color.g,_piIcon.color.b,(_alphaValue /255));
		_piLabel.color 	  = new Color(_piLabel.color.r,_piLabel.color.g,_piLabel.color.b,(_alphaValue /255));
	}
	private void OnPrizeTextureLoaded(Texture2D t)
	{
		// A null result leaves whatever texture the widget already had.
		if(t != null)
		{
			_prizeTexture.mainTexture 	  = t;
		}
	}
	private void OnShowInfo()
	{
		// Forwards the request, if anyone subscribed, with this item's reward.
		if(OnClickForInfo != null)
			OnClickForInfo(RewardData);
	}
	public EB.Action<DailyRewardManager.LoginReward> OnClickForInfo;
}
