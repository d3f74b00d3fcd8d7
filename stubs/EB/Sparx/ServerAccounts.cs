// Stand-in for the EB.Sparx client/game server: the server's handlers for accounts, wallet, inventory, saves and cars.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;

namespace EB.Sparx
{
    public static partial class Server
    {
        private static Hashtable SignIn(ServerAccount account)
        {
            _state.Sessions[account.Id] = EB.Time.Now;
            return new Hashtable { { "user", UserTable(account) }, { "xp", account.Xp }, { "tournaments", LatestTournament(null, account) } };
        }

        private static Hashtable UserTable(ServerAccount account)
        {
            return new Hashtable
            {
                { "id", account.Id }, { "name", account.Name }, { "email", account.Email }, { "fb", account.FacebookId },
                { "guest", account.Guest }, { "cohort", account.Cohort }, { "revenue", account.Revenue },
            };
        }

        // A new account gets the starting wallet and items of the content's "starter".
        private static ServerAccount NewAccount(bool guest)
        {
            ServerAccount account = new ServerAccount { Id = (_state.NextId++).ToString(), Guest = guest, Cohort = EB.Time.Now };
            _state.Accounts[account.Id] = account;
            Hashtable starter = (Hashtable)Content("starter");
            account.Hard = Int(starter, "hard");
            foreach (DictionaryEntry item in EB.Dot.Object("items", starter, new Hashtable()))
            {
                Give(account, (string)item.Key, Convert.ToInt32(item.Value));
            }
            return account;
        }

        private static ServerAccount Find(Predicate<ServerAccount> match)
        {
            foreach (ServerAccount account in _state.Accounts.Values)
            {
                if (match(account))
                {
                    return account;
                }
            }
            return null;
        }

        private static object LoginDevice(Hashtable data, ServerAccount session)
        {
            ServerAccount account;
            if (!_state.Accounts.TryGetValue(Str(data, "id"), out account))
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
            }
            return SignIn(account);
        }

        private static object LoginGuest(Hashtable data, ServerAccount session)
        {
            ServerAccount account;
            if (!_state.Accounts.TryGetValue(Str(data, "id"), out account) || !account.Guest)
            {
                account = NewAccount(true);
            }
            return SignIn(account);
        }

        private static object LoginEmail(Hashtable data, ServerAccount session)
        {
            string email = Str(data, "email").Trim().ToLowerInvariant();
            string password = Str(data, "password");
            ServerAccount account = Find(a => a.Email == email && a.Password == password && email.Length > 0);
            if (account == null)
            {
                throw new ServerError("ID_SPARX_ERROR_INVALID_CREDENTIALS");
            }
            return SignIn(account);
        }

        // Facebook signs in the local player: its id finds the account it was linked to, else links the current one.
        private static object LoginFacebook(Hashtable data, ServerAccount session)
        {
            string facebookId = Str(data, "fb");
            ServerAccount account = Find(a => a.FacebookId == facebookId) ?? session ?? NewAccount(false);
            account.FacebookId = facebookId;
            return SignIn(account);
        }

        // Turns the signed-in (guest) account into an email account.
        private static object CreateAccount(Hashtable data, ServerAccount session)
        {
            string email = Str(data, "email").Trim().ToLowerInvariant();
            string password = Str(data, "password");
            if (email.IndexOf('@') < 1 || email.IndexOf('.') < 0)
            {
                throw new ServerError("ID_SPARX_ERROR_INVALID_EMAIL");
            }
            if (password.Length < 4)
            {
                throw new ServerError("ID_SPARX_ERROR_INVALID_PASSWORD");
            }
            if (password != Str(data, "repeat"))
            {
                throw new ServerError("ID_SPARX_ERROR_PASSWORD_MISMATCH");
            }
            if (Find(a => a.Email == email) != null)
            {
                throw new ServerError("ID_SPARX_ERROR_EMAIL_EXISTS");
            }
            ServerAccount account = session ?? NewAccount(false);
            account.Email = email;
            account.Password = password;
            account.Guest = false;
            return SignIn(account);
        }

        private static object SelectName(Hashtable data, ServerAccount account)
        {
            string name = Str(data, "name").Trim();
            if (name.Length < 2 || name.Length > 16)
            {
                throw new ServerError("ID_SPARX_ERROR_NAME_INVALID");
            }
            Need(account).Name = name;
            return UserTable(account);
        }

        // The player's support page, made for the account (the address is never opened by this program's server).
        private static object SupportUrl(Hashtable data, ServerAccount account)
        {
            return new Hashtable { { "url", Str((Hashtable)Content("tos"), "support_link") + Need(account).Id } };
        }

        private static object Wallet(Hashtable data, ServerAccount account)
        {
            return new Hashtable { { "balance", Need(account).Hard } };
        }

        private static object Credit(Hashtable data, ServerAccount account)
        {
            Need(account).Hard += Math.Max(0, Int(data, "value"));
            return Wallet(data, account);
        }

        private static object Debit(Hashtable data, ServerAccount account)
        {
            Spend(Need(account), Int(data, "value"));
            return Wallet(data, account);
        }

        private static object Offers(Hashtable data, ServerAccount account)
        {
            return Content("offers");
        }

        // The store never takes money here: a purchase is paid only after the test hook PayNextPurchase. An
        // offer's value is what the player gets, its bonus included.
        private static object PurchaseOffer(Hashtable data, ServerAccount account)
        {
            Need(account);
            string productId = Str(data, "productId");
            foreach (object offer in EB.Dot.Array("payouts", (Hashtable)Content("offers"), new ArrayList()))
            {
                if (EB.Dot.String("productId", offer, null) != productId)
                {
                    continue;
                }
                if (_paid == 0)
                {
                    throw new ServerError("ID_SPARX_ERROR_PURCHASE_FAILED");
                }
                _paid--;
                account.Hard += EB.Dot.Integer("value", offer, 0);
                account.Revenue++;
                // An offer that comes with items (the VIP club membership) gives them too.
                foreach (DictionaryEntry item in EB.Dot.Object("items", offer, new Hashtable()))
                {
                    Give(account, (string)item.Key, Convert.ToInt32(item.Value));
                }
                return Wallet(data, account);
            }
            throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
        }

        private static object OfferUrl(Hashtable data, ServerAccount account)
        {
            throw new ServerError("ID_SPARX_ERROR_NO_OFFERS");
        }

        private static object Inventory(Hashtable data, ServerAccount account)
        {
            return new Hashtable { { "items", ItemTable(Need(account)) } };
        }

        private static object AddItems(Hashtable data, ServerAccount account)
        {
            foreach (DictionaryEntry item in EB.Dot.Object("items", data, new Hashtable()))
            {
                Give(Need(account), (string)item.Key, Math.Max(0, Convert.ToInt32(item.Value)));
            }
            return Inventory(data, account);
        }

        private static object UseItem(Hashtable data, ServerAccount account)
        {
            Use(Need(account), Str(data, "item"), Int(data, "count"));
            return Inventory(data, account);
        }

        // Items bought with hard currency: refused without the currency.
        private static object PurchaseItems(Hashtable data, ServerAccount account)
        {
            Spend(Need(account), Int(data, "cost"));
            return AddItems(data, account);
        }

        private static object Saves(Hashtable data, ServerAccount account)
        {
            Hashtable saves = new Hashtable();
            foreach (KeyValuePair<string, string> save in Need(account).Saves)
            {
                saves[save.Key] = EB.JSON.Parse(save.Value);
            }
            return saves;
        }

        private static object SaveData(Hashtable data, ServerAccount account)
        {
            Need(account).Saves[Str(data, "name")] = EB.JSON.Stringify(EB.Dot.Object("data", data, new Hashtable()));
            return null;
        }

        private static ServerCar NewCar(ServerAccount account, string name, string recipe)
        {
            ServerCar car = new ServerCar { Id = account.Id + "-" + (_state.NextId++), Name = name, Recipe = recipe };
            account.Cars.Add(car);
            return car;
        }

        private static Hashtable CarTable(ServerCar car)
        {
            return new Hashtable { { "_id", car.Id }, { "name", car.Name }, { "recipe", car.Recipe != null ? EB.JSON.Parse(car.Recipe) : null } };
        }

        private static object Cars(Hashtable data, ServerAccount account)
        {
            ArrayList cars = new ArrayList();
            foreach (ServerCar car in Need(account).Cars)
            {
                cars.Add(CarTable(car));
            }
            return new Hashtable { { "cars", cars } };
        }

        // Saves a car's recipe ({car: {_id?, name, recipe}}); a car without an _id is new.
        private static object SaveCar(Hashtable data, ServerAccount account)
        {
            Hashtable table = EB.Dot.Object("car", data, new Hashtable());
            string recipe = EB.JSON.Stringify(EB.Dot.Object("recipe", table, new Hashtable()));
            ServerCar car = Need(account).Cars.Find(c => c.Id == Str(table, "_id")) ?? NewCar(account, Str(table, "name"), recipe);
            car.Recipe = recipe;
            return new Hashtable { { "car", CarTable(car) } };
        }

        // The game sends the price it charges (hard currency, "hc") and the XP the purchase earns.
        private static object BuyCarWithCurrency(Hashtable data, ServerAccount account)
        {
            if (Str(data, "payment") != "hc" || Str(data, "carName").Length == 0)
            {
                throw new ServerError("ID_SPARX_ERROR_UNKNOWN");
            }
            Spend(Need(account), Int(data, "price"));
            ServerCar car = NewCar(account, Str(data, "carName"), null);
            return new Hashtable { { "car", CarTable(car) }, { "xp", Xp(account, Int(data, "xp")) }, { "balance", account.Hard } };
        }

        private static ServerCar OwnedCar(ServerAccount account, string id)
        {
            ServerCar car = Need(account).Cars.Find(c => c.Id == id);
            if (car == null)
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
            }
            return car;
        }

        private static object CarInfoCheck(Hashtable data, ServerAccount account)
        {
            Hashtable info = (Hashtable)Content("carinfo");
            return Str(info, "check") == Str(data, "hash") ? new Hashtable() : info;
        }

        // The token price row ({name, buy, sell, sale, ts}) of a car in the price set the client quotes.
        private static Hashtable TokenPrice(Hashtable data, string name)
        {
            Hashtable info = (Hashtable)Content("carinfo");
            if (Str(data, "hash") != Str(info, "hash"))
            {
                throw new ServerError("ID_SPARX_ERROR_PRICES_CHANGED");
            }
            foreach (object set in EB.Dot.Array("sets", info, new ArrayList()))
            {
                foreach (object item in EB.Dot.Array("items", set, new ArrayList()))
                {
                    if (EB.Dot.String("_id", set, null) == Str(data, "set") && EB.Dot.String("name", item, null) == name)
                    {
                        return (Hashtable)item;
                    }
                }
            }
            throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
        }

        private static object BuyCarWithTokens(Hashtable data, ServerAccount account)
        {
            Hashtable price = TokenPrice(data, Str(data, "carName"));
            int sale = EB.Dot.Integer("sale", price, -1);
            int expiry = EB.Dot.Integer("ts", price, -1);
            bool onSale = sale >= 0 && (expiry < 0 || expiry > EB.Time.Now);
            Use(Need(account), "ct", onSale ? sale : Int(price, "buy"));
            return CarTable(NewCar(account, Str(data, "carName"), null));
        }

        private static object SellCarForTokens(Hashtable data, ServerAccount account)
        {
            ServerCar car = OwnedCar(account, Str(data, "carId"));
            int tokens = Int(TokenPrice(data, car.Name), "sell");
            account.Cars.Remove(car);
            Give(account, "ct", tokens);
            return new Hashtable { { "tokens", tokens } };
        }
    }
}
