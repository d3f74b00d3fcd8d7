/*
 * Tracks which string ids count as unlocked. An id counts if it is in the saved unlocks, in the
 * defaults registered at runtime, or if the unlock-everything flag is set. Awake publishes the
 * component as the static Instance and registers it with the hub's save/load manager. Load fills
 * the saved list and enables saving, and after that Unlock saves each newly added id.
 * _unlockVersion goes up on each change so callers can compare Version to notice updates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EB.Sparx;

using SafeInt = EB.SafeInt;
using SafeBool = EB.SafeBool;
using SafeFloat = EB.SafeFloat;

public class UnlocksManager : MonoBehaviour, EB.Sparx.ISaveLoadInterface
{
    private bool _canSave;
    private List<string> _unlocks = new List<string>();
    private List<string> _defaults = new List<string>();
    private SafeInt _unlockVersion = 1;
    /// <summary>
    /// Save never writes this flag. It is set only by UnlockAll, for example again after each Load
    /// when DebugSettings.UnlockAll is on.
    /// </summary>
    private SafeBool _unlockAll = false;

    public static UnlocksManager Instance { get; private set; }
    
    void Awake()
    {
        Instance = this;
        Hub.Instance.SaveLoadManager.Register(this);
    }
    
    public static void UnlockAll()
    {
        if (Instance != null)
        {
            Instance._unlockAll = true;
            // Only raises the version. No save is started.
            Instance._unlockVersion++;
        }
    }
    
    public int Version
    {
        get
        {
            return _unlockVersion;
        }
    }
    
    public bool IsUnlocked(string id)
    {
        return _unlockAll || _unlocks.Contains(id) || _defaults.Contains(id);
    }
    
    public List<string> GetUnlocks()
    {
        // Returns the live list. Changes made through it skip the version increase and the save.
        return _unlocks;
    }
    
    /// <summary>
    /// An empty ids array gives false here, while AreAllUnlocked gives true for it.
    /// </summary>
    public bool AreAnyUnlocked(params string[] ids)
    {
        foreach (string id in ids)
        {
            if (IsUnlocked(id))
                return true;
        }
        return false;
    }
    
    public bool AreAllUnlocked(params string[] ids)
    {
        foreach (string id in ids)
        {
            if (!IsUnlocked(id))
                return false;
        }
        return true;
    }
    
    public void UnlockDefault(string id)
    {
        // Defaults are held only in memory, because Save writes _unlocks alone.
        if (!_defaults.Contains(id))
            _defaults.Add(id);
    }
    
    public Coroutine Unlock(string id)
    {
        if (string.IsNullOrEmpty(id))
            return null;
        
        // An id that is already unlocked, including through a default or the unlock-all flag,
        // changes nothing and returns null. So while _unlockAll is set, no new ids reach the saved
        // list.
        if (!IsUnlocked(id))
        {
            _unlocks.Add(id);
            _unlockVersion++;
            
            // Before Load has run, the id stays in memory and the version rises, but nothing is
            // saved.
            if (_canSave)
                return Hub.Instance.SaveLoadManager.Save(this);
            else
                EB.Debug.LogError("Can't save until we have loaded!");
        }
        
        return null;
    }
    
    // SaveLoad Code
    #region save load

    public IEnumerator Save(EB.Sparx.Id userId, Hashtable data)
    {
        data["values"] = _unlocks.ToArray();

        yield break;
    }

    public IEnumerator Load(EB.Sparx.Id userId, Hashtable data)
    {
        // A missing "values" yields an empty list. Duplicates and ids already covered by defaults
        // are dropped.
        ArrayList tmp = EB.Dot.Array("values", data, new ArrayList());
        _unlocks.Clear();

        foreach (object o in tmp)
        {
            // Each entry is turned into its string form. Empty ids, repeats and ids already among
            // the defaults are skipped.
            string id = o.ToString();
            if (!string.IsNullOrEmpty(id) && !_unlocks.Contains(id) && !_defaults.Contains(id))
            {
                EB.Debug.LogWarning("adding unlock " + id);
                _unlocks.Add(id);
            }
        }

        _unlockVersion++;
        // This flag lets Unlock save from here on.
        _canSave = true; // now loaded, can save..
        
        if (DebugSettings.UnlockAll)
            UnlockAll();
        
        yield break;
    }

    public IEnumerator PostLoad(EB.Sparx.Id userId)
    {
        yield break;
    }

    public string Key
    {
        get
        {
            return "unlocks";
        }
    }

    public bool PostLoadSaveRequired
    {
        get
        {
            return false;
        }
    }

    #endregion
}
