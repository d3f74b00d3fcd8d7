/*
 * On back, closes a screen and sends "BackSelected" to the camera controller.
 */
using UnityEngine;

public class CustomizeUI : MonoBehaviour {
    
    void Start () {
    
    }
	
    void OnBackClicked()
    {
        ScreenManager.Instance.CloseScreen();
        UICameraController.Instance.SendMessage("BackSelected");
    }
}
