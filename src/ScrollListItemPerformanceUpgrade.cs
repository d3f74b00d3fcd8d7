/*
 * Scroll-list row used to pick an engine upgrade category. Awake finds the child widgets by exact
 * name, hides the arrow, clock and fully-upgraded icons, and removes any UIPanel on the item.
 * SetParameters stores a callback object, a method name and the category. A click sends the
 * category to that method through SendMessage and then marks the row selected. The remaining
 * toggles switch the background sprite, the glow animation and the indicator icons.
 */
using System;

public class ScrollListItemPerformanceUpgrade : ScrollListItem
{
    /// <summary>
    /// ToggleItemSelected swaps between these two background sprites.
    /// </summary>
    private const string BG_TEXTURE_NAME_ENABLED = "Customize_Tray_Button_Selected";
    private const string BG_TEXTURE_NAME_DISABLED = "Customize_Tray_Button";

    /// <summary>
    /// ToggleCanUpgradeIconAndGlow applies NORMAL_GLOW or CAN_UPGRADE_GLOW to the glow texture.
    /// </summary>
    public UnityEngine.Color NORMAL_GLOW;
    public UnityEngine.Color CAN_UPGRADE_GLOW;
    public UnityEngine.Color CAN_UPGRADE_TINT;

    //fields
    private UILabel _labelMessage;
    private UISprite _iconTexture;
    private UISlicedSprite _bgTexture;
    private UnityEngine.GameObject _fullyUpgradedIcon;
    private UnityEngine.GameObject _canUpgradeArrow;
    private UnityEngine.GameObject _clockIcon;
    private UnityEngine.GameObject _callbackGameObject;
    private string _callbackFunctionName;
    private CarDB.ENGINE_UPGRADE_CATEGORY _engineUpgradeCategory;

    private AnimatedAlpha _glowAnim;

    protected override void Awake()
    {
        base.Awake();

        UnityEngine.GameObject labelMessageGameObject = EB.Util.GetObjectExactMatch(gameObject, "LabelMessage");
        _labelMessage = EB.Util.FindComponent<UILabel>(labelMessageGameObject);

        UnityEngine.GameObject iconGameObject = EB.Util.GetObjectExactMatch(gameObject, "Icon");
        _iconTexture = EB.Util.FindComponent<UISprite>(iconGameObject);

        _fullyUpgradedIcon = EB.Util.GetObjectExactMatch(gameObject, "FullyUpgradedIcon");
        _canUpgradeArrow = EB.Util.GetObjectExactMatch(gameObject, "UpgradeArrow");
        NGUITools.SetActive(_canUpgradeArrow, false);
        _clockIcon = EB.Util.GetObjectExactMatch(gameObject, "ClockIcon");
        NGUITools.SetActive(_clockIcon, false);

        UnityEngine.GameObject bgTextureGameObject = EB.Util.GetObjectExactMatch(gameObject, "panelInnerBg");
        _bgTexture = EB.Util.FindComponent<UISlicedSprite>(bgTextureGameObject);

        // _glow comes from the base class. ToggleItemSelected checks the animation for null before
        // using it.
        _glowAnim = EB.Util.FindComponent<AnimatedAlpha>(_glow);
        
        NGUITools.SetActive(_fullyUpgradedIcon, false);
        
        // The UIPanel is removed from the item itself, so its widgets are handled by a panel
        // further up the hierarchy.
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        if(panel != null)
        {
            UnityEngine.Object.Destroy(panel);
        }
    }

    public UnityEngine.Vector2 Size
    {
        get
        {
            // The size comes from the background sprite's local scale, not from a collider.
            return new UnityEngine.Vector2(_bgTexture.transform.localScale.x, _bgTexture.transform.localScale.y);
        }
    }

    public CarDB.ENGINE_UPGRADE_CATEGORY EngineUpgradeCategory
    {
        get
        {
            return _engineUpgradeCategory;
        }
    }

    /// <summary>
    /// SetParameters must be called before any click, because OnScrollItemClicked uses the stored
    /// callback object.
    /// </summary>
    public void SetParameters(UnityEngine.GameObject callbackGameObject, string callBackFunctionName, string label, CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory, string textureName)
    {
        _labelMessage.text = label;
        // The label is resized only after its new text has been set.
        EB.UIUtils.ResizeLabelForText(_labelMessage);
        _callbackGameObject = callbackGameObject;
        _callbackFunctionName = callBackFunctionName;
        _engineUpgradeCategory = engineUpgradeCategory;

        _iconTexture.spriteName = textureName;
        _iconTexture.MakePixelPerfect();
    }

    public override void OnScrollItemClicked()
    {
        base.OnScrollItemClicked();
        // SendMessage calls the named method on the callback object's components and passes the
        // category as the argument. This happens before the row marks itself selected.
        _callbackGameObject.SendMessage(_callbackFunctionName, _engineUpgradeCategory);

        ToggleItemSelected(true);
    }

    public override void ToggleItemSelected(bool selected)
    {
        // The background sprite is swapped before the base class updates its own selection state.
        _bgTexture.spriteName = selected ? BG_TEXTURE_NAME_ENABLED : BG_TEXTURE_NAME_DISABLED;
        base.ToggleItemSelected(selected);

        if (_glowAnim != null)
        {
            UITexture tex = _glow.GetComponent<UITexture>();

            // While selected, the pulsing alpha animation is stopped and the glow is held fully
            // opaque. Deselecting restarts the animation.
            if (selected)
            {
                _glowAnim.enabled = false;
                if(tex != null)
                {
                    tex.alpha = 1;
                }
            }
            else
            {
                _glowAnim.enabled = true;
            }
        }
    }

    public void ToggleFullyUpgradeIcon(bool enable)
    {
        if (_fullyUpgradedIcon != null)
        {
            NGUITools.SetActive(_fullyUpgradedIcon, enable);
        }
    }

    public void ToggleClockIcon(bool enable)
    {
        if (_clockIcon != null)
        {
            NGUITools.SetActive(_clockIcon, enable);
        }
    }

    /// <summary>
    /// Only the glow colour and the arrow depend on enable. The glow object itself is set inactive
    /// in both cases.
    /// </summary>
    public void ToggleCanUpgradeIconAndGlow(bool enable)
    {
        if (_glow != null)
        {
            UITexture tex = _glow.GetComponent<UITexture>();

            if (tex != null)
            {
                tex.color = enable ? CAN_UPGRADE_GLOW : NORMAL_GLOW;
            }

            NGUITools.SetActive(_glow, false);
        }
        
        if(_canUpgradeArrow != null)
        {
            NGUITools.SetActive(_canUpgradeArrow, enable);
        }
    }
}
