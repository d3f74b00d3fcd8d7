using UnityEngine;
using EB;

/// <summary>
/// This popup shows the elite badge for the final streak.
/// </summary>
public class RaceWarsFinalStreakPopupUI : PopupScript
{
	
	private UITexture _eliteBadgeTexture;
	
	// Use this for initialization
	void Awake ()
	{
		OnAwake();
		
		// Save the exact match of the elite badge, for updating later
		_eliteBadgeTexture = Util.FindComponent<UITexture>(Util.GetObjectExactMatch(gameObject, "Texture"));
	}

	void Start ()
	{
		OnStart();
		
		// Load up the elite badge texture.

		string portraitName = "ui_portraits/story_actorpopup_small_elite_car";
		TexturePoolManager.Instance.LoadTexture(portraitName, this, OnEliteBadgeTextureLoaded);
		
	}
	
	void OnContinueClicked()
	{
		OnClose();
	}

	/// <summary>
	/// A null texture leaves the badge as set in the scene, so a failed load never sizes the widget
	/// from nothing.
	/// </summary>
	void OnEliteBadgeTextureLoaded(Texture2D texture)
	{
		if(texture != null)
		{
			_eliteBadgeTexture.mainTexture = texture;
			_eliteBadgeTexture.MakePixelPerfect();
		}
	}
}
