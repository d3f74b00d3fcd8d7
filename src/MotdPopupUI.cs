/*
 * Runs the message-of-the-day popup as a carousel. It creates one card per template that has a
 * prefab with the same name, parks every card off-screen at x=2000 and shows only the first. It
 * adds one indicator tab per card when there are at least two. Drags past a deadzone, or an idle
 * timer, slide the current card out and the next card in. When the incoming slide ends, the tabs
 * switch and the new card registers its URL handler. Closing or pressing a button logs telemetry
 * with the current title.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

public class MotdPopupUI : PopupScript {
    private GameObject _messageContainer;
    private GameObject _tabContainer;
    /// <summary>
    /// Matched to templates by name, ignoring case; templates with no matching prefab get no card.
    /// </summary>
    public GameObject[] _motdItemPrefabs;
    public GameObject _tabPrefab;
    private List<GameObject> _messages;
    private List<MotdPopupTab> _tabs;

    /// <summary>
    /// Index into _messages and into the parallel _tabs list.
    /// </summary>
    private int _messageIndex;
    /// <summary>
    /// While either half of a slide is running, CanAnimate blocks new drags and auto-scroll.
    /// </summary>
    private bool _animatingOut;
    private bool _animatingIn;
    
    /// <summary>
    /// Reset at start-up and at both the start and end of each slide, so auto-scroll waits a full
    /// interval after the last slide finishes.
    /// </summary>
    private float _lastScrollTime;
    public float _deadzone = 10f;
    public float _tabSpace = 30f;

    public float _autoScrollInterval = 5f;

    /// <summary>
    /// The lists must exist before InitButtons and InitMessages, and messages must be built before
    /// tabs because the tab count comes from them.
    /// </summary>
    private void Start() {
        OnStart();
        _messages = new List<GameObject>();
        _tabs = new List<MotdPopupTab>();
        InitButtons();
        _messageContainer = EB.Util.GetObjectExactMatch(gameObject, "Messages");
        InitMessages();
        _tabContainer = EB.Util.GetObjectExactMatch(gameObject, "Tabs");
        InitTabs();
        _animatingOut = false;
        _animatingIn = false;
        _lastScrollTime = Time.time;
    }

    private void InitMessages() {
        List<MOTDTemplate> templates = Hub.Instance.MOTDManager.Templates;
        int testCount = 0;
        foreach (MOTDTemplate template in templates) {
            GameObject prefab = null;
            foreach (GameObject prefab2 in _motdItemPrefabs) {
                if (prefab2.name.ToLower() == template.Name.ToLower()) {
                    prefab = prefab2;
                    break;
                }
            }
            if (prefab != null) {
                GameObject motdItem = NGUITools.AddChild(_messageContainer, prefab);
                motdItem.name = string.Format("motd_item_[{0}]", testCount++);
                // Every card starts 2000 units to the right, with z=-5; only the first is then
                // moved to x=0.
                motdItem.transform.localPosition = (Vector3.back * 5f) + (Vector3.right * 2000);
                
                MotdPopupItem item = motdItem.GetComponent<MotdPopupItem>();
                if (item != null) {
                    item.Init(template, this);
                }
            
                _messages.Add(motdItem);
            }
        }
        if (_messages.Count > 0) {
            _messages[0].transform.localPosition = Vector3.back * 5f;
            MotdPopupItem item = _messages[0].GetComponent<MotdPopupItem>();
            if (item != null) {
                // Only the visible card registers its URL handler; later cards do so when they
                // slide in.
                item.OnDisplay();
            }
        }
        _messageIndex = 0;
    }

    private void InitTabs() {
        // With fewer than two cards no tabs are made, and CanAnimate is then false as well, so the
        // empty _tabs list is never indexed.
        if (_messages.Count > 1) {
            int testCount = 0;
            // Centres the row of tabs on zero: with 3 cards and _tabSpace 30, startOffset is -30,
            // so the tabs sit at -30, 0 and 30.
            float startOffset = -1 * _tabSpace * (_messages.Count - 1)/2f;
            foreach (GameObject message in _messages) {
                GameObject motdTab = NGUITools.AddChild(_tabContainer, _tabPrefab);
                motdTab.name = string.Format("motd_tab_[{0}]", testCount);
                motdTab.transform.localPosition = new Vector3(startOffset + (testCount * _tabSpace), 0, 0);
                
                MotdPopupTab item = motdTab.GetComponent<MotdPopupTab>();
                item.Disable();
                
                _tabs.Add(item);
                testCount++;
            }
            _tabs[0].Enable();
        }
    }

    /// <summary>
    /// Both buttons share the same handler, so each one logs an action event and closes the popup.
    /// </summary>
    private void InitButtons() {
        GameObject ok = EB.Util.GetObjectExactMatch(gameObject, "ButtonOk");
        if (ok != null) {
            ButtonScript script = EB.Util.FindComponent<ButtonScript>(ok);
            script.onButtonClick += OnButtonPress;
            UILabel okLabel = EB.Util.FindComponent<UILabel>(ok);
            okLabel.text = "ID_UI_COMMON_OK";
        }
        GameObject no = EB.Util.GetObjectExactMatch(gameObject, "ButtonNo");
        if (no != null) {
            ButtonScript script = EB.Util.FindComponent<ButtonScript>(no);
            script.onButtonClick += OnButtonPress;
            UILabel noLabel = EB.Util.FindComponent<UILabel>(no);
            noLabel.text = "ID_UI_CONFIRMATION_CANCEL";
        }
    }

    private string GetCurrentTitle() {
        List<MOTDTemplate> templates = Hub.Instance.MOTDManager.Templates;
        // Returns an empty title when the index is past the template list.
        if (_messageIndex < templates.Count) {
            return templates[_messageIndex].Title;
        }
        return string.Empty;
    }

    protected override void OnClose() {
        Hashtable data = new Hashtable();
        data["title"] = GetCurrentTitle();
        Telemetry.Event("custom/motd_dismiss", 1, data);
        base.OnClose();
    }

    private void OnButtonPress(GameObject caller) {
        Hashtable data = new Hashtable();
        data["title"] = GetCurrentTitle();
        Telemetry.Event("custom/motd_action", 1, data);
        ClosePopup();
    }

    private void OnDrag(Vector2 delta) {
        // With _deadzone 10, a drag of x=12 shows the previous card, -12 shows the next, and 5 is
        // ignored.
        if (delta.x > _deadzone) {
            if (CanAnimate()) {
                AnimateRight();
            }
        } 
        else if(delta.x < -1f * _deadzone) {
            if (CanAnimate()) {
                AnimateLeft();
            }
        }
    }

    private bool CanAnimate() {
        bool animating = _animatingIn || _animatingOut;
        return _messages.Count > 1 && !animating;
    }

    private void AnimateLeft() {
        int old = _messageIndex;
        // Wraps from the last card back to the first: with 3 cards, index 2 goes to 0.
        _messageIndex = (_messageIndex == _messages.Count - 1)? 0: _messageIndex + 1;
        Vector3 scrollOff = new Vector3(-2000, 0, 0);
        Vector3 visible = Vector3.zero;
        Vector3 scrollOn = new Vector3(2000, 0, 0);
        Animate(old, _messageIndex, scrollOff, visible, scrollOn);
    }

    private void AnimateRight() {
        int old = _messageIndex;
        // Wraps from the first card to the last: index 0 goes to Count-1.
        _messageIndex = (_messageIndex == 0)? _messages.Count - 1: _messageIndex - 1;
        Vector3 scrollOff = new Vector3(2000, 0, 0);
        Vector3 visible = Vector3.zero;
        Vector3 scrollOn = new Vector3(-2000, 0, 0);
        Animate(old, _messageIndex, scrollOff, visible, scrollOn);
    }

    /// <summary>
    /// In By mode the second position is an offset from the first. For AnimateLeft, the old card
    /// moves from 0 to -2000 while the new one moves from 2000 by -2000 to 0, both over one second
    /// with sinusoidal easing.
    /// </summary>
    private void Animate(int currentIndex, int newIndex, Vector3 scrollOffLoc, Vector3 visibleLoc, Vector3 scrollOnLoc){
        _lastScrollTime = Time.time;
        _animatingOut = true;
        AnimatePosition.Do(_messages[currentIndex], 
            EZAnimation.ANIM_MODE.By, 
            visibleLoc, 
            scrollOffLoc, 
            new EZAnimation.Interpolator(EZAnimation.sinusInOut), 
            1f, 
            0, 
            null,
            EB.SafeAction.Wrap(this, (EZAnimation _) => {
                _animatingOut = false;
                _lastScrollTime = Time.time;
            }));
        _animatingIn = true;
        AnimatePosition.Do(_messages[newIndex], 
            EZAnimation.ANIM_MODE.By, 
            scrollOnLoc, 
            -scrollOnLoc, 
            new EZAnimation.Interpolator(EZAnimation.sinusInOut), 
            1f, 
            0, 
            null,
            EB.SafeAction.Wrap(this, (EZAnimation _) => {
                // Tabs switch and the new card takes over URL callbacks only when the incoming
                // slide ends, using the indices captured when the slide started.
                _animatingIn = false;
                _lastScrollTime = Time.time;
                _tabs[currentIndex].Disable();
                _tabs[newIndex].Enable();
                MotdPopupItem item = _messages[newIndex].GetComponent<MotdPopupItem>();
                if (item != null) {
                    item.OnDisplay();
                }
            }));
    }

    private void Update() {
        if (CanAnimate()) {
            // With _autoScrollInterval 5, the carousel advances to the next card 5 seconds after
            // the last slide ended, if there are at least two cards and none is moving.
            if (Time.time - _lastScrollTime > _autoScrollInterval) {
                AnimateLeft();
            }
        }
    }

    protected override void OnDestroy() {
        // Clears the global URL callback so that no card's handler runs after the popup is gone.
        WebViewCallbacks.ExecuteOnURL = null;
    }

}
