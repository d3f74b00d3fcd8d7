using UnityEngine;

public class NGUIAlphaAnim : MonoBehaviour
{
	public Animation clip;
	
	public UIWidget widget;
	public UIPanel panel;
	
	/*
	 * If the alpha is 1, tints and colour changes do not happen, but if it isn't equal to 1, the tint will be done on stuff (wtf), so set it to .9999 to trick it
	 * */
	
	
	void Update()
	{
		if(clip.isPlaying)
		{
			if(widget != null)
			{
				// Only a partly faded alpha, strictly between 0.001 and 0.999, gets the 0.0001
				// nudge each frame. Fully hidden values are left alone; fully opaque is set to 0.9999.
				if(widget.alpha > 0.001f && widget.alpha < 0.999f)
				{
					widget.alpha += .0001f;
				}
				else if(widget.alpha >= 0.999f)
				{
					widget.alpha = 0.9999f;
				}
			}
			
			if(panel != null)
			{
				if(panel.alpha > 0.001f && panel.alpha < 0.999f)
				{
					panel.alpha += .0001f;
				}
				else if(panel.alpha >= 0.999f)
				{
					panel.alpha = 0.9999f;
				}
			}
			
		}
	}
	
}
