/*
 * Plays a repeating glare effect: while the glares are shown, each one's material gets a shader
 * float that rises from 0 to 1 over about a second, then all renderers are hidden for
 * timeBetweenEffect seconds before showing again. Awake keeps only non-null glares and disables
 * the component if none remain.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonFXScript : MonoBehaviour 
{
  public float timeBetweenEffect = 2f;
  public string shaderSpeedName = "_Speed0";     
  public float currentTimer;
  public float delayTimer; 
  public GameObject[] glares;
  bool delayActive = false;
  GameObject[] _internalGlares;
  
  
// Use this for initialization
  void  Awake ()
  {
    if(glares==null || glares.Length==0) {
      enabled =false;
      return;
    }
    // Null slots are dropped so EnableShaders and Update can use each entry without checks.
    List<GameObject> glareList = new List<GameObject>();
    foreach(GameObject s in glares)
      if (null != s)
        glareList.Add(s);
    _internalGlares = glareList.ToArray();
    if (_internalGlares.Length ==0){
      enabled = false;
      return;  
    }
    EnableShaders(true); // already starting at 0, no need for timer, but the disable stuff is gonna happen...
  }
  void EnableShaders(bool bEnable)
  {
    foreach(GameObject s in _internalGlares)
        s.renderer.enabled = bEnable;
  }
  // Update is called once per frame
	void  Update ()
  {
    if (!delayActive)
    {
      currentTimer += Time.deltaTime;
      foreach(GameObject s in _internalGlares)
          s.renderer.material.SetFloat(shaderSpeedName,currentTimer);          
      // With the default of 2, glares show for about 1 second and then hide for 2.
      if (currentTimer >= 1.0f)
            {
                currentTimer = 0;
        EnableShaders(false);
                delayActive = true;
            }
    }
    else
    {
      delayTimer += Time.deltaTime;
      // This counts only while hidden and resets when the glares reappear, so each gap starts from
      // zero.
      if (delayTimer >= timeBetweenEffect)
            {
        EnableShaders(true);
              delayTimer = 0;
              delayActive = false;
            }
    }
  }  
}
