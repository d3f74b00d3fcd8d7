/*
 * Shows a popup whose body is a platform web view. SetupPopup stores the popup type, texts, prize
 * flag and URL in static fields that Start then reads, so it must be called before the popup
 * starts. Start fills in the title and button text, hooks the OK button and opens the web view
 * over the inner background. Closing or pausing the app shuts the web view, and the popup type
 * decides what opens next.
 */
using UnityEngine;

using EB;

public class WebViewPopupUI : PopupScript
{
	/// <summary>
	/// These are static, so values carry over to later instances until SetupPopup runs again.
	/// </summary>
	static ScreenManager.PopupType  screenToOpen;
	static bool wonPrize = false;
	static string customurl = string.Empty;
	static string titleLabel = string.Empty;
	static string buttonLabel = string.Empty;
	
	public static void SetupPopup( ScreenManager.PopupType s, string title, string label, bool prize = false, string url = "")
	{
		screenToOpen = s;
		titleLabel = title;
		buttonLabel = label;
		wonPrize = prize;
		customurl = url;
	}

	// Use this for initialization
	void Start ()
	{
		OnStart();

		WebViewCallbacks.ExecuteOnURL = OnCallToAction;
		
		GameObject label = EB.Util.GetObjectExactMatch(this.gameObject, "LabelPopupTitle");
		if(label != null)
		{
			UILabel title = EB.Util.FindComponent<UILabel>(label);		
			title.text = titleLabel;
		}
		
		GameObject ok = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonOk");
		if(ok != null)
		{
			ButtonScript bs = EB.Util.FindComponent<ButtonScript>(ok);
			bs.onButtonClick += new ButtonScript.buttonEventHandler(OnButtonPress);
			
			UILabel okLabel = EB.Util.FindComponent<UILabel>(ok);		
			okLabel.text = buttonLabel;
            // Pins the controller cursor to the OK button until OnClose unlocks it.
            ControllerCursor.LockToPos(ok.transform.position);
		}

        UIRoot manager = NGUITools.FindInParents<UIRoot>(gameObject);

        Transform bg_inner = EB.Util.GetObject(this.gameObject, "bg_inner", true).transform;
        Vector3 scale = bg_inner.localScale;
        Vector3 position = bg_inner.localPosition;

        // Converts bg_inner into fractions of UIRoot.manualHeight. With manualHeight 640, scale.y
        // 320 and position.y 64, uiHeight is 0.5 and centeredY is 0.5 - 0.25 - 0.1 = 0.15.
        float uiHeight = scale.y / manager.manualHeight;
        float centeredY = 0.5f - uiHeight * 0.5f - position.y/manager.manualHeight;
        
        ScreenManager.Instance.OpenWebPopup(screenToOpen, 0f, centeredY, 1f, uiHeight, customurl);
    }
	
    protected override void OnClose()
    {
        // The web view is closed first, and the URL callback is cleared after the base close.
        ScreenManager.Instance.CloseWebPopup();
		
        base.OnClose();
		
		WebViewCallbacks.ExecuteOnURL = null;

        //if this popup is a message, send a message back that says we closed the message
        if (screenToOpen == ScreenManager.PopupType.Message)
        {
            ScreenManager.Instance.BroadcastMessage("MOTDClosed"); //let the command center know that we can open up any message queued behind it
        }

        ControllerCursor.UnlockPos();
    }
	
    void OnApplicationPause(bool pause)
    {
        // When the app is paused, the popup and its web view close rather than staying open.
        if (pause)
        {
            OnClose();
        }
    }
	
	void OnCallToAction(string url)
    {
    }
	
	void OnButtonPress(GameObject caller)
	{
		// Every branch closes the popup. The type then decides whether the currency store opens,
		// the prizes page opens (only when wonPrize is set), or the command center is told a
		// message closed.
		if (screenToOpen == ScreenManager.PopupType.TournamentStarted)
		{
			ClosePopup();

			//open up the new currency store
			ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true);	
		}
		else if (screenToOpen == ScreenManager.PopupType.TournamentEnded)
		{
			ClosePopup();
			
			//open up the Prizes screen
			if (wonPrize)
			{
				ScreenManager.OpenWebView(ScreenManager.PageType.Prizes, false);
			}
		}
		else if (screenToOpen == ScreenManager.PopupType.Message)
		{
			ClosePopup();
			ScreenManager.Instance.BroadcastMessage("MOTDClosed");
		}
		else
		{
			ClosePopup();
		}
	}
}
