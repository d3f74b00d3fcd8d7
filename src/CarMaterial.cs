/*
 * Keeps a per-prefab list of material entries, each keyed by a material type and holding a default
 * and a blur material. GetMaterial returns the first entry whose type matches, or null.
 * AddMaterial fills one slot of the matching entry or appends a new entry, so entries added
 * through it stay unique per type.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Script that gets attached to a prefab that has material groups.
/// Example: Body of a car, rim of a car
/// </summary>
public class CarMaterial : MonoBehaviour {

    public enum CAR_MATERIAL_TYPE
    {
        GENERIC
        , BODY_GARAGE
        , HOOD_GARAGE
        , RIM
        , RIM_BLUR
        , RIM_MATERIAL
        , SPOILER_MATERIAL
        , BODY_CITY
        , HOOD_CITY
        , BODY_WAREHOUSE
        , HOOD_WAREHOUSE
    };
    
    [System.Serializable]
    public class BodyPartMaterial
    {
        public CAR_MATERIAL_TYPE _materialType;
        public Material _defaultMaterial;
        public Material _blurMaterial;
    }


    public CarDB.VISUAL_UPGRADE_CATEGORY _visualUpgradeCategory;
    public bool _oem;
    public List<BodyPartMaterial> _materials = new List<BodyPartMaterial>();


    /// <summary>
    /// Linear scan in list order; if the inspector list holds duplicate types, only the first one
    /// is ever returned.
    /// </summary>
    public BodyPartMaterial GetMaterial(CAR_MATERIAL_TYPE materialType)
    {
        foreach (BodyPartMaterial material in _materials)
        {
            if (material._materialType == materialType)
            {
                return material;
            }
        }
        return null;
    }


    /// <summary>
    /// Sets only the slot chosen by isBlur and leaves the other slot of an existing entry
    /// untouched; adding a RIM blur material after a RIM default yields one RIM entry with both
    /// set.
    /// </summary>
    public void AddMaterial(CAR_MATERIAL_TYPE materialType, Material material, bool isBlur)
    {
        foreach (BodyPartMaterial bodyPartMaterial in _materials)
        {
            if (bodyPartMaterial._materialType == materialType)
            {
                if (isBlur)
                {
                    bodyPartMaterial._blurMaterial = material;
                }
                else
                {
                    bodyPartMaterial._defaultMaterial = material;
                }
                return;
            }
        }


        BodyPartMaterial bodyPartMaterialComponents = new BodyPartMaterial();
        bodyPartMaterialComponents._materialType = materialType;
        if (isBlur)
        {
            bodyPartMaterialComponents._blurMaterial = material;
        }
        else
        {
            bodyPartMaterialComponents._defaultMaterial = material;
        }
        _materials.Add(bodyPartMaterialComponents);
    }
}
