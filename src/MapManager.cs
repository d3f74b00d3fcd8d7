/*
 * Keeps a visibility flag for each map id and turns the flags into EnableMapElement or
 * DisableMapElement broadcasts to this object's children. It also decides which race classes are
 * unlocked from won story races, and converts between race classes, letter prefixes and map id
 * strings. The flags in _mapIds start empty, so every id reads as disabled until EnableMapID sets
 * it. Start, ShowMap and ShowIcons then walk the map database list and show or hide each id
 * according to IsMapIDEnabled. Awake must run first, because it caches the database and regions,
 * sets the static instance that the broadcasts go through, and registers with the profile, which
 * OnDestroy undoes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sequence;

/// <summary>
/// The map manager. This also controls which groups are shown.
/// </summary>
/// <summary>This script manages which map elements are shown.
/// </summary>
public class MapManager : MonoBehaviour, IProfileListenerInterface
{
    /// <summary>
    /// Defines which map the use is viewing.
    /// </summary>
    public enum Class
    {
        ZERO        = 0,
        ONE         = 1,
        TWO         = 2,
        THREE       = 3,
        FOUR        = 4,
        FIVE        = 5,
        SIX         = 6,
        SPECIAL     = 7,
    }

    public static MapManager.Class GetRaceClassFromCarClass(CarClass.CAR_CLASS carClass)
    {
        // Race classes are car classes shifted up by one, so car class value 0 becomes ONE (1).
        // GetCarClassFromRaceClass subtracts the one again, so ZERO turns into -1 cast to the car
        // enum.
        return (MapManager.Class)((int)carClass + 1);
    }

    public static CarClass.CAR_CLASS GetCarClassFromRaceClass(MapManager.Class raceClass)
    {
        return (CarClass.CAR_CLASS)((int)raceClass - 1);
    }

    ///<summary>
    ///The prefab which contains the base model. It will be hidden in the Playing state
    ///</summary>
    public GameObject MapModel;
    public float LockedAlpha = 0.1f;
    public float UnlockedAlpha = 0.5f;

    public Color ComingSoon;
    public Color Neutral;
    public Color Special;

    /// <summary>
    /// Saves the current state of the showing objects
    /// </summary>
    Hashtable _mapIds = new Hashtable();

    /// <summary>
    /// the serializable version of the map data
    /// </summary>
    MapDBObject _mapDB;

    /// <summary>
    /// The unique instance of the manager
    /// </summary>
    static MapManager _instance;

    /// <summary>
    /// Hold a reference to all map regions.
    /// </summary>
    MapRegion[] _regions;

    /// <summary>
    /// The currently selected map id
    /// </summary>
    static string _selectedMapId = string.Empty;

    /// <summary>
    /// The dimensions of the playing space.
    /// </summary>
    Bounds _panLimits;

    bool _inputEnabled = true;
    public static MapManager Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _mapDB = GetComponent<MapDBObject>();
        // The instance is set here, before any Start runs, so ShowOnMap and HideOnMap can
        // broadcast through _instance from Start onward.
        _instance = this;
        // Passing true includes inactive children, so regions that are hidden at load still
        // receive LerpRegionColors calls.
        _regions = gameObject.GetComponentsInChildren<MapRegion>(true);

        // The pan limits start as a unit box at the origin. CalculateMapBounds only enlarges this
        // box, so the origin always stays inside it.
        _panLimits = new Bounds(Vector3.zero, Vector3.one);

        // This registration is paired with the unregistration in OnDestroy.
        Profile.Instance.RegisterListener(this);
    }

    void OnDestroy()
    {
        Profile.Instance.UnregisterListener(this); 
    }
    
    void Start()
    {
        // Ensure activation of all hint objects
        if (Application.isPlaying)
        {
            // This runs only in play mode and walks every map entry once, so each icon matches its
            // flag when the scene starts.
            foreach (MapDBObject.MapInfo mapInfo in _mapDB._mapInfoList)
            {
                if (IsMapIDEnabled(mapInfo.mapId))
                {
                    ShowOnMap(mapInfo.mapId);
                }
                else
                {
                    HideOnMap(mapInfo.mapId);
                }
            }
        }
    }

    /// <summary>
    /// Resets the map for a new login.
    /// </summary>
    public void Reset()
    {
        // Clearing the flags makes every id read as disabled until EnableMapID is called again.
        // Icons that are already shown are not hidden by this.
        _mapIds.Clear();
    }
    
    public bool IsUnlocked(Class raceClass)
    {
        // Each class opens when a single race from the class below it is won; for example, TWO
        // needs e_story_09 and SIX needs a_story_09. ONE is always open, while ZERO, SPECIAL and
        // any other value stay locked.
        switch (raceClass)
        {
            case Class.ONE:
                return true;
            case Class.TWO:
                return Profile.Instance.IsRaceWon("e_story_09");
            case Class.THREE:
                return Profile.Instance.IsRaceWon("d_story_09");
            case Class.FOUR:
                return Profile.Instance.IsRaceWon("c_story_09");
            case Class.FIVE:
                return Profile.Instance.IsRaceWon("b_story_09");
            case Class.SIX:
                {
                    return Profile.Instance.IsRaceWon("a_story_09");
                }
            default:
                return false;
        }
    }

    public bool IsUnlocked(CarClass.CAR_CLASS carClass)
    {
        // The car class is converted with the +1 offset first, so car class 0 is checked as ONE
        // and always counts as unlocked.
        return IsUnlocked(MapManager.GetRaceClassFromCarClass(carClass));
    }

    /// <summary>
    /// Shows or hides the whole map.
    /// </summary>
    /// <param name="show">If set to <c>true</c> we show the whole map.</param>
    public void ShowMap(bool show)
    {
        EB.Debug.Log("SHOWING MAP: " + show);
        if (show)
        {
            // A named sequence event fires on this object for each unlocked class. Hiding the map
            // fires none of them, so the events are not undone here.
            EB.Sequence.Component.Activate(gameObject, "Class1Unlocked", typeof(SequenceEvent_GameEvent));//always show class1 icons
            if (IsUnlocked(Class.TWO)) EB.Sequence.Component.Activate(gameObject, "Class2Unlocked", typeof(SequenceEvent_GameEvent));
            if (IsUnlocked(Class.THREE)) EB.Sequence.Component.Activate(gameObject, "Class3Unlocked", typeof(SequenceEvent_GameEvent));
            if (IsUnlocked(Class.FOUR)) EB.Sequence.Component.Activate(gameObject, "Class4Unlocked", typeof(SequenceEvent_GameEvent));
            if (IsUnlocked(Class.FIVE)) EB.Sequence.Component.Activate(gameObject, "Class5Unlocked", typeof(SequenceEvent_GameEvent));
            if (IsUnlocked(Class.SIX)) EB.Sequence.Component.Activate(gameObject, "Class6Unlocked", typeof(SequenceEvent_GameEvent));
        }

        if (show)
        {
            // The renderers of the base model are toggled rather than the object itself, so its
            // scripts and child objects stay active while it is invisible.
            foreach (Renderer r in MapModel.GetComponentsInChildren<Renderer>())
                r.enabled = true;
            
            foreach (MapDBObject.MapInfo mapInfo in _mapDB._mapInfoList)
            {
                if(IsMapIDEnabled(mapInfo.mapId))
                {
                    ShowOnMap(mapInfo.mapId);
                }
                else
                {
                    HideOnMap(mapInfo.mapId);
                }
            }
        }
        else
        {
            foreach (Renderer r in MapModel.GetComponentsInChildren<Renderer>())
                r.enabled = false;
            
            // When the map is hidden, every id is hidden regardless of its flag.
            foreach (MapDBObject.MapInfo mapInfo in _mapDB._mapInfoList)
            {
                HideOnMap(mapInfo.mapId);
            }
        }
    }

    public Color GetColorFromClass(Class theClass)
    {
        Color newColor = Color.white;
        switch (theClass)
        {
            case Class.ZERO:
                newColor = ComingSoon;
                break;
            case Class.ONE:
                // TierColors is read from zero, so class ONE uses entry 0 and SIX uses entry 5.
                // ZERO and SPECIAL use the inspector colours instead, and any other value stays
                // white.
                newColor = Tuning.Instance.TierColors[(int)Class.ONE-1];
                break;
            case Class.TWO:
                newColor = Tuning.Instance.TierColors[(int)Class.TWO-1];
                break;
            case Class.THREE:
                newColor = Tuning.Instance.TierColors[(int)Class.THREE-1];
                break;
            case Class.FOUR:
                newColor = Tuning.Instance.TierColors[(int)Class.FOUR-1];
                break;
            case Class.FIVE:
                newColor = Tuning.Instance.TierColors[(int)Class.FIVE-1];
                break;
            case Class.SIX:
                newColor = Tuning.Instance.TierColors[(int)Class.SIX-1];
                break;
            case Class.SPECIAL:
                newColor = Special;
                break;
        }
        return newColor;
    }

    /// <summary>
    /// Gets or sets the currently selected map identifier.
    /// </summary>
    /// <value>The selected map identifier.</value>
    public string SelectedMapId
    {
        get
        {
            return _selectedMapId;
        }
        set
        {
            _selectedMapId = value;
        }
    }

    /// <summary>
    /// Gets the map db.
    /// </summary>
    /// <value>The map db.</value>
    public MapDBObject MapDB
    {
        get
        {
            return _mapDB;
        }
    }
    
    /// <summary>
    /// Finds a MapElement by its map id.
    /// </summary>
    /// <returns>The child.</returns>
    /// <param name="mapid">Mapid.</param>
    public MapElement FindChild(string mapid)
    {
        // An unknown id returns null. Otherwise the result is the MapElement component on the
        // entry's element object, which is null if that object has none.
        MapDBObject.MapInfo mapInfo = _mapDB.GetMapInfo(mapid);
        if(mapInfo == null)
        {
            return null;
        }
        
        return mapInfo.mapElement.GetComponent<MapElement>();
    }

    /// <summary>
    /// Shows the on map.
    /// </summary>
    /// <param name="mapId">Map identifier.</param>
    public void ShowOnMap(string mapId)
    {
        EB.Debug.LogIf(_instance == null, "MapManager called from static before _this is set in Awake");
        
        // The flag is checked again here, so calling this method for a disabled id does nothing.
        if(IsMapIDEnabled(mapId))
        {
            // The broadcast reaches every component on this object and its descendants that has an
            // EnableMapElement method, and passes the id to it. It uses the default options, so
            // Unity reports an error when no receiver exists.
            _instance.BroadcastMessage("EnableMapElement", mapId);
        }
    }

    /// <summary>
    /// Hides the on map.
    /// </summary>
    /// <param name="mapId">Map identifier.</param>
    public void HideOnMap(string mapId)
    {
        EB.Debug.LogIf(_instance == null, "MapManager called from static before _this is set in Awake");

        // DontRequireReceiver keeps hiding silent when no component handles the message.
        _instance.BroadcastMessage("DisableMapElement", mapId, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Gets the selected map info.
    /// </summary>
    /// <value>The map db with id.</value>
    public MapDBObject.MapInfo SelectedMapInfo
    {
        get
        {
            // A null or empty selection returns null without querying the database.
            if (string.IsNullOrEmpty(_selectedMapId))
            {
                return null;
            }

            return _mapDB.GetMapInfo(_selectedMapId);
        }
    }

    public void LerpRegionColors(bool zoomingOut, float time)
    {
        foreach (MapRegion region in _regions)
        {
            region.LerpColor(zoomingOut, time);
        }
    }
    
    public bool IsMapIDComplete(string mapID)
    {
        // Only ids that RaceDB reports as mode NONE can count as complete. For those, completion
        // means the last race in the map's list is won; for example, a list r1, r2, r3 is complete
        // once r3 is won, whatever the state of r1 and r2.
        if (RaceDB.GetRaceMode(mapID) == RaceDB.RACE_MODE.NONE)
        {
            if (string.IsNullOrEmpty(mapID))
            {
                return false;
            }

            MapDBObject.MapInfo info = _mapDB.GetMapInfo(mapID);
            if (info != null && info.raceIDList.Count > 0)
            {
                string raceID = info.raceIDList[info.raceIDList.Count - 1];
                if (Profile.Instance.IsRaceWon(raceID))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsSeriesCompleted(RaceDB.RaceData selectedRace)
    {
        if (selectedRace == null)
        {
            return false;
        }
        // Only NONE and STORY modes can be completed; every other mode returns false.
        if (selectedRace.raceMode == RaceDB.RACE_MODE.NONE || selectedRace.raceMode == RaceDB.RACE_MODE.STORY)
        {
            // In STORY mode, every race id returned for the class and mode must be won.
            List<string> races = RaceDB.GetRaceIds(selectedRace.raceClass, selectedRace.raceMode);
            foreach (var id in races)
            {
                if (selectedRace.raceMode == RaceDB.RACE_MODE.NONE)
                {
                    // In NONE mode, only ids that contain the lower-cased race type name or
                    // z_ladder_racewars must be won, and all other ids are ignored. A list with no
                    // matching ids therefore counts as completed.
                    if (id.Contains(selectedRace.RaceType.ToString().ToLower()))
                    {
                        if (!Profile.Instance.IsRaceWon(id))//class type is in mapkey
                        {
                            return false;
                        }
                    }

                    if (id.Contains("z_ladder_racewars"))
                    {
                        if (!Profile.Instance.IsRaceWon(id))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (!Profile.Instance.IsRaceWon(id))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Shows the icons for all races. Every map that doesn't have a check on will activate. This will reactivate any icons
    /// that have previously been disabled.
    /// </summary>
    public void ShowIcons()
    {
        foreach (MapDBObject.MapInfo mapInfo in _mapDB._mapInfoList)
        {
            if (IsMapIDEnabled(mapInfo.mapId))
            {
                ShowOnMap(mapInfo.mapId);
            }
            else
            {
                HideOnMap(mapInfo.mapId);
            }
        }
    }

    /// <summary>
    /// Hides the icons for all races. Every map race icon will be deactivated. This will not affect any race icons
    /// that are currently not active.
    /// </summary>
    public void HideIcons()
    {
        foreach (MapDBObject.MapInfo mapInfo in _mapDB._mapInfoList)
        {
            HideOnMap(mapInfo.mapId);
        }
    }

    public static string GetClassPrefix(MapManager.Class raceClass)
    {
        // Classes map to letters in reverse order, from ONE as e up to FIVE as a, with SIX as z.
        // GetClass reads the same letters back.
        switch (raceClass)
        {
            case MapManager.Class.ONE:
                return "e";
            case MapManager.Class.TWO:
                return "d";
            case MapManager.Class.THREE:
                return "c";
            case MapManager.Class.FOUR:
                return "b";
            case MapManager.Class.FIVE:
                return "a";
            case MapManager.Class.SIX:
                return "z";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Gets the map id string from a RaceClass.
    /// </summary>
    /// <returns>The map id.</returns>
    /// <param name="raceClass">Race class.</param>
    public static string GetMapId(MapManager.Class raceClass, RaceDB.RACE_MODE raceMode, RaceDB.RACE_TYPE raceType = RaceDB.RACE_TYPE.NORMAL)
    {        
        // Ids are built as a class prefix plus a suffix for the mode; for example, class TWO in
        // DAILY mode gives d_daily_race_01. Classes without a prefix produce an empty one, so ZERO
        // in DAILY mode gives _daily_race_01.
        switch (raceMode)
        {
            case RaceDB.RACE_MODE.DAILY:
                return GetClassPrefix(raceClass) + "_daily_race_01";

            case RaceDB.RACE_MODE.LADDER:
                // The class SIX ladder uses this fixed id instead of z_ladder.
                if (raceClass == MapManager.Class.SIX)
                {
                    return "z_ladder_racewars_01";
                }
                else
                {
                    return GetClassPrefix(raceClass) + "_ladder";
                }

            case RaceDB.RACE_MODE.CHALLENGE:
                // NORMAL and DRIFT produce the same id. Any other race type logs an error and
                // returns null.
                if (raceType == RaceDB.RACE_TYPE.NORMAL)
                {
                    return GetClassPrefix(raceClass) + "_challenge";
                }
                else if (raceType == RaceDB.RACE_TYPE.DRIFT)
                {
                    return GetClassPrefix(raceClass) + "_challenge";
                }
                else
                {
                    EB.Debug.LogError("There is no map id for raceMode: " + raceMode + " -RaceType: " + raceType);
                    return null;
                }

            case RaceDB.RACE_MODE.STORY:
                {
                    // STORY ids top out at class FIVE, so SIX and SPECIAL both give a_story_01.
                    // ZERO is raised to the ONE prefix and gives e_story_01.
                    string raceClassPrefix = raceClass >= MapManager.Class.SIX ? GetClassPrefix(MapManager.Class.FIVE) : GetClassPrefix(raceClass);
                    if (raceClass == MapManager.Class.ZERO)
                    {
                        raceClassPrefix = GetClassPrefix(MapManager.Class.ONE);
                    }
                    return raceClassPrefix + "_story_01";
                }
            case RaceDB.RACE_MODE.BOSS_PINK_SLIP:
                return GetClassPrefix(raceClass) + "_boss_pink_slip_01";

            case RaceDB.RACE_MODE.ONLINE:
                return GetClassPrefix(raceClass) + "_online_01";

            case RaceDB.RACE_MODE.TEST_TRACK:
                // The enum name is appended to the id, so class THREE gives c_trial_THREE.
                return GetClassPrefix(raceClass) + "_trial_" + raceClass.ToString();

            case RaceDB.RACE_MODE.RACE_WARS:
                return GetClassPrefix(raceClass) + "_racewars_01";
            case RaceDB.RACE_MODE.UNDERGROUND:
                return GetClassPrefix(raceClass) + "_underground";
            default:
                // Any mode not handled above logs an error and returns null.
                EB.Debug.LogError("MapId couldn't be found for raceClass: " + raceClass.ToString());
                return null;
        }
    }

    /// <summary>
    /// Gets the Class of the map from the mapId.
    /// </summary>
    /// <returns>The class.</returns>
    /// <param name="mapId">Map identifier.</param>
    public static Class GetClass(string mapId)
    {
        // Only the leading letter and underscore are checked. Any prefix that does not match,
        // including an empty id, gives ZERO, and a null id throws here.
        if(mapId.StartsWith("z_"))
        {
            return Class.SIX;
        }
        else if(mapId.StartsWith("a_"))
        {
            return Class.FIVE;
        }
        else if(mapId.StartsWith("b_"))
        {
            return Class.FOUR;
        }
        else if(mapId.StartsWith("c_"))
        {
            return Class.THREE;
        }
        else if(mapId.StartsWith("d_"))
        {
            return Class.TWO;
        }
        else if(mapId.StartsWith("e_"))
        {
            return Class.ONE;
        }
        else if(mapId.StartsWith("s_"))
        {
            return Class.SPECIAL;
        }
        else
        {
            return Class.ZERO;
        }
    }

    public int GetRaceIndex(string raceID)
    {
        // Class, mode and type are looked up in RaceDB so that the map id can be rebuilt with
        // GetMapId and then looked up itself.
        MapManager.Class type = RaceDB.GetClass(raceID);
        RaceDB.RACE_MODE mode = RaceDB.GetRaceMode(raceID);

        RaceDB.RACE_TYPE raceType = RaceDB.GetRaceDB(raceID).RaceType;
        string mapId = GetMapId(type, mode, raceType);

        MapDBObject.MapInfo map = _mapDB.GetMapInfo(mapId);
        if(map == null)
        {
            // The result is -1 both when the map id is unknown and, through FindIndex, when the
            // race is not in the map's list.
            return -1;
        }

        // Trailing carriage returns are trimmed from each stored id before the comparison, so an
        // entry ending in one still matches the bare race id.
        return map.raceIDList.FindIndex(id => id.TrimEnd('\r') == raceID);
    }

    public int GetMapRaceCount(string mapID)
    {
        MapDBObject.MapInfo map = _mapDB.GetMapInfo(mapID);
        if (map == null)
        {
            // An unknown map id counts as having zero races.
            return 0;
        }

        return map.raceIDList.Count;
    }

    public void CalculateMapBounds()
    {
        foreach (MapDBObject.MapInfo mapInfo in _mapDB._mapInfoList)
        {
            if (IsMapIDEnabled(mapInfo.mapId))
            {
                // Each enabled map adds a cube of side MapExtentBuffer around its coordinates; for
                // example, a buffer of 4 at (10,0,0) stretches the limits to x = 12. Disabled maps
                // add nothing, so the flags should be set beforehand, and the bounds never shrink
                // between calls.
                Bounds bounds = new Bounds(mapInfo.coordinates, Vector3.one * Tuning.Instance.MapExtentBuffer);
                _panLimits.Encapsulate(bounds);
            }
        }
    }

    public Bounds GetMapBounds()
    {
        return _panLimits;
    }

    public void ToggleOnlineRaceIcons(bool enable)
    {
        // Each object that EB.Util.GetObjects returns for "online" under this object is switched
        // on or off through NGUITools, and null entries are skipped.
        foreach (GameObject onlineIcon in EB.Util.GetObjects(gameObject, "online"))
        {
            if(onlineIcon != null)
            {
                NGUITools.SetActive(onlineIcon, enable);
            }
        }
    }

    public void ToggleTestTrackIcons(bool enable)
    {
        // This works the same way as the online toggle but uses the "runway" lookup.
        foreach (GameObject onlineIcon in EB.Util.GetObjects(gameObject, "runway"))
        {
            if (onlineIcon != null)
            {
                NGUITools.SetActive(onlineIcon, enable);
            }
        }
    }

    /// <summary>
    /// Sets whether or not an icon will be turned on. Will not show it instantly.
    /// </summary>
    public void EnableMapID(string mapID, bool isEnabled)
    {
        // This only stores the flag, which overwrites any earlier value for the id. Icons change
        // on the next ShowOnMap, ShowIcons or ShowMap call.
        _mapIds[mapID] = isEnabled;
    }

    /// <summary>
    /// Gets if a mapID will activate when shown.
    /// </summary>
    /// <param name="mapID"></param>
    /// <returns></returns>
    public bool IsMapIDEnabled(string mapID)
    {
        // The checks run in order, so an id containing both daily_race and online follows only the
        // daily rule. Daily and trial ids also need their managers to allow them, while online ids
        // need only the flag.
        if (mapID.Contains("daily_race"))
        {
            return DailyRaceManager.Instance.ShowDailyRaceIcon(mapID) && _mapIds.Contains(mapID) && (bool)_mapIds[mapID];
        }
        else if (mapID.Contains("_trial_"))
        {
            return TournamentManager.Instance.ShowTestTrack() && _mapIds.Contains(mapID) && (bool)_mapIds[mapID];
        }
        else if (mapID.ToLower().Contains("online"))
        {
            return _mapIds.Contains(mapID) && (bool)_mapIds[mapID];
        }
        else if (mapID.ToLower().Contains("racewars"))
        {
            // Ladder race-wars ids ignore the flag and depend only on a_story_09 being won.
            if (mapID.ToLower().Contains("ladder"))
            {
                if (Profile.Instance.IsRaceWon("a_story_09"))
                        {
                            return true;
                        }
                        return false;
            }

            // Other race-wars ids need the manager to exist and be switched on, e_story_06 to be
            // won, and the flag to be set.
            if (RaceWarsManager.Instance == null || !RaceWarsManager.Instance.RaceWarsOn || !Profile.Instance.IsRaceWon("e_story_06")) 
            {
                return false;
            }
            return _mapIds.Contains(mapID) && (bool)_mapIds[mapID];
        }

        // An id never passed to EnableMapID reads as disabled.
        if (_mapIds.Contains(mapID))
        {
            return (bool)_mapIds[mapID];
        }
        return false;
        }
}
