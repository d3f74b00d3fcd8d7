// Stand-in for the EB.Sparx client/game server: the inventory (counted items) kept by the server.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public interface InventoryListener
    {
        void OnInventorySynced(int requestId);
        void OnInventoryItemsAdded(int requestId, Hashtable items);
        void OnInventoryPurchaseFailed(int requestId);
    }

    public partial class InventoryManager : SubSystem
    {
        private readonly Dictionary<string, int> _counts = new Dictionary<string, int>();
        private readonly List<int> _pending = new List<int>();
        private int _ids;

        private InventoryListener Listener { get { return Hub.Config.InventoryConfig.Listener; } }

        public override void Connect()
        {
            Request("/inventory", null, (id, response) => State = SubSystemState.Connected);
        }

        public override void Disconnect(bool isLogout)
        {
            _counts.Clear();
        }

        // "sync" asks the server again; "items" is the server's push of the whole inventory (this manager's own
        // pending requests tell the listener themselves).
        public override void Async(string message, object payload)
        {
            if (message == "sync")
            {
                Sync();
            }
            else if (message == "items" && Store(payload as Hashtable) && _pending.Count == 0)
            {
                Listener.OnInventorySynced(0);
            }
        }

        public int GetCount(string item)
        {
            int count;
            _counts.TryGetValue(item, out count);
            return count;
        }

        public int Sync()
        {
            return Request("/inventory", null, (id, response) => Listener.OnInventorySynced(id));
        }

        public int AddItem(string item, int count)
        {
            Hashtable items = new Hashtable { { item, count } };
            return Request("/inventory/add", new Hashtable { { "items", items } }, (id, response) => Added(id, response, items));
        }

        // The count drops at once, so the same items are not spent twice before the server answers.
        public int UseItem(string item, int count)
        {
            _counts[item] = GetCount(item) - count;
            return Request("/inventory/use", new Hashtable { { "item", item }, { "count", count } }, (id, response) => Listener.OnInventorySynced(id));
        }

        // Items bought with hard currency: the server refuses them without the currency.
        public int PurchaseItems(Hashtable items, int cost)
        {
            return Request("/inventory/purchase", new Hashtable { { "items", items }, { "cost", cost } }, (id, response) => Added(id, response, items));
        }

        public Coroutine Wait(int requestId)
        {
            return EB.Coroutines.Run(WaitFor(requestId));
        }

        private IEnumerator WaitFor(int requestId)
        {
            while (_pending.Contains(requestId))
            {
                yield return null;
            }
        }

        private void Added(int id, Response response, Hashtable items)
        {
            if (response.sucessful)
            {
                Listener.OnInventoryItemsAdded(id, items);
            }
            else
            {
                Listener.OnInventoryPurchaseFailed(id);
            }
        }

        private bool Store(Hashtable items)
        {
            if (items == null)
            {
                return false;
            }
            bool changed = items.Count != _counts.Count;
            _counts.Clear();
            foreach (DictionaryEntry item in items)
            {
                int count = Convert.ToInt32(item.Value);
                if (GetCount((string)item.Key) != count)
                {
                    changed = true;
                }
                _counts[(string)item.Key] = count;
            }
            return changed;
        }

        private int Request(string path, Hashtable data, EB.Action<int, Response> answered)
        {
            int id = ++_ids;
            _pending.Add(id);
            Call(path, data, response =>
            {
                Store(EB.Dot.Object("items", response.hashtable, null));
                if (!response.sucessful)
                {
                    Sync();
                }
                _pending.Remove(id);
                answered(id, response);
            });
            return id;
        }
    }
}
