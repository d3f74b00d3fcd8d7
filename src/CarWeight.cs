using UnityEngine;

/// <summary>
/// Chassis weight model: static axle split from the centre-of-mass position, plus pitch and roll
/// weight shift. Upgrades subtract from the stock mass and shift angles rather than overwrite them.
/// </summary>
public class CarWeight : MonoBehaviour 
{
	//////////////////////////
	// public
	/////////////////////////
	public float _mass;
	public float _cgToFrontAxleDistance;			// Centre of mass to front axle
	public float _cgToRearAxleDistance;
	public float _cgHeight;							// Height of centre of mass from ground
	public float _maxPitchWeightShiftAngle;			// Maximum pitch angle of the chassis when max force is applied to forward wheels
	public float _maxRollWeightShiftAngle;			// Maximum roll angle of the chassis when max lateral force is applied 

	//////////////////////////
	// private
	/////////////////////////
	private float _wheelBase;
	/// <summary>
	/// Upgrade amounts are stored separately so the stock values stay intact; each upgrade call
	/// replaces, not adds to, the previous amount.
	/// </summary>
	private float _massDecrease = 0;
	private float _maxPitchWeightShiftAngleDecrease = 0;
	private float _maxRollWeightShiftAngleDecrease = 0;
	
	// Constant chassis conditions from game design
	private float MAX_PITCH_WEIGHT_SHIFT_ANGLE = 10f;
	
	// Realistic simulation for these following ratios
	private float _maxPitchWeightShiftRatio = 3.5f;	// max pitch weigh shift / max rear weight.
	private float _maxRollWeightShiftRatio = 4;	// max roll weight shift / max side weight
	
	private float _frontEquilibriumWeightRatio = 0.5f;
	private float _rearEquilibriumWeightRatio = 0.5f;
	private float _sideEquilibriumWeightRatio = 0.5f;			// Left right equilibrium
	
	void Start()
	{
		_wheelBase = _cgToFrontAxleDistance + _cgToRearAxleDistance;
		// Front share is cgToFront / wheelBase, e.g. 1.2 and 1.3 give 1.2 / 2.5 = 0.48 front, 0.52
		// rear.
		_frontEquilibriumWeightRatio = _cgToFrontAxleDistance / (_cgToFrontAxleDistance + _cgToRearAxleDistance);
		_rearEquilibriumWeightRatio = 1f - _frontEquilibriumWeightRatio;
		
		// Runs after _wheelBase is set, since the wheel base check reads it.
		VerifyWheelSpecs();
	}
	
	/// <summary>
	/// Copies only the designer-set fields; upgrade amounts and the Start-derived wheel base and
	/// equilibrium ratios are left as they are.
	/// </summary>
	public void CopyFrom(CarWeight fromData)
	{
		_mass = fromData._mass;
		_cgToFrontAxleDistance = fromData._cgToFrontAxleDistance;
		_cgToRearAxleDistance = fromData._cgToRearAxleDistance;
		_cgHeight = fromData._cgHeight;
		_maxPitchWeightShiftAngle = fromData._maxPitchWeightShiftAngle;
		_maxRollWeightShiftAngle = fromData._maxRollWeightShiftAngle;
	}

	////////////////////////////////////////////////////////////////
	// Property functions
	////////////////////////////////////////////////////////////////
	
	public float CGToFrontWheelDistance
	{
		get { return _cgToFrontAxleDistance; }
	}
	
	public float CGToRearWheelDistance
	{
		get { return _cgToRearAxleDistance; }
	}
	
	public float WheelBase
	{
		get { return _wheelBase; }
	}
	
	public float TotalWeightInKg
	{
		get { return _mass - _massDecrease; }
	}
	
	public float TotalWeightInPlb
	{
		// Kilograms to pounds.
		get { return TotalWeightInKg * 2.2046225f; }
	}
	
	public float StockWeightInKg
	{
		get { return _mass; }
	}
	
	public float WeightDecreaseInKg
	{
		get { return _massDecrease; }
	}

	////////////////////////////////////////////////////////////////
	// Weight shift by motion
	////////////////////////////////////////////////////////////////
	
	public void GetPitchWeightInKg(float acceleration, ref float frontWeight, ref float rearWeight)
	{
		GetPitchWeightInKg(acceleration, ref frontWeight, ref rearWeight, false);
	}
	
	/// <summary>
	/// Acceleration moves weight from front to rear by cgHeight / wheelBase per unit, e.g. mass
	/// 1000, cgHeight 0.5, wheelBase 2.5, acceleration 1 gives 200 kg moved. Strong braking can
	/// push one axle negative unless clamping is requested.
	/// </summary>
	public void GetPitchWeightInKg(float acceleration, ref float frontWeight, ref float rearWeight, bool clampNegWeightToZero) 
	{
		// Reciprocal of the wheel base, despite the name.
		float sum = 1f / (_cgToRearAxleDistance + _cgToFrontAxleDistance);
		frontWeight = _cgToFrontAxleDistance * sum * TotalWeightInKg - _cgHeight * sum * TotalWeightInKg * acceleration;
		rearWeight = _cgToRearAxleDistance * sum * TotalWeightInKg + _cgHeight * sum * TotalWeightInKg * acceleration;
		
		if (clampNegWeightToZero && frontWeight < 0) frontWeight = 0;
		if (clampNegWeightToZero && rearWeight < 0) rearWeight = 0;
	}

	// acceleration [-1, 1] 
	public float GetCarPitchAngle(float acceleration)
	{
		float frontWeightRatio = 0;
		float rearWeightRatio = 0;
		
		GetPitchWeightRatio(acceleration, ref frontWeightRatio, ref rearWeightRatio);
		// Rear share above equilibrium tilts the nose up as a negative angle. The upgraded angle
		// is held in [0, MAX_PITCH_WEIGHT_SHIFT_ANGLE] before being divided by the shift ratio.
		return -(rearWeightRatio - _rearEquilibriumWeightRatio) * // max weight shift value  
				Mathf.Clamp(_maxPitchWeightShiftAngle - _maxPitchWeightShiftAngleDecrease, 0, MAX_PITCH_WEIGHT_SHIFT_ANGLE) / _maxPitchWeightShiftRatio;
	}
	
	/// <summary>
	/// Same as GetCarPitchAngle but takes a rear weight ratio directly, so the input must be the
	/// rear share, not the front.
	/// </summary>
	public float GetCarPitchAngleFromWeightRatio(float ratio)
	{
		return -(ratio - _rearEquilibriumWeightRatio) * // max weight shift value  
				Mathf.Clamp(_maxPitchWeightShiftAngle - _maxPitchWeightShiftAngleDecrease, 0, MAX_PITCH_WEIGHT_SHIFT_ANGLE) / _maxPitchWeightShiftRatio;
	}

	// Get the ratio of weight on a tire compare to the total weight, can be used to calculate the max frictional force on
	// this weight. 
	public void GetPitchWeightRatio(float acceleration, ref float frontWeightRatio, ref float rearWeightRatio)
	{
		// The weights in kg are written into the ratio outputs first, then divided by total mass,
		// so a total mass of zero yields infinities.
		GetPitchWeightInKg(acceleration, ref frontWeightRatio, ref rearWeightRatio);
		float distToWeightRatio = 1 / TotalWeightInKg;
		frontWeightRatio = frontWeightRatio * distToWeightRatio;
		rearWeightRatio = rearWeightRatio * distToWeightRatio;
	}
	
	// Side weight functions
	
	public float GetCarRollAngle(float normalizedLateralTorque)
	{
		// roll negative is right 
		return (_maxRollWeightShiftAngle - _maxRollWeightShiftAngleDecrease) * normalizedLateralTorque;
	}
	
	// Given a roll angle, we get the normalized weight ratio, between 0.5 - 1, can be used to calculate friction force on that tire
	// NOTE: IMPORTANT: since the 2 weight ratios should be equal, we'll use the left weight ratio so that it can automatically mirror
	// to the right value, will avoid unnecessary calculation for the other tire's weight ratio.
	public float GetCarRollWeightRatioFromAngle(float angle)
	{
		// Divides by the upgraded max roll angle, so an upgrade equal to the stock angle divides
		// by zero. This is the inverse of GetCarRollAngleFromWeightRatio.
		return _sideEquilibriumWeightRatio + angle * _maxRollWeightShiftRatio / (_maxRollWeightShiftAngle - _maxRollWeightShiftAngleDecrease);
	}
	
	// ratio - 0.5
	public float GetCarRollAngleFromWeightRatio(float ratio)
	{
		return (ratio - _sideEquilibriumWeightRatio) * (_maxRollWeightShiftAngle - _maxRollWeightShiftAngleDecrease)/ _maxRollWeightShiftRatio;
	}
	
	// Some post conditioning for the wheel setting
	private void VerifyWheelSpecs()
	{
		// Runs once in Start, before any upgrade is applied, so later upgrades that zero the roll
		// angle are not caught here.
		if (_wheelBase == 0)
		{
			EB.Debug.LogError("_cgToFrontAxleDistance or _cgToRearAxleDistance isn't set for the wheels");
		}
		
		if (_maxPitchWeightShiftRatio == 0)
		{
			EB.Debug.LogError("_maxPitchWeightShiftRatio isn't set for the wheels");
		}
		
		if (_maxRollWeightShiftAngle - _maxRollWeightShiftAngleDecrease== 0 || _maxRollWeightShiftRatio == 0)
		{
			EB.Debug.LogError("_maxRollWeightShiftAngle or _maxRollWeightShiftRatio isn't set for the wheels");
		}
	}
	
	////////////////////////////////////////////////////////////////
	// Upgrade values
	////////////////////////////////////////////////////////////////
	public void UpgradeWeight(float massDecrease)
	{
		_massDecrease = massDecrease;
	}
	
	public void UpgradeMaxWeightShiftAngle(float maxPitchWeightShiftAngleDecrease, float maxRollWeightShiftAngleDecrease)
	{
		_maxPitchWeightShiftAngleDecrease = maxPitchWeightShiftAngleDecrease;
		_maxRollWeightShiftAngleDecrease = maxRollWeightShiftAngleDecrease;
	}
}
