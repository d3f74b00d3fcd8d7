// Stand-in for the OtherLevels push-notification plugin: OtherLevelsPlugin. It registers nothing and sends nothing.
using UnityEngine;

public partial class OtherLevelsPlugin : MonoBehaviour
{
    public static bool enabledInTuning;

    public static OtherLevelsPlugin Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void InitSettings(string appId, string channel, string auth)
    {
    }
}
