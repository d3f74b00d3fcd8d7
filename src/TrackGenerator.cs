using System.Collections.Generic;
using UnityEngine;

// Builds the track of the race about to run: lays the track's pieces (TrackDB path of the race's track code) each
// as an object of its own, as a corner's triggers find it at their root, then walks the pieces in order to total
// the player's and the AI's driving lengths, place each heist gate at the distance where its piece ends and give
// every drift corner its turn curves, the last one marked as the last; the result goes to RaceManager with the
// race's target times.
public class TrackGenerator : MonoBehaviour
{
    public CornerAnimationCurves _cornerCurves;

    void Start()
    {
        RaceDB.RaceData race = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId);
        GameObject track = EB.Assets.Load<GameObject>(TrackDB.GetTrackPrefabPath(race.trackCode));
        List<TrackPieceData> pieces = new List<TrackPieceData>();
        if (track != null)
        {
            foreach (Transform piece in track.transform)
            {
                pieces.Add(((GameObject)Instantiate(piece.gameObject)).GetComponent<TrackPieceData>());
            }
        }
        if (_cornerCurves == null)
        {
            _cornerCurves = gameObject.AddComponent<CornerAnimationCurves>();
        }

        SequenceVariable_RaceTrack.RaceTrackInfo info = new SequenceVariable_RaceTrack.RaceTrackInfo();
        List<GateHeist> gates = new List<GateHeist>();
        TJunctionDrift lastCorner = null;
        foreach (TrackPieceData piece in pieces)
        {
            info._totalTrackLength += piece.Length;
            info._totalTrackLengthAI += piece.AILength;
            foreach (GateHeist gate in piece.GetComponentsInChildren<GateHeist>())
            {
                gate.DistanceFromStartLine = info._totalTrackLength;
                gates.Add(gate);
            }
            TJunctionDrift corner = piece.GetComponent<TJunctionDrift>();
            if (corner != null)
            {
                corner.CornerCurves = _cornerCurves;
                lastCorner = corner;
            }
        }
        if (lastCorner != null)
        {
            lastCorner.IsLastCorner = true;
        }
        if (race.heistGateTimes != null)
        {
            info._heistGateTimeList.AddRange(race.heistGateTimes);
        }

        RaceManager.Instance.TrackGenerator = this;
        RaceManager.Instance.GateHeistList = gates;
        RaceManager.Instance.RaceTrackInfo = info;
    }
}
