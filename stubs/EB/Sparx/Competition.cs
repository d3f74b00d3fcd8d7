// Stand-in for the EB.Sparx client/game server: objectives, prizes, events and leaderboards.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    public partial class ObjectiveItem
    {
        public string Id, Name, Description, Category, ObjectiveType;
        public int Target, Current;
        public bool Rewarded;
        public bool IsNew { get; set; }
        public ArrayList Data;
        public RedeemerItem[] Rewards;
        public bool IsComplete { get { return Current >= Target; } }
        public bool IsValid { get { return !string.IsNullOrEmpty(Id); } }

        internal ObjectiveItem(Hashtable data)
        {
            Id = EB.Dot.String("id", data, string.Empty);
            Name = EB.Dot.String("name", data, string.Empty);
            Description = EB.Dot.String("description", data, string.Empty);
            Category = EB.Dot.String("category", data, string.Empty);
            ObjectiveType = EB.Dot.String("type", data, string.Empty);
            Target = EB.Dot.Integer("target", data, 1);
            Current = EB.Dot.Integer("current", data, 0);
            Rewarded = EB.Dot.Bool("rewarded", data, false);
            Data = EB.Dot.Array("data", data, null);
            ArrayList rewards = EB.Dot.Array("rewards", data, new ArrayList());
            Rewards = new RedeemerItem[rewards.Count];
            for (int i = 0; i < Rewards.Length; i++)
            {
                Rewards[i] = new RedeemerItem(rewards[i]);
            }
        }

        public void IncrementProgress(int count)
        {
            Current += count;
        }
    }

    public partial class ObjectiveReport
    {
        public string Category, Id;
        public int Count;

        public ObjectiveReport(string category, string id, int count)
        {
            Category = category;
            Id = id;
            Count = count;
        }

        public void IncrementCount()
        {
            Count++;
        }
    }

    public partial class ObjectivesManager : SubSystem
    {
        public List<ObjectiveItem> Objectives { get; private set; } = new List<ObjectiveItem>();
        public event EB.Action<List<ObjectiveItem>> OnFetchedObjectivesComplete;

        public override void Connect()
        {
            Sync(objectives => State = SubSystemState.Connected);
        }

        public void Sync(EB.Action<List<ObjectiveItem>> callback)
        {
            Fetch("/objectives", null, callback);
        }

        // Progress the server counts; an objective reaching its target pays its rewards and the next one follows.
        public void Report(List<ObjectiveReport> reports, EB.Action<List<ObjectiveItem>> callback)
        {
            ArrayList list = new ArrayList();
            foreach (ObjectiveReport report in reports)
            {
                list.Add(new Hashtable { { "category", report.Category }, { "id", report.Id }, { "count", report.Count } });
            }
            Fetch("/objectives/report", new Hashtable { { "reports", list } }, callback);
        }

        public void ResetObjectives()
        {
            Fetch("/objectives/reset", null, null);
        }

        private void Fetch(string path, Hashtable data, EB.Action<List<ObjectiveItem>> callback)
        {
            Call(path, data, response =>
            {
                List<ObjectiveItem> objectives = new List<ObjectiveItem>();
                foreach (Hashtable objective in EB.Dot.Array("objectives", response.hashtable, new ArrayList()))
                {
                    ObjectiveItem item = new ObjectiveItem(objective);
                    ObjectiveItem known = Objectives.Find(o => o.Id == item.Id);
                    item.IsNew = known == null || known.IsNew;
                    objectives.Add(item);
                }
                Objectives = objectives;
                if (callback != null)
                {
                    callback(objectives);
                }
                if (OnFetchedObjectivesComplete != null)
                {
                    OnFetchedObjectivesComplete(objectives);
                }
            });
        }
    }

    public partial class PrizeBox
    {
        public int Id, Received, Expiry, Claimed;
        public string Reason, From;
        public List<RedeemerItem> Items = new List<RedeemerItem>();
    }

    public partial class PrizesManager : SubSystem
    {
        public List<PrizeBox> Prizes { get; private set; } = new List<PrizeBox>();

        public void Refresh(EB.Action<bool> callback)
        {
            Fetch("/prizes", null, callback);
        }

        // Claiming grants the box's items.
        public void ClaimPrize(PrizeBox box, EB.Action<bool> callback)
        {
            Fetch("/prizes/claim", new Hashtable { { "id", box.Id } }, callback);
        }

        private void Fetch(string path, Hashtable data, EB.Action<bool> callback)
        {
            Call(path, data, response =>
            {
                if (response.sucessful)
                {
                    Prizes = new List<PrizeBox>();
                    foreach (Hashtable prize in EB.Dot.Array("prizes", response.hashtable, new ArrayList()))
                    {
                        PrizeBox box = new PrizeBox
                        {
                            Id = EB.Dot.Integer("id", prize, 0), Received = EB.Dot.Integer("received", prize, 0),
                            Expiry = EB.Dot.Integer("expiry", prize, -1), Claimed = EB.Dot.Integer("claimed", prize, -1),
                            Reason = EB.Dot.String("reason", prize, string.Empty), From = EB.Dot.String("from", prize, string.Empty),
                        };
                        foreach (object item in EB.Dot.Array("items", prize, new ArrayList()))
                        {
                            box.Items.Add(new RedeemerItem(item));
                        }
                        Prizes.Add(box);
                    }
                }
                callback(response.sucessful);
            });
        }
    }

    public partial class EventsEvent
    {
        public enum EventState { Upcoming, Active, Ended }

        public partial class Messaging
        {
            public string Banner;
        }

        public partial class CompetitorRank
        {
            public string UserID, Name, FacebookID;
            public int Rank, Score;
            public bool IsLocalPlayer;
        }

        public partial class MilestoneInfo
        {
            public partial class Milestone
            {
                public int Points;
                public List<RedeemerItem> Prizes;
            }

            public List<Milestone> Milestones = new List<Milestone>();
        }

        public partial class RankedRangesInfo
        {
            public partial class RankedRange
            {
                public int Min, Max;
                public List<RedeemerItem> Prizes;
            }

            public List<RankedRange> RankedRanges = new List<RankedRange>();
        }

        public string Id, Type;
        public int Start, End;
        public EventState State;
        public Messaging Description = new Messaging();
        public List<CompetitorRank> LocalContenders = new List<CompetitorRank>();
        public List<CompetitorRank> TopContenders = new List<CompetitorRank>();
        public MilestoneInfo Milestones = new MilestoneInfo();
        public RankedRangesInfo RankedRanges = new RankedRangesInfo();

        internal EventsEvent(Hashtable data)
        {
            Id = EB.Dot.String("id", data, string.Empty);
            Type = EB.Dot.String("type", data, string.Empty);
            Start = EB.Dot.Integer("start", data, 0);
            End = EB.Dot.Integer("end", data, 0);
            State = (EventState)Enum.Parse(typeof(EventState), EB.Dot.String("state", data, "Active"));
            Description.Banner = EB.Dot.String("banner", data, string.Empty);
            foreach (object c in EB.Dot.Array("contenders", data, new ArrayList()))
            {
                CompetitorRank rank = new CompetitorRank
                {
                    UserID = EB.Dot.String("uid", c, string.Empty), Name = EB.Dot.String("name", c, string.Empty),
                    FacebookID = EB.Dot.String("fb", c, string.Empty), Rank = EB.Dot.Integer("rank", c, 0),
                    Score = EB.Dot.Integer("score", c, 0), IsLocalPlayer = EB.Dot.Bool("local", c, false),
                };
                LocalContenders.Add(rank);
                TopContenders.Add(rank);
            }
            foreach (object m in EB.Dot.Array("milestones", data, new ArrayList()))
            {
                Milestones.Milestones.Add(new MilestoneInfo.Milestone { Points = EB.Dot.Integer("points", m, 0), Prizes = Items(m) });
            }
            foreach (object r in EB.Dot.Array("ranges", data, new ArrayList()))
            {
                RankedRanges.RankedRanges.Add(new RankedRangesInfo.RankedRange { Min = EB.Dot.Integer("min", r, 0), Max = EB.Dot.Integer("max", r, 0), Prizes = Items(r) });
            }
        }

        private static List<RedeemerItem> Items(object data)
        {
            List<RedeemerItem> items = new List<RedeemerItem>();
            foreach (object item in EB.Dot.Array("prizes", data, new ArrayList()))
            {
                items.Add(new RedeemerItem(item));
            }
            return items;
        }
    }

    public partial class EventsManager : SubSystem
    {
        private List<EventsEvent> _events = new List<EventsEvent>();

        public List<EventsEvent> GetAllEvents()
        {
            return _events;
        }

        public void Refresh(EB.Action<bool> callback)
        {
            Call("/events", null, response =>
            {
                if (response.sucessful)
                {
                    _events = new List<EventsEvent>();
                    foreach (Hashtable e in EB.Dot.Array("events", response.hashtable, new ArrayList()))
                    {
                        _events.Add(new EventsEvent(e));
                    }
                }
                callback(response.sucessful);
            });
        }
    }

    // Leaderboards hold what the game reported.
    public partial class LeaderboardManager : SubSystem
    {
        public enum UpdateType { Update }

        public void ReportScore(int leaderboard, string category, string context, UpdateType type, int score)
        {
            Call("/leaderboards/report", new Hashtable { { "leaderboard", leaderboard }, { "score", score } }, null);
        }
    }
}
