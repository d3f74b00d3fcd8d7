/*
 * Draws a full-screen debug launcher with immediate-mode GUI. OnGUI rebuilds its horizontal rows
 * every frame, centred by flexible space. Server buttons set Setup.ApiEndPoint and load the boot
 * scene. Other buttons set static debug flags that other code reads. A language grid writes its
 * selection to Setup.Locale on every frame. A numeric field sets the daily-race period, and the
 * bottom label shows the version.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

using Hashtable = System.Collections.Hashtable;
using ArrayList = System.Collections.ArrayList;
using Task = EB.Tasks.Task;
using TaskUtils = EB.Tasks.TaskUtils;
using Strand = EB.Tasks.Strand;
using Semaphore = EB.Tasks.Semaphore;

public class Selector : MonoBehaviour {

    int _language = 0;
    /// <summary>
    /// Default day length in seconds: 86400, which is 24 hours.
    /// </summary>
    int _dayPeriod = 86400;

    List<string> languages = new List<string>();
    List<EB.Language> languageValues = new List<EB.Language>();

    /// <summary>
    /// One button per entry is drawn; each sets the endpoint to https plus that host.
    /// </summary>
    string[] localIps = new string[]{ "127.0.0.1", "10.210.0.57", "10.210.0.37", "10.210.0.26", "10.210.0.30"};

    void Update() {

    }

    /// <summary>
    /// Returns the parsed text if it is an integer, otherwise the previous value. The field is
    /// redrawn from the returned value each frame, so text that fails to parse is reverted on the
    /// next repaint.
    /// </summary>
    int IntField(int value, params GUILayoutOption[] options)
    {
        string str = GUILayout.TextField(value.ToString(), options);
        int i;
        if (int.TryParse(str, out i))
        {
            return i;
        }
        return value;
    }

    void OnGUI()
    {
        // Row widths are fractions of two-thirds of the screen, and buttons are one-seventh of the
        // screen height.
        float width = Screen.width / 1.5f;
        int height = Screen.height / 7;

        GUILayout.BeginArea(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height));

        GUILayout.BeginVertical();

        GUILayout.FlexibleSpace();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        int splitCount = 3;
        // Each server button is width / 3 wide and changes the endpoint before the boot scene
        // loads.
        if (GUILayout.Button("Staging", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
            Setup.ApiEndPoint = "https://api-staging.game.example";
            Application.LoadLevel("1_boot");
        }
        if (GUILayout.Button("Development", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
            Setup.ApiEndPoint = "https://api-dev.game.example";
            Application.LoadLevel("1_boot");
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        foreach (string ip in localIps) {
          // The width is shared equally, so five hosts get width / 5 each.
          if (GUILayout.Button(ip, GUILayout.Width(width / localIps.Length), GUILayout.Height(height)))
          {
              Setup.ApiEndPoint = "https://" + ip;
              Application.LoadLevel("1_boot");
          }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        splitCount = 7;
        
        if (GUILayout.Button("New UDID", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
            // Player prefs are deleted before a new identifier is made. The prefs are then saved
            // and the new value is logged.
            DebugMenu.DeletePlayerPrefs();
            string udid = Device.NewUniqueIdentifier();
            PlayerPrefs.Save();
            EB.Debug.Log("udid: " + udid);
        }

        if (GUILayout.Button("Set All Tutorials\nCompleted", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
            DebugSettings.SkipTutorials = true;
        }

        if (GUILayout.Button("Unlock All", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
            DebugSettings.UnlockAll = true;
        }

        if (GUILayout.Button("Rainbow", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
            EB.Localizer.ShowStatuses = true;
        }

        if (GUILayout.Button("Show IDs", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
            EB.Localizer.ShowStringIds = true;
        }

        if (GUILayout.Button("WebView", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
          ScreenManager.OpenWebView(ScreenManager.PageType.TournamentInfo, true);
        }

        if (GUILayout.Button("Show TrialPay", GUILayout.Width(width / splitCount), GUILayout.Height(height)))
        {
          GarageUI.debugForceShowTrialPay = true;
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        // Six columns of language names, twice the button height. The index selects the matching
        // entry in languageValues.
        _language = GUILayout.SelectionGrid(_language, languages.ToArray(), 6, GUILayout.Height(height * 2), GUILayout.Width(width));

        // Written on every repaint rather than on a change, so the forced language always follows
        // the grid.
        Setup.Locale = languageValues[_language];
        Setup.ForceSelectLanguage = true;

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        GUILayout.Label("Length of Day (seconds) for Daily Races");
        _dayPeriod = IntField(_dayPeriod, GUILayout.Width(width / 4), GUILayout.MinHeight(50));
        if (GUILayout.Button("Set Length of Day", GUILayout.Width(width / 4), GUILayout.MinHeight(50)))
        {
            // The period is applied only when the button is pressed, not while typing.
            DailyRaceManager.DailyRacesPeriod = _dayPeriod;
        }

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();        

        GUILayout.FlexibleSpace();

        string verDesc = "Version: " + EB.Version.GetVersion();
        string buildInfo = EB.Version.GetBuildInfo();
        if (!String.IsNullOrEmpty(buildInfo))
        {
            // Only the first line of the build info is shown under the version.
            verDesc += "\n" + buildInfo.Split(new char[] { '\n' })[0];
        }
        
        GUILayout.Label(verDesc);

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
}
