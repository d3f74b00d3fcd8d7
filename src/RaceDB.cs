/*
 * Loads race definitions from a comma-separated text asset into a static table keyed by a hash of
 * each race id, and serves lookups by id, hash, class, mode and type. Initialize loads the asset
 * once. LoadRaceData parses each row into a RaceData, whose setters turn text codes for race type,
 * difficulty and vehicles into enums, and then builds per-class indexes by mode and by type. Mode
 * and class come from the text of the race id, not from columns. LoadTuningData overlays tuning
 * onto entries that are already loaded, so it must run after loading. Other static helpers check
 * PI and suspension requirements, build debug text and write a JSON list of ids.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class RaceDB 
{
 	public enum POPUP_FIELDS
	{
		TAG = 0,
		SIZE,
		NAME,
		MESSAGE,
		COUNT,
	}
	/// <summary>
	/// These values give the column order of every CSV row; they are used directly as field
	/// indexes, and K_LENGTH (31) is the expected column count. Reordering them changes how
	/// existing files are read.
	/// </summary>
	public enum RaceField
	{
		raceID = 0,
		type = 1,
		SceneName,
		trackCode,
		title,
		description,
		raceIcon,
		hardReward,
		hardReward2,
		softReward,
		softReward2,
		xpReward,
		xpReward2,
		respectReward,
		respectPenalty,
		heistReward,
		heistHardCurrencyReward,
		heistRewardTexture,
		aiName,
		aiTargetTime,
		aiVehicle,
		aiVisual,
		heistGateTimes,
		popupStartRace,
		popupEndRace,
		difficulty,
		rewardAiCar,
		playerVehicle,
		playerTargetTime,
		playerVisual,
		requiredPI,
		K_LENGTH
	}

    //-------------------------------------------
    public enum STORY_POPUP_TYPES
    {
        SA = 0,
        SUF,
        WSA,
        WSO,
        LSA,
        LSO,
        LSG
    }
    //-------------------------------------------
    public enum CAR_TYPE
    {
        NONE,
        SPECIFIED,
        RANDOM_MATCHING_CLASS,
        RANDOM_MATCHING_PLAYER_CLASS,
        RANDOM,
        PINK_SLIP_MATCHED,
        MANAGER,
    }

    /// <summary>
    /// This is set only after a load in which no row threw, so after any failed row a later
    /// Initialize call parses again.
    /// </summary>
    public static bool _isInitialized = false;
    /// <summary>
    /// This is recorded only when the load succeeded.
    /// </summary>
    public static string _filename = null;

    //----------------------------------------
    public RaceDB()
    {
        
    }

    //---------------------------------------- 
    public static List<string> _RaceIDList = new List<string>();

    //----------------------------------------
    [EB.Serializable(Tag = "racedata")]
    public class RaceData
    {
        /// <summary>
        /// The EB attributes choose which fields the serializer handles. Tagged fields such as "hr"
        /// are included under that short tag, and NoSerialize fields are filled only from the CSV
        /// row.
        /// </summary>
        [EB.NoSerialize]
        public string raceID;
        [EB.NoSerialize]
        public string sceneName;
        [EB.NoSerialize]
        public string trackCode;
        [EB.NoSerialize]
        public string title;
        [EB.NoSerialize]
        public string description;
		[EB.NoSerialize]
		public string raceIcon;
        [EB.Serializable(Tag = "hr")]
        public int hardReward;
        [EB.Serializable(Tag = "hr2")]
        public int hardReward2;
        [EB.Serializable(Tag = "sr")]
        public int softReward;
        [EB.Serializable(Tag = "sr2")]
        public int softReward2;
        [EB.Serializable(Tag = "xp")]
        public int xpReward;
        [EB.Serializable(Tag = "xp2")]
        public int xpReward2;
        [EB.Serializable(Tag = "rp")]
        public int respectReward;
        [EB.Serializable(Tag = "rpen")]
        public int respectPenalty;
        [EB.NoSerialize]
        public string heistReward;
        [EB.NoSerialize]
        public string heistHardCurrencyReward;
        [EB.NoSerialize]
        public string heistRewardTexture;
        [EB.NoSerialize]
        public string aiName;
        [EB.Serializable(Tag = "ait")]
        public float aiTargetTime;
        [EB.NoSerialize]
        public string aiVisual;
        [EB.Serializable(Tag = "hgt")]
        public float[] heistGateTimes;
        [EB.NoSerialize]
        public string popupStartRace;
        [EB.NoSerialize]
        public string popupEndRace;
        [EB.NoSerialize]
        public bool rewardAiCar;
        [EB.NoSerialize]
        public string playerCarPrefabName;
        [EB.NoSerialize]
        public string playerVisual;
        [EB.Serializable(Tag = "rpi")]
        public int requiredPI;
        [EB.Serializable(Tag = "ptt")]
        public float playerTargetTime;
        [EB.NoSerialize]
        public RACE_MODE raceMode;
        [EB.NoSerialize]
        public MapManager.Class raceClass;

        private RACE_TYPE _raceType;
        public int Hash
        {
            // The hash is computed on first access and cached, with 0 meaning not computed yet. It
            // uses the same sanitize-and-trim step as GetRaceDB, so a raw id with a trailing CR,
            // LF or spaces maps to the same entry. Changing raceID after the first access does not
            // update the cached hash.
            get { if (_hash == 0) _hash = EB.Hash.StringHash(SanitizeRaceId(raceID).Trim()); return _hash; }
        }
        public RACE_TYPE RaceType
        {
            get { return _raceType; }
            set { _raceType = value; }
        }
        public UserSettings.DIFFICULTY LaunchDifficulty
        {
            get { return _launchDifficulty; }
            set { _launchDifficulty = value; }
        }
        public UserSettings.DIFFICULTY ShiftDifficulty
        {
            get { return _shiftDifficulty; }
            set { _shiftDifficulty = value; }
        }
        public UserSettings.DIFFICULTY DriftDifficulty
        {
            get { return _driftDifficulty; }
            set { _driftDifficulty = value; }
        }
        public CarClass.CAR_CLASS AiCarClass
        {
            get { return _aiCarClass; }
        }
        public CAR_TYPE AiCarType
        {
            // A non-NONE override takes precedence over the type parsed from the CSV.
            get { return _overriddenAICarType != CAR_TYPE.NONE ? _overriddenAICarType : _aiCarType; }
        }
        public CAR_TYPE PlayerCarType
        {
            get { return _playerCarType; }
        }
        public CarClass.CAR_CLASS PlayerCarClass
        {
            get { return _playerCarClass; }
        }
        public string AiCarPrefabName
        {
            get { return _aiCarPrefabName; }
        }

        private bool _carClassSpecified = false;
        //-------------------------------------
        private CarClass.CAR_CLASS _aiCarClass;
        private CAR_TYPE _aiCarType;
        private string _aiCarPrefabName;
        /// <summary>
        /// Its default value is NONE, which means "no override" to AiCarType.
        /// </summary>
        private CAR_TYPE _overriddenAICarType;
        //------

        private CAR_TYPE _playerCarType;
        private CarClass.CAR_CLASS _playerCarClass;
        //-------------------------------------
        private UserSettings.DIFFICULTY _launchDifficulty;
        private UserSettings.DIFFICULTY _shiftDifficulty;
        private UserSettings.DIFFICULTY _driftDifficulty;
        //--------------------------------------
        private int _hash;

        public void SetRaceType( string raceType )
        {
            // Matching is exact and case-sensitive. An unknown string is logged and leaves
            // RaceType at its default, DRAG, the first enum member.
            if ( raceType.Equals( "drag" ) == true )
            {
                RaceType = RACE_TYPE.DRAG;
            }
            else if ( raceType.Equals( "drift" ) == true )
            {
                RaceType = RACE_TYPE.DRIFT;
            }
            else if ( raceType.Equals( "heist" ) == true )
            {
                RaceType = RACE_TYPE.HEIST;
            }
            else if (raceType.Equals("warehouse") == true)
            {
                RaceType = RACE_TYPE.WAREHOUSE;
            }
            else if (raceType.Equals("lap") == true)
            {
                RaceType = RACE_TYPE.LAP;
            }
            else if ( raceType.Equals( "drift_lap" ) == true )
            {
                RaceType = RACE_TYPE.DRIFT_LAP;
            }
            else if ( raceType.Equals("speed_trap") == true )
            {
                RaceType = RACE_TYPE.SPEED_TRAP;
            }
            else
            {
                EB.Debug.LogError("Wrong race type string stored in RaceDB. race type string: " + raceType);
            }
        }

        public void SetDifficulty( string difficulty )
        {
            // One value applies to all three difficulties, and three values set launch, shift and
            // drift in that order. For example, "easy&hard&expert" gives EASY, HARD and EXPERT,
            // while "hard" gives HARD three times. Two values such as "easy&hard" are rejected and
            // leave all three at NOVICE, the enum default.
            string[] difficulties = difficulty.Split( '&' );
            if ( difficulties.Length != 1 && difficulties.Length != 3 )
            {
                EB.Debug.LogError( "Wrong number of difficulty levels found. Total found: " + difficulties.Length );
                return;
            }

            LaunchDifficulty = GetDifficultyEnum( difficulties[0] );
            ShiftDifficulty = ( difficulties.Length > 1 ? GetDifficultyEnum( difficulties[1] ) : GetDifficultyEnum( difficulties[0] ) );
            DriftDifficulty = ( difficulties.Length > 2 ? GetDifficultyEnum( difficulties[2] ) : GetDifficultyEnum( difficulties[0] ) );
        }

        private UserSettings.DIFFICULTY GetDifficultyEnum( string difficulty )
        {
            if ( difficulty.Equals( "novice" ) )
            {
                return UserSettings.DIFFICULTY.NOVICE;
            }
            else if ( difficulty.Equals( "easy" ) )
            {
                return UserSettings.DIFFICULTY.EASY;
            }
            else if ( difficulty.Equals( "medium" ) )
            {
                return UserSettings.DIFFICULTY.MEDIUM;
            }
            else if ( difficulty.Equals( "hard" ) )
            {
                return UserSettings.DIFFICULTY.HARD;
            }
            else if ( difficulty.Equals( "expert" ) )
            {
                return UserSettings.DIFFICULTY.EXPERT;
            }
            else
            {
                EB.Debug.LogError( "Wrong difficulty string stored in RaceDB. Difficulty string: " + difficulty );
                // Unknown or empty text falls back to MEDIUM after logging.
                return UserSettings.DIFFICULTY.MEDIUM;
            }
        }

        //--------------------------------------
        public int GetRequiredPI()
        {
            return (int)requiredPI;
        }

        //--------------------------------------
        public int GetRequiredSuspensionLevel()
        {
            // The class is derived again from the id through MapManager rather than read from the
            // stored raceClass field.
            MapManager.Class raceClass = RaceDB.GetClass( raceID );
            string levels = "";
            switch ( raceClass )
            {
                case ( MapManager.Class.ONE ):
                    levels = Tuning.Instance.RequiredStorySuspensionClass1;
                    break;
                case ( MapManager.Class.TWO ):
                    levels = Tuning.Instance.RequiredStorySuspensionClass2;
                    break;
                case ( MapManager.Class.THREE ):
                    levels = Tuning.Instance.RequiredStorySuspensionClass3;
                    break;
                case ( MapManager.Class.FOUR ):
                    levels = Tuning.Instance.RequiredStorySuspensionClass4;
                    break;
                case ( MapManager.Class.FIVE ):
                    levels = Tuning.Instance.RequiredStorySuspensionClass5;
                    break;
                default:
                    EB.Debug.LogError( "Could not get suspension requirement for race ID {0}", raceID );
                    levels = Tuning.Instance.RequiredStorySuspensionClass1;
                    break;
            }

            // The comma list holds one level per race index. For example, "2,3,5" at index 1 gives
            // 3, and at index 4 it runs past the end and gives the last entry, 5. A negative index
            // from GetRaceIndex is clamped to 0. Races that are not story races return -1.
            string[] levelsList = levels.Split( ',' );
            int raceIndex = MapManager.Instance.GetRaceIndex( raceID );
            raceIndex = Mathf.Max( 0, raceIndex );
            int requiredLevel = -1;
            if ( raceMode == RACE_MODE.STORY )
            {
                if ( levelsList.Length > 0 )
                {
                    // An empty entry, as at index 1 of "2,,5", also falls back to the last entry.
                    if ( levelsList.Length > raceIndex && levelsList[raceIndex] != string.Empty )
                    {
                        requiredLevel = Convert.ToInt32( levelsList[raceIndex] );
                    }
                    else
                    {
                        // Not enough entries - last one repeats (that's the players current PI which is the max for this race class)
                        requiredLevel = Convert.ToInt32( levelsList[levelsList.Length - 1] );
                    }
                }
            }

            return requiredLevel;
        }

        public void SetAiVehicle( string aiVehicleName )
        {
            // The prefix check ignores case, but Enum.Parse on the remainder is case-sensitive. An
            // unknown class name throws, and LoadRaceData's catch turns that into a failed row.
            // The order matters: "match_player_class" is tested before "random". _aiCarPrefabName
            // is set only in the SPECIFIED case.
            if (aiVehicleName.ToLower().StartsWith("class_"))
            {
                _aiCarType = CAR_TYPE.RANDOM_MATCHING_CLASS;
                _aiCarClass = (CarClass.CAR_CLASS)Enum.Parse(typeof(CarClass.CAR_CLASS), aiVehicleName.Remove(0, "class_".Length));
            }
            else if (aiVehicleName.ToLower().Contains("match_player_class"))
            {
                _aiCarType = CAR_TYPE.RANDOM_MATCHING_PLAYER_CLASS;
            }
            else if (aiVehicleName.ToLower().Contains("random"))
            {
                _aiCarType = CAR_TYPE.RANDOM;
            }
            else
            {
                _aiCarType = CAR_TYPE.SPECIFIED;
                _aiCarPrefabName = CarDB.AddCarNamePrefix( aiVehicleName );
            }
        }

        public void OverrideAICarType(CAR_TYPE newType)
        {
            _overriddenAICarType = newType;
        }

        public void SetPlayerVehicle( string playerVehicleName )
        {
            // Null or empty means no player car. In the class, random and manager cases
            // playerCarPrefabName is left unchanged. "random" is tested before "manager", so a
            // name containing both gives RANDOM.
            if ( playerVehicleName == null || playerVehicleName.Equals( string.Empty ) )
            {
                playerCarPrefabName = string.Empty;
                _playerCarType = CAR_TYPE.NONE;
            }
            else if ( playerVehicleName.ToLower().StartsWith( "class_" ) )
            {
                _playerCarType = CAR_TYPE.RANDOM_MATCHING_CLASS;
                _playerCarClass = (CarClass.CAR_CLASS)Enum.Parse(typeof(CarClass.CAR_CLASS), playerVehicleName.Remove(0, "class_".Length));
            }
            else if ( playerVehicleName.ToLower().Contains( "random" ) )
            {
                _playerCarType = CAR_TYPE.RANDOM;
            }
            else if ( playerVehicleName.ToLower().Contains( "manager" ) )
            {
                _playerCarType = CAR_TYPE.MANAGER;
            }
            else
            {
                playerCarPrefabName = CarDB.AddCarNamePrefix( playerVehicleName );
                _playerCarType = CAR_TYPE.SPECIFIED;
            }
        }

        public override int GetHashCode()
        {
            // Hashing and equality both go through Hash, so two entries with the same sanitized,
            // trimmed id compare equal whatever their other fields hold.
            return Hash;
        }

        public override bool Equals( object obj )
        {
            return this.GetHashCode() == obj.GetHashCode();
        }
    }

    //---------------------------------

    public static string SanitizeRaceId( string raceId )
    {
        // Only trailing CR and LF are removed; these can remain when CRLF text is split on '\n'.
        // For example, "abc\r" becomes "abc". Null or empty input gives an empty string.
        char[] linebreaks = { '\r', '\n' };
        if ( !string.IsNullOrEmpty( raceId ) )
        {
            return raceId.TrimEnd( linebreaks );  // bad windows line feeds
        }
        return string.Empty;
    }

    public enum RACE_TYPE
    {
        DRAG,
        DRIFT,
        HEIST,
        WAREHOUSE,
        LAP,
        SPEED_TRAP,
        DRIFT_LAP,
        NORMAL,
    }

    public enum RACE_MODE
    {
        LADDER,
        DAILY,
        CHALLENGE,
        STORY,
        BOSS_PINK_SLIP,
        MISC,
        ONLINE,
        RACE_WARS,
        TEST_TRACK,
        UNDERGROUND,
        NONE,
        BASIC,
    }

    /// <summary>
    /// This is the primary store. LoadRaceData adds to it and to _RaceIDList together, and only for
    /// the first row with a given hash.
    /// </summary>
    static Dictionary<int, RaceData> _RaceDataDicByHash = new Dictionary<int, RaceData>();

    /// <summary>
    /// Keys are the enum names joined by an underscore; class ONE with mode STORY gives
    /// "ONE_STORY". The type index uses the same pattern with RACE_TYPE.
    /// </summary>
    static Dictionary<string, List<string>> _raceIdsByClassAndMode = new Dictionary<string, List<string>>();
    static Dictionary<string, List<string>> _raceIdsByClassAndType = new Dictionary<string, List<string>>();

    //--------------------------------------------------------
    public static RaceData GetRaceDBbyHash(int hash)
    {
        RaceData data = null;
        // An unknown hash gives null.
        if (_RaceDataDicByHash.TryGetValue(hash, out data))
        {
            return data;
        }
        return null;
    }

    //--------------------------------------------------------
    public static RaceData GetRaceDB(string raceId)
    {
        // The id is normalized the same way as RaceData.Hash, so stored and queried ids agree.
        int hash = EB.Hash.StringHash(SanitizeRaceId(raceId).Trim());
        return GetRaceDBbyHash(hash);
    }

    //--------------------------------------------------------
    public static void Initialize( string fileName )
    {
        // The table is mutated only between the Unlock and Lock calls.
        EB.Memory.Unlock(_RaceDataDicByHash);

        // After a clean load, further calls do nothing, even with a different file name.
        if ( _isInitialized )
        {
            return;
        }

        TextAsset textAsset = EB.Assets.Load<TextAsset>( fileName );
        if( textAsset == null)
        {
            EB.Debug.LogError( "File Not Found " + fileName );
        }
        else
        {
            LoadRaceData( textAsset );
        }

        if ( _isInitialized )
        {
            _filename = fileName;
        }

        EB.Memory.Lock(_RaceDataDicByHash);
    }

    public static void LoadRaceData(TextAsset textAsset)
    {
        bool hadError = false;

        // Row 0 is skipped as a header. Rows are split only on '\n', so with CRLF text a '\r'
        // stays at the end of the last column.
        string[] lines = textAsset.text.Split('\n');
        for ( int i = 1; i < lines.Length; i++ )
        {
            string[] fields = lines[i].Split( ',' );
            // A line with no comma, such as a blank trailing line, is skipped silently.
            if (fields.Length == 1)
            {
                continue;
            }
            // A wrong column count is only logged. Too few columns make an indexer throw, and the
            // row then fails in the catch; extra columns are ignored. Fields are split on every
            // comma with no quoting, so a comma inside a field shifts every later column.
            if (fields.Length != (int)RaceField.K_LENGTH)
            {
                EB.Debug.LogError(" RaceDB file wrong number of colums :" + fields.Length + " instead of:" + (int)RaceField.K_LENGTH);
            }

            try
            {
                RaceData data = new RaceData();
                data.raceID = SanitizeRaceId(fields[(int)RaceField.raceID]);
                data.SetRaceType(fields[(int)RaceField.type]);
                data.sceneName = fields[(int)RaceField.SceneName];
                data.trackCode = fields[(int)RaceField.trackCode];
                data.title = fields[(int)RaceField.title];
                data.description = fields[(int)RaceField.description];
				data.raceIcon = fields[(int)RaceField.raceIcon];
                data.popupStartRace = fields[(int)RaceField.popupStartRace];
                data.popupEndRace = fields[(int)RaceField.popupEndRace];
                data.SetDifficulty( fields[(int)RaceField.difficulty] );
                // Empty means false. Otherwise the text is read as an integer and any nonzero
                // value is true, so "2" gives true, while non-numeric text throws and fails the
                // row.
                data.rewardAiCar = ( fields[(int)RaceField.rewardAiCar].Equals( string.Empty ) ? false : Convert.ToBoolean( Convert.ToInt32( fields[(int)RaceField.rewardAiCar] ) ) );
                data.SetAiVehicle( fields[(int)RaceField.aiVehicle] );
                data.aiName = fields[(int)RaceField.aiName];
                data.SetPlayerVehicle( fields[(int)RaceField.playerVehicle] );
                data.playerVisual = fields[(int)RaceField.playerVisual];
                // Invariant culture makes "1.5" parse the same on every device locale. Unparsable
                // numbers here and below become 0 and do not fail the row.
                if (!float.TryParse(fields[(int)RaceField.playerTargetTime], NumberStyles.Float, CultureInfo.InvariantCulture, out data.playerTargetTime)) data.playerTargetTime = 0.0f;
                if (!Int32.TryParse(fields[(int)RaceField.hardReward], out data.hardReward)) data.hardReward = 0;
                if (!Int32.TryParse(fields[(int)RaceField.softReward], out data.softReward)) data.softReward = 0;
                if (!Int32.TryParse(fields[(int)RaceField.xpReward], out data.xpReward)) data.xpReward = 0;
                // new rewards
                if (!Int32.TryParse(fields[(int)RaceField.hardReward2], out data.hardReward2))	data.hardReward2 = 0;
                if (!Int32.TryParse(fields[(int)RaceField.softReward2], out data.softReward2))	data.softReward2 = 0;
                if (!Int32.TryParse(fields[(int)RaceField.xpReward2], out data.xpReward2))	data.xpReward2 = 0;
                // end rewards

                if (!Int32.TryParse(fields[(int)RaceField.respectReward], out data.respectReward))
                    data.respectReward = 0;
                if (!Int32.TryParse(fields[(int)RaceField.respectPenalty], out data.respectPenalty))
                    data.respectPenalty = 0;
                if ( !Int32.TryParse( fields[( int )RaceField.requiredPI], out data.requiredPI ) )
                    data.requiredPI = 0;

                data.heistReward = fields[(int)RaceField.heistReward];
                data.heistHardCurrencyReward = fields[(int)RaceField.heistHardCurrencyReward];
                data.heistRewardTexture = fields[(int)RaceField.heistRewardTexture];
                
                if ( !float.TryParse(fields[(int)RaceField.aiTargetTime], NumberStyles.Float, CultureInfo.InvariantCulture, out data.aiTargetTime) ) data.aiTargetTime = 0.0f;
                data.aiVisual = fields[(int)RaceField.aiVisual];

                // Class and mode are derived from the id text, not from columns.
                data.raceClass = RaceDB.GetClass( data.raceID );
                data.raceMode = RaceDB.GetRaceMode( data.raceID );

                // Gate times are '&'-separated. For example, "12.5&20&x" gives [12.5, 20, 0], and
                // an empty field gives a single 0.
                string[] heistGateTimesStr = fields[(int)RaceField.heistGateTimes].Split('&');
                if (heistGateTimesStr.Length == 0)
                {
                    data.heistGateTimes = new float[1];
                }
                else
                {
                    data.heistGateTimes = new float[heistGateTimesStr.Length];
                    for (int j = 0; j < heistGateTimesStr.Length; j++)
                    {
                        if (!float.TryParse(heistGateTimesStr[j], NumberStyles.Float, CultureInfo.InvariantCulture, out data.heistGateTimes[j])) data.heistGateTimes[j] = 0.0f;
                    }
                }

                // When an id repeats, the first row wins; the later one is logged and kept out of
                // both the table and the id list.
                if (!_RaceDataDicByHash.ContainsKey(data.Hash))
                {
                    _RaceDataDicByHash[data.Hash] = data;
                    _RaceIDList.Add( data.raceID );
                }
                else
                {
                    EB.Debug.LogError( "Duplicated Race ID on CSV file! Fix it!" );
                }
            }
            catch ( Exception e )
            {
                // The logged number is the index within the split text, where the header is 0.
                // Rows already added stay loaded, and the remaining rows are still parsed.
                EB.Debug.Log( "Failed to parse RaceDB line:" + i + "   " + e.ToString() );
                hadError = true;
            }

        }

        // The indexes are built only after every row is parsed. A null result from GetRaceIds
        // means the key is absent, so a list is created before appending.
        foreach (string raceId in _RaceIDList)
        {
            string key = GetRaceDB(raceId).raceClass + "_" + GetRaceDB(raceId).raceMode;
            if (GetRaceIds(GetRaceDB(raceId).raceClass, GetRaceDB(raceId).raceMode) == null)
            {
                _raceIdsByClassAndMode[key] = new List<string>();
            }
            _raceIdsByClassAndMode[key].Add(raceId);

            key = GetRaceDB(raceId).raceClass + "_" + GetRaceDB(raceId).RaceType;
            if (GetRaceIds(GetRaceDB(raceId).raceClass, GetRaceDB(raceId).RaceType) == null)
            {
                _raceIdsByClassAndType[key] = new List<string>();
            }
            _raceIdsByClassAndType[key].Add(raceId);
        }

        // Any failed row leaves the database uninitialized.
        _isInitialized = !hadError;
    }

    public static List<string> GetRaceIds( MapManager.Class raceClass, RACE_TYPE raceType )
    {
        List<string> raceIds = null;

        // The stored list itself is returned, not a copy, so changes by a caller alter the index.
        // Null means no races exist for that pair.
        if ( _raceIdsByClassAndType.TryGetValue( raceClass + "_" + raceType, out raceIds ) )
        {
            return raceIds;
        }

        return null;
    }

    public static List<string> GetRaceIds(MapManager.Class raceClass, RACE_MODE raceMode)
    {
        List<string> raceIds = null;

        if (_raceIdsByClassAndMode.TryGetValue(raceClass + "_" + raceMode, out raceIds))
        {
            return raceIds;
        }

        return null;
    }

    /// <summary>
    /// This filters the mode list by type into a new list, and returns null rather than an empty
    /// list when nothing matches.
    /// </summary>
    public static List<string> GetRaceIds(MapManager.Class raceClass, RACE_MODE raceMode, RACE_TYPE raceType)
    {
        List<string> raceIds = GetRaceIds(raceClass, raceMode);
        if (raceIds == null)
        {
            return null;
        }

        List<string> filteredRaces = new List<string>();
        foreach (string raceId in raceIds)
        {
            if (GetRaceDB(raceId).RaceType == raceType)
            {
                filteredRaces.Add(raceId);
            }
        }

        if (filteredRaces.Count > 0)
        {
            return filteredRaces;
        }
        else
        {
            return null;
        }
    }

    public static List<string> GetRaceIds(RACE_MODE raceMode)
    {
        List<string> raceIds = new List<string>();
        // This scans every loaded id on each call and returns null instead of an empty list.
        foreach (string raceId in _RaceIDList)
        {
            if (GetRaceDB(raceId).raceMode == raceMode)
            {
                raceIds.Add(raceId);
            }
        }

        if (raceIds.Count > 0)
        {
            return raceIds;
        }

        return null;
    }


    public static List<string> GetAllRaceIds()
    {
        // This returns the live list that LoadRaceData appends to.
        return _RaceIDList;
    }

    public static bool IsPIRequirementMet( RaceData selectedRace )
    {
        // Before the tutorial is completed, or for ids containing "racewars", the requirement
        // always counts as met.
        if ( !TutorialManager.Instance.IsTutorialCompleted() || selectedRace.raceID.Contains( "racewars" ) )
        {
            return true;
        }

        int PIrequired = selectedRace.GetRequiredPI();
        int currentPI = CarStatsDisplayHelper.Instance.GetPIFromRecipe( Profile.Instance.Recipe );
        // Only story races are checked. With requiredPI 300 and a current PI of 280, a story race
        // fails and a ladder race passes.
        return ( selectedRace.raceMode != RaceDB.RACE_MODE.STORY || ( selectedRace.raceMode == RaceDB.RACE_MODE.STORY && currentPI >= PIrequired ) );
    }

    public static bool IsSuspensionRequirementMet(RaceData selectedRace)
    {
        // Until the tutorial is done this always passes. After that, only story races compare the
        // recipe's suspension upgrade against GetRequiredSuspensionLevel.
        if (!TutorialManager.Instance.IsTutorialCompleted() )
        {
            return true;
        }

        int suspensionRequired = selectedRace.GetRequiredSuspensionLevel();
        int currentSuspensionLevel = Profile.Instance.Recipe.GetUpgrade( CarDB.ENGINE_UPGRADE_CATEGORY.SUSPENSION );
        return ( selectedRace.raceMode != RaceDB.RACE_MODE.STORY || ( selectedRace.raceMode == RaceDB.RACE_MODE.STORY && currentSuspensionLevel >= suspensionRequired ) );
    }

    //-------------------------------------------
    public static void LoadTuningData()
    {
        EB.Memory.Unlock(_RaceDataDicByHash);
        // Tuning is applied to each loaded entry under "race." plus the safe form of its id. This
        // needs Initialize to have filled _RaceIDList first.
        EB.Sparx.TuningManager tuningManager = EB.Sparx.Hub.Instance.TuningManager;

        foreach ( string raceId in _RaceIDList )
        {
            RaceData data = RaceDB.GetRaceDB( raceId );
            tuningManager.Apply(data, "race." + EB.StringUtil.SafeKey(raceId));
        }
        EB.Memory.Lock(_RaceDataDicByHash);
    }

    //-------------------------------------------
    public static string GetAllRaceInfoDebugString()
    {
        string debugString = string.Empty;

        foreach ( string raceId in _RaceIDList )
        {
            // One block of text is built per loaded race, in load order.
            debugString += GetRaceInfoDebugString( raceId ) + "\n";
        }

        return debugString;
    }

    //-------------------------------------------
    public static string GetRaceInfoDebugString( string raceId )
    {
        // The table is indexed directly, so an id with no entry throws KeyNotFoundException.
        int hash = EB.Hash.StringHash( raceId );

        string gateTimes = string.Empty;
        for ( int i = 0; i < _RaceDataDicByHash[hash].heistGateTimes.Length;  ++i )
        {
            gateTimes = gateTimes + _RaceDataDicByHash[hash].heistGateTimes[i] + " ";
        }

        return     " \n Race ID:\t\t\t\t" + raceId +
                    " \n Race Type:\t\t\t" + _RaceDataDicByHash[hash].RaceType.ToString() +
                    " \n Scene Name:\t\t" + _RaceDataDicByHash[hash].sceneName +
                    " \n Track Code:\t\t\t" + _RaceDataDicByHash[hash].trackCode +
                    " \n description:\t\t\t" + _RaceDataDicByHash[hash].title +
                    " \n hard Reward:\t\t" + _RaceDataDicByHash[hash].hardReward +
                    " \n soft Reward:\t\t\t" + _RaceDataDicByHash[hash].softReward +
                    " \n Ai Name:\t\t\t\t" + _RaceDataDicByHash[hash].aiName +
                    " \n Ai Target Time:\t\t" + _RaceDataDicByHash[hash].aiTargetTime +
                    " \n Ai Vehicle:\t\t\t" + _RaceDataDicByHash[hash].AiCarPrefabName +
                    " \n Ai Visual:\t\t\t\t" + _RaceDataDicByHash[hash].aiVisual +
                    " \n Heist Gate Times:\t\t" + gateTimes +
                    " \n Reward AI Car:\t\t" + _RaceDataDicByHash[hash].rewardAiCar;
    }

    //-------------------------------------------
    public static void BuildServerRaceDB()
    {
        // The directory is resolved against the process's current working directory and created if
        // it is missing.
        if ( !Directory.Exists( "../../../../work/sparx-fast/config/parts" ) )
        {
            Directory.CreateDirectory( "../../../../work/sparx-fast/config/parts" );
        }

        string path = Path.GetFullPath( Path.Combine( "../../../../work/sparx-fast/config/parts", "races.json" ) );
        List<Hashtable> raceIds = new List<Hashtable>();
        // The output has the form {"races":[{"id":...},...]}, in dictionary enumeration order
        // rather than CSV order.
        foreach ( KeyValuePair<int, RaceData> race in _RaceDataDicByHash )
        {
            Hashtable t = new Hashtable();
            t.Add( "id", race.Value.raceID );
            raceIds.Add( t );
        }
        Hashtable raceIdsTable = new Hashtable();
        raceIdsTable.Add( "races", raceIds );
        File.WriteAllText( path, EB.JSON.Stringify( raceIdsTable ) );
    }

    public static RACE_MODE GetRaceMode( string raceId )
    {
        // The first matching test wins, and matching is case-sensitive. For example, an id
        // containing both "_daily_" and "ladder" is DAILY. LADDER and CHALLENGE also match the
        // bare words without underscores. "_trial_" is tested before "_racewars_", and anything
        // unmatched is MISC.
        if ( raceId.Contains( "_daily_" ) )
        {
            return RACE_MODE.DAILY;
        }
        else if ( raceId.Contains( "_ladder_" ) || raceId.Contains( "ladder" ) )
        {
            return RACE_MODE.LADDER;
        }
        else if ( raceId.Contains( "_challenge_" ) || raceId.Contains( "challenge" ) )
        {
            return RACE_MODE.CHALLENGE;
        }
        else if ( raceId.Contains( "_story_" ) )
        {
            return RACE_MODE.STORY;
        }
        else if ( raceId.Contains( "_boss_pink_slip" ) )
        {
            return RACE_MODE.BOSS_PINK_SLIP;
        }
        else if ( raceId.Contains( "_online_" ) )
        {
            return RACE_MODE.ONLINE;
        }
        else if (raceId.Contains("_trial_"))
        {
            return RACE_MODE.TEST_TRACK;
        }
        else if (raceId.Contains("_racewars_") && !raceId.Contains("_trial_"))
        {
            return RACE_MODE.RACE_WARS;
        }
        else if (raceId.Contains("_underground_"))
        {
            return RACE_MODE.UNDERGROUND;
        }

        return RACE_MODE.MISC;
    }

    public static MapManager.Class GetClass( string raceId )
    {
        // This delegates to MapManager, so class rules live there.
        return MapManager.GetClass( raceId );
    }
}
