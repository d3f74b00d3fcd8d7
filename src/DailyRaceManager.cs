using System.Collections.Generic;
using UnityEngine;

// The daily races are run in table order, once each per day (DailyRacesPeriod seconds); a race
// counts as done today when the player last won it within the current day.
public class DailyRaceManager : MonoBehaviour
{
    public static int DailyRacesPeriod = 86400;

    public static DailyRaceManager Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    static List<string> Races
    {
        get { return RaceDB.GetRaceIds(RaceDB.RACE_MODE.DAILY) ?? new List<string>(); }
    }

    public int GetNextDailyRaceIndex()
    {
        int dayStart = EB.Time.Now - EB.Time.Now % DailyRacesPeriod;
        List<string> races = Races;
        int index = 0;
        while (index < races.Count && Profile.Instance.LastWonTime(races[index]) >= dayStart)
        {
            index++;
        }
        return index;
    }

    public string GetNextDailyRace()
    {
        List<string> races = Races;
        int index = GetNextDailyRaceIndex();
        return index < races.Count ? races[index] : string.Empty;
    }

    public bool TodaysRacesComplete()
    {
        return GetNextDailyRaceIndex() >= Races.Count;
    }

    public bool ShowDailyRaceIcon(string mapId)
    {
        return !TodaysRacesComplete();
    }
}
