/*
 * Tags an object with one of six car class values.
 */
using UnityEngine;

public class CarClass : MonoBehaviour
{
	public CAR_CLASS _class;
	
	public enum CAR_CLASS
	{
		ONE,
		TWO,
		THREE,
		FOUR,
		FIVE,
		SIX
	}
}
