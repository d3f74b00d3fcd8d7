/*
 * Confirms quitting the game. OnYes shows a blank downloading popup, sends and flushes a quit
 * telemetry event with both fuel balances, then kills the process one second later. OnCancel just
 * closes the popup.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections;

public class BackConfirmationUI : MonoBehaviour
{
    void Start()
    {
        _quitting = false;
    }
    void OnYes()
    {
        // _quitting makes later presses do nothing, so the popup, the telemetry and the kill timer
        // are issued once.
        if (!_quitting)
        {
            GameObject downloadingObject = ScreenManager.Instance.OpenPopup("DownloadingUI");
            DownloadingUI downloader = downloadingObject.GetComponent<DownloadingUI>();
            if (downloader != null)
            {
                downloader.DisableSetAlphaBackOnDisable = true;
            }
            EB.UIUtils.SetLabelContents(downloadingObject, "Label", string.Empty);

            //send telemetry event
            Hashtable data = new Hashtable();
            data["pveFuelBalance"] = Profile.Instance.Energy;
            data["pvpFuelBalance"] = Profile.Instance.OnlineFuel;

			string message = "game/quit";
            Telemetry.Event(message, EB.Debug.Level.INFO, data);
            Telemetry.Flush();

            // The kill is deferred by 1000 ms, so the flush and the popup get that second before
            // the process ends.
            EB.Coroutines.SetTimeout( () => { Process.GetCurrentProcess().Kill(); }, 1000);
            _quitting = true;
        }
    }

    void OnCancel()
    {
        ScreenManager.Instance.ClosePopup();
    }
   
    bool _quitting;
}
