/*
 * Drives one reward card in GachaRewardsUI's reveal sequence. Awake caches widgets found under the
 * card and under the inspector-assigned car and prize mode objects, then moves the two labels 4000
 * units to the right. Init, called by the parent screen, chooses car mode for "car" and "elite"
 * items and prize mode for anything else, and deactivates the other mode. It also fills the
 * labels, requests textures from TexturePoolManager and sets the active mode's panel alpha to
 * zero. The parent then runs DoIntroAnimation and DoReveal as coroutines. Each one bumps a counter
 * on the parent when it finishes, and OnDestroy releases the paths listed in _loadedTextures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GachaRewardItem : MonoBehaviour {

	/// <summary>
	/// Public, but Awake reassigns it from the child named Holder_Global, so any inspector value is
	/// replaced.
	/// </summary>
	public GameObject       _globalHolder;
	/// <summary>
	/// _carMode and _prizeMode must be set before Awake runs, because Awake searches beneath them
	/// for widgets.
	/// </summary>
	public GameObject       _carMode;
	public GameObject       _prizeMode;
	public EB.Sparx.RedeemerItem _info;

	/// <summary>
	/// Set by Init to either _carMode or _prizeMode. The pre-reveal panel, fade panel, tweens and
	/// shine panel are all looked up from it.
	/// </summary>
	private GameObject      _activeMode;
	private GameObject      _carInfoHolder;
	private GameObject      _preRevealHolder;
	private GachaRewardsUI  _parentScreen;
	private UIPanelAlpha    _alphaPanel;
	private UILabel         _descriptionLabel;
	private UILabel         _prizeNameLabel;
	private UILabel         _carPILabel;
	private UILabel         _carMaxPILabel;
	private UILabel         _carTierLabel;
	private UISlicedSprite  _carTierBanner;
	private UISprite        _spritePI;
	private UITexture       _prizeTexture;
	private UITexture       _carTexture;
	private UITexture       _carOutlineTexture;
	private UITexture       _carKeysTexture;
	private UITexture       _questionMarkTexture;

	/// <summary>
	/// Paths passed to TexturePoolManager that OnDestroy hands back to the pool.
	/// </summary>
	private List<string>    _loadedTextures = new List<string>();

	void Awake()
	{
		_globalHolder       = EB.Util.GetObjectExactMatch(gameObject, "Holder_Global");
		_descriptionLabel   = EB.Util.GetObjectExactMatch(gameObject, "Label_Description").GetComponent<UILabel>();
		_prizeNameLabel     = EB.Util.GetObjectExactMatch(gameObject, "Label_PrizeName").GetComponent<UILabel>();
		_carPILabel         = EB.Util.GetObjectExactMatch(_carMode, "Label_PI").GetComponent<UILabel>();
		_carMaxPILabel      = EB.Util.GetObjectExactMatch(_carMode, "Label_MaxPI").GetComponent<UILabel>();
		_carTierLabel       = EB.Util.GetObjectExactMatch(_carMode, "Label_Tier").GetComponent<UILabel>();
		_carTierBanner      = EB.Util.GetObjectExactMatch(_carMode, "Sprite_TierBanner").GetComponent<UISlicedSprite>();
		_spritePI           = EB.Util.GetObjectExactMatch(_carMode, "Sprite_PI").GetComponent<UISprite>();
		_prizeTexture       = EB.Util.GetObjectExactMatch(_prizeMode, "Texture_Prize").GetComponent<UITexture>();
		_carTexture         = EB.Util.GetObjectExactMatch(_carMode, "Texture_Car").GetComponent<UITexture>();
		_carOutlineTexture  = EB.Util.GetObjectExactMatch(_carMode, "Texture_CarOutline").GetComponent<UITexture>();
		_carKeysTexture     = EB.Util.GetObjectExactMatch(_carMode, "Texture_CarKeys").GetComponent<UITexture>();
		_carInfoHolder      = EB.Util.GetObjectExactMatch(_carMode, "Holder_CarInfo");
		
		// DoReveal later plays each label's TweenPosition; until then they sit 4000 units right of
		// their authored position.
		_descriptionLabel.transform.localPosition += Vector3.right * 4000;
		_prizeNameLabel.transform.localPosition += Vector3.right * 4000;
	}
	
    // Must be called from parent screen.
	public void Init(EB.Sparx.RedeemerItem info, GachaRewardsUI parentScreen)
	{
		// A null item leaves the card without a mode, a parent or any texture requests.
		if (info == null)
		{
			return;
		}

		_parentScreen   = parentScreen;
		_info           = info;
		// The same "car"/"elite" test appears in DoReveal; both must agree on which mode is
		// active.
		if (_info.Type == "car" || _info.Type == "elite")
		{
			_activeMode     = _carMode;
            NGUITools.SetActive(_prizeMode, false);
			string carTextureName = EB.Sparx.Hub.Instance.RedeemerManager.GetTextureName( info, true );
			TexturePoolManager.Instance.LoadTexture(carTextureName, this, OnCarTextureLoaded);
			_loadedTextures.Add(carTextureName);

			string textureOutlineName = "ui_gacha/car_outline";
			_loadedTextures.Add(textureOutlineName);
			TexturePoolManager.Instance.LoadTexture(textureOutlineName, this, OnCarOutlineTextureLoaded);

			string textureCarKeysName = "ui_gacha/car_keys";
			_loadedTextures.Add(textureCarKeysName);
			TexturePoolManager.Instance.LoadTexture(textureCarKeysName, this, OnCarKeysTextureLoaded);

            string guid = "car_attribute_" + _info.Data;
           
            CarDB.CarMetaData meta = CarDB.GetCarMetaData(guid);
            
            // The PI label ends with "/" so it reads as stock over max next to the max PI label.
            _carPILabel.text = CarStatsDisplayHelper.Instance.GetStockPI(guid).ToString() + "/";
            _carMaxPILabel.text = CarStatsDisplayHelper.Instance.GetMaxPiForDefaultClass(meta).ToString();
            // carClass is zero-based while the tier shown is one-based, e.g. carClass 0 displays
            // "1".
            _carTierLabel.text = (meta.carClass + 1).ToString();
            // The banner and the PI sprite take the same class colour.
            _carTierBanner.color = MapManager.Instance.GetColorFromClass(MapManager.GetRaceClassFromCarClass((CarClass.CAR_CLASS) meta.carClass));
            _spritePI.color = MapManager.Instance.GetColorFromClass(MapManager.GetRaceClassFromCarClass((CarClass.CAR_CLASS)meta.carClass));
           
            _prizeNameLabel.text = EB.Sparx.Hub.Instance.RedeemerManager.GetLabel( _info );
            _descriptionLabel.text = EB.Localizer.Format("ID_UI_GACHA_PRIZE_CAR_DESCRIPTION",meta.carClass + 1);

            // The car image, keys and info stay hidden until DoReveal; the outline texture is left
            // active.
            NGUITools.SetActive(_carTexture.gameObject, false);
			NGUITools.SetActive(_carKeysTexture.gameObject, false);
			NGUITools.SetActive(_carInfoHolder, false);
		}
		else
		{
			_activeMode     = _prizeMode;
            NGUITools.SetActive(_carMode, false);
            _prizeNameLabel.text = _info.Quantity.ToString() + " " + EB.Sparx.Hub.Instance.RedeemerManager.GetLabel( _info );
            _prizeNameLabel.lineWidth = 256;
            _prizeNameLabel.maxLineCount = 2;
            _descriptionLabel.text = string.Empty;
			string textureName = EB.Sparx.Hub.Instance.RedeemerManager.GetTextureName( info, false );
			_loadedTextures.Add(textureName);
			TexturePoolManager.Instance.LoadTexture(textureName, this, OnPrizeTextureLoaded);

			NGUITools.SetActive(_prizeTexture.gameObject, false);
		}
		// Each mode must contain its own Panel_PreReveal with a Texture_QestionMark child.
		_preRevealHolder = EB.Util.GetObjectExactMatch(_activeMode, "Panel_PreReveal");
        _questionMarkTexture = EB.Util.GetObjectExactMatch(_preRevealHolder, "Texture_QestionMark").GetComponent<UITexture>();
		const string textName = "ui_misc/question_mark_glow"; 
		TexturePoolManager.Instance.LoadTexture(textName, this, OnQuestionMarkTextureLoaded);
		
		_alphaPanel = _activeMode.GetComponent<UIPanelAlpha>();
        // Hides the card until DoIntroAnimation fades it in.
        _alphaPanel.alpha = 0f;
	}

	// called from GachaRewardsUI
	public IEnumerator DoIntroAnimation()
	{
		NGUITools.SetActive(_globalHolder, true);        

		StampAnimation initialStampAnim = _activeMode.GetComponent<StampAnimation>();
		initialStampAnim.Begin( 1f, true);

		// Linear fade from 0 to 1 over half a second with no delay. The parent's counter is bumped
		// only after the fade ends.
		yield return StartCoroutine(DoAlphaAnimation(0.5f, 0f, 0f, 1f));

		++_parentScreen.ReadyCount;
	}

	/// <summary>
	/// Alpha is from plus the elapsed fraction of the change, e.g. from 0 to 1 at timer 0.25 of 0.5
	/// gives 0.5.
	/// </summary>
	IEnumerator DoAlphaAnimation(float duration, float delay, float from, float to)
	{
		float timer = 0;
		float alphaDelta = to - from;
		yield return new WaitForSeconds(delay);
		while (timer < duration)
		{
			timer += Time.deltaTime;
			_alphaPanel.alpha = from + alphaDelta * timer / duration;
			// Yields one frame between alpha steps.
			yield return 0;
		}
	}

	// called from GachaRewardsUI
	public IEnumerator DoReveal()
	{
		// The scale tween plays forward, and the content swap happens after its duration. Toggle
		// then plays it the other way.
		TweenScale revealScaleAnim = _activeMode.GetComponent<TweenScale>();
		revealScaleAnim.Play(true);
		yield return new WaitForSeconds(revealScaleAnim.duration);
        NGUITools.SetActive(_preRevealHolder, false);

		if (_info.Type == "car" || _info.Type == "elite")
		{
			NGUITools.SetActive (_carTexture.gameObject, true);
			NGUITools.SetActive(_carInfoHolder, true);
		}
		else
		{
			NGUITools.SetActive (_prizeTexture.gameObject, true);
		}

        revealScaleAnim.Toggle();
        
        // particles
		GameObject particleObject = EB.Util.GetObjectExactMatch(gameObject, "fx_p_racewars");
		ParticleSystem particles = particleObject.GetComponent<ParticleSystem>();
		NGUITools.SetActive(particles.gameObject,true);
		particles.Play();

		// wait a bit for particles to kick in
		yield return new WaitForSeconds(revealScaleAnim.duration);


		if (_info.Type == "car" || _info.Type == "elite")
		{
			// Only car cards show and animate the keys.
			NGUITools.SetActive(_carKeysTexture.gameObject, true);
			TweenScale keyScale = _carKeysTexture.gameObject.GetComponent<TweenScale>();
            TweenAlpha keyAlpha = _carKeysTexture.gameObject.GetComponent<TweenAlpha>();
            
            keyScale.Play(true);
			keyAlpha.Play(true);
		}

		GameObject shineHolder = EB.Util.GetObjectExactMatch(_activeMode, "Panel_Shine");
		
		TweenAlpha shineAlpha = shineHolder.GetComponent<TweenAlpha>();
		shineAlpha.Play(true);
		// Every TweenPosition under the shine panel is started, whatever their number.
		foreach (TweenPosition shinePosAnim in shineHolder.GetComponentsInChildren<TweenPosition>())
		{
			shinePosAnim.Play(true);
		}

        // These play the slide that undoes the 4000-unit offset applied in Awake.
        UILabel label = _descriptionLabel.GetComponent<UILabel>();
        label.GetComponent<TweenPosition>().Play(true);
        label = _prizeNameLabel.GetComponent<UILabel>();
        label.GetComponent<TweenPosition>().Play(true);

        // Bumped last, after every reveal animation has been started.
        ++_parentScreen.RevealedCount;
    }

	void OnDestroy()
	{
        ReleaseTextures();
	}

	void ReleaseTextures()
	{
		foreach (string texture in _loadedTextures)
		{
			// Skips null or empty names, such as a GetTextureName result with no texture.
			if (!string.IsNullOrEmpty(texture))
			{
				TexturePoolManager.Instance.ReleaseTexture(texture);
			}
		}
	}
    
    #region Event Handler
    void OnQuestionMarkTextureLoaded(Texture texture)
    {
        // The load handlers ignore a missing texture or widget, leaving the widget as authored.
        if (texture == null || _questionMarkTexture == null)
        {
            return;
        }
        _questionMarkTexture.mainTexture = texture;
    }

    void OnCarKeysTextureLoaded(Texture texture)
    {
        if (texture == null || _carKeysTexture == null)
        {
            return;
        }
        _carKeysTexture.mainTexture = texture;
    }

    void OnCarOutlineTextureLoaded(Texture texture)
    {
        if (texture == null || _carOutlineTexture == null)
        {
            return;
        }
        _carOutlineTexture.mainTexture = texture;
    }

    void OnCarTextureLoaded(Texture texture)
    {
        if (texture == null || _carTexture == null)
        {
            return;
        }
        _carTexture.mainTexture = texture;
    }

    /// <summary>
    /// Unlike the other handlers, this one takes Texture2D.
    /// </summary>
    void OnPrizeTextureLoaded(Texture2D texture)
    {
        if (texture == null || _prizeTexture == null)
        {
            return;
        }
        _prizeTexture.mainTexture = texture;
    }
    #endregion
}
