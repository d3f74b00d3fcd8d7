using System.Collections;
using UnityEngine;
using EB.Sparx;

// Achievements earned by what the player buys: the counts are the player's own data; each count's achievements
// report their progress to the game service, and one reaching 100% is posted for challenges. Counts made while
// signed out are reported at the sign-in.
public class AchievementManager : MonoBehaviour, ISaveLoadInterface
{
    // id, the count it follows, the count that achieves it
    static readonly object[][] _rules =
    {
        new object[] { "FIRST_UPGRADE", "eu", 1 },
        new object[] { "TUNER", "eu", 25 },
        new object[] { "FIRST_STYLE", "vu", 1 },
    };

    static readonly Hashtable _counts = new Hashtable { { "eu", 0 }, { "vu", 0 } };

    static AchievementManager _instance;

    void Awake()
    {
        _instance = this;
        Hub.Instance.SaveLoadManager.Register(this);
    }

    public static void AddPurchasedEngineUpgrade()
    {
        Add("eu");
    }

    public static void AddPurchasedVisualUpgrade(CarDB.VisualUpgradeMetaData upgrade)
    {
        Add("vu");
    }

    public static void OnLoggedInToPrivetor()
    {
        foreach (object[] rule in _rules)
        {
            Report(rule, false);
        }
    }

    static void Add(string stat)
    {
        _counts[stat] = (int)_counts[stat] + 1;
        Hub.Instance.SaveLoadManager.Save(_instance);
        foreach (object[] rule in _rules)
        {
            if ((string)rule[1] == stat)
            {
                Report(rule, (int)_counts[stat] == (int)rule[2]);
            }
        }
    }

    static void Report(object[] rule, bool reached)
    {
        string id = (string)rule[0];
        string achievement = Hub.Instance.Config.GameCenterConfig.AchievementPrefix + id;
        double progress = Mathf.Min(100f, 100f * (int)_counts[rule[1]] / (int)rule[2]);
        Social.ReportProgress(achievement, progress, delegate(bool reported)
        {
            if (reported && reached)
            {
                EB.Debug.Log("Achievement unlocked: " + achievement);
                GameCenterChallengeManager.Instance.OnAchievementPosted(id);
            }
        });
    }

    public string Key { get { return "achievements"; } }
    public bool PostLoadSaveRequired { get { return false; } }

    public IEnumerator Save(Id userId, Hashtable data)
    {
        foreach (DictionaryEntry count in _counts)
        {
            data[count.Key] = count.Value;
        }
        yield break;
    }

    public IEnumerator Load(Id userId, Hashtable data)
    {
        foreach (string stat in new ArrayList(_counts.Keys))
        {
            _counts[stat] = EB.Dot.Integer(stat, data, 0);
        }
        yield break;
    }

    public IEnumerator PostLoad(Id userId)
    {
        yield break;
    }
}
