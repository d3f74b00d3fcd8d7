// Replacement for the studio's EB framework: EB.IAP.Item, a store offer.
using System.Collections;

namespace EB.IAP
{
    public partial class Item
    {
        public string productId;
        public string longName;
        public string localizedCost;
        public float value;
        public int bonusCurrency;
        public bool includesBonus;
        public bool show = true;
        public Hashtable metadata = new Hashtable();

        public override string ToString()
        {
            return productId + " (" + longName + ", " + localizedCost + ")";
        }
    }
}
