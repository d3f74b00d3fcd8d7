/*
 * Shows one delivered engine upgrade as a scroll-list row. SetParameters fills in a name text
 * built from a fixed prefix and the category, the previous and new level numbers, and an icon
 * chosen from the category, drawn at half its pixel-perfect size. Clicking the row does nothing.
 */
using System;

public class ScrollListItemPUDelivered : ScrollListItem
{
    public UISprite _iconTexture;
    public UILabel _upgradeName;
    public UILabel _previousUpgLvl;
    public UILabel _upgLvl;
    public UnityEngine.BoxCollider _boxCollider;

    public UnityEngine.Vector2 Size
    {
        get
        {
            // With no collider assigned, the size is reported as zero rather than failing.
            if (_boxCollider == null)
                return UnityEngine.Vector2.zero;

            return new UnityEngine.Vector2(_boxCollider.size.x, _boxCollider.size.y);
        }
    }

    public void SetParameters(CarDB.ENGINE_UPGRADE_CATEGORY engineUpgradeCategory, int upgradeLevel)
    {
        // If any of the four widget references is unassigned, the whole row is left unchanged.
        if (_iconTexture == null || _upgradeName == null || _previousUpgLvl == null || _upgLvl == null)
            return;

        _upgradeName.text = "ID_UI_PERF_UPGRADE_" + engineUpgradeCategory.ToString();
        // The previous level is taken to be one below the given level. For example, upgradeLevel 3
        // shows "2" and "3".
        _previousUpgLvl.text = (upgradeLevel - 1).ToString();
        _upgLvl.text = upgradeLevel.ToString();

        _iconTexture.spriteName = engineUpgradeCategory.ToString().ToLower() + "_small";
        _iconTexture.MakePixelPerfect();
        // MakePixelPerfect sets the sprite's scale to its native size, so the halving has to come
        // after it.
        _iconTexture.transform.localScale = _iconTexture.transform.localScale * 0.5f;
    }

    public override void OnScrollItemClicked()
    {
    }

}
