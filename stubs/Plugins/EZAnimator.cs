// Replacement for EZ GUI's animation helpers: EZAnimator, the hidden object whose Update steps every running EZAnimation.
using UnityEngine;

public partial class EZAnimator : MonoBehaviour
{
    static EZAnimator _instance;

    internal static void Ensure()
    {
        if (_instance == null)
        {
            var go = new GameObject("EZAnimator");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<EZAnimator>();
        }
    }

    void Update()
    {
        EZAnimation.Tick();
    }
}
