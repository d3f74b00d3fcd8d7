// Replacement for the studio's EB framework: EB.Tasks names (the game only imports them).
namespace EB.Tasks
{
    public class Task
    {
    }

    public static class TaskUtils
    {
    }

    public class Strand
    {
    }

    public class Semaphore
    {
    }
}
