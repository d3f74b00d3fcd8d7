// The shift prompt states GameHud.ToggleShiftFeedback takes: clear, get ready, shift now, late.
public static class ShiftProgressType
{
    public const int Waiting = 0;
    public const int Charging = 1;
    public const int Ready = 2;
    public const int LateShift = 3;
}
