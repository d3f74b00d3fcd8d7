/*
 * Keeps a static lookup of track metadata by track id, filled once by the static constructor from
 * a JSON text asset. LoadMetaData parses the "tmt" array into TrackMetaData entries and stores
 * each one with a non-empty id, so a later entry with the same id replaces an earlier one. For an
 * unknown id, lookups return null, or an empty prefab path.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackDB
{
	public const string TRACK_METADATA_TAG = "tmt";
	
	private static Dictionary<string,TrackMetaData> 	_trackMetaDataDicById;
	

	[EB.Serializable]
	public class TrackMetaData
	{
		[EB.Serializable(Tag = "ti")]
		public string trackId;
		
		[EB.Serializable(Tag = "tpp")]
		public string trackPrefabPath;
		
		private int _hash = 0;
		
		public int Hash 
		{
			get {
				// Zero also means "not yet computed", so an id whose hash is zero is rehashed on
				// every read.
				if (_hash == 0)
					_hash = EB.Hash.StringHash(trackId);
			
				return _hash;
			}
		}
	
		public override int GetHashCode() { return Hash; }
		
		public override bool Equals(object obj)
		{
			// Equality compares only the id hashes, so any two entries whose ids hash alike count
			// as equal.
			return obj != null && GetHashCode() == obj.GetHashCode();
		}
	}
		
	static TrackDB()
	{	
		_trackMetaDataDicById = new Dictionary<string, TrackMetaData>();
		Initialize();
	}
	
	public static void Initialize()
	{
		LoadMetaData();
	}
	
	public static void LoadMetaData()
	{	
		TextAsset asset = (EB.Assets.Load("Bundles/environments/trackdb", typeof(TextAsset)) as TextAsset);
		
		object json = EB.JSON.Parse(asset.text);
		List<TrackMetaData> metaDatas = null;
			
		if (EB.Serialization.Deserialize<List<TrackMetaData>>(EB.Dot.Array (TRACK_METADATA_TAG, json, null), ref metaDatas))
		{
			foreach (TrackMetaData metaData in metaDatas)
			{
				if (!metaData.trackId.Equals(string.Empty))
				{
					_trackMetaDataDicById[metaData.trackId] = metaData;
				}
			}
		}
	}
	
	public static TrackMetaData GetTrackMetaData(string trackId)
	{
		TrackMetaData data = null;

		if (_trackMetaDataDicById.TryGetValue (trackId, out data))
			return data;

		return null;
	}
	
	public static string GetTrackPrefabPath(string trackId)
	{
		TrackMetaData trackMetaData = GetTrackMetaData(trackId);

		if (trackMetaData != null)
			return  trackMetaData.trackPrefabPath;

		return string.Empty;
	}
}
