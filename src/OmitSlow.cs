using UnityEngine;

// deletes renderers on this object and its children on slow devices.
public class OmitSlow : MonoBehaviour 
{
	/// <summary>
	/// On slow devices removes this object's renderer and every child renderer.
	/// </summary>
	void Start() 
	{
		if(Misc.IsSlow())
		{
			Destroy(renderer);
            Renderer[] children = GetComponentsInChildren<Renderer>();
            foreach (Renderer child in children)
            {
                Destroy(child);
            }
		}
	}	

}
