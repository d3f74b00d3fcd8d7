using UnityEngine;

using Hashtable = System.Collections.Hashtable;
using ArrayList = System.Collections.ArrayList;

#if !UNITY_IPHONE
public class DebugStatInfo : MonoBehaviour {
    public static bool Show { get; set; }

    void Start() {
        this.useGUILayout = false;
    }
}
#endif
