using UnityEngine;


public class CarSuspension : MonoBehaviour
{
    public enum FLIGHT_DYNAMIC_FORCE
    {
        PITCH,
        ROLL,

        COUNT
    }

    public struct BouncingBlock
    {
        public float curLocation;
        public float velocity;
    }

    public struct Ground
    {
        public float initialLocation;
        public float curLocation;
        public float prevLocation;
        public float velocity;
    }

    public float _springEquilibriumValue = 0.5f;

    /// <summary>
    /// Stored negative so that force = k * displacement already points back toward equilibrium.
    /// </summary>
    public float _stiffness = -43f; // Spring constant k. 

    public float _dampingFactor = -10f; // Damping factor b. 

    public float _mass = 3.5f;

    public float _frequency;
    private float _curTime;

    public float _animationWeight = 1.0f;

    /// <summary>
    /// Both arrays are indexed by FLIGHT_DYNAMIC_FORCE: 0 is pitch and 1 is roll.
    /// </summary>
    private BouncingBlock[] _blocks = new BouncingBlock[2];
    private Ground[] _grounds = new Ground[2]; // 2 The ground that the car is suppose to bounce on 

    public void CopyFrom(CarSuspension fromData)
    {
        _springEquilibriumValue = fromData._springEquilibriumValue;
        _stiffness = fromData._stiffness;
        _dampingFactor = fromData._dampingFactor;
        _frequency = fromData._frequency;
        _mass = fromData._mass;
        _animationWeight = fromData._animationWeight;
    }

    public float SpringEquilibriumValue
    {
        get {return _springEquilibriumValue;}
        set {_springEquilibriumValue = value;}
    }

    public float SpringStiffness
    {
        get { return _stiffness; }
        set { _stiffness = value; }
    }

    public float SpringDampingFactor
    {
        get { return _dampingFactor; }
        set { _dampingFactor = value; }
    }

    public float Mass
    {
        get { return _mass; }
        set { _mass = value; }
    }

    public float CurrentPitchValue
    {
        get { return _blocks[(int)FLIGHT_DYNAMIC_FORCE.PITCH].curLocation; }
    }

    public float CurrentRollValue
    {
        get { return _blocks[(int)FLIGHT_DYNAMIC_FORCE.ROLL].curLocation; }
    }

    public void Initialize()
    {
        for (int index = 0; index < (int)CarSuspension.FLIGHT_DYNAMIC_FORCE.COUNT; ++index)
        {
            _grounds[index].curLocation = 0;
            _grounds[index].prevLocation = 0;
            _grounds[index].initialLocation = 0;
            // The body starts at rest, sitting one equilibrium offset above the ground.
            _blocks[index].curLocation = _grounds[index].curLocation + _springEquilibriumValue;
            
        }
    }

    public void ApplyForce(FLIGHT_DYNAMIC_FORCE forceType, float force)
    {
        // This sets the position directly instead of adding a force. Velocity is kept, and the
        // spring pulls the body back on later updates.
        _blocks[(int)forceType].curLocation = force;
    }

    /*  Simulate Newton's second law of motion.
          F = ma  
          F = the sum of all forces acting on a body.
          m = the mass of body.
          a = accelaration.
  
          Hooke's law.
          F = -kx
          F = restoring force that conplies with Hooke's law of elasticity.
          k = stiffness constant (measured in lb/in hence newtons/meter).
          x = offset or displacement to ground level.
  
          v = velecity.
          b = damping factor. force opposing the spring. equals dv.
  
          x = ma + kx + bv  
          a = ( -kx - bv ) / m
    */
    public void UpdateSuspension()
    {
        _curTime += Time.deltaTime;

        // Skipped when the frame time is zero, to avoid dividing by zero in the ground velocity.
        // _curTime still advances before the check.
        if (Time.deltaTime > 0)
        {
            float force;
            float dampingForce;

            for (int index = 0; index < (int)CarSuspension.FLIGHT_DYNAMIC_FORCE.COUNT; ++index)
            {
                // Update ground location.  Normalize force to frequency per second instead of every update.
                _grounds[index].prevLocation = _grounds[index].curLocation;
                // The ground follows a sine with amplitude 70 at _frequency cycles per second. A
                // _frequency of 0 keeps the ground flat.
                _grounds[index].curLocation = _grounds[index].initialLocation + 70 * Mathf.Sin(2 * Mathf.PI * _frequency * _curTime);
                _grounds[index].velocity = (_grounds[index].curLocation - _grounds[index].prevLocation) / Time.deltaTime;

                force = _stiffness * (_blocks[index].curLocation - _grounds[index].curLocation - _springEquilibriumValue);
                dampingForce = _dampingFactor * (_blocks[index].velocity - _grounds[index].velocity);

                float accelaration = (force + dampingForce) / _mass;
                // This is semi-implicit Euler: velocity is updated first, and the new velocity
                // moves the position.
                _blocks[index].velocity = _blocks[index].velocity + accelaration * Time.deltaTime; // velocity = acceleration * time (under H = x+vt).  .

                // displacement (x) = velocity (v) * time (t).  = time (t) * velocity (v).  (under H = x+vt).  
                _blocks[index].curLocation = _blocks[index].curLocation + _blocks[index].velocity * Time.deltaTime; // displacement = velocity * time
            }
        }
    }
}
