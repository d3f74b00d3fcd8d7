/*
 * Fades a UITexture from transparent to opaque over half a second once SetTexture hands it over;
 * HideTexture cuts it back to invisible and stops the fade.
 */
using UnityEngine;

public class TextureFade : MonoBehaviour {

    public UITexture tex;

    bool fade = false;
    float alpha = 0;
    float speedMult = 2;

    public void HideTexture()
    {
        if (tex != null)
        {
            tex.alpha = 0;
            fade = false;
        }
    }

    public void SetTexture(UITexture t)
    {
        tex = t;

        if (tex != null)
        {
            tex.alpha = 0;
            alpha = 0.0f;
            fade = true;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (fade)
        {
            // With speedMult 2, alpha reaches 1 after 0.5 seconds and then stays clamped there.
            alpha += Time.deltaTime * speedMult;
            
            if (alpha >= 1.0f)
                alpha = 1.0f;

            tex.alpha = alpha;
        }
	}
}
