using UnityEngine;

// The persistent panel that announces delivered performance upgrades. Screens that cover the
// top of the display hide it, and the goal panel waits while it is showing a delivery.
public class ItemDeliveredPanelUI : MonoBehaviour
{
    // Nothing in the game hands the panel a delivery to show, so none is ever in progress.
    public bool DeliveryInProgress
    {
        get { return false; }
    }

    public void ToggleItemDeliveredUI(bool enable)
    {
        NGUITools.SetActive(gameObject, enable);
    }
}
