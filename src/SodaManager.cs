using EB.Sparx;

// The player-rewards service behind the top bar's rewards button. No such service answers here, so
// nothing ever waits there for the player and there is no page to open.
public class SodaManager : SubSystem
{
    public bool ShouldShowBomb { get; private set; }

    public void ShowUI()
    {
        EB.Debug.Log("SodaManager: no rewards service");
    }
}
