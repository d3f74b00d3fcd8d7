// Stand-in for the EB.Sparx client/game server: the server's handlers for tuning, gacha, objectives, prizes, events and tournaments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
                    Use(account, Str(box, "token"), EB.Dot.Integer("tokens.cost", box, 1));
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

        // The tournament's current run and the one before it, each with the accounts that scored in it, ranked.
        private static object Events(Hashtable data, ServerAccount account)
        {
            ArrayList events = new ArrayList();
            Hashtable content = (Hashtable)Content("tournament");
            int current = TournamentRun(content);
            for (int run = current - 1; content != null && run <= current; run++)
            {
                Hashtable e = Tournament(content, run);
                ArrayList contenders = new ArrayList();
                foreach (ServerAccount other in _state.Accounts.Values)
                {
                    int score;
                    if (other.Scores.TryGetValue("trn:" + run, out score))
                    {
                        contenders.Add(new Hashtable
                        {
                            { "uid", other.Id }, { "name", other.Name }, { "fb", other.FacebookId }, { "score", score },
                            { "rank", TournamentRank(other, run) }, { "local", other == account },
                        });
                    }
                }
                e["start"] = e["starts"];
                e["end"] = e["ends"];
                e["state"] = Int(e, "ends") <= EB.Time.Now ? "Ended" : "Active";
                e["contenders"] = contenders;
                e["ranges"] = new ArrayList { new Hashtable { { "min", e["min"] }, { "max", e["max"] }, { "prizes", e["rewards"] } } };
                events.Add(e);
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
            return Need(account).Messages.Count - account.MessagesRead;
        }

        // The content's tournament runs again every "every" seconds from "start"; run n is its own tournament (id_n).
        private static int TournamentRun(Hashtable content)
        {
            return content == null ? 0 : (EB.Time.Now - Int(content, "start")) / Math.Max(1, Int(content, "every"));
        }

        private static Hashtable Tournament(Hashtable content, int run)
        {
            Hashtable tournament = (Hashtable)Copy(content);
            tournament["id"] = Str(content, "id") + "_" + run;
            tournament["starts"] = Int(content, "start") + run * Math.Max(1, Int(content, "every"));
            tournament["ends"] = Int(tournament, "starts") + Math.Max(1, Int(content, "every"));
            return tournament;
        }

        // One place after each account that scored more in the run; -1 with no score.
        private static int TournamentRank(ServerAccount account, int run)
        {
            int score, other;
            if (!account.Scores.TryGetValue("trn:" + run, out score) || score <= 0)
            {
                return -1;
            }
            return 1 + _state.Accounts.Values.Count(a => a.Scores.TryGetValue("trn:" + run, out other) && other > score);
        }

        // The running tournament with the player's score and rank. The player hears of each run as it starts; once a run
        // the player scored in has ended, a message gives the player's rank, and a rank within the prize range ("min"
        // to "max") brings the run's rewards as a prize.
        private static Hashtable LatestTournament(Hashtable data, ServerAccount account)
        {
            Hashtable content = (Hashtable)Content("tournament");
            if (content == null)
            {
                return null;
            }
            Need(account);
            int current = TournamentRun(content);
            foreach (string key in account.Scores.Keys.Where(k => k.StartsWith("trn:")).ToList())
            {
                int run = int.Parse(key.Substring(4));
                if (run < current && !account.Scores.ContainsKey("prize:" + run))
                {
                    int rank = account.Scores["prize:" + run] = TournamentRank(account, run);
                    account.Messages.Add(Str(content, "name") + ": you placed #" + rank);
                    if (rank >= Int(content, "min") && rank <= Int(content, "max"))
                    {
                        account.Prizes.Add(new ServerPrize
                        {
                            Reason = rank.ToString(), From = Str(content, "name"), Received = EB.Time.Now,
                            Items = EB.JSON.Stringify(EB.Dot.Array("rewards", content, new ArrayList())),
                        });
                    }
                }
            }
            Hashtable tournament = Tournament(content, current);
            if (!account.Scores.ContainsKey("seen:" + current))
            {
                account.Scores["seen:" + current] = 1;
                account.Messages.Add(Str(content, "name") + ": " + Str(content, "message"));
            }
            int score;
            account.Scores.TryGetValue("trn:" + current, out score);
            tournament["score"] = score;
            tournament["rank"] = TournamentRank(account, current);
            tournament["prizes"] = Unclaimed(account);
            tournament["messages"] = account.Messages.Count - account.MessagesRead;
            return tournament;
        }

        private static object TournamentPrizeCount(Hashtable data, ServerAccount account)
        {
            return new Hashtable { { "prizes", Unclaimed(Need(account)) } };
        }

        // A report adds to the player's score in the running tournament what it ranks by (its "score" key, e.g. "ep", the
        // test track's event points); the answer says what counted.
        private static object ReportTournament(Hashtable data, ServerAccount account)
        {
            Hashtable content = (Hashtable)Content("tournament") ?? new Hashtable();
            string key = Str(content, "score");
            int points = Math.Max(0, Int(EB.Dot.Object("scores", data, new Hashtable()), key));
            if (points > 0)
            {
                int score;
                string run = "trn:" + TournamentRun(content);
                Need(account).Scores.TryGetValue(run, out score);
                account.Scores[run] = score + points;
            }
            return new Hashtable { { "reports", new ArrayList { new Hashtable { { "type", key }, { "score", points } } } } };
        }

        // A page of the device's web view: its address and title from the content's "pages"; the messages page shows the
        // player's messages, which are read from then on.
        private static object WebPage(Hashtable data, ServerAccount account)
        {
            Hashtable page = EB.Dot.Object(Str(data, "page"), (Hashtable)Content("pages"), null);
            if (page == null)
            {
                throw new ServerError("ID_SPARX_ERROR_NOT_FOUND");
            }
            if (Str(data, "page") == "Messages")
            {
                Need(account).MessagesRead = account.Messages.Count;
            }
            page["url"] = Str(page, "url") + Need(account).Id;
            return page;
        }
    }
}
