/*
 * Turns a car or elite-car grant into what the rewards UI shows: the car's display name and a
 * thumbnail path. Only ordinary cars have a large thumbnail variant.
 */
using UnityEngine;
using EB.Sparx;

// Shows car grants, {"car"|"elite", car name without "car_attribute_", 1}: the car's name and thumbnail.
public class CarRedeemerTranslator : RedeemerTranslator
{
    public bool CanTranslate(RedeemerItem item)
    {
        return item.Type == "car" || item.Type == "elite";
    }

    public string GetLabel(RedeemerItem item)
    {
        // The item holds the bare name, so the prefix is added before the metadata lookup. An
        // unknown car falls back to showing that raw name.
        CarDB.CarMetaData car = CarDB.GetCarMetaData(CarDB.AddCarNamePrefix(item.Data));
        return car != null ? car.friendlyName : item.Data;
    }

    public string GetTextureName(RedeemerItem item, bool large)
    {
        if (item.Type == "elite")
        {
            return "ui_elite_thumbnails/" + item.Data;
        }
        return "ui_thumbnails/" + CarDB.AddCarNamePrefix(item.Data) + (large ? "_large" : string.Empty);
    }

    public Color GetQuantityTextColour(RedeemerItem item)
    {
        return Color.white;
    }
}
