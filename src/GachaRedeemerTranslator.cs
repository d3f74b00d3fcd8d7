using UnityEngine;
using EB.Sparx;

// Shows gacha token grants ({"item", token, n} where a prize box is opened with that token): the box's
// name and its token's picture.
public class GachaRedeemerTranslator : RedeemerTranslator
{
    static GachaBox BoxOf(RedeemerItem item)
    {
        foreach (string group in FastGachaManager.Groups)
        {
            GachaBox box = Hub.Instance.GachaManager.GetGachaSet(group).Boxes.Find(b => b.Token == item.Data);
            if (box != null)
            {
                return box;
            }
        }
        return null;
    }

    public bool CanTranslate(RedeemerItem item)
    {
        return item.Type == "item" && BoxOf(item) != null;
    }

    public string GetLabel(RedeemerItem item)
    {
        return BoxOf(item).DisplayName;
    }

    public string GetTextureName(RedeemerItem item, bool large)
    {
        GachaBox box = BoxOf(item);
        return !string.IsNullOrEmpty(box.TokenImage) ? box.TokenImage : "ui_gacha/Gacha_Box_" + box.Index;
    }

    public Color GetQuantityTextColour(RedeemerItem item)
    {
        return Color.white;
    }
}
