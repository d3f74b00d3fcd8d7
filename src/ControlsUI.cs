using UnityEngine;
using EB;

public class ControlsUI : PopupScript 
{
	// Use this for initialization
	void Awake() 
	{
		// Runs the base popup setup when the object wakes.
		OnAwake();
	}
}
