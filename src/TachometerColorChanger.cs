/*
 * Colors a tachometer marker by whether its Angle falls inside a band. Start saves the original
 * sprite name and label color. UpdateTint swaps a blue pin sprite for its green or red variant and
 * tints the label inside the band, and restores the originals outside it.
 */
using UnityEngine;

public class TachometerColorChanger : MonoBehaviour 
{
	private UISprite sprite;
	private UILabel label;
	public float Angle = 0;
	public string OriginalSpriteName;
	public Color OriginalColor = new Color(1,1,1,1);
	private Color RedColor = new Color(0.7843137f, 0.1960784f, 0.1960784f, 1);
	private Color GreenColor = new Color(0.4980392f, 0.8705882f, 0.1647059f, 1);
	
	void Start () 
	{
		if(gameObject.GetComponent<UISprite>() != null)
		{
			sprite = gameObject.GetComponent<UISprite>();
			OriginalSpriteName = sprite.spriteName;
		}
		
		if(gameObject.GetComponent<UILabel>() != null)
		{
			label = gameObject.GetComponent<UILabel>();
			OriginalColor = label.color;
		}
	}
	
	public void UpdateTint(Color newColor, float angleMin, float angleMax)
	{
		// The range includes both ends: with Angle 30, the range 20 to 40 tints the marker and 31
		// to 40 restores it.
		if(Angle >= angleMin && Angle <= angleMax)
		{	
			if(sprite != null)
			{
				// Only exact Color.green or Color.red change anything, and only the sprite names
				// "blue_pin" and "blue_pin_long" have variants; any other color or sprite is left
				// as it is.
				if(newColor == Color.green)
				{
					if(OriginalSpriteName == "blue_pin")
						sprite.spriteName = "green_pin";
					else if(OriginalSpriteName == "blue_pin_long")
						sprite.spriteName = "green_pin_long";
				}
				else if(newColor == Color.red)
				{
					if(OriginalSpriteName == "blue_pin")
						sprite.spriteName = "red_pin";
					else if(OriginalSpriteName == "blue_pin_long")
						sprite.spriteName = "red_pin_long";
				}
			}
			
			if(label != null)
			{
				if(newColor == Color.green)
				{
				    label.color = GreenColor;
				}
				else if(newColor == Color.red)
				{
				    label.color = RedColor;
				}
			}
		}
		else 
		{
			// Restores the originals only where they differ, so a marker outside the band is not
			// set again on every call.
			if(sprite != null && sprite.spriteName != OriginalSpriteName)
				sprite.spriteName = OriginalSpriteName;
			
			if(label != null && label.color != OriginalColor)
				label.color = OriginalColor;
		}
	}
}
