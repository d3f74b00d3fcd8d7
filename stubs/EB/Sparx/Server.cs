// Stand-in for the EB.Sparx client/game server: the server itself, in-process, with its state file and handler registry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace EB.Sparx
{
    public partial class ServerError : Exception
    {
        public ServerError(string message) : base(message)
        {
        }
    }

    public partial class ServerCar
    {
        public string Id, Name, Recipe;
    }

    public partial class ServerPrize
    {
        public string Reason, From, Items;
        public int Received, Expiry = -1, Claimed = -1;
    }

    public partial class ServerAccount
    {
        public string Id, Name = "", Email = "", Password = "", FacebookId = "";
        public bool Guest = true;
        public int Cohort, Revenue, Hard, Xp, Picks, RewardDay, RewardStreak, Streak, EventPoints, MessagesRead;
        public string RaceWarsEvent = "";
        public bool RaceWarsRaced;
        public Dictionary<string, int> Items = new Dictionary<string, int>();
        public List<ServerCar> Cars = new List<ServerCar>();
        public Dictionary<string, string> Saves = new Dictionary<string, string>();
        public Dictionary<string, int> Objectives = new Dictionary<string, int>();
        public List<string> Rewarded = new List<string>();
        public List<ServerPrize> Prizes = new List<ServerPrize>();
        public List<string> Messages = new List<string>();
        public Dictionary<string, int> Scores = new Dictionary<string, int>();
    }

    public partial class ServerState
    {
        public int NextId = 1;
        public Dictionary<string, ServerAccount> Accounts = new Dictionary<string, ServerAccount>();
        public Dictionary<string, int> Sessions = new Dictionary<string, int>();
    }

    // The account state lives in memory and in StateFile in the working folder. Each request path has a
    // handler; a handler throws ServerError for an error answer. Content (terms, offers, gacha boxes,
    // objectives, car token prices, ...) is the data file Resources/ServerData.json.
    public static partial class Server
    {
        public delegate object Handler(Hashtable data, ServerAccount account);

        public static string StateFile = "SparxServer.json";
        internal const string LostSession = "ID_SPARX_ERROR_SESSION_LOST", NewVersion = "ID_SPARX_ERROR_NEW_VERSION";

        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
        private static ServerState _state;
        private static Hashtable _content;
        private static int _paid;

        public static readonly Dictionary<string, Handler> Handlers = new Dictionary<string, Handler>
        {
            { "/login/device", LoginDevice }, { "/login/guest", LoginGuest }, { "/login/email", LoginEmail },
            { "/login/facebook", LoginFacebook }, { "/login/create", CreateAccount }, { "/user/name", SelectName },
            { "/tos", (d, a) => Content("tos") }, { "/support/url", SupportUrl },
            { "/tuning", Tuning },
            { "/wallet", Wallet }, { "/wallet/credit", Credit }, { "/wallet/debit", Debit },
            { "/wallet/offers", Offers }, { "/wallet/purchase", PurchaseOffer }, { "/wallet/offerurl", OfferUrl },
            { "/inventory", Inventory }, { "/inventory/add", AddItems }, { "/inventory/use", UseItem },
            { "/inventory/purchase", PurchaseItems },
            { "/saves", Saves }, { "/saves/save", SaveData },
            { "/cars", Cars }, { "/cars/save", SaveCar },
            { "/cars/buyCarWithCurrency", BuyCarWithCurrency },
            { "/carinfo", (d, a) => Content("carinfo") }, { "/carinfo/check", CarInfoCheck },
            { "/cars/buyCarWithTokens2", BuyCarWithTokens }, { "/cars/sellCarForTokens", SellCarForTokens },
            { "/cars/partUpgrade", PartUpgrade }, { "/cars/prestige", PrestigeCar },
            { "/gacha", (d, a) => Content("gacha") }, { "/gacha/pick", GachaPick },
            { "/objectives", Objectives }, { "/objectives/report", ReportObjectives }, { "/objectives/reset", ResetObjectives },
            { "/prizes", Prizes }, { "/prizes/claim", ClaimPrize },
            { "/events", Events }, { "/leaderboards/report", ReportScore }, { "/leaderboards", Leaderboards },
            { "/gameservice/players", GameServicePlayers }, { "/gameservice/leaderboard", LeaderboardInfo }, { "/gameservice/challenges", Challenges },
            { "/gameservice/challenge", IssueChallenge }, { "/gameservice/decline", DeclineChallenge },
            { "/loginrewards", GameLoginRewards }, { "/loginrewards/claim", ClaimLoginRewards },
            { "/flashsale", GameFlashSale }, { "/flashsale/expire", GameExpireFlashSale },
            { "/motd", (d, a) => Content("motd") },
            { "/messenger/motd", (d, a) => new Hashtable { { "templates", Content("motd") } } }, { "/messenger/count", MessageCount },
            { "/tournaments/latest", LatestTournament }, { "/tournaments/prizecount", TournamentPrizeCount },
            { "/tournaments/report", ReportTournament }, { "/webview", WebPage },
            { "/onlinerace/findcar", FindCar }, { "/racewars/info", RaceWarsInfo }, { "/racewars/reset", RaceWarsReset },
            { "/racewars/result", RaceWarsResult }, { "/racewars/opponents", RaceWarsOpponents },
        };

        // Test hook: the store answers unpaid unless a test calls this first (one paid purchase per call).
        public static void PayNextPurchase()
        {
            _paid++;
        }

        // Test hook: forgets every account (the state file, which the next request finds gone) and any purchase a test
        // paid for but did not make.
        public static void Reset()
        {
            _paid = 0;
            File.Delete(StateFile);
        }

        internal static Response Handle(Request request)
        {
            // The state file removed while the game runs is a server that has lost every account and session.
            if (_state == null || !File.Exists(StateFile))
            {
                _state = File.Exists(StateFile) ? JsonSerializer.Deserialize<ServerState>(File.ReadAllText(StateFile), Json) : new ServerState();
            }
            Handler handler;
            if (!Handlers.TryGetValue(request.Path, out handler))
            {
                return new Response(null, "ID_SPARX_ERROR_NOT_FOUND");
            }
            // A session ends after an hour of the device's clock without a call; the account stays.
            ServerAccount account = null;
            int seen;
            if (request.Session != null && (!_state.Sessions.TryGetValue(request.Session, out seen) || EB.Time.Now - seen > 3600 || !_state.Accounts.TryGetValue(request.Session, out account)))
            {
                return new Response(null, LostSession);
            }
            if (account != null)
            {
                _state.Sessions[request.Session] = EB.Time.Now;
            }
            // A login from a client older than the content's minimum version is refused with the address of the update.
            Hashtable client = (Hashtable)Content("client");
            if (request.Path.StartsWith("/login/") && new System.Version(Str(request.Data, "version")) < new System.Version(Str(client, "minVersion")))
            {
                return new Response(client, NewVersion);
            }
            int hard = account != null ? account.Hard : 0;
            string items = account != null ? JsonSerializer.Serialize(account.Items) : null;
            Response response;
            try
            {
                response = new Response(handler(request.Data, account), null);
                File.WriteAllText(StateFile, JsonSerializer.Serialize(_state, Json));
            }
            catch (ServerError e)
            {
                response = new Response(null, e.Message);
            }
            // What changed is pushed to the client's wallet and inventory, as the server's async messages.
            if (account != null && account.Hard != hard)
            {
                response.Pushes.Add(new object[] { "wallet", "balance", account.Hard });
            }
            if (account != null && JsonSerializer.Serialize(account.Items) != items)
            {
                response.Pushes.Add(new object[] { "inventory", "items", ItemTable(account) });
            }
            return response;
        }

        private static ServerAccount Need(ServerAccount account)
        {
            if (account == null)
            {
                throw new ServerError("ID_SPARX_ERROR_MUST_BE_LOGGED_IN");
            }
            return account;
        }

        internal static object Content(string key)
        {
            if (_content == null)
            {
                _content = (Hashtable)EB.JSON.Parse(Resources.Load<TextAsset>("ServerData").text);
            }
            return Copy(_content[key]);
        }

        // Answers are fresh copies, as if read off the wire.
        private static object Copy(object value)
        {
            return value == null ? null : EB.JSON.Parse(EB.JSON.Stringify(value));
        }

        private static string Str(Hashtable data, string key)
        {
            return EB.Dot.String(key, data, string.Empty);
        }

        private static int Int(Hashtable data, string key)
        {
            return EB.Dot.Integer(key, data, 0);
        }

        private static Hashtable ItemTable(ServerAccount account)
        {
            Hashtable items = new Hashtable();
            foreach (KeyValuePair<string, int> item in account.Items)
            {
                items[item.Key] = item.Value;
            }
            return items;
        }

        private static void Spend(ServerAccount account, int hard)
        {
            if (hard < 0 || account.Hard < hard)
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_ENOUGH_CURRENCY");
            }
            account.Hard -= hard;
        }

        private static void Use(ServerAccount account, string item, int count)
        {
            int have;
            account.Items.TryGetValue(item, out have);
            if (count < 0 || have < count)
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_ENOUGH_ITEMS");
            }
            account.Items[item] = have - count;
        }

        private static void Give(ServerAccount account, string item, int count)
        {
            int have;
            account.Items.TryGetValue(item, out have);
            account.Items[item] = have + count;
        }

        private static Hashtable Xp(ServerAccount account, int xp)
        {
            Hashtable delta = new Hashtable { { "oldXp", account.Xp }, { "newXp", account.Xp + xp } };
            account.Xp += xp;
            return delta;
        }

        // Grants a redeemer item ({type, data, quantity}): a car (it comes back with its new _id in the item), hard
        // currency (to the wallet), soft currency (as "coins" items, which the game turns into its soft currency),
        // else an inventory item.
        private static Hashtable Redeem(ServerAccount account, Hashtable item)
        {
            string type = Str(item, "type");
            string data = Str(item, "data");
            int quantity = EB.Dot.Integer("quantity", item, 1);
            if (type == "car" || type == "elite")
            {
                item["_id"] = NewCar(account, data, null).Id;
            }
            else if (type == "hc" || type == "currency" && data == "hc")
            {
                account.Hard += quantity;
            }
            else
            {
                Give(account, type == "sc" || type == "currency" ? "coins" : data.Length > 0 ? data : type, quantity);
            }
            return item;
        }
    }
}
