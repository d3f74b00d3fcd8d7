// Stand-in for the EB.Sparx client/game server: redeemer items and their translators, messages of the day, login rewards.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    // A grant the server hands out: {type, data, quantity}, e.g. {"car", "mustang", 1} or {"currency", "hc", 50}.
    public partial class RedeemerItem
    {
        public string Type { get; private set; }
        public string Data { get; private set; }
        public int Quantity { get; private set; }
        public Hashtable Source { get; private set; }
        public bool IsValid { get { return !string.IsNullOrEmpty(Type) && Quantity > 0; } }

        public RedeemerItem(string type, string data, int quantity)
            : this(new Hashtable { { "type", type }, { "data", data }, { "quantity", quantity } })
        {
        }

        public RedeemerItem(object source)
        {
            Source = source as Hashtable ?? new Hashtable();
            Type = EB.Dot.String("type", Source, string.Empty);
            Data = EB.Dot.String("data", Source, string.Empty);
            Quantity = EB.Dot.Integer("quantity", Source, Source.Count > 0 ? 1 : 0);
        }
    }

    // The game's translators tell how an item is shown.
    public interface RedeemerTranslator
    {
        bool CanTranslate(RedeemerItem item);
        string GetLabel(RedeemerItem item);
        string GetTextureName(RedeemerItem item, bool large);
        Color GetQuantityTextColour(RedeemerItem item);
    }

    public partial class RedeemerManager : SubSystem
    {
        private readonly List<RedeemerTranslator> _translators = new List<RedeemerTranslator>();

        public void AddRedeemerTranslator(RedeemerTranslator translator)
        {
            _translators.RemoveAll(t => t.GetType() == translator.GetType());
            _translators.Add(translator);
        }

        private RedeemerTranslator For(RedeemerItem item)
        {
            return item == null ? null : _translators.Find(t => t.CanTranslate(item));
        }

        public string GetLabel(RedeemerItem item)
        {
            RedeemerTranslator translator = For(item);
            return translator != null ? translator.GetLabel(item) : string.Empty;
        }

        public string GetTextureName(RedeemerItem item, bool large = false)
        {
            RedeemerTranslator translator = For(item);
            return translator != null ? translator.GetTextureName(item, large) : string.Empty;
        }

        public Color GetQuantityTextColour(RedeemerItem item)
        {
            RedeemerTranslator translator = For(item);
            return translator != null ? translator.GetQuantityTextColour(item) : Color.white;
        }
    }

    public partial class MOTDTemplate
    {
        public string Name, Title, CallToAction, ActionButton, ActionImage;
        public Color ActionColour;
        public Dictionary<string, string> Params = new Dictionary<string, string>();
        public bool IsValid { get { return !string.IsNullOrEmpty(Name); } }

        internal MOTDTemplate(Hashtable data)
        {
            Name = EB.Dot.String("name", data, string.Empty);
            Title = EB.Dot.String("title", data, string.Empty);
            CallToAction = EB.Dot.String("callToAction", data, string.Empty);
            ActionButton = EB.Dot.String("actionButton", data, string.Empty);
            ActionImage = EB.Dot.String("actionImage", data, string.Empty);
            ActionColour = PayoutSale.ToColour(data["actionColour"]);
            foreach (DictionaryEntry param in EB.Dot.Object("params", data, new Hashtable()))
            {
                Params[(string)param.Key] = Convert.ToString(param.Value);
            }
        }

        public string GetParamAsImage(string key)
        {
            string value;
            return Params.TryGetValue(key, out value) ? value : string.Empty;
        }
    }

    public partial class MOTDManager : SubSystem
    {
        public List<MOTDTemplate> Templates { get; } = new List<MOTDTemplate>();

        public override void Connect()
        {
            Call("/motd", null, response =>
            {
                Templates.Clear();
                foreach (Hashtable template in (response.result as ArrayList) ?? new ArrayList())
                {
                    Templates.Add(new MOTDTemplate(template));
                }
                State = SubSystemState.Connected;
            });
        }
    }

    public partial class LoginRewardsManager : SubSystem
    {
        // Today's rewards go to the inventory or wallet; the server refuses a second claim the same day.
        public void ClaimPrizes()
        {
            Call("/loginrewards/claim", null, null);
        }
    }
}
