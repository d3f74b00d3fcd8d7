// Stand-in for the EB.Sparx client/game server: gacha (prize box) sets, boxes and picks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public partial class GachaBox
    {
        public partial class Price
        {
            public int Cost, Xp, Sale;
            public bool IsOnSale { get { return Sale > 0; } }

            internal Price(object data)
            {
                Cost = EB.Dot.Integer("cost", data, 0);
                Xp = EB.Dot.Integer("xp", data, 0);
                Sale = EB.Dot.Integer("sale", data, 0);
            }
        }

        public string Name, Set, DisplayName, BannerText, Token, TokenImage, ClosedImage, OpenImage, BackgroundImage;
        public int Index, Multiplier, EndTime;
        public Color BannerColor;
        public Price Tokens, HardCurrency, SoftCurrency;
        public List<RedeemerItem> FeaturedPrizes = new List<RedeemerItem>();

        internal GachaBox(string set, int index, Hashtable data)
        {
            Set = set;
            Index = EB.Dot.Integer("index", data, index);
            Name = EB.Dot.String("name", data, string.Empty);
            DisplayName = EB.Dot.String("displayName", data, Name);
            BannerText = EB.Dot.String("bannerText", data, string.Empty);
            BannerColor = PayoutSale.ToColour(data["bannerColor"]);
            Token = EB.Dot.String("token", data, string.Empty);
            TokenImage = EB.Dot.String("tokenImage", data, string.Empty);
            ClosedImage = EB.Dot.String("closedImage", data, string.Empty);
            OpenImage = EB.Dot.String("openImage", data, string.Empty);
            BackgroundImage = EB.Dot.String("backgroundImage", data, string.Empty);
            Multiplier = EB.Dot.Integer("multiplier", data, 1);
            EndTime = EB.Dot.Integer("endTime", data, -1);
            Tokens = new Price(data["tokens"]);
            HardCurrency = new Price(data["hard"]);
            SoftCurrency = new Price(data["soft"]);
            foreach (object item in EB.Dot.Array("featured", data, new ArrayList()))
            {
                FeaturedPrizes.Add(new RedeemerItem(item));
            }
        }
    }

    public partial class GachaSet
    {
        public List<GachaBox> Boxes = new List<GachaBox>();
    }

    public partial class GachaPickResult
    {
        public List<RedeemerItem> Items = new List<RedeemerItem>();
    }

    public partial class GachaManager : SubSystem
    {
        private readonly Dictionary<string, GachaSet> _sets = new Dictionary<string, GachaSet>();
        private string _content;

        public override void Connect()
        {
            Refresh(changed => State = SubSystemState.Connected);
        }

        public GachaSet GetGachaSet(string name)
        {
            GachaSet set;
            return _sets.TryGetValue(name, out set) ? set : new GachaSet();
        }

        // Tells whether the boxes changed since the last fetch.
        public void Refresh(EB.Action<bool> callback)
        {
            Call("/gacha", null, response =>
            {
                string content = EB.JSON.Stringify(response.result);
                bool changed = response.sucessful && content != _content;
                if (changed)
                {
                    _content = content;
                    _sets.Clear();
                    foreach (DictionaryEntry set in EB.Dot.Object("sets", response.hashtable, new Hashtable()))
                    {
                        GachaSet boxes = _sets[(string)set.Key] = new GachaSet();
                        foreach (Hashtable box in (ArrayList)set.Value)
                        {
                            boxes.Boxes.Add(new GachaBox((string)set.Key, boxes.Boxes.Count, box));
                        }
                    }
                }
                callback(changed);
            });
        }

        // The count of each box's token item.
        public void SyncTokens(EB.Action<Dictionary<string, int>> callback)
        {
            Call("/inventory", null, response =>
            {
                Dictionary<string, int> tokens = new Dictionary<string, int>();
                foreach (GachaSet set in _sets.Values)
                {
                    foreach (GachaBox box in set.Boxes)
                    {
                        tokens[box.Token] = EB.Dot.Integer(box.Token, EB.Dot.Object("items", response.hashtable, null), 0);
                    }
                }
                callback(tokens);
            });
        }

        // payment: "token", "hc" (hard currency, taken by the server) or "sc" (soft currency the game took).
        public void PickFromBox(string group, string box, string payment, EB.Action<string, GachaPickResult> callback)
        {
            Call("/gacha/pick", new Hashtable { { "group", group }, { "box", box }, { "payment", payment } }, response =>
            {
                GachaPickResult result = null;
                if (response.sucessful)
                {
                    result = new GachaPickResult();
                    foreach (object item in EB.Dot.Array("items", response.hashtable, new ArrayList()))
                    {
                        result.Items.Add(new RedeemerItem(item));
                    }
                }
                callback(response.error, result);
            });
        }
    }
}
