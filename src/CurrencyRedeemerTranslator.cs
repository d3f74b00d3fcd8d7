/*
 * Maps currency grants onto a label, an icon and a quantity colour, all chosen by one test of
 * whether the grant is hard currency.
 */
using UnityEngine;
using EB.Sparx;

// Shows currency grants, {"currency", "sc"|"hc", n} (or typed "sc"/"hc"): soft coins or hard gold.
public class CurrencyRedeemerTranslator : RedeemerTranslator
{
    /// <summary>
    /// A "currency" item names its kind in Data, the other two name it in Type. So
    /// {"currency","hc"} and a "hc"-typed item are both hard, and everything else counts as soft.
    /// </summary>
    static bool IsHard(RedeemerItem item)
    {
        return (item.Type == "currency" ? item.Data : item.Type) == "hc";
    }

    public bool CanTranslate(RedeemerItem item)
    {
        return item.Type == "currency" || item.Type == "sc" || item.Type == "hc";
    }

    public string GetLabel(RedeemerItem item)
    {
        return EB.Localizer.GetString(IsHard(item) ? "ID_UI_GACHAINFO_GOLD" : "ID_UI_GACHAINFO_COINS");
    }

    public string GetTextureName(RedeemerItem item, bool large)
    {
        return IsHard(item) ? "ui_gacha/Gacha_Icons_Gold" : "ui_gacha/Gacha_Icons_Silver";
    }

    public Color GetQuantityTextColour(RedeemerItem item)
    {
        return IsHard(item) ? Color.yellow : Color.white;
    }
}
