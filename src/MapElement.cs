using UnityEngine;
using EB.UI;
using EB.Sparx;

/// <summary>
/// This Class is attached to the Network controller
/// it will take mapId names and enable them in the GameScene
/// </summary>
public class MapElement : MonoBehaviour
{
    /// <summary>
    /// Falgs teh MapElement as Existing
    /// </summary>
    private bool _visible = false;

    /// <summary>
    /// the unqiue mapId of the map element, 
    /// if we receive a request to enable a Map Element with a certain mapID 
    /// the map element will check this Id, and if it comes back true, we enable the element
    /// </summary>
    public string _mapId = string.Empty;
	public bool CountsForProgress = true;

	void Start()
	{
	}
	
	#region Helpers

	/// <summary>
	/// This tag string is used to identify map elements.
	/// </summary>
	public static string GetTag()
	{
		return "MapElement";
	}

    public bool Visible
    {
        get
        {
            return _visible;
        }
    }

    /// <summary>
    /// Enable only the Map Elements which is labelled the same as the mapIds BEING returned by the achievements manager webservice
    /// </summary>
    /// <param name="mapid"></param>
    void EnableMapElement(string mapid)
    {
        // Messages name a mapId, and only the element whose id matches reacts.
        if( mapid == _mapId)
        {
            SetVisibleIcon(true);
        }
    }

    /// <summary>
    /// Disable all other Elements on the map which are not in the ID list returned from the achievements manager
    /// </summary>
    /// <param name="mapid"></param>
    void DisableMapElement(string mapid)
    {
        if (mapid == _mapId)
        {
            SetVisibleIcon(false);
        }
    }

    /// <summary>
    /// Toggle between the icon in the scene,
    /// Activated via the UI toggles
    /// </summary>
    /// <param name="active"></param>
    private void SetVisibleIcon(bool active)
    {
        _visible = active;
        // The collider is switched with the icon, so hidden elements take no input.
        this.gameObject.GetComponentInChildren<Collider>().enabled = active;
        // Child 0 is treated as the icon created by MapDBObject.UpdateIcon.
        GameObject icon = (GameObject)transform.GetChild(0).gameObject;
		NGUITools.SetActiveChildren(icon, active);
        MapIcon mapIconScript = icon.GetComponent<MapIcon>();
        if (mapIconScript != null)
        {
            // Sub icons and the new mission message are hidden whether the element is shown or
            // hidden.
            mapIconScript.ToggleSubIcons(false);
            mapIconScript.ToggleNewMissionMessage(false);
        }
    }

	#endregion
}
