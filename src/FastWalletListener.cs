/// <summary>
/// Told by the game's WalletListener about store offers and offer purchases.
/// </summary>
public interface FastWalletListener
{
    void OnOffersFetched();
    void OnOfferPurchaseFailed(string error);
    void OnOfferPurchaseSucceeded(EB.IAP.Item item);
    void OnOfferPurchaseCanceled();
}
