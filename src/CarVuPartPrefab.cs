/*
 * Holds default and blur GameObjects for a visual upgrade category, flagged OEM or not.
 */
using UnityEngine;

public class CarVuPartPrefab : MonoBehaviour {

    public CarDB.VISUAL_UPGRADE_CATEGORY _visualUpgradeCategory;
    public GameObject _defaultGameObject;
    public GameObject _blurGameObject;

    public bool _oem = false;
}
