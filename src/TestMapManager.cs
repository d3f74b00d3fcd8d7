/*
 * Stores a fixed map ID and disables GUI layout at Start.
 */
using UnityEngine;

public class TestMapManager : MonoBehaviour
{
	string mapId = "drag_ladder_e_01";

	void Start ()
	{
		useGUILayout = false;
	}
	
	void Update ()
	{
	}
}
