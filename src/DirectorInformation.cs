/// <summary>
/// Shared state of the race cameras: whether the director is paused and whether it blends to the next camera.
/// </summary>
public static class DirectorInformation
{
    public static bool Paused { get; set; }
    public static bool LerpToNextCamera { get; set; }
}
