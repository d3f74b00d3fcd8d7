// Stand-in for the EB.Sparx client/game server: the game service's side of the server: its players (every account, the
// others being the local player's friends), the leaderboards ranked from the reported scores, and the challenges sent.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EB.Sparx
{
    public partial class ServerChallenge
    {
        public string Issuer, Type, Identifier, Message;
        public int Score, Time;
    }

    public partial class ServerAccount
    {
        public List<ServerChallenge> Challenges = new List<ServerChallenge>();
    }

    public static partial class Server
    {
        private static Hashtable Player(ServerAccount account)
        {
            return new Hashtable { { "id", account.Id }, { "name", account.Name } };
        }

        // The signed-in player, the other accounts as friends and the game's achievements ({id, title, desc}).
        private static object GameServicePlayers(Hashtable data, ServerAccount account)
        {
            Need(account);
            ArrayList friends = new ArrayList(_state.Accounts.Values.Where(a => a != account).Select(Player).ToArray());
            return new Hashtable { { "player", Player(account) }, { "friends", friends }, { "achievements", GameContent("achievements") } };
        }

        // The game's leaderboard of that number ({id, title}).
        private static object LeaderboardInfo(Hashtable data, ServerAccount account)
        {
            return ((ArrayList)GameContent("leaderboards")).Cast<Hashtable>().FirstOrDefault(board => Int(board, "id") == Int(data, "leaderboard"));
        }

        // Every board that holds scores ({title: [{rank, name, score}]}, the board's number where the game names no title),
        // best score first.
        private static object Leaderboards(Hashtable data, ServerAccount account)
        {
            Need(account);
            Hashtable boards = new Hashtable();
            foreach (string board in _state.Accounts.Values.SelectMany(a => a.Scores.Keys).Where(k => k.StartsWith("lb")).Distinct())
            {
                ArrayList ranked = new ArrayList();
                foreach (ServerAccount scorer in _state.Accounts.Values.Where(a => a.Scores.ContainsKey(board)).OrderByDescending(a => a.Scores[board]))
                {
                    ranked.Add(new Hashtable { { "rank", ranked.Count + 1 }, { "name", scorer.Name }, { "score", scorer.Scores[board] } });
                }
                Hashtable info = (Hashtable)LeaderboardInfo(new Hashtable { { "leaderboard", int.Parse(board.Substring("lb".Length)) } }, account);
                boards[info != null ? Str(info, "title") : board.Substring("lb".Length)] = ranked;
            }
            return new Hashtable { { "boards", boards } };
        }

        // A challenge ({type, identifier, leaderboard, message}) to each of the players named ("id;id"), with the issuer's
        // score on the leaderboard.
        private static object IssueChallenge(Hashtable data, ServerAccount account)
        {
            int score;
            Need(account).Scores.TryGetValue("lb" + Int(data, "leaderboard"), out score);
            foreach (string id in Str(data, "players").Split(';'))
            {
                ServerAccount friend;
                if (id != account.Id && _state.Accounts.TryGetValue(id, out friend))
                {
                    friend.Challenges.Add(new ServerChallenge
                    {
                        Issuer = account.Id, Type = Str(data, "type"), Identifier = Str(data, "identifier"),
                        Message = Str(data, "message"), Score = score, Time = EB.Time.Now,
                    });
                }
            }
            return null;
        }

        private static object Challenges(Hashtable data, ServerAccount account)
        {
            ArrayList challenges = new ArrayList();
            foreach (ServerChallenge c in Need(account).Challenges)
            {
                challenges.Add(new Hashtable
                {
                    { "issuer", c.Issuer }, { "type", c.Type }, { "identifier", c.Identifier }, { "message", c.Message },
                    { "score", c.Score.ToString() }, { "time", c.Time.ToString() },
                });
            }
            return new Hashtable { { "challenges", challenges } };
        }

        private static object DeclineChallenge(Hashtable data, ServerAccount account)
        {
            Need(account).Challenges.Remove(account.Challenges.Find(c => c.Issuer == Str(data, "issuer") && c.Identifier == Str(data, "identifier")));
            return null;
        }
    }
}
