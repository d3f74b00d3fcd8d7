/*
 * Drives nitrous and boost bursts by pushing extra torque into CarTorque's NOS and BOOST slots for
 * a limited time. Initialize finds CarTorque and CarGear under the parent object, CarEngine under
 * the root, and up to two particle systems under a "NOS" object. The Apply methods start timers,
 * add torque, turn off engine braking in top gear and play the particles. While the engine is on,
 * Update advances the timers, zeroes each torque slot when its time runs out and stops the
 * particles once nothing is active. Single and double NOS share one torque slot and one total
 * duration but keep separate timers.
 */
using UnityEngine;

public class CarNOS : MonoBehaviour
{
    public float _torqueIncrease = 150.0f;
    public float _NosDuration = 2.0f;
    public float _superNosAdditionalTorqueIncrease = 300;
    public float _superNosAdditionalDuration = 5;
    /// <summary>
    /// This is a per-gear multiplier indexed by the current gear. It is skipped when super NOS is
    /// active or when the gear is past the end of the array.
    /// </summary>
    public float[] _NosGearRatio = new float[7] { 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f };

    /// <summary>
    /// Set only by UpgradeNOS, which replaces both values. HasNOS treats either one being above
    /// zero as having NOS.
    /// </summary>
    private float _torqueUpgradeIncrease;

    private float _nosDurationIncrease;

    private bool _usingNOS = false;
    private bool _usingDoubleNOS = false;
    private float _currentNosDuration;
    private float _currentDoubleNosDuration;

    private bool _usingBoost;
    private float _boostDuration;
    private float _currentBoostDuration;

    /// <summary>
    /// This is only stored and exposed through the property.
    /// </summary>
    private float _perfectLaunchBoostIncPercentage = 0;

    private CarTorque _carTorque;
    private CarGear _carGear;
    private CarEngine _carEngine;

    // The two NOS bottle particle systems.
    private ParticleSystem _fx_nos1;
    private ParticleSystem _fx_nos2;

    /// <summary>
    /// These are rewritten on each activation. _superNosDuration stays in GetTotalDuration after
    /// NOS ends and is reset only by the next activation.
    /// </summary>
    private float _superNosTorque;
    private float _superNosDuration;

    private bool _isAI;
    private bool _doNotUseSuperNOS = false;

    // Use this for initialization
    void Start()
    {
        Initialize();
    }

    public void CopyFrom(CarNOS fromData)
    {
        _torqueIncrease = fromData._torqueIncrease;
        _NosDuration = fromData._NosDuration;
        _superNosAdditionalTorqueIncrease = fromData._superNosAdditionalTorqueIncrease;
        _superNosAdditionalDuration = fromData._superNosAdditionalDuration;
        // The multiplier array is shared by reference with the source component.
        _NosGearRatio = fromData._NosGearRatio;
    }

    public void SetAsAi()
    {
        _isAI = true;
    }

    public float PerfectLaunchBoostIncPercentage
    {
        get { return _perfectLaunchBoostIncPercentage; }
    }

    public void Initialize(bool doNotUseSuperNos = false)
    {
        _doNotUseSuperNOS = doNotUseSuperNos;

        _carTorque = EB.Util.GetObject(gameObject.transform.parent.gameObject, "CarTorque", true).GetComponent<CarTorque>();
        _carGear = EB.Util.GetObject(gameObject.transform.parent.gameObject, "CarGear", true).GetComponent<CarGear>();
        // The engine is searched from the root, unlike the two siblings above it, which are found
        // under the parent.
        _carEngine = gameObject.transform.root.gameObject.GetComponentInChildren<CarEngine>();

        // Which NOS bottles will I affect?
        Transform nosPrefab = EB.Util.GetObjectExactMatch(transform.root.gameObject, "NOS").transform;

        // Both particle systems are optional, and every later use checks them for null.
        if (nosPrefab != null && nosPrefab.childCount != 0)
        {
            // Assign particles.  Don't crash if they're missing.

            // Assign and initialize particleSystem for NOS bottle group 1.
            if (nosPrefab.GetChild(0) != null)
            {
                _fx_nos1 = nosPrefab.GetChild(0).particleSystem;

                // The pause helper is added only when it is missing, so calling Initialize again
                // does not add duplicates.
                if (_fx_nos1.GetComponent<PauseParticleSystem>() == null)
                {
                    _fx_nos1.gameObject.AddComponent<PauseParticleSystem>();
                }
            }

            // If there are more child game objects, assign and initialize their particle systems.
            if (nosPrefab.childCount > 1 && nosPrefab.GetChild(1) != null)
            {
                _fx_nos2 = nosPrefab.GetChild(1).particleSystem;

                if (_fx_nos2.GetComponent<PauseParticleSystem>() == null)
                {
                    _fx_nos2.gameObject.AddComponent<PauseParticleSystem>();
                }
            }
        }

        // This overwrites any earlier SetAsAi call, so marking the car as AI must happen after
        // Initialize, which Start also runs.
        _isAI = gameObject.transform.root.tag == "AI";
    }

    public bool HasNOS()
    {
        // Base NOS values alone do not count here. Only an upgrade or super NOS makes this true.
        if (_nosDurationIncrease > 0 ||
            _torqueUpgradeIncrease > 0 ||
            CanUseSuperNOS())
        {
            return true;
        }
        return false;
    }

    public bool UsingNOS
    {
        get { return _usingNOS || _usingDoubleNOS; }
    }

    // Update is called once per frame
    void Update()
    {
        if (_carEngine != null && _carEngine.EngineOn)
        {
            // The timers advance only while the engine is on, so switching it off freezes any
            // active burst. They are updated before the check below so that a burst ending this
            // frame stops its particles in the same frame.
            UpdateNOS(Time.deltaTime);
            UpdateBoost(Time.deltaTime);

            // Check whether or not NOS is in use.
            if (!_usingNOS && !_usingBoost && !_usingDoubleNOS)
            {
                // If the particle system is not null, stop it.  Don't crash if it's missing.
                if (_fx_nos1 != null && _fx_nos1.isPlaying)
                {
                    _fx_nos1.Stop();
                }
                if (_fx_nos2 != null && _fx_nos2.isPlaying)
                {
                    _fx_nos2.Stop();
                }
            }
        }
    }

    public void UpdateNOS(float deltaTime)
    {
        // Either active burst needs timing. This returns only when both are idle.
        if (!_usingNOS && !_usingDoubleNOS) return;

        if (_usingNOS)
        {
            _currentNosDuration += deltaTime;
        }

        if (_usingDoubleNOS)
        {
            _currentDoubleNosDuration += deltaTime;
        }
        // Cancel NOS after it has been active for defined duration.
        if (_usingNOS && _currentNosDuration > GetTotalDuration())
        {
            // The comparison is strict, so with a 2-second total the flag clears on the first
            // frame the timer passes 2.
            _usingNOS = false;
        }

        // Cancel NOS after it has been active for defined duration.
        if (_usingDoubleNOS && _currentDoubleNosDuration > GetTotalDuration())
        {
            _usingDoubleNOS = false;
        }

        if (!_usingNOS && !_usingDoubleNOS)
        {
            // Both bursts feed the single NOS slot, so it is cleared only after both have expired.
            // Engine braking still stays off if a boost is running.
            _carTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.NOS, 0.0f);
            ToggleEngineBrakingForce(true);
        }
    }

    private void UpdateBoost(float deltaTime)
    {
        if (!_usingBoost) return;

        _currentBoostDuration += deltaTime;
        // The boost uses its own duration, passed into ApplyBoost, rather than the NOS total.
        if (_currentBoostDuration > _boostDuration)
        {
            _usingBoost = false;
            _carTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.BOOST, 0.0f);
            ToggleEngineBrakingForce(true);
        }
    }

    private void ToggleEngineBrakingForce(bool enable)
    {
        // Enabling is refused while any burst is active. Disabling only happens in top gear, the
        // last index of the ratio array, so lower gears keep engine braking.
        if (enable)
        {
            // The Boost has a higher priority over single NOS
            if (!_usingBoost && !UsingNOS)
            {
                // Turn engine braking force back on
                _carTorque.ToggleEngineBrakingForce(true);
            }
        }
        else
        {
            // Only in the top gear
            if (_carGear.Gear == _carGear._gearRatio.Length - 1)
            {
                // Turn off engine braking force.  Allows car to match MaxSpeed higher than redline.
                _carTorque.ToggleEngineBrakingForce(false);
            }
        }
    }

    public float NosPercentageUsed
    {
        // This is the fraction of the total duration used so far. For example, 1 second of a
        // 2-second total gives 0.5.
        get { return Mathf.Clamp01(_currentNosDuration / GetTotalDuration()); }
    }

    public float DoubleNosPercentageUsed
    {
        get { return Mathf.Clamp01(_currentDoubleNosDuration / GetTotalDuration()); }
    }

    public void ApplyNOS()
    {
        // Calling this again while active neither restarts the timer nor adds torque.
        if (!_usingNOS)
        {
            _usingNOS = true;
            _currentNosDuration = 0;
            // If double NOS is already running, torque is already applied, so only this timer
            // starts. Overlapping bursts therefore keep the same torque and stretch its lifetime.
            if (!_usingDoubleNOS)
            {
                ApplyNosInternal();
            }

        }
    }

    public void ApplyDoubleNOS()
    {
        if (!_usingDoubleNOS)
        {
            _usingDoubleNOS = true;
            _currentDoubleNosDuration = 0;
            if (!_usingNOS)
            {
                ApplyNosInternal();
            }
        }
    }

    private void ApplyNosInternal()
    {
        bool bSuperNOSEnabled = false;
        // The super values are cleared first, so an earlier activation's extra torque and duration
        // do not carry over when super NOS is unavailable.
        _superNosTorque = 0;
        _superNosDuration = 0;

        if (CanUseSuperNOS())
        {
            bSuperNOSEnabled = true;
            _superNosTorque = _superNosAdditionalTorqueIncrease;
            _superNosDuration = _superNosAdditionalDuration;

            // One super NOS item is consumed on every activation that qualifies.
            Profile.UseDlcItem(Profile.DLC_TYPE.SUPER_NOS);
        }

        float gearMultiplier = 1.0f;
        // The gear multiplier applies only without super NOS. For example, 150 base plus 50
        // upgrade at a 1.2 multiplier gives 240, while with super NOS 150 + 50 + 300 gives 500
        // unscaled.
        if (!bSuperNOSEnabled && _carGear.Gear < _NosGearRatio.Length)
        {
            gearMultiplier = _NosGearRatio[_carGear.Gear];
        }
        // Torque Increase Effect
        float totalTorqueIncrease = _torqueIncrease + _torqueUpgradeIncrease + _superNosTorque;
        _carTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.NOS, totalTorqueIncrease * gearMultiplier);

        ToggleEngineBrakingForce(false);

        if (_fx_nos1 != null)
        {
            _fx_nos1.Play();
        }
        if (_fx_nos2 != null)
        {
            _fx_nos2.Play();
        }

        // transform.parent.root is the same object as transform.root, so this fires only for a car
        // whose root is named LOCATOR_PLAYER.
        if (transform.parent.root.name == "LOCATOR_PLAYER")
        {
            EB.Sequence.Component.Activate(gameObject, "OnNitrous", typeof(SequenceEvent_GameEvent));
        }
    }

    public void CancelNOS()
    {
        if (UsingNOS)
        {
            // Pushing both timers to the total makes the next UpdateNOS with a positive deltaTime
            // exceed it and clear the bursts. That cleanup only happens while the engine is on.
            float totalDuration = GetTotalDuration();
            _currentNosDuration = totalDuration;
            _currentDoubleNosDuration = totalDuration;
        }
    }
    public void ApplyBoost(float duration, float torqueIncrease)
    {
        // A boost that is already running is neither extended nor strengthened by another call.
        if (!_usingBoost)
        {
            _usingBoost = true;
            _currentBoostDuration = 0;
            _boostDuration = duration;

            _carTorque.UpgradeTorque(CarTorque.TORQUE_UPGRADE_TYPE.BOOST, torqueIncrease);

            ToggleEngineBrakingForce(false);

            if (_fx_nos1 != null)
            {
                _fx_nos1.Play();
            }
            if (_fx_nos2 != null)
            {
                _fx_nos2.Play();
            }
        }
    }

    public void UpgradeNOS(float torqueUpgradeIncrease, float nosDurationIncrease)
    {
        _torqueUpgradeIncrease = torqueUpgradeIncrease;
        _nosDurationIncrease = nosDurationIncrease;
    }

    /// <summary>
    /// This excludes super NOS torque, which is added only inside ApplyNosInternal.
    /// </summary>
    public float GetTotalTorqueIncrease()
    {
        return _torqueIncrease + _torqueUpgradeIncrease;
    }
    public float GetTotalDurationIncrease()
    {
        return _NosDuration + _nosDurationIncrease;
    }

    public float GetTotalDuration()
    {
        // Unlike GetTotalDurationIncrease, this includes the super NOS extension. For example, 2 +
        // 1 + 5 gives 8 seconds.
        return _NosDuration + _nosDurationIncrease + _superNosDuration;
    }

    public void UpgradePerfectLaunchBoostIncPercentage(float perfectLaunchBoostIncPercentage)
    {
        _perfectLaunchBoostIncPercentage = perfectLaunchBoostIncPercentage;
    }

    public bool CanUseSuperNOS()
    {
        // AI cars and edit mode never get super NOS. The race override wins next, then an owned
        // item once the boss pink-slip expiry time has passed, and finally a boss pink-slip race.
        // _doNotUseSuperNOS blocks only that last case.
        if (!Application.isPlaying || _isAI)
        {
            return false;
        }

        if (RaceManager.Instance.EnableSuperNOS)
        {
            return true;
        }

        if (EB.Time.Now >= Profile.Instance.GetBossPinkSlipExpiryTime(Profile.Instance.GetLastCompletedStoryClass())
            && Profile.DlcItemOwned(Profile.DLC_TYPE.SUPER_NOS))
        {
            return true;
        }

        return (RaceDB.GetRaceMode(Profile.Instance.CurrentRaceId) == RaceDB.RACE_MODE.BOSS_PINK_SLIP
            && Profile.DlcItemOwned(Profile.DLC_TYPE.SUPER_NOS)
            && !_doNotUseSuperNOS);
    }

    public bool CanUseDoubleNOS()
    {
        // Double NOS depends only on the race manager flag, so AI cars can use it.
        if (!Application.isPlaying)
        {
            return false;
        }

        return RaceManager.Instance.EnableDoubleNOS;
    }
}
