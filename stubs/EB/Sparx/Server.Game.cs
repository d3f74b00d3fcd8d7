// Stand-in for the EB.Sparx client/game server: its handlers for login reward state and flash sales.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public partial class ServerAccount
    {
        public List<string> ExpiredSales = new List<string>();
    }

    public static partial class Server
    {
        private static Hashtable _gameContent;

        // The day number the login rewards count by.
        internal static int Today()
        {
            return EB.Time.Now / 86400;
        }

        // Content of these handlers: Resources/ServerGameData.json.
        private static object GameContent(string key)
        {
            if (_gameContent == null)
            {
                _gameContent = (Hashtable)EB.JSON.Parse(Resources.Load<TextAsset>("ServerGameData").text);
            }
            return Copy(_gameContent[key]);
        }

        // The reward list, the consecutive days so far and whether today's is claimed, as ClaimLoginRewards counts.
        private static object GameLoginRewards(Hashtable data, ServerAccount account)
        {
            int day = Today();
            bool claimed = Need(account).RewardDay == day;
            int streak = claimed ? account.RewardStreak : account.RewardDay == day - 1 ? account.RewardStreak + 1 : 0;
            return new Hashtable { { "days", Content("loginRewards") }, { "streak", streak }, { "claimed", claimed } };
        }

        // The sale runs for "duration" seconds at the start of every "every" seconds from "start", each run its own
        // sale, until the player has seen (expired) it.
        private static object GameFlashSale(Hashtable data, ServerAccount account)
        {
            Hashtable sale = (Hashtable)GameContent("flashsale");
            int start = Int(sale, "start"), every = Math.Max(1, Int(sale, "every"));
            int run = (EB.Time.Now - start) / every;
            string id = Str(sale, "id") + "_" + run;
            int end = start + run * every + Int(sale, "duration");
            if (end <= EB.Time.Now || Need(account).ExpiredSales.Contains(id))
            {
                return new Hashtable();
            }
            return new Hashtable { { "id", id }, { "end", end }, { "discounts", sale["discounts"] } };
        }

        private static object GameExpireFlashSale(Hashtable data, ServerAccount account)
        {
            if (!Need(account).ExpiredSales.Contains(Str(data, "id")))
            {
                account.ExpiredSales.Add(Str(data, "id"));
            }
            return null;
        }
    }
}
