using System.Collections.Generic;
using EB.Sequence.Runtime;
using EB.Sequence;

/// <summary>
/// Variable holding the facts of the loaded race track
/// </summary>
[EB.Sequence.MenuItem(Path = "Variables/Race Track", VariableType = typeof(RaceTrackInfo))]
public class SequenceVariable_RaceTrack : EB.Sequence.Runtime.Variable
{
    RaceTrackInfo _raceTrack = null;

    public override object Value
    {
        get { return _raceTrack; }
        set
        {
            _raceTrack = (RaceTrackInfo)value;
            ValueChanged();
        }
    }

    // The track's driving lengths (player line and AI line, in metres) and the race's target times: the gate
    // times of a heist (cumulative), the target time of a warehouse run, the lap limits of a lap race.
    public class RaceTrackInfo
    {
        public float _totalTrackLength;
        public float _totalTrackLengthAI;
        public List<float> _heistGateTimeList = new List<float>();
    }
}
