using System;
using System.Collections.Generic;

using UnityEngine;

using IComparer = System.Collections.IComparer;

/// <summary>
/// Script has car model attribute information that is required by the driver camera and the engine sound manager.
/// This is to help get rid of all the canned 'GetComponent<StuffInChildHierarchy>()' calls.
/// </summary>
public class CarModelAttributes : MonoBehaviour
{
    [System.Serializable]
    public class CarModelAttribute
    {
        public CarDB.PART_CATEGORY _category;
        public GameObject _assetPrefab;
        public GameObject _parentObj;
    }


    #region PROPERTIES

    public CarModelAttribute[] _modelAttributes;

    public string _defaultVisualUpgrade          = string.Empty;
    #endregion

    #region GETTERS-&-SETTERS

    /// <summary>
    /// Indexes by the enum value, so this assumes _modelAttributes is laid out in PART_CATEGORY
    /// order with no gaps. An index past the end throws.
    /// </summary>
    public CarModelAttribute GetCarModelAttribute(CarDB.PART_CATEGORY category)
    {
        return _modelAttributes[(int)category];
    }

    /// <summary>
    /// Get a particular model attribute. Returns null if not found.
    /// </summary>
    /// <param name="category">Category (index).</param>
    /// <returns></returns>
    public CarModelAttribute GetModelAttribute(CarDB.PART_CATEGORY category)
    {
        int length = System.Enum.GetValues(typeof(CarDB.PART_CATEGORY)).Length;

        // Scans at most the enum count. Entries beyond that are never looked at, even if the array
        // is longer.
        for (int i = 0; i < length; ++i)
        {
            if(i < _modelAttributes.Length)
            {
                if(_modelAttributes[i]._category == category)
                {
                    return _modelAttributes[i];
                }
            }
        }

        return null;
    }


    /// <summary>
    /// Gets the name of this attribute, which is the script's GameObject's name
    /// </summary>
    /// <value>The name of the attribute.</value>
    public string AttributeName
    {
        get { return gameObject.name; }
    }


    /// <summary>
    /// Gets the prefab asset of a certain part.
    /// </summary>
    /// <param name="category">Part Category of the object to retrieve.</param>
    /// <returns>Prefab asset gameobject.</returns>
    public GameObject GetPartPrefab(CarDB.PART_CATEGORY category)
    {
        // A missing prefab only logs a warning, and null is still returned. An out-of-range
        // category throws here, unlike GetPartPrefabName.
        if (_modelAttributes[(int)category]._assetPrefab == null)
        {
            EB.Debug.LogWarning("Asset prefab of type " + category.ToString() + " is not set for car model attribute " + gameObject.name);
        }
        
        return _modelAttributes[(int)category]._assetPrefab;
    }


    /// <summary>
    /// Gets the prefab asset name of a certain part.
    /// </summary>
    /// <param name="category">Part Category of the object.</param>
    /// <returns>Prefab asset name.</returns>
    public string GetPartPrefabName(CarDB.PART_CATEGORY category)
    {
        // Bounds are checked first so that a short array gives an empty name rather than an
        // exception.
        if ((int)category >= _modelAttributes.Length || _modelAttributes[(int)category]._assetPrefab == null)
        {
            EB.Debug.LogWarning("Asset prefab of type " + category.ToString() + " is not set for car model attribute " + gameObject.name);
            return string.Empty;
        }
        
        return _modelAttributes[(int)category]._assetPrefab.name;
    }


    /// <summary>
    /// Compares the custom data with another car attribute.
    /// </summary>
    /// <param name="data1">Data1.</param>
    /// <param name="data2">Data2.</param>
    public static int Compare(CarModelAttributes.CarModelAttribute data1, CarModelAttributes.CarModelAttribute data2)
    {
        return (data1._category < data2._category) ? -1 : 1;
    }

    /// <summary>
    /// Gets the attribute, and populates the parent object (so he can be moved/deactivated/etc) that should hold this attribute.
    /// </summary>
    /// <returns>GameObject holding the attribute.</returns>
    /// <param name="category">Category.</param>
    public GameObject GetAttributeParent(CarDB.PART_CATEGORY category)
    {
        Transform modelTransform = EB.Util.GetObjectExactMatch(gameObject, "Model").transform;
        // Looked up before the switch, so Body must exist even for categories that do not use it.
        Transform bodyTransform = modelTransform.FindChild("Body");

        switch (category)
        {

            case CarDB.PART_CATEGORY.BODY:
                return modelTransform.FindChild("Body").gameObject;
            case CarDB.PART_CATEGORY.SPOILER:
                return bodyTransform.FindChild("Spoiler").gameObject;
            case CarDB.PART_CATEGORY.RIM_FRONT:
            case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
            case CarDB.PART_CATEGORY.TIRE_FRONT:
            case CarDB.PART_CATEGORY.TIRE_REAR:
            case CarDB.PART_CATEGORY.RIM_REAR:
            case CarDB.PART_CATEGORY.RIM_BLUR_REAR:
                return modelTransform.FindChild("Wheels").gameObject;
            case CarDB.PART_CATEGORY.BRAKE_FRONT:
            case CarDB.PART_CATEGORY.BRAKE_REAR:
                return modelTransform.FindChild("Brakes").gameObject;
            case CarDB.PART_CATEGORY.LENS_FLARE_COLLIDER:
                // The lens flare collider has no dedicated parent and lives directly on Model.
                return modelTransform.gameObject;
            case CarDB.PART_CATEGORY.SHADOW:
                return modelTransform.FindChild("Shadow").gameObject;
            case CarDB.PART_CATEGORY.LICENSE_PLATE:
                return bodyTransform.FindChild("LicensePlate").gameObject;
            case CarDB.PART_CATEGORY.UNDERGLOW:
                return modelTransform.FindChild("Underglow").gameObject;

            // Categories not listed here return null.
            default:
                break;
        }
        
        return null;
    }
        
    #endregion

}
