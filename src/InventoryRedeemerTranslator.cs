/*
 * Labels inventory and elite-license grants by matching the item name against a small table of
 * known names. A match supplies the row's localization key and icon name. When nothing matches,
 * both are built from the item name itself.
 */
using UnityEngine;
using EB.Sparx;

// Shows inventory grants, {"item", name, n}: car tokens, free upgrades, fuel, elite licenses ...
public class InventoryRedeemerTranslator : RedeemerTranslator
{
    // name (or its start before "_") -> the label's key and the icon's name
    static readonly string[,] Known =
    {
        { "ct", "ID_UI_GACHAINFO_CARTOKENS", "Token" },
        { "vu", "ID_UI_GACHAINFO_VISUALUPGRADE", "Visual" },
        { "pu", "ID_UI_GACHAINFO_PERFORMANCEUPGRADE", "Perf" },
        { "fuel", "ID_UI_GACHAINFO_FUEL", "Fuel" },
        { "jcan", "ID_UI_GACHAINFO_JERRYCAN", "Jerrytank" },
        { "refill", "ID_UI_GACHAINFO_REFILL", "Refill" },
        { "ecl", "ID_UI_RACEWARS_PROMO_LICENSE", "Promote_license" },
    };

    static int Find(RedeemerItem item)
    {
        // An "ecl"-typed grant is matched by its type alone. Otherwise a name matches a row
        // exactly or by prefix plus underscore, so "fuel_5" hits the "fuel" row while "fuelx" does
        // not.
        string name = item.Type == "ecl" ? "ecl" : item.Data;
        for (int i = 0; i < Known.GetLength(0); i++)
        {
            if (name == Known[i, 0] || name.StartsWith(Known[i, 0] + "_"))
            {
                return i;
            }
        }
        return -1;
    }

    public bool CanTranslate(RedeemerItem item)
    {
        return item.Type == "item" || item.Type == "ecl";
    }

    public string GetLabel(RedeemerItem item)
    {
        int known = Find(item);
        // Unknown names fall back to a key built from the upper-cased name, so "nitro" gives
        // ID_INVENTORY_ITEM_NITRO. The icon likewise falls back to the raw name.
        return known < 0 ? "ID_INVENTORY_ITEM_" + item.Data.ToUpper() : Known[known, 1];
    }

    public string GetTextureName(RedeemerItem item, bool large)
    {
        int known = Find(item);
        return "ui_gacha/Gacha_Icons_" + (known < 0 ? item.Data : Known[known, 2]);
    }

    public Color GetQuantityTextColour(RedeemerItem item)
    {
        return Color.white;
    }
}
