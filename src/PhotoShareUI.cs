/*
 * Shows a photo-share dialog that posts the "sharing" photo with a caption to Facebook. Start
 * displays that photo and, when the player is not logged in to Facebook, hides the share button.
 * Caption reads and writes the "Input" field, and OnSubmit fills it. OnShare shows a blocking wait
 * UI and, if the player is logged in, starts DoShare. DoShare waits out Facebook initialisation,
 * uploads the photo to "/me/photos" and closes the screen on success.
 */
using UnityEngine;
using System.Collections;
using EB.Sparx;

public class PhotoShareUI : MonoBehaviour
{
    bool _doShare;

    public PhotoShareUI() { }
	
    private string Caption
    {
        // The component is looked up on every access, so the property always reflects the current
        // "Input" child; it gives an empty string when no UIInput is found.
        get
        {
            GameObject go = EB.Util.GetObjectExactMatch(gameObject, "Input");
			UIInput input = EB.Util.FindComponent<UIInput>(go);
            if (input != null)
                return input.text;

            return string.Empty;
        }
        set
        {
            // Writing does nothing when no UIInput exists under "Input".
            GameObject go = EB.Util.GetObjectExactMatch(gameObject, "Input");
			UIInput input = EB.Util.FindComponent<UIInput>(go);
            if (input != null)
                input.text = value;
        }
    }
	
	
	void Start()
	{
		// Set the sharing image
		GameObject textureHolder = EB.Util.GetObjectExactMatch(gameObject, "Texture");
		if(textureHolder != null)
		{
			UITexture t = textureHolder.GetComponent<UITexture>();
			if(t != null)
			{
				t.mainTexture = PhotoManager.Instance.GetPhoto("sharing");
			}
		}

		// The local position is reset to z -295 each time the dialog starts.
		transform.localPosition = new Vector3(0, 0, -295f);

		if(!Hub.Instance.FacebookManager.IsLoggedIn)
		{
			GameObject shareButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonShare");
			NGUITools.SetActive(shareButton, false);

			GameObject cancelButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonCancel");
			// With the share button hidden, the cancel button is moved to local y -170.
			cancelButton.transform.localPosition = new Vector3(0, -170f, 0);
		}
	}

	

    public void OnSubmit(string inputString)
    {
        Caption = inputString;
    }

    private void OnShare(GameObject caller)
    { 
		_doShare = true;
       ScreenManager.Instance.ShowBlockingOperationUI("ID_UI_PLEASE_WAIT", "ID_UI_COMMUNICATING_WITH_SERVER", true, true);
        if (Hub.Instance.FacebookManager.IsLoggedIn)
        {
            EB.Debug.Log("I have an access token already");
            StartCoroutine(DoShare());
        }

    }


    IEnumerator DoShare()
    {

        // Polls once per fixed update until FacebookManager leaves the Initialising state, so the
        // Graph API call is not made while initialisation is still running.
        while (Hub.Instance.FacebookManager.State == SubSystemState.Initialising)
            yield return new WaitForFixedUpdate();

        Debug.Log("FB AppId is " + FB.AppId + ", has AccessToken " + !string.IsNullOrEmpty(FB.AccessToken)
            + ", expires at " + FB.AccessTokenExpiresAt + " current time is " + EB.Time.Now);

        _doShare = false;

        

        // The photo is encoded as JPG at quality 100 and sent as the "image" field, with the
        // caption as the "message" field.
        byte[] photoBytes = EB.TextureUtils.ToJPG(PhotoManager.Instance.GetPhoto("sharing"), 100);
        WWWForm options = new WWWForm();
        options.AddField("message", Caption);
        options.AddBinaryData("image", photoBytes);

        // The callback hides the blocking UI first. Only a result with an empty Error closes the
        // screen. A non-empty Error shows the raw error plus the response text and leaves the
        // dialog open, and a null result shows a localized Facebook error instead.
        Hub.Instance.FacebookManager.SDK.API("/me/photos", Facebook.HttpMethod.POST, options, EB.SafeAction.Wrap<FBResult>(this, (result) =>
        {
            // Show the Graph API response
            ScreenManager.Instance.HideBlockingOperationUI();
            if (result != null)
            {
                if (string.IsNullOrEmpty(result.Error))
                {
                    ScreenManager.Instance.CloseScreen();
                }
                else
                {
                    EB.Debug.LogError(result.Error);
                    ScreenManager.Instance.ShowError(result.Error + " - " + result.Text, null);
                }
            }
            else
            {
                EB.Debug.LogError("FBResult is null");
                ScreenManager.Instance.ShowError("ID_SPARX_ERROR_FACEBOOK", null);
            }
        }));
    }

    private void OnCancel(GameObject caller)
    {
        // Cancel closes the screen without posting anything.
        ScreenManager.Instance.CloseScreen();
    }

    void OnDestroy()
    {

    }


}
