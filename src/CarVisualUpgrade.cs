/*
 * Holds inspector-editable data for one visual upgrade: its display name and icons, base and sale
 * prices in two currencies, a style bonus, a screen order, a device type, a default material hash,
 * and lock, hidden, new and customizable flags. Every property is a plain get and set over its
 * backing field, with no checks or side effects, so writing either the field or the property has
 * the same effect.
 */
using UnityEngine;


public class CarVisualUpgrade : MonoBehaviour {
    
    /// <summary>
    /// This is the only flag that defaults to true; the other flags start false.
    /// </summary>
    public bool _customizable                       = true;
    public string _uiName;
    /// <summary>
    /// Prices default to zero. Sale prices are separate fields, and nothing here compares them with
    /// the base prices or chooses between them.
    /// </summary>
    public float _hardCurrency                      = 0.0F;
    public float _softCurrency                      = 0.0F;
    public float _hardCurrencySale                  = 0.0F;
    public float _softCurrencySale                  = 0.0F;
    public string _uiIconName;
    public string _uiIconNameLarge;
    public bool _locked                             = false;
    public float _softCurrencyStyleBonus            = 0.0f;
    /// <summary>
    /// Stored as given, with no range check; ordering upgrades by this value is left to callers.
    /// </summary>
    public int _uiScreenOrder;
    public CarDB.VISUAL_UPGRADE_DEVICE_TYPE _visualUpgradeDeviceType;
    public bool _hidden                             = false;
    public bool _new                                = false;
    /// <summary>
    /// Zero until set; no hash is computed in this class.
    /// </summary>
    public int _defaultMaterialHash                 = 0;


    public string UiName
    {
        get { return _uiName; }
        set { _uiName = value; }
    }

    public float HardCurrency
    {
        get { return _hardCurrency; }
        set { _hardCurrency = value; }
    }

    public float HardCurrencySale
    {
        get { return _hardCurrencySale; }
        set { _hardCurrencySale = value; }
    }

    public float SoftCurrency
    {
        get { return _softCurrency; }
        set { _softCurrency = value; }
    }

    public float SoftCurrencySale
    {
        get { return _softCurrencySale; }
        set { _softCurrencySale = value; }
    }

    public string UiIconName
    {
        get { return _uiIconName; }
        set { _uiIconName = value; }
    }

    public string UiIconNameLarge
    {
        get { return _uiIconNameLarge; }
        set { _uiIconNameLarge = value; }
    }

    public bool Locked
    {
        get { return _locked; }
        set { _locked = value; }
    }

    public float SoftCurrencyStyleBonus
    {
        get { return _softCurrencyStyleBonus; }
        set { _softCurrencyStyleBonus = value; }
    }

    public int UiScreenOrder
    {
        get { return _uiScreenOrder; }
        set { _uiScreenOrder = value; }
    }

    public CarDB.VISUAL_UPGRADE_DEVICE_TYPE VisualUpgradeDeviceType
    {
        get { return _visualUpgradeDeviceType; }
        set { _visualUpgradeDeviceType = value; }
    }

    public bool Hidden
    {
        get { return _hidden; }
        set { _hidden = value; }
    }

    public bool Customizable
    {
        get { return _customizable; }
        set { _customizable = value; }
    }

    public bool New
    {
        get { return _new; }
        set { _new = value; }
    }

    public int DeafaultMaterialHash
    {
        get { return _defaultMaterialHash; }
        set { _defaultMaterialHash = value; }
    }
}
