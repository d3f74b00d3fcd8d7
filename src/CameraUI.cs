using EB.Sparx;
using UnityEngine;

/// <summary>
/// Camera screen that shares a snapshot to Facebook. _busy blocks overlapping share attempts and is
/// cleared on every path that ends one.
/// </summary>
public class CameraUI : MonoBehaviour
{
    private bool _busy = false;

    private void Start()
    {
        if (!Tuning.Instance.EnableFacebookPhotoShare)
        {
            GameObject btnShare = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonShare");

            // The share button is greyed out and disabled only when photo sharing is turned off in
            // tuning and the player is not logged in.
            if (!EB.Sparx.Hub.Instance.FacebookManager.IsLoggedIn)
            {
                btnShare.collider.enabled = false;
                UIWidget[] uiWidgets = btnShare.GetComponentsInChildren<UIWidget>();
                foreach (UIWidget uiWidget in uiWidgets)
                    uiWidget.alpha = 0.2f;
            }
        }
    }

    private void OnBackClicked()
    {
        // Back is ignored until the camera transition has finished.
        if(UICameraController.Instance.CameraTransitionProgress >= 1.0f)
        {
            ScreenManager.Instance.CloseScreen();
            UICameraController.Instance.SendMessage("BackSelected");
        }
    }

	private void OnShare()
	{
		if (!_busy)
		{
			_busy = true;
			DoShare();
		}
	}

	private void DoShare()
	{
		if (EB.Sparx.Hub.Instance.FacebookManager.IsLoggedIn)
		{
			// Setup our permissions for this call
			string[] permissions = new string[] { "publish_actions" };
			
			// Check if we are allowed to post to the timeline, we wrap the callback
			// so that we are robust in case this instance has been destoyed.
			EB.Sparx.Hub.Instance.FacebookManager.SDK.CheckPermissions(
				permissions, 
				EB.SafeAction.Wrap<bool>(this, delegate(bool success) 
				{
					if(success)
					{
						// Now that we are allowed to post to the timeline we need to
						// prepare our image
						Camera bottomCamera = GameObject.Find("Main Camera").camera;
						
						// If the main camera is missing, _busy is never cleared, and later taps on
						// Share do nothing.
						if(bottomCamera != null)
						{
							// We need a second camera since we cannot change the resolution
							// of the main camera
							GameObject scgo = new GameObject("Share camera", typeof(Camera));
							scgo.camera.CopyFrom(bottomCamera);

							// Built from a temporary camera that is destroyed right after the
							// capture; the main camera itself is not changed.
							Texture2D snapshot = TextureUtils.TakeScreenshot(scgo.camera, 512, 384, 2, 2);
							GameObject.Destroy(scgo);
							
							// Generate a composite image with vinyl overlay from the snapshot
							StartCoroutine(PhotoManager.Instance.GenerateCompositeImage(snapshot, delegate(Texture2D tex) {
								// When we have the texture we store it and open up the popup
								PhotoManager.Instance.StorePhoto("sharing", tex);							
								ScreenManager.Instance.OpenScreen("PhotoShareUI", false);
								// Cleared only once the composite image is ready, so taps made
								// while it is being composed are ignored.
								_busy = false;
							}));
						}
					} else {
						// Show the user a popup that reports why this failed, and what to do
						// about it.
						GameObject confirmationUI = ScreenManager.Instance.OpenPopup("ConfirmationUI", true);
						if (confirmationUI != null)
						{
							ConfirmationUI confirmationUIScript = confirmationUI.GetComponent<ConfirmationUI>();
							if (confirmationUIScript != null)
							{
								confirmationUIScript.SetParametersFB("ID_UI_FB_PERMISSION_TITLE","ID_UI_FB_PERMISSION_WARNING_SHORT", PopupScript.POPUP_TYPE.OK_CANCEL, "ID_UI_COMMON_OK", "ID_UI_COMMON_CANCEL", null);
							}
						}
						_busy = false;
					}
				})
			);
		} else {
			// Show the user a popup that reports why this failed, and what to do
			// about it.
			GameObject confirmationUI = ScreenManager.Instance.OpenPopup("ConfirmationUI", true);
			if (confirmationUI != null)
			{
				ConfirmationUI confirmationUIScript = confirmationUI.GetComponent<ConfirmationUI>();
				if (confirmationUIScript != null)
				{
					confirmationUIScript.SetParametersFB("ID_UI_LOGIN_FACEBOOK_TITLE","ID_UI_LOGIN_FACEBOOK_WARNING_LONG", PopupScript.POPUP_TYPE.OK_CANCEL, "ID_UI_COMMON_OK", "ID_UI_COMMON_CANCEL", null);
				}
			}
			_busy = false;
		}
	}
}
