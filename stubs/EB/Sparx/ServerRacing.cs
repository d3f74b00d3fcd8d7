// Stand-in for the EB.Sparx client/game server: the server's handlers for online races and the race wars event.
using System;
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    public static partial class Server
    {
        // Other racers' cars ({_id, name, recipe, class, uid, user}): every other account's; none while the server holds one account.
        private static ArrayList Racers(ServerAccount account)
        {
            ArrayList racers = new ArrayList();
            foreach (ServerAccount other in _state.Accounts.Values)
            {
                foreach (ServerCar car in other == account ? new List<ServerCar>() : other.Cars)
                {
                    Hashtable racer = CarTable(car);
                    racer["class"] = EB.Dot.Integer("recipe.c", racer, 0);
                    racer["uid"] = other.Id;
                    racer["user"] = other.Name;
                    racers.Add(racer);
                }
            }
            return racers;
        }

        // The other racers' cars of the asked class.
        private static ArrayList Racers(Hashtable data, ServerAccount account)
        {
            ArrayList matching = new ArrayList();
            foreach (Hashtable car in Racers(Need(account)))
            {
                if (Int(car, "class") == Int(data, "class"))
                {
                    matching.Add(car);
                }
            }
            return matching;
        }

        private static object FindCar(Hashtable data, ServerAccount account)
        {
            ArrayList matching = Racers(data, account);
            return new Hashtable { { "car", matching.Count > 0 ? matching[new System.Random(account.Picks++).Next(matching.Count)] : null } };
        }

        private static object RaceWarsOpponents(Hashtable data, ServerAccount account)
        {
            ArrayList racers = Racers(data, account);
            return new Hashtable { { "cars", racers.GetRange(0, Math.Min(racers.Count, Math.Max(0, Int(data, "count")))) } };
        }

        // The content's event ("racewars") with the player's standing; a new event starts the standing afresh.
        private static object RaceWarsInfo(Hashtable data, ServerAccount account)
        {
            Hashtable info = (Hashtable)Content("racewars") ?? new Hashtable();
            if (Need(account).RaceWarsEvent != Str(info, "id"))
            {
                account.RaceWarsEvent = Str(info, "id");
                account.Streak = account.EventPoints = 0;
                account.RaceWarsRaced = false;
            }
            info["streak"] = account.Streak;
            info["points"] = account.EventPoints;
            info["rank"] = account.EventPoints > 0 ? Rank(account) : 0;
            info["fte"] = account.RaceWarsRaced;
            return info;
        }

        // One more than the number of the event's other racers with more points.
        private static int Rank(ServerAccount account)
        {
            int rank = 1;
            foreach (ServerAccount other in _state.Accounts.Values)
            {
                rank += other.RaceWarsEvent == account.RaceWarsEvent && other.EventPoints > account.EventPoints ? 1 : 0;
            }
            return rank;
        }

        private static object RaceWarsReset(Hashtable data, ServerAccount account)
        {
            RaceWarsInfo(data, account);
            account.Streak = 0;
            return RaceWarsInfo(data, account);
        }

        // A won challenge adds its points and a streak step; the milestones passed pay their rewards.
        private static object RaceWarsResult(Hashtable data, ServerAccount account)
        {
            Hashtable info = (Hashtable)RaceWarsInfo(data, account);
            int points = account.EventPoints;
            account.RaceWarsRaced = true;
            account.Streak = EB.Dot.Bool("won", data, false) ? account.Streak + 1 : 0;
            account.EventPoints += Math.Max(0, Int(data, "points"));
            foreach (Hashtable milestone in EB.Dot.Array("pointMilestones", info, new ArrayList()))
            {
                int at = Int(milestone, "points");
                Reward(account, milestone, at > points && at <= account.EventPoints);
            }
            foreach (Hashtable milestone in EB.Dot.Array("streakMilestones", info, new ArrayList()))
            {
                Reward(account, milestone, account.Streak > 0 && Int(milestone, "streak") == account.Streak);
            }
            return RaceWarsInfo(data, account);
        }

        private static void Reward(ServerAccount account, Hashtable milestone, bool reached)
        {
            foreach (Hashtable reward in reached ? EB.Dot.Array("rewards", milestone, new ArrayList()) : new ArrayList())
            {
                Redeem(account, reward);
            }
        }
    }
}
