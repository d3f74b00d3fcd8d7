using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

// The gacha as the spinner screens use it: the server's prize box sets ("base", event, race wars and
// test track boxes) with what each box can give, and single picks turned into one result to show.
public class FastGachaManager : MonoBehaviour
{
    public static string[] Groups = { "base", "events", "racewars", "trials" };

    public class GachaResult
    {
        public string rewardType;
        public string rewardName;
        public float rewardCount;
        public string carName;
        readonly RedeemerItem _item;

        public GachaResult(RedeemerItem item)
        {
            _item = item;
            rewardType = PrizeId(item);
            rewardName = Hub.Instance.RedeemerManager.GetLabel(item);
            rewardCount = item.Quantity;
            carName = item.Type == "car" ? CarDB.AddCarNamePrefix(item.Data) : null;
        }

        public string GetGachaIconPath()
        {
            return Hub.Instance.RedeemerManager.GetTextureName(_item, false);
        }
    }

    Hashtable _sets = new Hashtable();

    public static FastGachaManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    // The id the spinner knows a prize by: "sc", "hc", "ct", "vu", ..., "car_attribute_<car>", "elite_<car>".
    static string PrizeId(RedeemerItem item)
    {
        switch (item.Type)
        {
            case "car":
                return CarDB.AddCarNamePrefix(item.Data);
            case "elite":
                return "elite_" + item.Data;
            case "currency":
            case "item":
                return item.Data;
            default:
                return item.Type;
        }
    }

    // Reads the boxes with their prizes (the client's gacha manager keeps only what they show).
    public void Initialize()
    {
        Hub.Instance.ApiEndPoint.Service(Hub.Instance.ApiEndPoint.Get("/gacha"), delegate(Response response)
        {
            if (response.sucessful)
            {
                _sets = EB.Dot.Object("sets", response.hashtable, new Hashtable());
            }
        });
    }

    ArrayList Boxes(string set)
    {
        return EB.Dot.Array(set, _sets, new ArrayList());
    }

    public int GetNumBoxes(string set)
    {
        return Boxes(set).Count;
    }

    public GachaBox GetBox(string set, int index)
    {
        List<GachaBox> boxes = Hub.Instance.GachaManager.GetGachaSet(set).Boxes;
        return index >= 0 && index < boxes.Count ? boxes[index] : null;
    }

    public List<string> GetBoxPossiblePrizes(string set, string boxName)
    {
        List<string> prizes = new List<string>();
        foreach (object box in Boxes(set))
        {
            if (boxName == null || EB.Dot.String("name", box, string.Empty) == boxName)
            {
                foreach (object prize in EB.Dot.Array("prizes", box, new ArrayList()))
                {
                    string id = PrizeId(new RedeemerItem(prize));
                    if (!prizes.Contains(id))
                    {
                        prizes.Add(id);
                    }
                }
            }
        }
        return prizes;
    }

    public List<string> GetSetPossiblePrizes(string set)
    {
        return GetBoxPossiblePrizes(set, null);
    }

    public List<string> GetRewardCars(string set)
    {
        return GetSetPossiblePrizes(set).FindAll(id => id.StartsWith("car_attribute_") || id.StartsWith("elite_"));
    }

    // The thumbnails of the set's cars, shown while nobody spins.
    public List<string> GetAttractImages(string set)
    {
        return GetRewardCars(set).ConvertAll(id => id.StartsWith("elite_") ? "ui_elite_thumbnails/" + id.Substring(6) : "ui_thumbnails/" + id);
    }

    public int GetTokenCount(string token)
    {
        return Hub.Instance.InventoryManager.GetCount(token);
    }

    // payment: "token", "hc" (the server takes it) or "sc" (softPaid, already taken by the game). The
    // first prize drawn is the result; null when the pick failed. A won car joins the garage.
    public void DoGachaPick(string group, string box, int softPaid, string payment, EB.Action<GachaResult> callback)
    {
        Request request = Hub.Instance.ApiEndPoint.Post("/gacha/pick");
        request.AddData("group", group);
        request.AddData("box", box);
        request.AddData("payment", payment);
        request.AddData("soft", softPaid);
        Hub.Instance.ApiEndPoint.Service(request, delegate(Response response)
        {
            ArrayList items = response.sucessful ? EB.Dot.Array("items", response.hashtable, new ArrayList()) : new ArrayList();
            if (items.Count == 0)
            {
                callback(null);
                return;
            }
            GachaResult result = new GachaResult(new RedeemerItem(items[0]));
            if (result.carName != null)
            {
                CarManager.Instance.RefreshCars();
            }
            callback(result);
        });
    }
}
