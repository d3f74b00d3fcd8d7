using UnityEngine;

/// <summary>
/// Reads the connected game controller. The type is what the setting DEVICE_CONTROLLERS (an
/// environment variable) names, e.g. KEYBOARD or KEYBOARD,MOUSE, and NONE without it; no button
/// is down and the sticks rest at the centre.
/// </summary>
public class EBGamepad : MonoBehaviour
{
    [System.Flags]
    public enum GAMEPAD_TYPE
    {
        NONE = 0,
        KEYBOARD = 1,
        MOUSE = 2,
        GAMEPAD = 4,
        EXTENDED_GAMEPAD = 8
    }

    public enum EB_GAMEPAD_BUTTON
    {
        BUTTON_A,
        BUTTON_Y
    }

    public static EBGamepad Instance { get; private set; }

    public event System.Action OnControllerConnectionChanged;

    public GAMEPAD_TYPE GamepadType { get; private set; }

    void Awake()
    {
        Instance = this;
        GamepadType = (GAMEPAD_TYPE)System.Enum.Parse(typeof(GAMEPAD_TYPE), System.Environment.GetEnvironmentVariable("DEVICE_CONTROLLERS") ?? "NONE");
    }

    public static GAMEPAD_TYPE TheGamepadType()
    {
        return Instance != null ? Instance.GamepadType : GAMEPAD_TYPE.NONE;
    }

    public bool ButtonDown(EB_GAMEPAD_BUTTON button)
    {
        return false;
    }

    public bool ButtonPressed(EB_GAMEPAD_BUTTON button)
    {
        return false;
    }

    public bool ButtonReleased(EB_GAMEPAD_BUTTON button)
    {
        return false;
    }

    public Vector2 DPad()
    {
        return Vector2.zero;
    }

    public Vector2 LeftStick()
    {
        return Vector2.zero;
    }

    public Vector2 RightStick()
    {
        return Vector2.zero;
    }
}
