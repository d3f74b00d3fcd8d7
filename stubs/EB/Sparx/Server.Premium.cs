// Stand-in for the EB.Sparx client/game server: store offers that come with items (the VIP club membership).
using System.Collections;

namespace EB.Sparx
{
    public static partial class Server
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void AddPremiumHandlers()
        {
            Handler purchase = Handlers["/wallet/purchase"];
            Handlers["/wallet/purchase"] = (data, account) =>
            {
                object wallet = purchase(data, account);
                foreach (object offer in EB.Dot.Array("payouts", (Hashtable)Content("offers"), new ArrayList()))
                {
                    if (EB.Dot.String("productId", offer, null) == Str(data, "productId"))
                    {
                        foreach (DictionaryEntry item in EB.Dot.Object("items", offer, new Hashtable()))
                        {
                            Give(account, (string)item.Key, System.Convert.ToInt32(item.Value));
                        }
                    }
                }
                return wallet;
            };
        }
    }
}
