/*
 * Shows a frames-per-second readout and keeps a running average that a race can switch on and off.
 * Each frame, Update counts frames and recomputes the rate once per interval; it also folds that
 * rate into the race average while capture is on. When DebugSettings.FpsOn is set, Update keeps
 * retrying Init until the label object exists, then writes the rate into it. When the flag is
 * cleared, Update destroys the label again. Awake publishes the newest component as Instance.
 */
using System;
using UnityEngine;

using Hashtable = System.Collections.Hashtable;
using ArrayList = System.Collections.ArrayList;

public class FPSHUD : MonoBehaviour {

    /// <summary>
    /// Seconds between rate samples, measured in real time, so time scaling does not affect the
    /// readout.
    /// </summary>
    public float _updateInterval = 0.5f;

    private float _lastInterval;
    private int _frames;
    private float _fps;

    /// <summary>
    /// Mean of the samples taken while capture is on, with _totalCapturedRaceFps as the sample
    /// count.
    /// </summary>
    private float _avgRaceFps;
    private bool _captureAvgRaceFps;
    private int _totalCapturedRaceFps;

    GameObject screen;

    public static FPSHUD Instance {
        // return the singleton of this class
        get;
        private set;
    }

    void Awake() {
        Instance = this;
    }

    void Start () {
        _lastInterval = Time.realtimeSinceStartup;
        _frames = 0;
        useGUILayout = false;
    }

    void Init() {
        if (DebugSettings.FpsOn) {
            _lastInterval = Time.realtimeSinceStartup;
            _frames = 0;

            // Init is called from Update every frame the label is missing. It reuses an existing
            // child under the panel before loading and instantiating the prefab.
            GameObject panel = EB.Util.GetObject(ScreenManager.Instance.gameObject, "Panel");
            if (panel != null) {
                string key = "Misc/fpsHUD";
                screen = EB.Util.GetObjectExactMatch(panel, key);
                if (screen == null) {
                    GameObject object_prefab = Resources.Load(key) as GameObject;
                    screen = UnityEngine.Object.Instantiate(object_prefab) as GameObject;
                    screen.transform.parent = panel.transform;
                    screen.transform.localScale = Vector3.one;
                    screen.transform.localPosition = Vector3.zero;

                    screen.name = object_prefab.name;

                    // Keeps the label alive across scene loads.
                    DontDestroyOnLoad(screen);
                }
            }
        }
    }

    void Update() {
	    ++_frames;
	    float timeNow = Time.realtimeSinceStartup;
	    if( timeNow > _lastInterval + _updateInterval) {
		    // For example, 30 frames over 0.5 s gives 60.
		    _fps = _frames / (timeNow-_lastInterval);
		    _frames = 0;
		    _lastInterval = timeNow;

		    if( _captureAvgRaceFps) {
			    // Incremental mean: an average of 50 over 2 samples plus a new 60 gives (100 + 60)
			    // / 3 ≈ 53.33.
			    _avgRaceFps = (_avgRaceFps * _totalCapturedRaceFps + _fps) / (_totalCapturedRaceFps + 1);
			    ++_totalCapturedRaceFps;
		    }
	    }

        if (DebugSettings.FpsOn) {
            if (screen != null) {
                EB.UIUtils.SetLabelContents(screen, _fps.ToString("f2"));
            } else {
                Init();
            }
        } else {
            if (screen != null) {
                Destroy(screen);
                screen = null;
            }
        }
    }
    public float FPS {
        get { return _fps; }
    }
    public float AverageRaceFPS {
        get { return _avgRaceFps; }
    }
    public void ToggleCaptureAverageRaceFps(bool capture) {
        // Resets only on an off-to-on change, so repeated true calls keep adding to the same
        // average.
        if( _captureAvgRaceFps == false && capture) {
            _totalCapturedRaceFps = 0;
            _avgRaceFps = 0;
        }
        _captureAvgRaceFps = capture;
    }
}
