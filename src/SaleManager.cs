using UnityEngine;
using EB.Sparx;

// The store's current sale (the wallet's offers carry it): on while it has not ended (-1: no end).
public class SaleManager : MonoBehaviour
{
    public static SaleManager Instance { get; private set; }

    public PayoutSale SaleData
    {
        get { return Hub.Instance.WalletManager.Sale; }
    }

    public bool IsSaleAvailable
    {
        get { return SaleData != null && (SaleData.EndTime == -1 || SaleData.SecondsRemaining > 0); }
    }

    void Awake()
    {
        Instance = this;
    }
}
