/*
 * Applies a text, a tint and a scale to the UILabel on this object. Each enum picks one of two
 * inspector-set colours or scales, and any value other than BRIGHT or SMALL falls back to the dark
 * colour or the big scale.
 */
using UnityEngine;

public class BonusStreak : MonoBehaviour {
	
	public Color _darkColor = Color.white;
	public Color _brightColor = Color.white;
	public Vector3 _scaleBig = new Vector3();
	public Vector3 _scaleSmall = new Vector3();
	
	public enum TEXT_COLOR
	{
		DARK,
		BRIGHT
	};
	
	public enum TEXT_SIZE
	{
		SMALL,
		LARGE
	};
	
	public void Init(string text, TEXT_SIZE textSize, TEXT_COLOR textColor)
	{
		// GetComponent returns null if no UILabel is attached, so the text assignment below needs
		// one on the same object.
		UILabel label = gameObject.GetComponent<UILabel>();
		label.text = text;
		if(textColor == TEXT_COLOR.BRIGHT)
		{
			label.color = _brightColor;
		}
		else
		{
			label.color = _darkColor;
		}
		
		if(textSize == TEXT_SIZE.SMALL)
		{
			gameObject.transform.localScale = _scaleSmall;
		}
		else
		{
			gameObject.transform.localScale = _scaleBig;
		}
		
	}
}
