/*
 * Keeps one float per STAT_TYPE in an array indexed by the enum value, and takes part in EB.Sparx
 * saving under the key "stats". Awake publishes the instance and registers it with the save/load
 * manager. Load fills every entry from the saved table and only then sets _loaded. Changes made
 * before that stay in memory but never ask for a save. Save writes each stat under its enum name.
 */
using System;
using System.Collections;
using UnityEngine;

// Running totals of the player's play, saved with the account under "stats".
public class StatManager : MonoBehaviour, EB.Sparx.ISaveLoadInterface
{
    public enum STAT_TYPE
    {
        GAMES_PLAYED,
        GAMES_PLAYED_CLASS_ONE,
        GAMES_PLAYED_CLASS_TWO,
        GAMES_PLAYED_CLASS_THREE,
        GAMES_PLAYED_CLASS_FOUR,
        GAMES_PLAYED_CLASS_FIVE,
        GAMES_PLAYED_CLASS_SIX,
        GAMES_PLAYED_CLASS_ONE_RW,
        GAMES_PLAYED_CLASS_TWO_RW,
        GAMES_PLAYED_CLASS_THREE_RW,
        GAMES_PLAYED_CLASS_FOUR_RW,
        GAMES_PLAYED_CLASS_FIVE_RW,
        GAMES_PLAYED_CLASS_SIX_RW,
        TOTAL_DISTANCE_DRIVEN,
        WINS,
        LOSSES,
        LOSS_STREAK,
        ONLINE_RACE_BEST_STREAK,
        PREMIUM_ACCOUNT_PURCHASE,
        PREMIUM_ACCOUNT_OFFER_PURCHASE,
    }

    /// <summary>
    /// The array is sized from the enum, so a new STAT_TYPE gets a slot with no other change.
    /// Indexing by (int)type works because the members have no explicit values and so run 0 to n-1.
    /// </summary>
    float[] _stats = new float[Enum.GetValues(typeof(STAT_TYPE)).Length];
    bool _loaded;

    public static StatManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
        EB.Sparx.Hub.Instance.SaveLoadManager.Register(this);
    }

    public float GetStat(STAT_TYPE type)
    {
        return _stats[(int)type];
    }

    public void IncrementStat(STAT_TYPE type)
    {
        IncrementStatByValue(type, 1f);
    }

    public void IncrementStatByValue(STAT_TYPE type, float value)
    {
        // Every change asks the save manager to save the whole table once loading is done. For
        // example, adding 250.5 to TOTAL_DISTANCE_DRIVEN triggers one save call.
        _stats[(int)type] += value;
        Save();
    }

    public void ResetStat(STAT_TYPE type, bool save)
    {
        _stats[(int)type] = 0f;
        if (save)
        {
            Save();
        }
    }

    void Save()
    {
        if (_loaded)
        {
            EB.Sparx.Hub.Instance.SaveLoadManager.Save(this);
        }
    }

    public string Key { get { return "stats"; } }
    public bool PostLoadSaveRequired { get { return false; } }

    public IEnumerator Save(EB.Sparx.Id userId, Hashtable data)
    {
        foreach (STAT_TYPE type in Enum.GetValues(typeof(STAT_TYPE)))
        {
            data[type.ToString()] = _stats[(int)type];
        }
        yield break;
    }

    public IEnumerator Load(EB.Sparx.Id userId, Hashtable data)
    {
        foreach (STAT_TYPE type in Enum.GetValues(typeof(STAT_TYPE)))
        {
            // Keys are the enum names, so renaming a member drops its saved value, which then
            // loads as 0.
            _stats[(int)type] = data.ContainsKey(type.ToString()) ? Convert.ToSingle(data[type.ToString()]) : 0f;
        }
        _loaded = true;
        yield break;
    }

    public IEnumerator PostLoad(EB.Sparx.Id userId)
    {
        yield break;
    }
}
