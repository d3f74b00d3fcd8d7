/*
 * Drives the finish-line particle effects from race state. Start looks up the start and end flare
 * groups under this object, plays the first and stops the second. Update stops the start group a
 * fixed delay after the race begins. It also plays the end group once the player car reaches the
 * last lap. Each switch happens once, guarded by its own flag.
 */
using UnityEngine;
using EB.Sequence;

using Hashtable = System.Collections.Hashtable;
using ArrayList = System.Collections.ArrayList;

public class FinishLineFlareManager : MonoBehaviour {

    GameObject _flaresStart;
    GameObject _flaresEnd;
    bool _flaresStartOn = true;
    bool _flaresEndOn = false;
    /// <summary>
    /// Seconds after RaceStarted before the start flares stop.
    /// </summary>
    float _flaresStartDelayUntilOff = 4.0f;
    float _startTimer;
    PlayerController _pc;
    GameObject _locatorPlayer;

	// Use this for initialization
	void Start ()
    {
        _flaresStart = EB.Util.GetObjectExactMatch(this.gameObject, "FlaresStart");
        _flaresEnd = EB.Util.GetObjectExactMatch(this.gameObject, "FlaresEnd");

        EnableFlares(_flaresStart, true);
        EnableFlares(_flaresEnd, false);
	}

	// Update is called once per frame
	void Update () {
        // turn the start flares off shortly after the race starts, and the end flares on at the final lap
        if(RaceManager.Instance != null)
        {
            if (_flaresStartOn)
            {
                if (RaceManager.Instance.RaceStarted)
                {
                    // The timer advances only while the race is started, so the 4 s count begins
                    // at the start.
                    _startTimer += Time.deltaTime;
                    if(_startTimer >= _flaresStartDelayUntilOff)
                    {
                        if (_flaresStart != null)
                            EnableFlares(_flaresStart, false);
                        // Cleared even when the object is missing, so this branch stops running.
                        _flaresStartOn = false;
                    }
                }
            }

            if(!_flaresEndOn)
            {
                // The player locator is found on one frame; the controller is fetched from it on
                // later frames. This repeats each frame until the end flares turn on.
                if (_locatorPlayer == null)
                    _locatorPlayer = GameObject.Find("LOCATOR_PLAYER");
                else
                    _pc = _locatorPlayer.GetComponentInChildren<PlayerController>();

                // The last lap is one less than the number of gate times; with 3 entries, lap 2
                // triggers the flares.
                if (_pc != null && _pc.CurrentLap == (RaceManager.Instance.RaceData.heistGateTimes.Length - 1))
                {
                    if (_flaresEnd != null)
                        EnableFlares(_flaresEnd, true);
                    _flaresEndOn = true;
                }
            }
        }
	}

    void EnableFlares(GameObject parentGO, bool enable)
    {
        if (parentGO == null)
        {
            EB.Debug.LogWarning("Flare object does not exist.");
            return;
        }

        // Plays or stops every particle system under the given object.
        ParticleSystem[] flares = parentGO.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem flare in flares)
        {
            if (enable)
            {
                flare.Play();
            }
            else
            {
                flare.Stop();
            }
        }

        // The parent's own particle system is also switched through the component shortcut.
        if (parentGO.particleSystem != null)
        {
            if (enable)
            {
                parentGO.particleSystem.Play();
            }
            else
            {
                parentGO.particleSystem.Stop();
            }
        }
    }
}
