using UnityEngine;

/// <summary>
/// Receives the links a web page opens. The open page sets ExecuteOnURL; a link is handed to it.
/// </summary>
public class WebViewCallbacks : MonoBehaviour
{
    public static EB.Action<string> ExecuteOnURL;

    public static void ForceExecuteOnUrl(string url)
    {
        if (ExecuteOnURL != null)
        {
            ExecuteOnURL(url);
        }
    }
}
