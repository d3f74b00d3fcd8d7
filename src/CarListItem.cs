/*
 * Shows one car as a list entry. Awake looks up the child label named CarName once. SetCar then
 * stores the data and writes the car's friendly name into that label, colored by whether the car
 * is owned.
 */
using UnityEngine;

public class CarListItem : MonoBehaviour {

    public Color OwnedColor;
    public Color NotOwnedColor;

    public CarListItemData itemData { get; private set; }

    private UILabel _carNameLabel;

    private void Awake() {
        _carNameLabel = EB.Util.GetObjectExactMatch(gameObject, "CarName").GetComponent<UILabel>();
    }

    /// <summary>
    /// Must run after Awake, because it writes to the label that Awake looked up.
    /// </summary>
    public void SetCar(CarListItemData data) {
        itemData = data;

        _carNameLabel.text = itemData.FriendlyName;
        _carNameLabel.color = itemData.Owned ? OwnedColor : NotOwnedColor;
    }

    public class CarListItemData {
        public string FriendlyName { get; private set; }
        public string CarName { get; private set; }
        public bool Owned { get; private set; }

        public CarListItemData(string name, string friendlyName, bool owned) {
            CarName = name;
            FriendlyName = friendlyName;
            Owned = owned;
        }
    }


}
