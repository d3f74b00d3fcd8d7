/*
 * Scans the hub wallet's payouts and reports a sale when any visible one has a nonzero salebonus
 * or saleoff metadata value; an empty payout list yields false.
 */
using UnityEngine;

public class CheckForSale : MonoBehaviour
{
    public static bool SaleOn() {
        var wallet = EB.Sparx.Hub.Instance.WalletManager;
        foreach (var item in wallet.Payouts) {
            // A missing visible key reads as 0, so that payout is skipped.
            bool visible = EB.Dot.Integer("visible", item.metadata, 0) != 0;
            if (!visible)
                continue;
            {
                int salebonus = EB.Dot.Integer("salebonus", item.metadata, 0);
                if (salebonus != 0)
                    return true;
            }
            {
                int saleoff = EB.Dot.Integer("saleoff", item.metadata, 0);
                if (saleoff != 0)
                    return true;
            }
        }
        return false;
    }
}
