/*
 * Unity component whose close handler asks the shared ScreenManager instance to close the social
 * screen.
 */
using UnityEngine;

public class TournamentUI : MonoBehaviour {
	private void Start () {

	
	}


	void OnOpenPopup () {
	
	}
	void OnClose () {
		ScreenManager.Instance.CloseSocial();
	}
}
