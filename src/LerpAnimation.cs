/*
 * Moves this transform's local position from startPoint to endPoint after a delay, with the same
 * Stopped, WaitingToMove and Moving state machine as LerpAlphaAnimation. Progress advances by
 * Time.deltaTime each frame, so the timing follows the game's time scale. The start event fires
 * when the delay has passed, and the complete event fires after the exact end position is written.
 */
using System;
using UnityEngine;

public class LerpAnimation : MonoBehaviour
{
    private State state = State.Stopped;

    public float timeToBeginAnimation = 0;
    public float animationDuration = 0;

    public Vector3 startPoint;
    public Vector3 endPoint;

    float progress = 0;

    public event EB.Action animationComplete;
    public event EB.Action animationStart;

    /*
     * Public Methods
     */
    public void BeginAnimation()
    {
        progress = 0;
        // Calling this mid-run restarts the delay. The position stays where it is until the first
        // Moving frame, which lands just past startPoint.
        state = State.WaitingToMove;
    }

    public void StopAnimation()
    {
        // Leaves the transform wherever the last frame put it and fires no event.
        state = State.Stopped;
    }

    public bool IsAnimating()
    {
        return state != State.Stopped;
    }

    public float GetAnimationProgress()
    {
        return progress / animationDuration;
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
                if (progress >= (timeToBeginAnimation))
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

                if (progress >= animationDuration)
                {
                    state = State.Stopped;
                    progress = 0;
                    newPoint = endPoint;
                    transform.localPosition = newPoint;
                    if (animationComplete != null)
                    {
                        animationComplete();
                    }
                }
                else
                {
                    // Example: with duration 2 and progress 0.5 the point is a quarter of the way
                    // from startPoint to endPoint.
                    newPoint = Vector3.Lerp(startPoint, endPoint, progress / animationDuration);
                    transform.localPosition = newPoint;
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
