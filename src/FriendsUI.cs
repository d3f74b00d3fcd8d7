using UnityEngine;

// UI script for the friends page shown when the user clicks on the fb button from the MyCar UI
public class FriendsUI : MonoBehaviour
{
	void Start ()
	{
	}
	
	void OnOpenPopup()
	{
	}
	
	// calls the Screen manager to remove this UI from the stack 
	void OnClose()
	{
		// Closing goes through CloseSocial rather than ClosePopup.
		ScreenManager.Instance.CloseSocial();
	}
}
