/*
 * Hides the optional _plane on Awake; ToggleBgPlane can show or hide it later.
 */
using UnityEngine;

public class ToggleScreenShotBg : MonoBehaviour {
	public GameObject _plane;
	
	void Awake () {
		ToggleBgPlane(false);
	}
	
	public void ToggleBgPlane(bool enable)
	{
		if(_plane != null)
			_plane.SetActive(enable);	
	}
}
