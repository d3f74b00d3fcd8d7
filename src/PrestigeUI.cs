using System;
using UnityEngine;
using EB;

// The popup that promotes a car to the next class: the classes from and to, which upgrade
// categories are complete, the elite license count and the descriptions, on top of the priced
// confirmation popup.
public class PrestigeUI : ConfirmationWithTexutreAndPriceUI
{
    public Color _lockedColor = Color.red;
    public string _eliteTextureName = "ui_performanceupgrade/prestige_upgrade_elite";

    string _mainTextureOverride;

    public int FromClass { get; set; }

    public void SetupLevelLabels()
    {
        UIUtils.SetLabelContents(gameObject, "LabelFromClass", FromClass.ToString());
        UIUtils.SetLabelContents(gameObject, "LabelToClass", (FromClass + 1).ToString());
    }

    // Shown (when asked) with a tick on each category upgraded to its last level.
    public void SetupCategoryCheckboxes(bool show, CarDB.Recipe recipe, CarEngineUpgrade carEngineUpgrade)
    {
        GameObject holder = Util.GetObjectExactMatch(gameObject, "Checkboxes");
        NGUITools.SetActive(holder, show);
        if (!show)
        {
            return;
        }
        foreach (CarDB.ENGINE_UPGRADE_CATEGORY category in Enum.GetValues(typeof(CarDB.ENGINE_UPGRADE_CATEGORY)))
        {
            GameObject tick = Util.GetObjectExactMatch(holder, "Check_" + category);
            NGUITools.SetActive(tick, recipe.GetUpgrade(category) >= carEngineUpgrade.TotalUpgrades(category) - 1);
        }
    }

    public void SetupEliteLicense(int licenses, int carClass)
    {
        GameObject holder = Util.GetObjectExactMatch(gameObject, "EliteLicense");
        NGUITools.SetActive(holder, true);
        UIUtils.SetLabelContents(holder, "LabelLicenses", Localizer.Format("ID_UI_PRESTIGE_ELITE_LICENSES", licenses, Profile.Instance.Recipe.RequiredEliteLicenses, carClass));
    }

    public void OverrideMainTexture()
    {
        _mainTextureOverride = _eliteTextureName;
    }

    protected override void SetParameters(string title, string subtitle, string desc, POPUP_TYPE popupType, string textureName, string okLabel, string cancelLabel, string leaveLabel)
    {
        base.SetParameters(title, subtitle, desc, popupType, _mainTextureOverride ?? textureName, okLabel, cancelLabel, leaveLabel);
    }

    public void SetDescriptionLockedColor()
    {
        Util.GetObjectExactMatch(gameObject, "LabelDesc").GetComponent<UILabel>().color = _lockedColor;
    }

    // The five lines on what promoting does, shown only when the car can be promoted.
    public void SetupDescriptions(bool canPromote, string carName, string descA, string descB, string descC, string descD, string descE)
    {
        GameObject holder = Util.GetObjectExactMatch(gameObject, "Descriptions");
        NGUITools.SetActive(holder, canPromote);
        UIUtils.SetLabelContents(gameObject, "LabelCarName", carName);
        string[] lines = { descA, descB, descC, descD, descE };
        for (int i = 0; i < lines.Length; i++)
        {
            UIUtils.SetLabelContents(holder, "LabelDesc" + (char)('A' + i), lines[i]);
        }
    }
}
