/*
 * Holds the one flash sale the server reports when this subsystem connects, and lets the client
 * retire it. Initialize and Disconnect put an empty sale in place, so ActiveSale always refers to
 * an object. Connect replaces that sale with the server's data and only then marks the subsystem
 * connected. Expiring flags the local copy at once and tells the server without waiting for its
 * answer.
 */
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

// The server's flash sale: discounts (percent) on some cars for a short time. It comes with the
// connection; once the player has seen it, it is expired on the server.
public class FlashSaleManager : SubSystem, IRaceReporingClient
{
    public class FlashSale
    {
        public string SaleId;
        public int EndTime;
        public KeyValuePair<string, int>[] Discounts = new KeyValuePair<string, int>[0];
        public bool Expired;

        public FlashSale(Hashtable data)
        {
            SaleId = EB.Dot.String("id", data, string.Empty);
            EndTime = EB.Dot.Integer("end", data, 0);
            List<KeyValuePair<string, int>> discounts = new List<KeyValuePair<string, int>>();
            foreach (DictionaryEntry discount in EB.Dot.Object("discounts", data, new Hashtable()))
            {
                // Server keys are bare car names and get the car prefix here so they match CarDB
                // names. Each value is that car's discount percent.
                discounts.Add(new KeyValuePair<string, int>(CarDB.AddCarNamePrefix((string)discount.Key), System.Convert.ToInt32(discount.Value)));
            }
            Discounts = discounts.ToArray();
        }

        public bool IsActive
        {
            // A sale counts as active only while it is unexpired, has an id, and has not reached
            // its end time.
            get { return !Expired && SaleId.Length > 0 && EndTime > EB.Time.Now; }
        }
    }

    public static FlashSaleManager Instance { get; private set; }

    public FlashSale ActiveSale { get; private set; }

    public override void Initialize(Config config)
    {
        Instance = this;
        ActiveSale = new FlashSale(null);
    }

    public override void Connect()
    {
        Call("/flashsale", null, response =>
        {
            ActiveSale = new FlashSale(response.hashtable);
            State = SubSystemState.Connected;
        });
    }

    public override void Disconnect(bool isLogout)
    {
        ActiveSale = new FlashSale(null);
    }

    public void ExpireFlashSale(string saleId)
    {
        // The local copy is flagged only when the ids match, but the server call goes out either
        // way.
        if (ActiveSale.SaleId == saleId)
        {
            ActiveSale.Expired = true;
        }
        Call("/flashsale/expire", new Hashtable { { "id", saleId } }, null);
    }
}
