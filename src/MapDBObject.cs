using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using EB;



/// <summary>
/// All mapelement positions and which mapIDs they store
/// the webservice will return a list of all mapIDs currently active 
/// (which are eligble to be active 
/// >after Dates 
/// >Complete Previous Races 
/// >above minimum level)
/// 
/// This MapDBObject will then only display the elements for the mapIDs returned by the webservice (perfect!)
/// </summary>
public class MapDBObject : MonoBehaviour
{
    //path to mapElement prefab
    private const string _mapElementPath = "Map/MapElement";

    /// <summary>
    /// Member Variables
    /// </summary>
    private Hashtable positions = new Hashtable();



    // special mapinfo class
    [System.Serializable]
    [SerializableAttribute]
    public class MapInfo
    {
        /// <summary>
        /// The unique mapId being mapped by a maplement
        /// </summary>
        public string mapId;
        /// <summary>
        /// Descrition that gets displayed on the NOTE white in the list pane
        /// </summary>
        public string description;
        /// <summary>
        /// this is the position
        /// </summary>
        public Vector3 coordinates;
        /// <summary>
        /// are we using this 
        /// </summary>
        public GameObject icon;

        /// <summary>
        /// will the icon be displayed depending on our level from the level serv
        /// </summary>
        public RaceType raceType;

        /// <summary>
        /// I believe this is for the raceflow to track which race we just came from
        /// </summary>
        public List<string> raceIDList;

        //everyone participates in this category
        public bool countsForProgress;

        //holds a reference to the mapElement in the gamescene
        public GameObject mapElement;

        /// <summary>
        /// The cached hash is serialized with the object, so it is not recalculated after loading.
        /// </summary>
        [SerializeField]
        private int _hash;
        [SerializeField]
        public string _unparsedRaceList;

        public MapInfo()
        {
            Init();
        }

        public void Init()
        {
            mapId = "";
            description = "";
            coordinates = Vector3.zero;
            raceType = RaceType.K_UNKNOWN;
            raceIDList = new List<string>();
            _hash = 0;
            // A new entry starts with a newline, not an empty string, as its unparsed race list.
            _unparsedRaceList = "\n";
            countsForProgress = true;
        }

        public int Hash
        {
            get
            {
                // Zero means the hash has not been computed yet. An id that hashes to zero is
                // recomputed on every read.
                if (_hash == 0)
                {
                    // The hash comes only from mapId, so two entries with the same mapId count as
                    // the same entry.
                    _hash = CalculateHash(mapId);
                }
                return _hash;
            }
        }

        public override int GetHashCode()
        {
            return Hash;
        }

        public override bool Equals(object obj)
        {
            // Equality compares mapId hashes, so List.Remove matches any entry with the same
            // mapId.
            return this.GetHashCode() == obj.GetHashCode();
        }

        public void ResetMapId()
        {
            mapId = string.Empty;
            // The cached hash must be cleared with the id, or Hash keeps returning the old id's
            // value.
            _hash = 0;
        }

        /// <summary>
        /// public accessor for calculating HashCode
        /// </summary>
        public static int CalculateHash(string id)
        {
            return EB.Hash.StringHash(id);
        }
    }

    /// <summary>
    /// Contains all the information for a single map element
    /// </summary>
    [HideInInspector]
    public List<MapInfo> _mapInfoList = new List<MapInfo>();

    /// <summary>
    /// Try to Remove + Add => handles updating Map Elements
    /// </summary>
    public void RefreshMapInfo()
    {
        // The list is copied because the loop below empties _mapInfoList, and each entry is added
        // again from this copy.
        List<MapInfo> mapInfos = new List<MapInfo>(_mapInfoList);

        // Before doing remove + add, grab all current map element rotations
        // We will use this to keep rotations between refreshes
        positions.Clear();
        // The count is taken before removal. Each pass removes element 0, so the list shrinks
        // while the loop count stays fixed.
        int maxIndex = _mapInfoList.Count;
        for( int index = 0; index < maxIndex; index++ )
        {
			// Rotations are keyed by mapId. Hashtable.Add throws if two entries share a mapId.
			positions.Add(_mapInfoList[0].mapId, _mapInfoList[0].mapElement.transform.rotation);
			RemoveMapInfo(_mapInfoList[0]);
        }

        foreach (MapInfo mapinfo in mapInfos)
        {
            // AddMapInfo gives each entry a fresh element, using the rotation saved above.
            AddMapInfo( mapinfo );
		}
    }

    /// <summary>
    /// called at the initialize of the game object; 
    /// </summary>
    void Awake()
    {
        foreach (MapInfo mapInfo in _mapInfoList)
        {
            // A carriage return in a mapId, for example from Windows line endings, is stripped
            // here before any hash is taken.
            if (mapInfo.mapId.Contains("\r"))
            {
                EB.Debug.LogWarning("bad character in mapId");
                string cleanId = RaceDB.SanitizeRaceId(mapInfo.mapId);
                mapInfo.ResetMapId();
                mapInfo.mapId = cleanId;
            }       
        }  
    }

    /// <summary>
    /// Add Map Info AND will add a map element to the map
    /// </summary>
    /// <param name="mapInfoTmp"></param>
    /// <returns></returns>
    public bool AddMapInfo(MapInfo mapInfoTmp)
    {
        int hash = mapInfoTmp.Hash;
        // An entry whose mapId hash is already present is not added again, and the method returns
        // false.
        if (!DBContainsKey(hash))
        {
            //get the map element prefab
            GameObject mapElement = (GameObject)EB.Assets.Load(_mapElementPath);
            EB.Debug.LogIf(mapElement == null, "MapDBObject: Didnt load MapElement");

            //instantiate the map element in the scene
            GameObject instance = null;

            //check to see if we have looked at this map element
			if (positions.ContainsKey(mapInfoTmp.mapId))
			{
				// An element that existed before a refresh keeps its previous rotation.
				instance = (GameObject)Object.Instantiate(mapElement, mapInfoTmp.coordinates, (Quaternion)positions[mapInfoTmp.mapId]);
			}
			else
			{
				instance = (GameObject)Object.Instantiate(mapElement, mapInfoTmp.coordinates, Quaternion.identity);
			}
			
			EB.Debug.LogIf(instance == null, "MapDBObject: mapElement didnt instantiate!");
            //give the map element metadata
            instance.GetComponent<MapElement>()._mapId = mapInfoTmp.mapId;
            // Elements are parented under this object, and each is named after its mapId.
            instance.transform.parent = this.transform;
            instance.name = mapInfoTmp.mapId;
            instance.GetComponent<MapElement>().CountsForProgress = mapInfoTmp.countsForProgress;



            mapInfoTmp.mapElement = instance;
            // The entry must be in the list before UpdateIcon runs, because UpdateIcon looks it up
            // by hash.
            _mapInfoList.Add(mapInfoTmp);

            UpdateIcon(mapInfoTmp.icon, mapInfoTmp.mapId);

            return true;
        }

        return false;
    }

    public bool RemoveMapInfo(MapInfo mapInfoTmp)
    {
        try
        {
            // Remove the element from the scene
            int hash = mapInfoTmp.Hash;
            // Any exception here, including a missing entry, is caught and reported as false.
            Object.Destroy(GetMapInfoByHash(hash).mapElement);
            _mapInfoList.Remove(mapInfoTmp);

            return true;
        }
        catch
        {
            EB.Debug.LogError("Trying to Remove MapInfo which is not in the DB");
            return false;
        }
    }

    public void UpdateIcon(GameObject icon, string mId)
    {
        int hash = MapInfo.CalculateHash(mId);
        EB.Debug.LogIf(!this.DBContainsKey(hash), "Trying to update an ICON on a MapInfo which doesnt Exist!");

        MapInfo mInfo = this.GetMapInfoByHash(hash);
        if (mInfo == null)
        {
            EB.Debug.LogError(mId);
        }

        EB.Debug.LogIf(mInfo.mapElement.transform.childCount > 1, "Map Element can have only 1 child. Do not add children manually!");
        // Existing children are destroyed first, because MapElement treats child 0 as the icon.
        foreach (Transform child in mInfo.mapElement.transform)
        {
            Object.Destroy(child.gameObject);
        }
		
		// With no icon given, a default sphere is loaded and stored on the entry, so later
		// refreshes reuse it.
		if(icon == null)
		{
			icon = (GameObject)EB.Assets.Load("Map/MapSphere");
		    EB.Debug.LogIf(icon==null, "Couldn't find prefab for default Icon Map/MapSphere");
			mInfo.icon = icon;
		}
		
		GameObject iconInstance = (GameObject)Object.Instantiate(icon, mInfo.mapElement.transform.position, Quaternion.identity);
		EB.Debug.LogIf(iconInstance==null, "Icon in MapDBObject is null");
        iconInstance.transform.parent = mInfo.mapElement.transform;
    }

    public MapInfo GetMapInfo(string mapId)
    {
        int hash = MapInfo.CalculateHash(mapId);
        return GetMapInfoByHash(hash);
    }

    /// <summary>
    /// Linear search. The first entry with a matching hash wins.
    /// </summary>
    public MapInfo GetMapInfoByHash(int hash)
    {
        foreach (MapInfo mInfo in _mapInfoList)
        {
            if (hash == mInfo.Hash)
            {
                return mInfo;
            }
        }

        return null;
    }

    public bool DBContainsKey(int hash)
    {
        return (GetMapInfoByHash(hash) != null);
    }


    [System.Serializable]
    [SerializableAttribute]
    public enum RaceType
    {
        Ladder,
        Story,
        Challenge,     
        LimitedTime,
        DailyRace,
        Manufacturer,
        K_UNKNOWN,
		OnlineRace,
		NonRaceExternalLink,
        TestTrack,
        RaceWars,
        Underground,
    }

}
