// Stand-in for the EB.Sparx client/game server: the wallet (hard currency), the store's offers and the sale.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public interface WalletListener
    {
        void OnBalanceUpdated(int balance);
        void OnCreditSuceeded(int id);
        void OnDebitFailed(int id);
        void OnDebitSuceeded(int id);
        void OnOffersFetched();
        void OnOfferPurchaseFailed(string error);
        void OnOfferPurchaseSuceeded(EB.IAP.Item item);
    }

    public partial class PayoutSale
    {
        public partial class PayoutBanner
        {
            public string Title, SubTitle, Image, Chevron;
        }

        public string Title, Flash, Description, Image, Chevron;
        public Color Colour;
        public int EndTime;
        public PayoutBanner Banner;
        public int SecondsRemaining { get { return EndTime - EB.Time.Now; } }

        internal static Color ToColour(object rgba)
        {
            ArrayList c = rgba as ArrayList ?? new ArrayList { 1, 1, 1 };
            return new Color(Convert.ToSingle(c[0]), Convert.ToSingle(c[1]), Convert.ToSingle(c[2]), c.Count > 3 ? Convert.ToSingle(c[3]) : 1f);
        }
    }

    public partial class WalletManager : SubSystem
    {
        private int _ids;

        public int Balance { get; private set; }
        public EB.IAP.Item[] Payouts { get; private set; } = new EB.IAP.Item[0];
        public PayoutSale Sale { get; private set; }
        public List<RedeemerItem> BonusItems { get; } = new List<RedeemerItem>();

        private WalletListener Listener { get { return Hub.Config.WalletConfig.Listener; } }

        // The store's offers are fetched on connecting, as the wallet's own start does.
        public override void Connect()
        {
            Call("/wallet", null, response =>
            {
                Async("balance", EB.Dot.Integer("balance", response.hashtable, 0));
                State = SubSystemState.Connected;
                FetchOffers();
            });
        }

        public override void Async(string message, object payload)
        {
            if (message == "balance" && Balance != Convert.ToInt32(payload))
            {
                Balance = Convert.ToInt32(payload);
                Listener.OnBalanceUpdated(Balance);
            }
        }

        public int Credit(int value, string reason)
        {
            int id = ++_ids;
            Call("/wallet/credit", new Hashtable { { "value", value }, { "reason", reason } }, response =>
            {
                if (response.sucessful)
                {
                    Listener.OnCreditSuceeded(id);
                }
            });
            return id;
        }

        public int Debit(int value, string reason)
        {
            int id = ++_ids;
            Call("/wallet/debit", new Hashtable { { "value", value }, { "reason", reason } }, response =>
            {
                if (response.sucessful)
                {
                    Listener.OnDebitSuceeded(id);
                }
                else
                {
                    Listener.OnDebitFailed(id);
                }
            });
            return id;
        }

        public void FetchOffers()
        {
            Call("/wallet/offers", null, response =>
            {
                List<EB.IAP.Item> payouts = new List<EB.IAP.Item>();
                foreach (Hashtable payout in EB.Dot.Array("payouts", response.hashtable, new ArrayList()))
                {
                    payouts.Add(new EB.IAP.Item
                    {
                        productId = EB.Dot.String("productId", payout, string.Empty), longName = EB.Dot.String("longName", payout, string.Empty),
                        localizedCost = EB.Dot.String("cost", payout, string.Empty), value = EB.Dot.Integer("value", payout, 0),
                        bonusCurrency = EB.Dot.Integer("bonus", payout, 0), includesBonus = EB.Dot.Integer("bonus", payout, 0) > 0,
                        show = EB.Dot.Bool("show", payout, true), metadata = EB.Dot.Object("metadata", payout, new Hashtable()),
                    });
                }
                Payouts = payouts.ToArray();
                Hashtable sale = EB.Dot.Object("sale", response.hashtable, null);
                Sale = sale == null ? null : new PayoutSale
                {
                    Title = EB.Dot.String("title", sale, string.Empty), Flash = EB.Dot.String("flash", sale, string.Empty),
                    Description = EB.Dot.String("description", sale, string.Empty), Image = EB.Dot.String("image", sale, string.Empty),
                    Chevron = EB.Dot.String("chevron", sale, string.Empty), EndTime = EB.Dot.Integer("end", sale, 0),
                    Colour = PayoutSale.ToColour(sale["colour"]),
                    Banner = new PayoutSale.PayoutBanner
                    {
                        Title = EB.Dot.String("banner.title", sale, string.Empty), SubTitle = EB.Dot.String("banner.subtitle", sale, string.Empty),
                        Image = EB.Dot.String("banner.image", sale, string.Empty), Chevron = EB.Dot.String("chevron", sale, string.Empty),
                    },
                };
                BonusItems.Clear();
                foreach (object item in EB.Dot.Array("bonus", sale, new ArrayList()))
                {
                    BonusItems.Add(new RedeemerItem(item));
                }
                Listener.OnOffersFetched();
            });
        }

        // The store answers unpaid unless a test paid for the purchase (Server.PayNextPurchase).
        public void PurchaseOffer(EB.IAP.Item item)
        {
            Call("/wallet/purchase", new Hashtable { { "productId", item.productId } }, response =>
            {
                if (response.sucessful)
                {
                    Listener.OnOfferPurchaseSuceeded(item);
                }
                else
                {
                    Listener.OnOfferPurchaseFailed(response.error);
                }
            });
        }

        public void GetOfferUrl(string source, EB.Action<string, string> callback)
        {
            Call("/wallet/offerurl", new Hashtable { { "source", source } }, response => callback(response.error, response.result as string));
        }

        public bool PayoutsContainRedeemer(RedeemerItem item)
        {
            foreach (EB.IAP.Item payout in Payouts)
            {
                foreach (object bonus in EB.Dot.Array("redeemers", payout.metadata, new ArrayList()))
                {
                    RedeemerItem other = new RedeemerItem(bonus);
                    if (other.Type == item.Type && other.Data == item.Data)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
