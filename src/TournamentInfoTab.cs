using UnityEngine;

// The map's tab about the running tournament: shown only while one is on.
public class TournamentInfoTab : MonoBehaviour
{
    public bool _allowInput = true;

    public void DisplayTournamentInfo()
    {
        TournamentManager.TournamentInfo info = TournamentManager.Instance.Latest;
        NGUITools.SetActive(gameObject, info != null && info.IsActive());
    }
}
