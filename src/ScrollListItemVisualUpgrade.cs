/*
 * Awake finds the label, icon, background, owned badge and shadow by child name, and hides the
 * badge and shadow. Both SetParameters overloads feed Set, which stores the click target and
 * repaints the label and icon. A click runs the base handling, sends the stored message, then
 * marks the item selected, which lifts the icon when MoveTextureUpOnSelection is on.
 */
using UnityEngine;

// Scroll list entry for a visual upgrade category or one visual upgrade. Clicks go by message to the
// callback object with the category, or the upgrade, as the argument.
public class ScrollListItemVisualUpgrade : ScrollListItem
{
    /// <summary>
    /// This is the local height the icon rises on select and drops back on deselect.
    /// </summary>
    public float _selectedTextureRise = 10f;

    UILabel _labelMessage;
    UISprite _icon;
    UISlicedSprite _bgTexture;
    GameObject _ownedIcon;
    GameObject _shadow;
    GameObject _callbackGameObject;
    string _callbackFunctionName;
    object _callbackArgument;
    /// <summary>
    /// This records whether the rise is applied, so repeated selections do not stack: selecting
    /// twice moves the icon up only once, by 10.
    /// </summary>
    bool _raised;

    public CarDB.VisualUpgradeMetaData VisualUpgradeMetadata { get; private set; }
    public bool MoveTextureUpOnSelection { get; set; }

    public bool ShowShadow
    {
        set { NGUITools.SetActive(_shadow, value); }
    }

    public Vector2 Size
    {
        // The size is read from the background's local scale.
        get { return new Vector2(_bgTexture.transform.localScale.x, _bgTexture.transform.localScale.y); }
    }

    protected override void Awake()
    {
        base.Awake();
        _labelMessage = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "LabelMessage"));
        _icon = EB.Util.FindComponent<UISprite>(EB.Util.GetObjectExactMatch(gameObject, "Icon"));
        _bgTexture = EB.Util.FindComponent<UISlicedSprite>(EB.Util.GetObjectExactMatch(gameObject, "panelInnerBg"));
        _ownedIcon = EB.Util.GetObjectExactMatch(gameObject, "OwnedIcon");
        _shadow = EB.Util.GetObjectExactMatch(gameObject, "Shadow");
        NGUITools.SetActive(_ownedIcon, false);
        NGUITools.SetActive(_shadow, false);
    }

    public Vector2 GetSize()
    {
        return Size;
    }

    void Set(GameObject callbackGameObject, string callBackFunctionName, string label, string spriteName, object argument)
    {
        _callbackGameObject = callbackGameObject;
        _callbackFunctionName = callBackFunctionName;
        _callbackArgument = argument;
        _labelMessage.text = label;
        _icon.spriteName = spriteName;
        // This runs after the sprite name changes, so the icon takes the new sprite's size.
        _icon.MakePixelPerfect();
    }

    public void SetParameters(GameObject callbackGameObject, string callBackFunctionName, string label, string spriteName, CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory)
    {
        Set(callbackGameObject, callBackFunctionName, label, spriteName, visualUpgradeCategory);
    }

    /// <summary>
    /// Only this overload sets VisualUpgradeMetadata, so a category item keeps whatever was there
    /// before, which is null for a new item.
    /// </summary>
    public void SetParameters(GameObject callbackGameObject, string callBackFunctionName, string label, string spriteName, CarDB.VisualUpgradeMetaData visualUpgradeMetadata)
    {
        VisualUpgradeMetadata = visualUpgradeMetadata;
        Set(callbackGameObject, callBackFunctionName, label, spriteName, visualUpgradeMetadata);
    }

    public void ToggleOwned(bool owned)
    {
        NGUITools.SetActive(_ownedIcon, owned);
    }

    public override void OnScrollItemClicked()
    {
        base.OnScrollItemClicked();
        // SetParameters must have run first, since the target object and method name come from it.
        _callbackGameObject.SendMessage(_callbackFunctionName, _callbackArgument);
        ToggleItemSelected(true);
    }

    public override void ToggleItemSelected(bool selected)
    {
        base.ToggleItemSelected(selected);
        if (MoveTextureUpOnSelection && selected != _raised)
        {
            _raised = selected;
            _icon.transform.localPosition += new Vector3(0f, selected ? _selectedTextureRise : -_selectedTextureRise, 0f);
        }
    }
}
