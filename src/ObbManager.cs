using System;
using System.Collections;
using System.IO;
using UnityEngine;

// Finds the expansion file (main.<version>.<package>.obb) beside the app's data; the content is
// mounted when one is there. Without one, the content would have to be fetched into that folder,
// which needs the space asked for.
public class ObbManager
{
    readonly decimal _requiredBytes;

    public Action<string> ProgessCallback;
    public bool IsMounted { get; private set; }
    public string Error { get; private set; }

    public ObbManager(decimal requiredBytes)
    {
        _requiredBytes = requiredBytes;
    }

    public IEnumerator Check()
    {
        IsMounted = false;
        Error = null;
        string folder = Application.persistentDataPath;
        if (ProgessCallback != null)
        {
            ProgessCallback("ID_UI_LOADING");
        }
        yield return null;

        if (Directory.Exists(folder) && Directory.GetFiles(folder, "main.*.obb").Length > 0)
        {
            IsMounted = true;
            yield break;
        }
        DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder)));
        if (drive.AvailableFreeSpace < _requiredBytes)
        {
            Error = "ID_SPARX_CONTENT_FAILED";
        }
    }
}
