/*
 * Selectable list entry with an optional Glow child: a click tells every object under the same
 * parent to deselect, then reports this item to its ScrollListPanel.
 */
using UnityEngine;

public class ScrollListItem : MonoBehaviour
{
    protected GameObject _glow = null;
    private bool _selected = false;

    public bool ShowTextureOnClick { get; set; }

    private ScrollListPanel _parentPanel;
    public ScrollListPanel ParentPanel
    {
        get { return _parentPanel; }
        set { _parentPanel = value; }
    }

    protected virtual void Awake()
    {
        this.ShowTextureOnClick = false; // stupid hack for a property

        _glow = EB.Util.GetObjectExactMatch(gameObject, "Glow");
        if (_glow != null)
            NGUITools.SetActive(_glow, false);
    }

    void OnClick()
    {
        OnScrollItemClicked();
    }

    public virtual void OnScrollItemClicked()
    {
        gameObject.transform.parent.BroadcastMessage("ToggleItemSelected", false, SendMessageOptions.DontRequireReceiver);

        // ParentPanel must be set before any click.
        _parentPanel.OnNewItemSelected(this);
    }
    public virtual void ToggleItemSelected(bool selected)
    {
        // Awake sets ShowTextureOnClick to false, so the glow stays hidden unless other code turns
        // it on.
        if (ShowTextureOnClick && _glow != null)
            NGUITools.SetActive(_glow, selected);
    }
}
