/*
 * Closes its screen on back and tells the camera controller.
 */
using UnityEngine;

public class MyCrewUI : MonoBehaviour
{
	void Start()
	{
	}
	
	void OnBackClicked()
	{
		ScreenManager.Instance.CloseScreen();
		UICameraController.Instance.SendMessage("BackSelected");
	}
}
