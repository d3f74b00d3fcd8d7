/*
 * Holds a car's wheel data: radii, wheel mass, friction, a slip curve and which axle is driven.
 * The derived inertia and radius properties choose an axle by the differential, and the friction
 * upgrade adds to the base coefficient. CopyFrom copies the inspector values from another instance
 * but leaves this one's friction increase as it was.
 */
using UnityEngine;

public class CarWheels : MonoBehaviour 
{
	public enum WHEELS
	{
		FL,
		FR,
		RL,
		RR,
		COUNT
	}
	
	public enum CAR_DIFFERENTIAL
	{
		FWD,
		BWD,
		AWD,
		COUNT
	}

	//////////////////////////////////////////////
	// public
	//////////////////////////////////////////////
	public CAR_DIFFERENTIAL _carDifferential = CAR_DIFFERENTIAL.BWD;
	public AnimationCurve _WheelSlipRatioCurve;
	public float _frontWheelRadius;
	public float _backWheelRadius;
	public float _frictionCoefficient;
	public float _wheelMass;
	
	//////////////////////////////////////////////
	// private
	//////////////////////////////////////////////
	
	private float _frictionCoefficientIncrease = 0;

	// Use this for initialization
	void Start() 
	{
	}
	
	// Update is called once per frame
	void Update() 
	{
	}
	
	public void CopyFrom(CarWheels fromData)
	{
		_WheelSlipRatioCurve = fromData._WheelSlipRatioCurve;
		_frontWheelRadius = fromData._frontWheelRadius;
		_backWheelRadius = fromData._backWheelRadius;
		_frictionCoefficient = fromData._frictionCoefficient;
		_wheelMass = fromData._wheelMass;
		_carDifferential = fromData._carDifferential;
	}

	////////////////////////////////////////////
	// Property functions
	////////////////////////////////////////////
	
	public float FrontWheelRadius
	{
		get { return _frontWheelRadius; }
	}
	
	public float BackWheelRadius
	{
		get { return _backWheelRadius; }
	}
	
	public float FrictionCoefficient
	{
		// The result is the base value plus the upgrade increase, for example 1.0 + 0.2 gives 1.2.
		get { return _frictionCoefficient + _frictionCoefficientIncrease; }
	}
	
	public float GetSlipRatio(float longtitudinalForce)
	{
		// The curve takes the longitudinal force as its time axis and returns the slip ratio at
		// that point.
		return _WheelSlipRatioCurve.Evaluate(longtitudinalForce);
	}
	
	public CAR_DIFFERENTIAL Differential
	{
		get { return _carDifferential; }
	}
	
	public float FrontWheelInertia
	{
		// Computed as radius squared times wheel mass, for example 0.3 × 0.3 × 20 = 1.8.
		get {return _frontWheelRadius * _frontWheelRadius * _wheelMass; }
	}
	
	public float BackWheelInertia
	{
		get {return _backWheelRadius * _backWheelRadius * _wheelMass; }
	}
	
	public float DifferentialWheelInertia
	{
		// Only BWD selects the back wheels; FWD and AWD both use the front values here and in
		// DifferentialWheelRadius.
		get {return _carDifferential == CAR_DIFFERENTIAL.BWD ? BackWheelInertia : FrontWheelInertia; }
	}
	
	public float DifferentialWheelRadius
	{
		get { return _carDifferential == CAR_DIFFERENTIAL.BWD ? _backWheelRadius : _frontWheelRadius; }
	}

	////////////////////////////////////////////////
	// Upgrade values
	////////////////////////////////////////////////
	public void UpgradeFrictionCoefficient(float frictionCoefficientIncrease)
	{
		// The check uses the current total before the new value is applied; when that total is at
		// or below zero, the increase stays unchanged.
		if (_frictionCoefficient + _frictionCoefficientIncrease <= 0)
		{
			return;
		}
		// The new increase replaces the old one; repeated calls do not accumulate.
		_frictionCoefficientIncrease = frictionCoefficientIncrease;
	}
}
