// Stand-in for the EB.Sparx client/game server: the server's handlers for tuning, gacha, objectives, prizes, events and tournaments.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public static partial class Server
    {
        private static object Tuning(Hashtable data, ServerAccount account)
        {
            return EB.JSON.Parse(Resources.Load<TextAsset>("ServerTuning").text);
        }

        private static int Unclaimed(ServerAccount account)
        {
            return account.Prizes.FindAll(p => p.Claimed == -1).Count;
        }

        // Pays for a pick with the box's token, hard currency, or soft currency the game already took; then draws
        // the box's "picks" prizes by weight and grants them.
        private static object GachaPick(Hashtable data, ServerAccount account)
        {
            Need(account);
            Hashtable box = null;
            Hashtable sets = EB.Dot.Object("sets", (Hashtable)Content("gacha"), new Hashtable());
            foreach (object candidate in EB.Dot.Array(Str(data, "group"), sets, new ArrayList()))
            {
                box = EB.Dot.String("name", candidate, null) == Str(data, "box") ? (Hashtable)candidate : box;
            }
            if (box == null)
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
            }
            Hashtable hard = EB.Dot.Object("hard", box, new Hashtable());
            switch (Str(data, "payment"))
            {
                case "token":
                    Use(account, Str(box, "token"), Math.Max(1, Int(EB.Dot.Object("tokens", box, new Hashtable()), "cost")));
                    break;
                case "hc":
                    Spend(account, Int(hard, "sale") > 0 ? Int(hard, "sale") : Int(hard, "cost"));
                    break;
                case "sc":
                    break;
                default:
                    throw new ServerError("ID_SPARX_ERROR_UNKNOWN");
            }
            ArrayList prizes = EB.Dot.Array("prizes", box, new ArrayList());
            int total = 0;
            foreach (object prize in prizes)
            {
                total += EB.Dot.Integer("weight", prize, 1);
            }
            System.Random random = new System.Random(account.Picks++);
            ArrayList items = new ArrayList();
            for (int i = 0; i < EB.Dot.Integer("picks", box, 1) && total > 0; i++)
            {
                int roll = random.Next(total);
                foreach (object prize in prizes)
                {
                    roll -= EB.Dot.Integer("weight", prize, 1);
                    if (roll < 0)
                    {
                        items.Add(Redeem(account, new Hashtable((Hashtable)prize)));
                        break;
                    }
                }
            }
            return new Hashtable { { "items", items } };
        }

        // The current objective of each category, with the ones completed by this request (paid now, so not yet "rewarded").
        private static Hashtable ObjectiveList(ServerAccount account, List<string> completed)
        {
            ArrayList list = new ArrayList();
            List<string> open = new List<string>();
            foreach (Hashtable objective in (ArrayList)Content("objectives"))
            {
                string id = Str(objective, "id");
                bool rewarded = account.Rewarded.Contains(id);
                if (rewarded ? !completed.Contains(id) : open.Contains(Str(objective, "category")))
                {
                    continue;
                }
                if (!rewarded)
                {
                    open.Add(Str(objective, "category"));
                }
                int current;
                account.Objectives.TryGetValue(id, out current);
                objective["current"] = current;
                objective["rewarded"] = rewarded && !completed.Contains(id);
                list.Add(objective);
            }
            return new Hashtable { { "objectives", list } };
        }

        private static object Objectives(Hashtable data, ServerAccount account)
        {
            return ObjectiveList(Need(account), new List<string>());
        }

        private static object ReportObjectives(Hashtable data, ServerAccount account)
        {
            List<string> completed = new List<string>();
            Hashtable open = new Hashtable();
            foreach (Hashtable objective in (ArrayList)ObjectiveList(Need(account), completed)["objectives"])
            {
                open[Str(objective, "id")] = objective;
            }
            foreach (object report in EB.Dot.Array("reports", data, new ArrayList()))
            {
                Hashtable objective = (Hashtable)open[EB.Dot.String("id", report, string.Empty)];
                if (objective == null || completed.Contains(Str(objective, "id")))
                {
                    continue;
                }
                string id = Str(objective, "id");
                int current;
                account.Objectives.TryGetValue(id, out current);
                account.Objectives[id] = current += EB.Dot.Integer("count", report, 1);
                if (current >= Int(objective, "target"))
                {
                    account.Rewarded.Add(id);
                    completed.Add(id);
                    foreach (Hashtable reward in EB.Dot.Array("rewards", objective, new ArrayList()))
                    {
                        Redeem(account, reward);
                    }
                }
            }
            return ObjectiveList(account, completed);
        }

        private static object ResetObjectives(Hashtable data, ServerAccount account)
        {
            Need(account).Objectives.Clear();
            account.Rewarded.Clear();
            return ObjectiveList(account, new List<string>());
        }

        private static object Prizes(Hashtable data, ServerAccount account)
        {
            ArrayList prizes = new ArrayList();
            foreach (ServerPrize prize in Need(account).Prizes)
            {
                prizes.Add(new Hashtable
                {
                    { "id", prizes.Count }, { "reason", prize.Reason }, { "from", prize.From }, { "received", prize.Received },
                    { "expiry", prize.Expiry }, { "claimed", prize.Claimed }, { "items", EB.JSON.Parse(prize.Items) },
                });
            }
            return new Hashtable { { "prizes", prizes } };
        }

        private static object ClaimPrize(Hashtable data, ServerAccount account)
        {
            int id = Int(data, "id");
            if (id < 0 || id >= Need(account).Prizes.Count || account.Prizes[id].Claimed != -1)
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
            }
            ServerPrize prize = account.Prizes[id];
            if (prize.Expiry > 0 && prize.Expiry < EB.Time.Now)
            {
                throw new ServerError("ID_SPARX_ERROR_EXPIRED");
            }
            foreach (Hashtable item in (ArrayList)EB.JSON.Parse(prize.Items))
            {
                Redeem(account, item);
            }
            prize.Claimed = EB.Time.Now;
            return Prizes(data, account);
        }

        // Events rank the local player alone, by the tournament score it reported.
        private static object Events(Hashtable data, ServerAccount account)
        {
            ArrayList events = (ArrayList)Content("events");
            foreach (Hashtable e in events)
            {
                Hashtable local = new Hashtable
                {
                    { "uid", Need(account).Id }, { "name", account.Name }, { "fb", account.FacebookId },
                    { "score", account.TournamentScore }, { "rank", 1 }, { "local", true },
                };
                e["contenders"] = new ArrayList { local };
                e["state"] = Int(e, "start") > EB.Time.Now ? "Upcoming" : Int(e, "end") < EB.Time.Now ? "Ended" : "Active";
            }
            return new Hashtable { { "events", events } };
        }

        private static object ReportScore(Hashtable data, ServerAccount account)
        {
            string board = "lb" + Int(data, "leaderboard");
            int score;
            Need(account).Scores.TryGetValue(board, out score);
            account.Scores[board] = Math.Max(score, Int(data, "score"));
            return null;
        }

        // One claim a day; consecutive days walk through the content's "loginRewards" list.
        private static object ClaimLoginRewards(Hashtable data, ServerAccount account)
        {
            int day = Today();
            if (Need(account).RewardDay == day)
            {
                throw new ServerError("ID_SPARX_ERROR_ALREADY_CLAIMED");
            }
            account.RewardStreak = account.RewardDay == day - 1 ? account.RewardStreak + 1 : 0;
            account.RewardDay = day;
            ArrayList days = (ArrayList)Content("loginRewards");
            ArrayList items = (ArrayList)days[account.RewardStreak % days.Count];
            foreach (Hashtable item in items)
            {
                Redeem(account, item);
            }
            return new Hashtable { { "items", items } };
        }

        private static object MessageCount(Hashtable data, ServerAccount account)
        {
            return Unclaimed(Need(account));
        }

        // The content's tournament with the local player's score; once it has ended, its prizes go to the player.
        private static Hashtable LatestTournament(Hashtable data, ServerAccount account)
        {
            Hashtable tournament = (Hashtable)Content("tournament");
            if (tournament == null)
            {
                return null;
            }
            Need(account);
            bool ended = Int(tournament, "ends") <= EB.Time.Now;
            string prized = "prize:" + Str(tournament, "id");
            if (ended && account.TournamentScore > 0 && !account.Scores.ContainsKey(prized))
            {
                account.Scores[prized] = 1;
                account.Prizes.Add(new ServerPrize
                {
                    Reason = "1", From = Str(tournament, "name"), Received = EB.Time.Now,
                    Items = EB.JSON.Stringify(EB.Dot.Array("rewards", tournament, new ArrayList())),
                });
            }
            tournament["score"] = account.TournamentScore;
            tournament["rank"] = account.TournamentScore > 0 ? 1 : -1;
            tournament["ended"] = ended;
            tournament["prizes"] = Unclaimed(account);
            return tournament;
        }

        private static object TournamentPrizeCount(Hashtable data, ServerAccount account)
        {
            return new Hashtable { { "prizes", Unclaimed(Need(account)) } };
        }

        private static object ReportTournament(Hashtable data, ServerAccount account)
        {
            int xp = Int(EB.Dot.Object("scores", data, new Hashtable()), "xp");
            Need(account).TournamentScore += Math.Max(0, xp);
            return new Hashtable { { "reports", new ArrayList { new Hashtable { { "type", "xp" }, { "score", xp } } } } };
        }
    }
}
