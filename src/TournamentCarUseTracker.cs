using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Test track progress per car (races completed in the circuit) in the running test track event, saved with the
// account under "tournamentcars". A car that completes the circuit earns its class's payout box once; each new
// event starts every car afresh.
public class TournamentCarUseTracker : MonoBehaviour, EB.Sparx.ISaveLoadInterface
{
    string _event = string.Empty;
    Hashtable _progress = new Hashtable();
    ArrayList _paid = new ArrayList();
    List<string> _saving = new List<string>();

    public static TournamentCarUseTracker Instance { get; private set; }

    void Awake()
    {
        Instance = this;
        EB.Sparx.Hub.Instance.SaveLoadManager.Register(this);
    }

    public int GetCarProgress(string carId)
    {
        return TournamentManager.Instance.IsEventTestTrack(_event) ? EB.Dot.Integer(carId, _progress, 0) : 0;
    }

    public bool IsCarComplete(string carId)
    {
        return GetCarProgress(carId) >= Tuning.Instance.EventPointsPerTrack.Length;
    }

    public void SetCarProgress(string carId, int progress)
    {
        if (!TournamentManager.Instance.IsEventTestTrack(_event))
        {
            _event = TournamentManager.Instance.Latest.id;
            _progress.Clear();
            _paid.Clear();
        }
        _progress[carId] = progress;
        _paid.Remove(carId);
        StartCoroutine(SaveProgress(carId));
    }

    // A finished test track race: the car's progress goes one race on, and the race's event points count toward the
    // running tournament, whose total is fetched again for the results.
    public void CountRace()
    {
        string carId = Profile.Instance.ActiveCarId;
        int progress = GetCarProgress(carId);
        int points = TournamentManager.Instance.GetEPForTestTrack(RaceDB.GetClass(Profile.Instance.CurrentRaceId), progress);
        SetCarProgress(carId, progress + 1);
        TournamentManager.Instance.Report(new Hashtable { { "ep", points } }, new Hashtable { { "raceid", Profile.Instance.CurrentRaceId } }, new Hashtable());
        TournamentManager.Instance.Fetch(true, null);
    }

    IEnumerator SaveProgress(string carId)
    {
        _saving.Add(carId);
        yield return EB.Sparx.Hub.Instance.SaveLoadManager.Save(this);
        _saving.Remove(carId);
    }

    public bool IsSetCarProgressInProgress(string carId)
    {
        return _saving.Contains(carId);
    }

    public string GetPrizeForCarProgress(string carId, bool claim)
    {
        CarManager.CarRecord car = CarManager.Instance.OwnedCars.Find(c => c.carId == carId);
        if (car == null || !IsCarComplete(carId) || _paid.Contains(carId))
        {
            return string.Empty;
        }
        if (claim)
        {
            _paid.Add(carId);
            StartCoroutine(SaveProgress(carId));
        }
        Tuning tuning = Tuning.Instance;
        string[] boxes = { tuning.TestTrackPayoutBox_Class1, tuning.TestTrackPayoutBox_Class2, tuning.TestTrackPayoutBox_Class3, tuning.TestTrackPayoutBox_Class4, tuning.TestTrackPayoutBox_Class5, tuning.TestTrackPayoutBox_Class6 };
        return boxes[(int)car.recipe.CarClass];
    }

    public string Key { get { return "tournamentcars"; } }
    public bool PostLoadSaveRequired { get { return false; } }

    public IEnumerator Save(EB.Sparx.Id userId, Hashtable data)
    {
        data["event"] = _event;
        data["progress"] = _progress;
        data["paid"] = _paid;
        yield break;
    }

    public IEnumerator Load(EB.Sparx.Id userId, Hashtable data)
    {
        _event = EB.Dot.String("event", data, string.Empty);
        _progress = EB.Dot.Object("progress", data, new Hashtable());
        _paid = EB.Dot.Array("paid", data, new ArrayList());
        yield break;
    }

    public IEnumerator PostLoad(EB.Sparx.Id userId)
    {
        yield break;
    }
}
