/*
 * Sets up one map region panel at Start. A locked class shows only the lock. An unlocked class
 * gets its class colour, its number and a progress label and bar. Progress is the share of won
 * races over every race in the progress-counting maps whose ID has the class prefix. Clicks send
 * ZoomIn upward only while the class is unlocked.
 */
using UnityEngine;

public class MapUIRegion : MonoBehaviour 
{
	public MapManager.Class Class;
	public Vector2 FocusTarget;

	Vector3 _focusTarget;

	public Color NameColor = Color.white;

	// Use this for initialization
	void Start () 
	{
		// The 2D target's x and y become world x and z, at a fixed height of 106.
		_focusTarget = new Vector3(FocusTarget.x, 106f, FocusTarget.y);

		GameObject lockObj = EB.Util.GetObjectExactMatch(gameObject, "Lock");

		bool unlocked = MapManager.Instance.IsUnlocked(Class);

		if(unlocked)
		{
			NGUITools.SetActive(lockObj, false);

			Color custom_color = MapManager.Instance.GetColorFromClass(Class);
			// The background keeps the class hue at a fixed partial alpha of 95/255.
			EB.UIUtils.SetWidgetColor(gameObject, "bg", new Color(custom_color.r, custom_color.g, custom_color.b, 95.0f/255.0f));
			EB.UIUtils.SetWidgetColor(gameObject, "bg_class", custom_color);
			EB.UIUtils.SetWidgetColor(gameObject, "LabelClass", custom_color);
			EB.UIUtils.SetWidgetColor(gameObject, "LabelName", custom_color);
			EB.UIUtils.SetWidgetColor(gameObject, "LabelProgress", custom_color);
			EB.UIUtils.SetLabelContents(gameObject, "LabelClassNumber", ((int)Class).ToString());

			float progress = CalculateProgress();
			// Shown as a rounded percentage: a progress of 0.375 prints 38.
			string progressString = EB.Localizer.Format("ID_UI_MAP_REGION_PROGRESS", Mathf.RoundToInt(progress * 100.0f));
			EB.UIUtils.SetLabelContents(gameObject, "LabelProgress", progressString);

			GameObject fillObj = EB.Util.GetObjectExactMatch(gameObject, "progress_fill");
			GameObject bgObj = EB.Util.GetObjectExactMatch(gameObject, "progress_bg");
			
			if(fillObj != null)
			{
				// With no progress the fill is hidden. Otherwise its current x scale is multiplied
				// by the fraction, so the bar shrinks from the full width it was given.
				if(progress == 0)
				{ 
					NGUITools.SetActive(fillObj, false);
				}
				else
				{
					NGUITools.SetActive(fillObj, true);
										
					UISlicedSprite sprite = fillObj.GetComponent<UISlicedSprite>();
					Vector3 fillScale = sprite.transform.localScale;
					sprite.transform.localScale = new Vector3(fillScale.x * progress, fillScale.y, fillScale.z);
				}
			}
		}
		else
		{
			GameObject infoObj = EB.Util.GetObjectExactMatch(gameObject, "Info");
			NGUITools.SetActive(infoObj, false);
			NGUITools.SetActive(lockObj, true);
		}
	}

	float CalculateProgress()
	{
		// Every race of a qualifying map adds to total, and won races also add to num. For
		// example, 3 won of 8 gives 0.375.
		float num = 0;
		float total = 0;
		MapElement[] elements = MapManager.Instance.transform.GetComponentsInChildren<MapElement>();
		foreach (MapElement element in elements)
		{
			if (element.CountsForProgress)
			{
				string mapId = element._mapId;
				if (mapId.StartsWith(MapManager.GetClassPrefix(Class)))
				{
					MapDBObject.MapInfo map = MapManager.Instance.MapDB.GetMapInfo(mapId);
					foreach (string raceId in map.raceIDList)
					{
						if (Profile.Instance.IsRaceWon(raceId))
						{
							num++;
						}
						total++;
					}
				}
			}
		}
	
		// With no qualifying races the result is 0, which avoids dividing by zero.
		if (total == 0)
			return 0;
		return (float)num / (float)total;
	}

	void OnClick (GameObject caller) 
	{
		// Unlock state is checked again at click time, not taken from Start.
		if(MapManager.Instance.IsUnlocked(Class))
			SendMessageUpwards("ZoomIn", Class);
	}
}
