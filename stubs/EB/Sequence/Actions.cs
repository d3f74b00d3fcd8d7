// Replacement for the studio's EB framework: the action base as seen from namespace EB.Sequence.Actions, where the
// game's actions write `: Action` (EB.Action, a delegate, would otherwise be found first).
namespace EB.Sequence.Actions
{
    public abstract class Action : Runtime.Action
    {
    }
}
