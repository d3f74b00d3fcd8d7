using UnityEngine;

// The AI of an underground race drives at the difficulties the race table gives the current race.
public class UndergroundSeriesManager : MonoBehaviour
{
    public static UndergroundSeriesManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    RaceDB.RaceData Race { get { return RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId); } }

    public UserSettings.DIFFICULTY DragDifficulty { get { return Race.ShiftDifficulty; } }
    public UserSettings.DIFFICULTY DriftDifficulty { get { return Race.DriftDifficulty; } }
    public UserSettings.DIFFICULTY LaunchDifficulty { get { return Race.LaunchDifficulty; } }
}
