/*
 * Holds a static Show flag for other code to read; Start is empty.
 */
using UnityEngine;

public class DebugRaceInfo : MonoBehaviour
{
	public static bool Show { get; set; }

	void Start ()
	{
	}
}
