using System.Collections;
using UnityEngine;
using EB.Sparx;

// Achievements earned by what the player buys: the counts go to the server, which unlocks the
// achievements they reach, reported to the game service; counts made while signed out wait for the sign-in.
public class AchievementManager : MonoBehaviour
{
    static readonly Hashtable _counts = new Hashtable { { "eu", 0 }, { "vu", 0 } };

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
        Report();
    }

    static void Add(string stat)
    {
        _counts[stat] = (int)_counts[stat] + 1;
        Report();
    }

    static void Report()
    {
        if (Hub.Instance == null || Hub.Instance.LoginManager.LoginState != LoginState.LoggedIn)
        {
            return;
        }
        Hashtable sent = new Hashtable(_counts);
        Request request = Hub.Instance.ApiEndPoint.Post("/achievements/progress");
        foreach (DictionaryEntry count in sent)
        {
            request.AddData((string)count.Key, count.Value);
            _counts[count.Key] = 0;
        }
        Hub.Instance.ApiEndPoint.Service(request, delegate(Response response)
        {
            foreach (DictionaryEntry count in response.sucessful ? new Hashtable() : sent)
            {
                _counts[count.Key] = (int)_counts[count.Key] + (int)count.Value;
            }
            foreach (object id in EB.Dot.Array("unlocked", response.hashtable, new ArrayList()))
            {
                string achievement = Hub.Instance.Config.GameCenterConfig.AchievementPrefix + id;
                EB.Debug.Log("Achievement unlocked: " + achievement);
                Social.ReportProgress(achievement, 100.0, delegate(bool reported)
                {
                    if (reported)
                    {
                        GameCenterChallengeManager.Instance.OnAchievementPosted((string)id);
                    }
                });
            }
        });
    }
}
