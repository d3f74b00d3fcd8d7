/*
 * Unity component holding the shape and kind of one track piece, with properties that mirror its
 * public serialized fields. Lengths and radius are in metres, as the field comments mark.
 */
using UnityEngine;

public class TrackPieceData : MonoBehaviour
{
	public string				_trackId;
	public float				_length;			// m
	public float				_aiLength;			// m
	public float				_radius;			// m
	/// <summary>
	/// This multiplier has no property wrapper, so other code reaches it only through the field.
	/// </summary>
	public float				_catchupTranslationMultiplier;
	
	public TRACK_PIECE_TYPE 	_pieceType;
	
	#region Properties
	
	public enum TRACK_PIECE_TYPE
	{ 
		START,
		MID,
		MID_R90,
		MID_L90,
		END,
		TIRE_SPIKE,
		BOLLARD,
		MID_R180,		// only support 180 degree in clockwise in this version
		FLIP_CAR,
	}
	
	public string TrackID
	{
		get { return _trackId; }
		set { _trackId = value; }
	}
	
	public float Length
	{
		get { return _length; }
		set { _length = value; }
	}
	
	// AI's arc length
	public float AILength
	{
		get { return _aiLength; }
		set { _aiLength = value; }
	}
	
	public float Radius
	{
		get { return _radius; }
		set { _radius = value; }
	}
	
	public TRACK_PIECE_TYPE PieceType
	{
		get { return _pieceType; }
		set { _pieceType = value; }
	}
	
	#endregion
}
