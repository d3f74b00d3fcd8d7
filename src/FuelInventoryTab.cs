/*
 * Tab button for one fuel type that switches between a "selected" and an "unselected" child
 * object. Each tab starts deselected; FuelInventoryUI compares _tabType with its chosen type and
 * calls Select or Deselect.
 */
using UnityEngine;

public class FuelInventoryTab : MonoBehaviour
{
	public enum FuelType
	{
		/// <summary>
		/// None is the "no tab chosen yet" value; FuelInventoryUI starts with it and Start switches
		/// to PVE.
		/// </summary>
		None = 0,
		PVE,
		PVP,
	}
	
	private GameObject _selectedObj;
	private GameObject _unselectedObj;

	/// <summary>
	/// Matched against FuelInventoryUI's selected type to decide which tab is highlighted.
	/// </summary>
	public FuelType _tabType;
	
	void Awake()
	{
		_selectedObj = EB.Util.GetObjectExactMatch(gameObject, "selected");
		_unselectedObj = EB.Util.GetObjectExactMatch(gameObject, "unselected");
		
		if (_selectedObj != null)
		{
			UILabel label = _selectedObj.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = label.text; //To Fix Localization bug in NGUI 2.7.0
			}
			EB.UIUtils.CenterSpriteAndLabel(_selectedObj, "icon", "Label");
		}
		if (_unselectedObj != null)
		{
			UILabel label = _unselectedObj.GetComponentInChildren<UILabel>();
			if (label != null)
			{
				label.text = label.text; //To Fix Localization bug in NGUI 2.7.0	
			}
			EB.UIUtils.CenterSpriteAndLabel(_unselectedObj, "icon", "Label");
		}
		
		// Every tab starts in the unselected look until FuelInventoryUI.Refresh selects one.
		Deselect();
	}

	// Use this for initialization
	void Start()
	{
	}
	
	public void Select()
	{
		// Switches only when both children exist, so a tab missing either one keeps its look.
		if (_selectedObj != null && _unselectedObj != null)
		{
			NGUITools.SetActive(_selectedObj, true);
			NGUITools.SetActive(_unselectedObj, false);
		}
	}
	
	public void Deselect()
	{
		if (_selectedObj != null && _unselectedObj != null)
		{
			NGUITools.SetActive(_selectedObj, false);
			NGUITools.SetActive(_unselectedObj, true);
		}
	}
}
