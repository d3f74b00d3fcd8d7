using UnityEngine;

// Fuel tokens from the account's inventory fill the matching tank: "fuel" the race energy,
// any other the online fuel.
public class CurrencyManager : MonoBehaviour
{
    public static CurrencyManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void ConsumeFuelToken(string item, int fuelMax, EB.Action<string> cb)
    {
        EB.Sparx.InventoryManager inventory = EB.Sparx.Hub.Instance.InventoryManager;
        if (inventory.GetCount(item) <= 0)
        {
            cb("nsf");
            return;
        }
        inventory.UseItem(item, 1);
        if (item == "fuel")
        {
            Profile.Instance.RefillEnergy();
        }
        else
        {
            Profile.Instance.RefillOnlineFuel();
        }
        cb(null);
    }
}
