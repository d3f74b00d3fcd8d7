using UnityEngine;

// The race HUD's gas pedal: pressing and letting go of it reach the race's HUD manager, which revs the engine before
// the start and drives a drift.
public class GasPedal : MonoBehaviour
{
    void OnPress(bool pressed)
    {
        SequenceAction_HudManager hudManager = RaceManager.Instance.HUDManager;
        if (hudManager != null)
        {
            hudManager.OnGasPedalPressed(pressed);
        }
    }
}
