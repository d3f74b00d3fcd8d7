// Stand-in for the OpenX ads plugin: OpenXManager. Interstitial ads are created and shown as nothing; nothing is granted.
using UnityEngine;

public enum ClosePosition
{
    TOP_RIGHT,
}

public partial class OpenXManager : MonoBehaviour
{
    public static OpenXManager Instance { get; private set; }

    public int UserLevel { get; set; }
    public bool TutorialComplete { get; set; }

    void Awake()
    {
        Instance = this;
    }

    public void CreateInterstitial(string host, string adUnitPortrait, string adUnitLandscape, float closeButtonScale, ClosePosition closePosition)
    {
    }

    public void ShowInterstitial()
    {
    }
}
