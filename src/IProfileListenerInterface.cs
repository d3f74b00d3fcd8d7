// Told when the profile has been (re)loaded for a login.
public interface IProfileListenerInterface
{
    void Reset();
}
