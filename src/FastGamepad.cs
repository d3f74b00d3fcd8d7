/// <summary>
/// The game's controls on a game controller. None can be connected here, so no control is pressed
/// and the car is not turned.
/// </summary>
public class FastGamepad
{
    public static readonly FastGamepad Instance = new FastGamepad();

    public static bool ActivateButtonDown()
    {
        return false;
    }

    public static bool ActivateButtonPressed()
    {
        return false;
    }

    public bool OKPressed()
    {
        return false;
    }

    public bool NitrousPressed()
    {
        return false;
    }

    public bool DoubleNitrousPressed()
    {
        return false;
    }

    public bool LaunchPressed()
    {
        return false;
    }

    public bool DriftPressed()
    {
        return false;
    }

    public bool DriftReleased()
    {
        return false;
    }

    public bool ShiftUpPressed()
    {
        return false;
    }

    public bool ShiftDownPressed()
    {
        return false;
    }

    public float GetCarRotation()
    {
        return 0f;
    }
}
