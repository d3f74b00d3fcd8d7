using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Test track progress per car (races completed in the circuit), saved with the account under
// "tournamentcars". A car that completes the circuit earns its class's payout box once.
public class TournamentCarUseTracker : MonoBehaviour, EB.Sparx.ISaveLoadInterface
{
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
        return EB.Dot.Integer(carId, _progress, 0);
    }

    public bool IsCarComplete(string carId)
    {
        return GetCarProgress(carId) >= Tuning.Instance.EventPointsPerTrack.Length;
    }

    public void SetCarProgress(string carId, int progress)
    {
        _progress[carId] = progress;
        _paid.Remove(carId);
        StartCoroutine(SaveProgress(carId));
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
        data["progress"] = _progress;
        data["paid"] = _paid;
        yield break;
    }

    public IEnumerator Load(EB.Sparx.Id userId, Hashtable data)
    {
        _progress = EB.Dot.Object("progress", data, new Hashtable());
        _paid = EB.Dot.Array("paid", data, new ArrayList());
        yield break;
    }

    public IEnumerator PostLoad(EB.Sparx.Id userId)
    {
        yield break;
    }
}
