/// <summary>
/// Something the pause menu stops and restarts (animations, particles, UV scrolls).
/// </summary>
public interface IPausable
{
    void Pause();
    void Resume();
}
