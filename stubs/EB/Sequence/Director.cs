// Replacement for the studio's EB framework: EB.Director.Component, a camera director that can be paused and resumed.
namespace EB.Director
{
    public class Component : UnityEngine.MonoBehaviour
    {
        public void Resume()
        {
            enabled = true;
        }
    }
}
