/*
 * Tints one of this renderer's materials through _TintColor: it starts at the neutral color, then
 * lerps toward the class color (with locked or unlocked alpha) or back to neutral.
 */
using UnityEngine;

public class MapRegion : MonoBehaviour {
	public MapManager.Class Class;
	Material _material;
	public string MaterialName = string.Empty;
	Color _color;
	int materialIndex = 0;
	
	void Awake () {
		Material[] materials = renderer.materials;
		
		for(int i = 0; i < materials.Length; i++)
		{
			Material material = (Material)materials[i];
			// A later match replaces an earlier one, so the last material whose name contains
			// MaterialName is the one tinted.
			if(material.name.Contains(MaterialName))
			{
				_material = material;
			}
			
			materialIndex = i;
		}
		
		if(_material == null)
		{
			EB.Debug.LogError("Could not find material " + MaterialName);
		}
	}
	// Use this for initialization
	void Start () {
		SetColor(MapManager.Instance.Neutral);
	}
	
	public Color GetColor()
	{
		Color color = MapManager.Instance.GetColorFromClass(Class);
		color.a = (MapManager.Instance.IsUnlocked(Class)) ? MapManager.Instance.UnlockedAlpha : MapManager.Instance.LockedAlpha;
		return color;
	}
	
	void SetColor(Color color)
	{
		_color = color;
		
		if(_material != null)
			_material.SetColor("_TintColor", color);
	}
	
	/// <summary>
	/// Lerps from the last applied color, so repeated calls with time 0.5 halve the remaining gap
	/// each call.
	/// </summary>
	public void LerpColor(bool zoomingOut, float time)
	{
		if(_material != null)
		{
			Color newColor = Color.black;
			
			if(zoomingOut== true)
			{
				newColor = Color.Lerp(_color, GetColor(), time);
				
			} else 
			{
				newColor = Color.Lerp(_color, MapManager.Instance.Neutral, time);
			}
			
			SetColor(newColor);
		}
	}
}
