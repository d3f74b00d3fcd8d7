/*
 * Shows a purchase confirmation popup for one car: it fills the title, subtitle and description
 * labels, asks the shared texture pool for the car's large thumbnail, and releases that texture
 * when the popup is destroyed. When the thumbnail arrives, it is put on the TextureHolder widget
 * and two glow objects sweep in from opposite sides. OnStart wires the Yes button and records the
 * start frame, and OnYes uses that frame to ignore very early clicks. SetParams or
 * SetParamsPinkSlip must be called for a thumbnail to load. Only SetParamsPinkSlip stores the
 * caller's callback.
 */
using UnityEngine;
using System;

public class CarPurchasedUI : PopupScript
{
	/// <summary>
	/// Pool key of the thumbnail requested last; it is passed back to the pool on destroy so the
	/// same entry is released.
	/// </summary>
	private string _curTexturePath = null;
	protected override void OnStart()
	{
		base.OnStart();
		
		GameObject btnYes = EB.Util.GetObjectExactMatch(gameObject, "ButtonYes");
		if (btnYes != null)
		{
	    	ButtonScript buttonYes = EB.Util.FindComponent<ButtonScript>(btnYes);
			buttonYes.onButtonClick += OnYes;			
		}   	

        // Start frame that OnYes compares against, so clicks right after the popup opens are
        // ignored.
        _frameCount = Time.frameCount;
	}

    /// <summary>
    /// Uses the caller's text as given and stores the callback. A null carMetaData returns before
    /// any label, texture or callback is set.
    /// </summary>
    public void SetParamsPinkSlip( CarDB.CarMetaData carMetaData, string title, string sub, string desc, EB.Action<PopupScript.CALLBACK_BUTTON> callback )
    {
        if( carMetaData == null )
        {
            return;
        }


        
        EB.UIUtils.SetLabelContents( gameObject, "LabelDescription", desc );
        EB.UIUtils.SetLabelContents( gameObject, "LabelPopupTitle", title );
	    EB.UIUtils.SetLabelContents( gameObject, "LabelSubtitle", sub );
        
		
		// Key is built from the car's name, so every popup for the same car shares one pooled
		// texture.
		_curTexturePath = "ui_thumbnails/" + carMetaData.name + "_large";
		TexturePoolManager.Instance.LoadTexture( _curTexturePath,this, OnCarTextureLoaded );
        _callback = callback;
    }

	public void SetParams( CarDB.CarMetaData carMetaData )
	{
		if(carMetaData == null)
		{
			return;
		}
		
		
		// Only the description is formatted here; the title and subtitle labels get fixed
		// localization IDs.
		string objectDescription = EB.Localizer.Format("ID_UI_PURCHASE_CONFIRM_DESC", carMetaData.friendlyName);

		EB.UIUtils.SetLabelContents( gameObject, "LabelDescription", objectDescription );
		EB.UIUtils.SetLabelContents( gameObject, "LabelPopupTitle", "ID_UI_PURCHASE_CONFIRM_TITLE" );
		EB.UIUtils.SetLabelContents( gameObject, "LabelSubtitle", "ID_UI_PURCHASE_CONFIRM_SUB" );



		_curTexturePath = "ui_thumbnails/" + carMetaData.name + "_large";
		TexturePoolManager.Instance.LoadTexture( _curTexturePath,this, OnCarTextureLoaded );
	}

	protected override void OnUpdate()
	{
	}

    private int _frameCount = 0;
	private void OnYes( GameObject caller )
	{
        // A click counts only from the third frame after OnStart. For example, if OnStart ran on
        // frame 100, clicks on frames 101 and 102 are dropped and frame 103 is accepted.
        if (Time.frameCount > _frameCount + 2)
        {
            // Fires the sequence event before the popup closes, while its gameObject can still be
            // activated.
            EB.Sequence.Component.Activate(gameObject, "OnClosePurchaseConfirmUI", typeof(SequenceEvent_GameEvent));
            ClosePopup();
        }
	}
	private void OnCarTextureLoaded( Texture2D texture )
	{
		// A null texture leaves the holder unchanged and skips the glow sweep.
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
                // The glows start 2000 units to either side and slide in to their layout
                // positions.
                AnimatePosition.Do( topGlow,EZAnimation.ANIM_MODE.FromTo, new Vector3( -2000,0,0 ), EZAnimation.linear, 0.9f, 0.1f );
            }
            if( bottomGlow != null )
            {
                AnimatePosition.Do( bottomGlow,EZAnimation.ANIM_MODE.FromTo, new Vector3( 2000,0,0 ), EZAnimation.linear, 0.9f, 0.1f );
            }
		}
	}
	private void ReleaseTexture()
	{
		TexturePoolManager.Instance.ReleaseTexture(_curTexturePath);
	}
	private void OnDestroy()
	{
		ReleaseTexture();

	}
}
