/*
 * Plays the reward reveal popup for a gacha pick. Init loads the box textures, builds one
 * GachaRewardItem per picked item in a centred row, and starts a chain of coroutines.
 * DoPreRevealAnimations shows the background, closed box, opened box, fader and item intros, then
 * waits for ReadyCount to reach the item count before it accepts input. A reveal click runs
 * ReavealItems, which waits on RevealedCount before DoPostRevealAnimations brings in the buttons.
 * Continue or Garage runs DoCloseAnimations and then OnClose, which releases the box textures and
 * either opens the won car's details or hands input back to _gachaUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using EB.Sparx;

public class GachaRewardsUI : MonoBehaviour
{
	/// <summary>
	/// Row slot widths: a car or elite prize takes 512 units and any other prize takes 256. Init
	/// places items using half of these widths plus 16 units of padding.
	/// </summary>
	private const float _carPrizeWidth = 512.0f;
	private const float _normalPrizeWidth = 256.0f;	

	private GachaPickResult _result;

	public GameObject _rewardItemPrefab = null;

	public int _numRewards = 3;

	/// <summary>
	/// Gap in seconds between starting one item's intro or reveal coroutine and starting the next.
	/// </summary>
	public float _prizeAnimDelay = 0.25f;

	public AudioEvent _boxOpenAudioEvent;
	public AudioEvent _revealPrizeAudioEvent;
	public AudioEvent _revealCarAudioEvent;

	private AudioEmitter _audioEmitter;

	private UITexture _boxTexture;
	private TweenAlpha _boxAlphaAnim;
	private TweenScale _boxScaleAnim;
	private UITexture _openBoxTexture;
	private TweenAlpha _openBoxAlphaAnim;
	private TweenScale _openBoxScaleAnim;

	private TweenAlpha _bgAnim;
	private TweenAlpha _faderAlphaAnim;
	private TweenScale _faderScaleAnim;
	private TweenScale _descriptionAnim;
	private TweenPosition _titleAnim;
	private TweenPosition _collectAnim;
	private TweenPosition _garageBtnAnim;
	private TweenPosition _continueBtnAnim;

	private List<GachaRewardItem> _rewardItems = new List<GachaRewardItem>();	

	/// <summary>
	/// The waits compare these counters with the item count. Nothing in this class raises them, so
	/// the pre-reveal and reveal waits end only once something else counts each item as ready or
	/// revealed.
	/// </summary>
	public int ReadyCount = 0;
	public int RevealedCount = 0;

	/// <summary>
	/// Image names taken from the box and released through TexturePoolManager in OnClose. Empty
	/// entries are skipped there.
	/// </summary>
	private List<string> _boxTextures = new List<string>();

	public NewGachaUI _gachaUI;
	private MyCarsCarItem.MyCarInfo _carInfo;
	/// <summary>
	/// _allowInput gates every click handler. _prizeCollected also gates Continue and Back until
	/// the post-reveal animations end. _awardingCar is set in Init when any item is a car or elite,
	/// and it picks the audio, the button layout and the garage path.
	/// </summary>
	private bool _allowInput = false;
	private bool _prizeCollected = false;
	private bool _awardingCar = false;

	/// <summary>
	/// Caches tweens and textures by exact child name and hides the animated parts. The title,
	/// collect label and both buttons are pushed 2000 units right so their position tweens can
	/// slide them in.
	/// </summary>
	void Awake ()
	{
		_boxTexture = EB.Util.GetObjectExactMatch(gameObject, "Texture_Box").GetComponent<UITexture>();
		_boxAlphaAnim = EB.Util.GetObjectExactMatch(gameObject, "Texture_Box").GetComponent<TweenAlpha>();
		_boxScaleAnim = EB.Util.GetObjectExactMatch(gameObject, "Texture_Box").GetComponent<TweenScale>();
		_openBoxTexture = EB.Util.GetObjectExactMatch(gameObject, "Texture_BoxOpen").GetComponent<UITexture>();
		_openBoxAlphaAnim = EB.Util.GetObjectExactMatch(gameObject, "Texture_BoxOpen").GetComponent<TweenAlpha>();
		_openBoxScaleAnim = EB.Util.GetObjectExactMatch(gameObject, "Texture_BoxOpen").GetComponent<TweenScale>();

		_bgAnim = EB.Util.GetObjectExactMatch(gameObject, "Sprite_Bg").GetComponent<TweenAlpha>();
		_faderAlphaAnim = EB.Util.GetObjectExactMatch(gameObject, "Sprite_Fader").GetComponent<TweenAlpha>();
		_faderScaleAnim = EB.Util.GetObjectExactMatch(gameObject, "Sprite_Fader").GetComponent<TweenScale>();
		_descriptionAnim = EB.Util.GetObjectExactMatch(gameObject, "Holder_Description").GetComponent<TweenScale>();
		_titleAnim = EB.Util.GetObjectExactMatch(gameObject, "Label_Title").GetComponent<TweenPosition>();
		_collectAnim = EB.Util.GetObjectExactMatch(gameObject, "Label_Collect").GetComponent<TweenPosition>();
		_garageBtnAnim = EB.Util.GetObjectExactMatch(gameObject, "Button_Garage").GetComponent<TweenPosition>();
		_continueBtnAnim = EB.Util.GetObjectExactMatch(gameObject, "Button_Continue").GetComponent<TweenPosition>();		

		_audioEmitter = EB.Util.FindComponent<AudioEmitter>(gameObject);		
		
		NGUITools.SetActive(_faderAlphaAnim.gameObject, false);		
		NGUITools.SetActive(_descriptionAnim.gameObject, false);
		NGUITools.SetActive(_bgAnim.gameObject, false);
		NGUITools.SetActive(_boxTexture.gameObject, false);
		NGUITools.SetActive(_openBoxTexture.gameObject, false);

		_titleAnim.transform.localPosition += Vector3.right * 2000.0f;
		_collectAnim.transform.localPosition += Vector3.right * 2000.0f;
		_garageBtnAnim.transform.localPosition += Vector3.right * 2000.0f;
		_continueBtnAnim.transform.localPosition += Vector3.right * 2000.0f;

		UILabel label = EB.Util.GetObjectExactMatch(gameObject, "Label_Continue").GetComponent<UILabel>();
		// These labels receive localisation ids, not display text.
		label.text = "ID_UI_CONTINUE";
		label = EB.Util.GetObjectExactMatch(gameObject, "Label_Garage").GetComponent<UILabel>();
		label.text = "ID_UI_GARAGE";
		label = EB.Util.GetObjectExactMatch(gameObject, "Label_Collect").GetComponent<UILabel>();
		label.text = "ID_UI_GACHA_COLLECT";
	}

	/// <summary>
	/// Expects Awake to have cached the tweens, because the coroutine started at the end uses them.
	/// </summary>
	public void Init(GachaPickResult result, GachaBox box)
	{
		_result = result;
		// The name stored for release is box.ClosedImage, while the path loaded may be a fallback
		// built from Set and Index.
		TexturePoolManager.Instance.LoadTexture(GetClosedBoxIconPath(box), this, OnBoxClosedTextureLoaded);
		_boxTextures.Add(box.ClosedImage);
		TexturePoolManager.Instance.LoadTexture(GetOpenBoxIconPath(box), this, OnBoxOpenTextureLoaded);
		_boxTextures.Add(box.OpenImage);

		GameObject holder = EB.Util.GetObjectExactMatch(gameObject, "Holder_Prizes");
		foreach(var item in result.Items)
		{	
			GameObject itemGO = (GameObject)GameObject.Instantiate(_rewardItemPrefab);
			itemGO.transform.parent = holder.transform;
			itemGO.transform.localScale = itemGO.transform.parent.localScale;
			itemGO.transform.localPosition = itemGO.transform.parent.localPosition + (Vector3.back * 5.0f);
			itemGO.transform.rotation = itemGO.transform.parent.rotation;			
			
			if(itemGO != null)
			{
				GachaRewardItem newItem = itemGO.GetComponent<GachaRewardItem>();
				newItem.Init(item, this);
				_rewardItems.Add(newItem);
				
				NGUITools.SetActive(newItem._globalHolder, false);
			}

			// A single car or elite item is enough to switch the whole popup to the car flow.
			if(item.Type == "car" || item.Type == "elite")
			{
				_awardingCar = true;	
			}
		}

		float totalWidth = 0.0f;
		float halfItemWidth = 0.0f;

		// Each item's x offset builds on the last. The first item sits at half its width, and each
		// later one sits at the previous offset plus both half widths plus 16 units.
		for(int i = 0; i < _rewardItems.Count; i++)
		{
			bool isCarPrize = (_rewardItems[i]._info.Type == "car" || _rewardItems[i]._info.Type == "elite");
			float itemWidth = isCarPrize ? _carPrizeWidth : _normalPrizeWidth;
			float padding = 16.0f;

			if(i == 0)
			{
				itemWidth *= 0.5f;
				padding = 0.0f;
				halfItemWidth = itemWidth;
			}
			else
			{
				// Later items step from the previous centre by both half widths.
				totalWidth += halfItemWidth;
				itemWidth *= 0.5f;
				halfItemWidth = itemWidth;
			}
			
			totalWidth += itemWidth + padding;			
			
			_rewardItems[i].transform.localPosition += Vector3.right * totalWidth;
		}
		
		// Shifts the holder left so the row is centred. Example with car, normal, normal:
		// totalWidth runs 256, 656, 928 and halfItemWidth ends as the last item's 128, so the shift
		// is 464 + 64 = 528 and the items sit at -272, 128 and 400.
		holder.transform.localPosition = holder.transform.localPosition +
			(Vector3.left * totalWidth * 0.5f) + 
			(Vector3.left * halfItemWidth * 0.5f);

		StartCoroutine(DoPreRevealAnimations());
	}
	
	/// <summary>
	/// Each stage waits for its tween's duration before the next one starts, so changing a tween's
	/// length also changes the gap before the next stage.
	/// </summary>
	private IEnumerator DoPreRevealAnimations()
	{
		NGUITools.SetActive(_bgAnim.gameObject, true);
		_bgAnim.Play(true);
		yield return new WaitForSeconds(_bgAnim.duration);

		NGUITools.SetActive(_boxTexture.gameObject, true);		
		_boxAlphaAnim.Play(true);
		_boxScaleAnim.Play(true);		
		yield return new WaitForSeconds(_boxScaleAnim.duration);

		// Shortens the closed box fade so that reversing it with Toggle removes the box in 0.1
		// seconds, as the particles and opened box appear.
		_boxAlphaAnim.duration = 0.1f;
		_boxAlphaAnim.Toggle();

		ParticleSystem particles = EB.Util.GetObjectExactMatch(gameObject, "fx_p_reward").GetComponent<ParticleSystem>();
		NGUITools.SetActive(particles.gameObject, true);
		particles.Play();

		PlayAudioEvent(_boxOpenAudioEvent);

		NGUITools.SetActive(_openBoxTexture.gameObject, true);
		_openBoxAlphaAnim.Play(true);
		_openBoxScaleAnim.Play(true);
		yield return new WaitForSeconds(_openBoxScaleAnim.duration);

		// Reversing both tweens shrinks and fades the opened box before the fader comes in.
		_openBoxScaleAnim.Toggle();
		_openBoxAlphaAnim.Toggle();
		yield return new WaitForSeconds(0.1f);

		NGUITools.SetActive(_faderAlphaAnim.gameObject, true);
		_faderAlphaAnim.Play(true);
		_faderScaleAnim.Play(true);
		yield return new WaitForSeconds(_faderAlphaAnim.duration);

		NGUITools.SetActive(_descriptionAnim.gameObject, true);
		_descriptionAnim.Play(true);
		_titleAnim.Play(true);		
		_collectAnim.Play(true);

		// Intros start _prizeAnimDelay apart. For example, three items at 0.25 start at 0, 0.25
		// and 0.5 seconds.
		foreach(var reward in _rewardItems)
		{
			StartCoroutine(reward.DoIntroAnimation());
			yield return new WaitForSeconds(_prizeAnimDelay);
		}

		// Input opens only once ReadyCount reaches the item count. With zero items it opens at
		// once.
		while(ReadyCount < _rewardItems.Count)
		{
			yield return null;
		}

		_allowInput = true;
	}

	/// <summary>
	/// Turns input off first so another click cannot start a second reveal while this one runs.
	/// </summary>
	private IEnumerator ReavealItems()
	{		
		_allowInput = false;

		// The collect label slides 2000 units left from wherever it is now, off the opposite side
		// of the screen.
		_collectAnim.from = _collectAnim.transform.localPosition;
		_collectAnim.to = _collectAnim.transform.localPosition + (Vector3.left * 2000.0f);
		_collectAnim.Reset();
		_collectAnim.Play(true);

		if(_awardingCar)
		{
			PlayAudioEvent(_revealCarAudioEvent);
		}
		else
		{
			PlayAudioEvent(_revealPrizeAudioEvent);
		}

		foreach(var reward in _rewardItems)
		{
			StartCoroutine(reward.DoReveal());			
			yield return new WaitForSeconds(_prizeAnimDelay);
		}

		// Polled every frame. DoPostRevealAnimations starts only after every item is counted as
		// revealed.
		while(RevealedCount < _rewardItems.Count)
		{
			yield return null;
		}

		StartCoroutine(DoPostRevealAnimations());
	}

	/// <summary>
	/// Builds _carInfo as an owned car. The id comes from the "_id" key of item.Source, or empty if
	/// that key is absent. The metadata key is "car_attribute_" plus item.Data, and the record is
	/// whatever GetCar returns for that id and hash.
	/// </summary>
	private void SetCarInfo(RedeemerItem item)
	{
		string carId = EB.Dot.String("_id", item.Source, string.Empty);

		CarDB.CarMetaData metaData = CarDB.GetCarMetaData("car_attribute_" + item.Data);

		CarManager.CarRecord carRecord = CarManager.Instance.GetCar(carId, metaData.hash);

		_carInfo = new MyCarsCarItem.MyCarInfo();
		_carInfo.carMetaData = metaData;
		_carInfo.state = MyCarsCarItem.MyCarInfo.CarState.Owned;
		_carInfo.record = carRecord;
	}
	
	private IEnumerator DoPostRevealAnimations()
	{
		// Without a car, the garage button never slides in, and the continue button's target x is
		// set to 0 so it takes the centre.
		if(_awardingCar)
		{
			_garageBtnAnim.Play(true);
		}
		else
		{
			_continueBtnAnim.to = new Vector3(0.0f, _continueBtnAnim.transform.localPosition.y, _continueBtnAnim.transform.localPosition.z);
		}

		
		_continueBtnAnim.Play(true);

		EB.Sequence.Component.Activate(this.gameObject, "OnItemRevealed", typeof(SequenceEvent_GameEvent));

		// Waits for the garage tween's duration in both cases, even when that button was not
		// played.
		yield return new WaitForSeconds(_garageBtnAnim.duration);

		_allowInput = true;
		// Only from this point can Continue or Back close the popup.
		_prizeCollected = true;
	}

	/// <summary>
	/// Toggle reverses the title, fader and background tweens, while the items, description and
	/// buttons are hidden at once. OnClose starts after the background fade finishes.
	/// </summary>
	private IEnumerator DoCloseAnimations(bool goToGarage = false)
	{
		_titleAnim.Toggle();
		_faderAlphaAnim.Toggle();
		_faderScaleAnim.Toggle();
		_bgAnim.Toggle();

		foreach(var item in _rewardItems)
		{
			NGUITools.SetActive(item.gameObject, false);
		}
		
		NGUITools.SetActive(_descriptionAnim.gameObject, false);	
		NGUITools.SetActive(_continueBtnAnim.gameObject, false);
		NGUITools.SetActive(_garageBtnAnim.gameObject, false);

		yield return new WaitForSeconds(_bgAnim.duration);
		StartCoroutine(OnClose(goToGarage));
	}

	private void PlayAudioEvent(AudioEvent audioEvent)
	{
		if(_audioEmitter != null && audioEvent != null)
		{
			_audioEmitter.Play(audioEvent);	
		}
	}

	/// <summary>
	/// Disables the caller's BoxCollider so the same control cannot be clicked again, then starts
	/// the reveal and asks the inventory to sync.
	/// </summary>
	public void OnRevealClicked(GameObject caller)
	{
		if(!_allowInput) return;
		

		BoxCollider box = caller.GetComponent<BoxCollider>();

		if(box != null)
		{
			box.enabled = false;
		}

		StartCoroutine(ReavealItems());

		EB.Sparx.Hub.Instance.InventoryManager.Async("sync", null);
	}
	
	/// <summary>
	/// Checks only _allowInput, not _prizeCollected.
	/// </summary>
	void OnGarageClicked()
	{
		if(!_allowInput) return;
		
		StartCoroutine(DoCloseAnimations(true));	
	}	

	/// <summary>
	/// Back behaves exactly like Continue.
	/// </summary>
	void OnBackClicked()
	{
		OnContinueClicked();
	}

	void OnContinueClicked()
	{
		if(!_allowInput || !_prizeCollected) return;

		StartCoroutine(DoCloseAnimations(false));
	}
	
	/// <summary>
	/// Releases the box textures and waits for the end of the frame. On the garage path it then
	/// blocks the screen while CarManager refreshes cars, so the won car's record can be looked up
	/// afterwards.
	/// </summary>
	private IEnumerator OnClose(bool goToGarage = false)
	{
		foreach(var tex in _boxTextures)
		{
			if(!string.IsNullOrEmpty(tex))
			{
				TexturePoolManager.Instance.ReleaseTexture(tex);
			}
		}

		yield return new WaitForEndOfFrame();

		if(goToGarage)
		{
			ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
			
			yield return CarManager.Instance.RefreshCars();
			
			ScreenManager.Instance.HideBlockingOperationUI();

			// Only the first car or elite item is shown, even if several were won.
			foreach(var item in _rewardItems)
			{
				if(item._info.Type == "car" || item._info.Type == "elite")
				{
					SetCarInfo(item._info);
					break;
				}
			}
			
			// If no record was found, the car details screen is skipped and the gacha screen gets
			// its input back instead.
			if(_carInfo != null && _carInfo.record != null)
			{
				CarSwapper.Instance.SwapCar(_carInfo.record.recipe, true);
				GameObject screenObj = ScreenManager.Instance.OpenScreen("CarDetailsUI", false);
				CarDetailsUI carDetailsUI = screenObj.GetComponent<CarDetailsUI>();
					
				carDetailsUI.Init(_carInfo);
			}
			else
			{
				_gachaUI.AllowInput = true;
			}
		}
		else if(_gachaUI != null)
		{
			_gachaUI.AllowInput = true;
		}

		// The sequence event and the popup close run on every path.
		EB.Sequence.Component.Activate(this.gameObject, "GachaRewardsClosed", typeof(SequenceEvent_GameEvent));

		ScreenManager.Instance.ClosePopup("GachaRewardsUI");
	}

	/// <summary>
	/// A non-empty ClosedImage is used as given. Otherwise boxes in the "events" set use index 0
	/// and other boxes use their own Index; for example, Index 3 gives "ui_gacha/Gacha_Box_3".
	/// </summary>
	private string GetClosedBoxIconPath(GachaBox box)
	{
		if(!string.IsNullOrEmpty(box.ClosedImage))
		{
			return box.ClosedImage;
		}

		if(box.Set == "events")
		{
			return "ui_gacha/Gacha_Box_0";
		}

		return "ui_gacha/Gacha_Box_" + box.Index;
	}
	
	/// <summary>
	/// Same choice as the closed path, with "opened_" in the fallback name; for example, Index 3
	/// gives "ui_gacha/Gacha_Box_opened_3".
	/// </summary>
	private string GetOpenBoxIconPath(GachaBox box)
	{
		if(!string.IsNullOrEmpty(box.ClosedImage))
		{
			return box.OpenImage;
		}

		if(box.Set == "events")
		{
			return "ui_gacha/Gacha_Box_opened_0";
		}
		
		return "ui_gacha/Gacha_Box_opened_" + box.Index;
	}

	/// <summary>
	/// Texture load callback. A null texture or missing target leaves the current texture in place.
	/// </summary>
	private void OnBoxClosedTextureLoaded(Texture2D texture)
	{
		if(texture == null || _boxTexture == null) return;

		_boxTexture.mainTexture = texture;
	}

	private void OnBoxOpenTextureLoaded(Texture2D texture)
	{		
		if(texture == null || _openBoxTexture == null) return;

		_openBoxTexture.mainTexture = texture;
	}
}
