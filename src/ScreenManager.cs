using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lives on the UI root. Opens the views "UI/name" under it as screens, popups or persistent
/// screens, keeps them in opening order and sends them their open, close and back messages.
/// </summary>
public class ScreenManager : MonoBehaviour
{
    public enum PopupType
    {
        Message,
        TournamentStarted,
        TournamentEnded
    }

    public enum PageType
    {
        TournamentInfo,
        Prizes,
        Messages,
        RaceWarsLeaderboard
    }

    public static ScreenManager Instance { get; private set; }

    // Queued popups open only while this is on and no popup or loading screen is up.
    public bool EnableQueue { get; set; }

    readonly List<GameObject> _screens = new List<GameObject>();
    readonly List<GameObject> _popups = new List<GameObject>();
    readonly List<GameObject> _persistent = new List<GameObject>();
    readonly Queue<string> _queue = new Queue<string>();
    GameObject _blocking;
    LoadingUI _loading;
    bool _loadingOn;
    GameObject _webView;

    public bool PopupOpen
    {
        get { return _popups.Count > 0; }
    }

    public bool BlockingOperationUIIsOpen
    {
        get { return _blocking != null; }
    }

    void Awake()
    {
        Instance = this;
        EnableQueue = true;
        DontDestroyOnLoad(gameObject);
        _loading = Open("LoadingUI").GetComponent<LoadingUI>();
    }

    void Update()
    {
        if (EnableQueue && _queue.Count > 0 && _popups.Count == 0 && !_loadingOn)
        {
            OpenPopup(_queue.Dequeue());
        }
        // The device's back key closes the web view, else goes to the top popup, else the top screen, unless input is
        // blocked.
        if (Input.GetKeyDown(KeyCode.Escape) && _webView != null)
        {
            CloseWebView();
        }
        else if (Input.GetKeyDown(KeyCode.Escape) && _blocking == null && !_loadingOn)
        {
            GameObject top = _popups.Count > 0 ? GetActivePopup() : GetActiveScreen();
            if (top != null)
            {
                top.SendMessage("OnBackClicked", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    // The race's results open as "ResultsUI" from the view of the race mode's results screen.
    GameObject Open(string name)
    {
        GameObject view = (GameObject)Resources.Load("UI/" + (name == "ResultsUI" ? ResultsUI.ScreenForRace() : name));
        if (view == null)
        {
            throw new System.ArgumentException("ScreenManager: no view UI/" + name);
        }
        GameObject go = NGUITools.AddChild(gameObject, view);
        go.name = name;
        return go;
    }

    // A view matches by its name or by the class name of one of its scripts (popups close themselves by class).
    static GameObject Find(List<GameObject> list, string name)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].name == name)
            {
                return list[i];
            }
            foreach (MonoBehaviour script in list[i].GetComponents<MonoBehaviour>())
            {
                if (script.GetType().ToString() == name)
                {
                    return list[i];
                }
            }
        }
        return null;
    }

    static GameObject Top(List<GameObject> list)
    {
        return list.Count > 0 ? list[list.Count - 1] : null;
    }

    // The animate flag picks the opening transition; views open at once here.
    public GameObject OpenScreen(string name, bool animate = true)
    {
        GameObject go = Open(name);
        _screens.Add(go);
        go.SendMessage("OnOpenScreen", SendMessageOptions.DontRequireReceiver);
        return go;
    }

    // A popup stands in front of every screen, whenever it was opened: nearer to the UI camera than the screens that
    // pull themselves forward (LoginNameUI to -290).
    public GameObject OpenPopup(string name, bool animate = true)
    {
        GameObject go = Open(name);
        go.transform.localPosition = new Vector3(0f, 0f, -300f);
        _popups.Add(go);
        go.SendMessage("OnOpenPopup", SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnOpenScreen", SendMessageOptions.DontRequireReceiver);
        return go;
    }

    public void QueuePopup(string name)
    {
        _queue.Enqueue(name);
    }

    void CloseScreen(List<GameObject> list, GameObject go)
    {
        list.Remove(go);
        go.SendMessage("OnCloseScreen", SendMessageOptions.DontRequireReceiver);
        Destroy(go);
    }

    void ClosePopup(GameObject go)
    {
        _popups.Remove(go);
        go.SendMessage("OnCloseScreen", SendMessageOptions.DontRequireReceiver);
        Destroy(go);
        // The start-up popup sequence waits for its popup to close.
        if (PopupSequenceManager.Instance != null)
        {
            PopupSequenceManager.Instance.OnPopupClosed(go.name);
        }
    }

    public void CloseScreen()
    {
        if (_screens.Count > 0)
        {
            CloseScreen(_screens, Top(_screens));
        }
    }

    public void CloseScreen(string name)
    {
        GameObject go = Find(_screens, name);
        if (go != null)
        {
            CloseScreen(_screens, go);
        }
    }

    public void ClosePopup()
    {
        if (_popups.Count > 0)
        {
            ClosePopup(Top(_popups));
        }
    }

    public void ClosePopup(string name)
    {
        GameObject go = Find(_popups, name);
        if (go != null)
        {
            ClosePopup(go);
        }
    }

    public void CloseAllScreens()
    {
        while (_screens.Count > 0)
        {
            CloseScreen();
        }
    }

    public void CloseAllPopups()
    {
        while (_popups.Count > 0)
        {
            ClosePopup();
        }
    }

    // The social pages are popups that close themselves through here.
    public void CloseSocial()
    {
        ClosePopup();
    }

    public GameObject GetScreen(string name)
    {
        return Find(_screens, name);
    }

    public GameObject GetPopup(string name)
    {
        return Find(_popups, name);
    }

    public GameObject FindScreen(string name, bool includePersistent = false)
    {
        GameObject go = Find(_screens, name) ?? Find(_popups, name);
        return go == null && includePersistent ? Find(_persistent, name) : go;
    }

    // A popup over the screens is the active one: the start-up popups wait while the player has one open.
    public GameObject GetActiveScreen()
    {
        return Top(_popups) ?? Top(_screens);
    }

    public GameObject GetActivePopup()
    {
        return Top(_popups);
    }

    public bool IsScreenOpen(string name)
    {
        return GetScreen(name) != null;
    }

    public bool IsPopupOpen(string name)
    {
        return GetPopup(name) != null;
    }

    // Persistent screens (top bar, panels) stay up while screens come and go; opening one twice keeps the first.
    public void AddPersistentScreen(string name, float delay)
    {
        if (Find(_persistent, name) == null)
        {
            GameObject go = Open(name);
            _persistent.Add(go);
            go.SendMessage("OnOpenScreen", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void RmvPersistentScreen(string name)
    {
        GameObject go = Find(_persistent, name);
        if (go != null)
        {
            CloseScreen(_persistent, go);
        }
    }

    public void ClearPersistentScreens()
    {
        while (_persistent.Count > 0)
        {
            CloseScreen(_persistent, Top(_persistent));
        }
    }

    public void ShowError(string error, EB.Action<PopupScript.CALLBACK_BUTTON> callback = null, bool showOopsTitle = true)
    {
        OpenError(error, callback, showOopsTitle);
    }

    public void ShowError(string error, EB.Action<PopupScript.CALLBACK_BUTTON> callback, bool showOopsTitle, float bgAlpha)
    {
        OpenError(error, callback, showOopsTitle).SetBGAlpha(bgAlpha);
    }

    ErrorUI OpenError(string error, EB.Action<PopupScript.CALLBACK_BUTTON> callback, bool showOopsTitle)
    {
        ErrorUI ui = OpenPopup("ErrorUI").GetComponent<ErrorUI>();
        ui.ShowError(error, callback);
        ui.ShowOopsTitle(showOopsTitle);
        return ui;
    }

    public void ShowConfirmation(string title, string desc, bool animate, EB.Action<PopupScript.CALLBACK_BUTTON> callback = null)
    {
        OpenPopup("ConfirmationUI", animate).GetComponent<ConfirmationUI>().SetParameters(title, desc, PopupScript.POPUP_TYPE.OK, callback);
    }

    public void ShowConfirmationOkCancel(string title, string desc, bool animate, EB.Action<PopupScript.CALLBACK_BUTTON> callback)
    {
        OpenPopup("ConfirmationUI", animate).GetComponent<ConfirmationUI>().SetParameters(title, desc, PopupScript.POPUP_TYPE.OK_CANCEL, callback);
    }

    public void ShowConfirmationPerformance(CarDB.ENGINE_UPGRADE_CATEGORY category, string title, string desc, bool animate, EB.Action<PopupScript.CALLBACK_BUTTON> callback)
    {
        ConfirmationPerformanceUI ui = OpenPopup("ConfirmationPerformanceUI", animate).GetComponent<ConfirmationPerformanceUI>();
        ui.SetParameters(category, title, desc, PopupScript.POPUP_TYPE.OK_CANCEL, callback);
    }

    public void ShowComingSoon(bool animate = true, EB.Action<PopupScript.CALLBACK_BUTTON> callback = null)
    {
        ShowConfirmation("ID_UI_COMING_SOON_TITLE", "ID_UI_COMING_SOON_DESC", animate, callback);
    }

    // One overlay at a time, named BlockingOperationUI under the root (the top bar waits for it to go).
    public void ShowBlockingOperationUI(string title, string description, bool displayFader, bool displayInfo)
    {
        if (_blocking == null)
        {
            _blocking = Open("BlockingOperationUI");
        }
        _blocking.GetComponent<BlockingOperationUI>().SetParameters(title, description, displayFader, displayInfo);
    }

    public void HideBlockingOperationUI()
    {
        if (_blocking != null)
        {
            Destroy(_blocking);
            _blocking = null;
        }
    }

    // The reason only tells the log who asked; any hide takes the loading screen down.
    public void DisplayLoadingScreen(bool show, string reason)
    {
        if (show != _loadingOn)
        {
            EB.Debug.Log("Loading screen " + (show ? "on" : "off") + " (" + reason + ")");
            _loadingOn = show;
            _loading.Show(show);
        }
    }

    public bool IsLoadingScreenOn()
    {
        return _loadingOn;
    }

    // The device's web view is a host, not here: a page shows as the label "WebView" with the address and title that the
    // server's content gives it, over the UI or inside the popup that opens it. The back key closes the web view.
    public static void OpenWebView(PageType page, bool fullScreen)
    {
        Instance.ShowWebPage(page.ToString(), Instance.gameObject);
    }

    public void OpenWebPopup(PopupType type, float x, float y, float width, float height, string url)
    {
        ShowWebPage(type.ToString(), GetActivePopup());
    }

    // A popup's page goes with the popup.
    public void CloseWebPopup()
    {
    }

    void ShowWebPage(string page, GameObject parent)
    {
        EB.Sparx.EndPoint endpoint = EB.Sparx.Hub.Instance.ApiEndPoint;
        EB.Sparx.Request request = endpoint.Get("/webview");
        request.AddData("page", page);
        endpoint.Service(request, response =>
        {
            if (response.sucessful && parent != null)
            {
                CloseWebView();
                GameObject view = new GameObject("WebView");
                view.transform.parent = parent.transform;
                Hashtable shown = response.hashtable;
                view.AddComponent<UILabel>().text = EB.Dot.String("url", shown, "") + "  " + EB.Dot.String("title", shown, "");
                _webView = parent == gameObject ? view : null;
            }
        });
    }

    // The screens hear that the web view closed.
    void CloseWebView()
    {
        if (_webView != null)
        {
            Destroy(_webView);
            _webView = null;
            BroadcastMessage("OnWebViewClosed", SendMessageOptions.DontRequireReceiver);
        }
    }
}
