using UnityEngine;

public class HUDFPS : MonoBehaviour
{ 
    public float updateInterval = 0.5f; 

    private float accum   = 0.0f; // FPS accumulated over the interval
    private int   frames  = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
 
    void Start ()
    { 
        timeleft = updateInterval;   
    }
 
    void Update ()
    {
        timeleft -= Time.deltaTime;
        // Each frame adds its own rate, scaled by timeScale: deltaTime 0.02 at timeScale 1 adds
        // 50.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;
 
        // Interval ended - start new interval
        if( timeleft <= 0.0 )
        {
            // frames is at least 1 here, because it is incremented before the interval check.
            float fps = accum/frames;
            if(fps < 30)    
                return;
            timeleft = updateInterval;   
            accum = 0.0f;
            frames = 0;
        }
    } 
}
