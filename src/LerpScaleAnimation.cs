/*
 * Changes this transform's local scale from startPoint to endPoint after a delay, with the same
 * state machine as LerpAnimation but without stop or progress queries. BeginAnimation arms it.
 * Update then counts the delay and then the duration with Time.deltaTime. The start event fires
 * between the two phases, and the complete event fires after endPoint is written.
 */
using System;
using UnityEngine;

public class LerpScaleAnimation : MonoBehaviour
{
    private State state = State.Stopped;
    public bool turnOffForLowQualityDevices;

    public float timeToBeginAnimation = 0;
    public float animationDuration = 0;

    public Vector3 startPoint;
    public Vector3 endPoint;

    float progress = 0;

    public event EB.Action animationComplete = null;
    public event EB.Action animationStart = null;

    /// <summary>
    /// When true, each phase ends on its next frame: the start event fires, and one frame later the
    /// scale jumps straight to endPoint.
    /// </summary>
    private bool disabledForPerformance = false;

    void Awake()
    {
    }
	
    /*
     * Public Methods
     */	
    public void BeginAnimation()
    {
        // Restarting mid-run resets the timer; the current scale stays until the first Moving
        // frame.
        progress = 0;
        state = State.WaitingToMove;
    }	
	
    /*
     *Unity Specific Methods
     */
    // Update is called once per frame
    public void Update()
    {
        switch (state)
        {
            case State.Stopped:
                return;
            case State.WaitingToMove:
                progress += Time.deltaTime;
                if (progress >= (timeToBeginAnimation) || disabledForPerformance)
                {
                    if (animationStart != null)
                    {
                        animationStart();
                    }
                    state = State.Moving;
                    progress = 0;
                }
                break;
            case State.Moving:
                Vector3 newPoint;
                progress += Time.deltaTime;

                if (progress >= animationDuration || disabledForPerformance)
                {
                    state = State.Stopped;
                    progress = 0;
                    newPoint = endPoint;
                    transform.localScale = newPoint;
                    if (animationComplete != null)
                    {
                        animationComplete();
                    }
                }
                else
                {
                    newPoint = Vector3.Lerp(startPoint, endPoint, progress / animationDuration);
                    transform.localScale = newPoint;
                }

                break;
        }
    }

    public enum State
    {
        Stopped,
        WaitingToMove,
        Moving
    };
}
