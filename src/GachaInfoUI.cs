/*
 * Builds the gacha info popup's artwork at runtime. Start looks up the popup's icon widgets by
 * child object name, then asks the shared TexturePoolManager for ten textures. Each texture has
 * its own callback that assigns it to the matching widget or widgets. Every requested path is also
 * recorded in gachaInfoTextures, so that the OK handler can hand the same set back to the pool
 * before the popup closes.
 */
using System.Collections.Generic;
using UnityEngine;

public class GachaInfoUI : PopupScript
{
	private UITexture _tokens3Icon;
	private UITexture _tokens4Icon;
	private UITexture _coins3Icon;
	private UITexture _coins4Icon;
	private UITexture _gachaBox1Icon;
	private UITexture _gachaBox2Icon;
	private UITexture _gachaBox3Icon;
	private UITexture _gachaBox4Icon;
	/// <summary>
	/// These start sized at five, but Start replaces both arrays with whatever EB.Util.GetObjects
	/// returns. The number of icons filled is therefore set by the matching objects in the
	/// hierarchy, not by this size.
	/// </summary>
	private GameObject[] _perfUpgradeIcons    = new GameObject[5]; 
	private GameObject[] _visUpgradeIcons = new GameObject[5]; 
	
	/// <summary>
	/// Holds one entry per LoadTexture call in LoadTextures. ReleaseTextures walks it so that each
	/// load gets one matching release.
	/// </summary>
	private List<string> gachaInfoTextures = new List<string>();
	
	private void Start()
	{
		_visUpgradeIcons  = EB.Util.GetObjects(gameObject, "VisUpgrade"); 
		_perfUpgradeIcons = EB.Util.GetObjects(gameObject, "PerfUpgrade"); 
		// Lookups use exact child names, so these strings must match the popup's prefab hierarchy.
		_tokens3Icon 	  = EB.Util.GetObjectExactMatch(gameObject, "Token3").GetComponent<UITexture>();
		_tokens4Icon 	  = EB.Util.GetObjectExactMatch(gameObject, "Token4").GetComponent<UITexture>();
		_coins3Icon 	  = EB.Util.GetObjectExactMatch(gameObject, "Coin3").GetComponent<UITexture>();
		_coins4Icon 	  = EB.Util.GetObjectExactMatch(gameObject, "Coin4").GetComponent<UITexture>();
		_gachaBox1Icon    = EB.Util.GetObjectExactMatch(gameObject, "Box1").GetComponent<UITexture>();
		_gachaBox2Icon    = EB.Util.GetObjectExactMatch(gameObject, "Box2").GetComponent<UITexture>();
		_gachaBox3Icon    = EB.Util.GetObjectExactMatch(gameObject, "Box3").GetComponent<UITexture>();
		_gachaBox4Icon    = EB.Util.GetObjectExactMatch(gameObject, "Box4").GetComponent<UITexture>();
		
		// Runs after every widget field above is assigned, so any load callback that fires has a
		// target to write to.
		LoadTextures();
	}
	
	/// <summary>
	/// The Box_0 to Box_3 assets feed the fields named Box1 to Box4, an offset of one between asset
	/// and field numbering.
	/// </summary>
	private void LoadTextures()
	{
		// write these into a list for lookup later when we release the textures
		const string perfUpgrade = "ui_gacha/Gacha_Icons_Perf";
		const string visUpgrade = "ui_gacha/Gacha_Icons_Visual";
		const string token3 = "ui_gacha/tokens_3";
		const string token4 = "ui_gacha/tokens_4";
		const string coin3 = "ui_gacha/coins_3";
		const string coin4 = "ui_gacha/coins_4";
		const string gachaBox1 = "ui_gacha/Gacha_Box_0";
		const string gachaBox2 = "ui_gacha/Gacha_Box_1";
		const string gachaBox3 = "ui_gacha/Gacha_Box_2";
		const string gachaBox4 = "ui_gacha/Gacha_Box_3";
		
		// Each path listed here is loaded exactly once below; keep the two blocks in step when
		// adding or removing an icon.
		gachaInfoTextures.Add(perfUpgrade);
		gachaInfoTextures.Add(visUpgrade);
		gachaInfoTextures.Add(token3);
		gachaInfoTextures.Add(token4);
		gachaInfoTextures.Add(coin3);
		gachaInfoTextures.Add(coin4);
		gachaInfoTextures.Add(gachaBox1);
		gachaInfoTextures.Add(gachaBox2);
		gachaInfoTextures.Add(gachaBox3);
		gachaInfoTextures.Add(gachaBox4);
		
		// Each request passes this component together with the callback for the matching widget.
		TexturePoolManager.Instance.LoadTexture(perfUpgrade, this, OnPerfUpgradeTextureLoaded);
		TexturePoolManager.Instance.LoadTexture(visUpgrade,  this, OnVisUpgradeTextureLoaded);
		TexturePoolManager.Instance.LoadTexture(token3, this, OnTokens3TextureLoaded); 
		TexturePoolManager.Instance.LoadTexture(token4, this, OnTokens4TextureLoaded); 
		TexturePoolManager.Instance.LoadTexture(coin3, this, OnCoins3TextureLoaded); 
		TexturePoolManager.Instance.LoadTexture(coin4, this, OnCoins4TextureLoaded); 
		TexturePoolManager.Instance.LoadTexture(gachaBox1, this, OnGachaBox1TextureLoaded); 
		TexturePoolManager.Instance.LoadTexture(gachaBox2, this, OnGachaBox2TextureLoaded); 
		TexturePoolManager.Instance.LoadTexture(gachaBox3, this, OnGachaBox3TextureLoaded); 
		TexturePoolManager.Instance.LoadTexture(gachaBox4, this, OnGachaBox4TextureLoaded);
	}

	void OnPerfUpgradeTextureLoaded(Texture2D texture)
	{
		// The Unity object bool test skips the assignment when the texture is null or destroyed.
		if (texture)
		{
			// One texture is shared by every perf upgrade icon that Start found.
			foreach (GameObject perfIcons in _perfUpgradeIcons)
			{
				perfIcons.GetComponent<UITexture>().mainTexture = texture;
			}
		}
	}

	void OnVisUpgradeTextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			foreach (GameObject visIcons in _visUpgradeIcons)
			{
				visIcons.GetComponent<UITexture>().mainTexture = texture;
			}
		}
	}

	void OnTokens3TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			_tokens3Icon.mainTexture = texture;
			// Token and coin icons are resized to the texture's native pixel size. The box
			// callbacks below skip this, so box widgets keep their authored size.
			_tokens3Icon.MakePixelPerfect();
		}
	}

	void OnTokens4TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			_tokens4Icon.mainTexture = texture;
			_tokens4Icon.MakePixelPerfect();
		}
	}

	void OnCoins3TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			_coins3Icon.mainTexture = texture;
			_coins3Icon.MakePixelPerfect();
		}
	}

	void OnCoins4TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			_coins4Icon.mainTexture = texture;
			_coins4Icon.MakePixelPerfect();
		}
	}

	void OnGachaBox1TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			// No MakePixelPerfect here, so the box keeps the size set in the prefab.
			_gachaBox1Icon.mainTexture = texture;
		}
	}
	
	void OnGachaBox2TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			_gachaBox2Icon.mainTexture = texture;
		}
	}
	
	void OnGachaBox3TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			_gachaBox3Icon.mainTexture = texture;
		}
	}
	
	void OnGachaBox4TextureLoaded(Texture2D texture)
	{
		if (texture)
		{
			_gachaBox4Icon.mainTexture = texture;
		}
	}

	void OnOKClicked()
	{
		// Textures are returned to the pool before OnClose runs for the popup.
		ReleaseTextures();
		
		OnClose();
	}
	
	void ReleaseTextures()
	{
		// Releases by the same path strings that were passed to LoadTexture.
		foreach (string texture in gachaInfoTextures)
		{
			TexturePoolManager.Instance.ReleaseTexture(texture);
		}
	}
}
