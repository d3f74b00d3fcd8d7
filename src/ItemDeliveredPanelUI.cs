using System.Collections;
using UnityEngine;

// The persistent panel that announces delivered performance upgrades: each part of the active car
// installed when its delivery time has come (CarDB.Recipe.savingUpgrades) is listed with its old
// and new level while the panel slides in, stays SecondsToShow and slides out again. Screens that
// cover the top of the display hide it, and the goal panel waits while it is showing a delivery.
public class ItemDeliveredPanelUI : MonoBehaviour
{
    public float SecondsToShow = 2.0f;
    public GameObject _itemPrefab;

    private ScrollListPanel _list;
    private bool _deliveryInProgress;

    public bool DeliveryInProgress
    {
        get { return _deliveryInProgress; }
    }

    void Awake()
    {
        _list = EB.Util.FindComponent<ScrollListPanel>(gameObject);
        _list.GridItemPrefab = _itemPrefab;
    }

    // A panel hidden while it announced shows the rest when it comes back.
    void OnEnable()
    {
        if (_list.PanelItems.Count > 0)
        {
            StartCoroutine(AnimateIn());
        }
    }

    void OnDisable()
    {
        _deliveryInProgress = false;
    }

    // upgradeLevel is the new level as the parts screen counts it (1 for the first).
    public void ShowDelivered(CarDB.ENGINE_UPGRADE_CATEGORY category, int upgradeLevel)
    {
        _list.AddItemToPanel(category, upgradeLevel);
        if (!_deliveryInProgress && gameObject.activeInHierarchy)
        {
            StartCoroutine(AnimateIn());
        }
    }

    IEnumerator AnimateIn()
    {
        _deliveryInProgress = true;
        TweenPosition tp = GetComponent<TweenPosition>();
        tp.Play(true);
        yield return new WaitForSeconds(tp.duration + SecondsToShow);
        tp.Play(false);
        yield return new WaitForSeconds(tp.duration);
        foreach (GameObject item in _list.PanelItems.ToArray())
        {
            _list.RemoveItemFromPanel(item, true);
        }
        _deliveryInProgress = false;
    }

    public void ToggleItemDeliveredUI(bool enable)
    {
        NGUITools.SetActive(gameObject, enable);
    }
}
