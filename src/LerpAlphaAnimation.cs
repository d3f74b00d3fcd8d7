/*
 * Fades a UIWidget's alpha from startPoint to endPoint after a delay, using a small state machine
 * in Update. BeginAnimation moves the state from Stopped to WaitingToMove. Once the accumulated
 * delta time reaches timeToBeginAnimation, the start event fires and the state becomes Moving.
 * Once it reaches animationDuration, the alpha is set to endPoint, the state returns to Stopped
 * and the complete event fires.
 */
using System;
using UnityEngine;

public class LerpAlphaAnimation : MonoBehaviour
{
    private State state = State.Stopped;
    private UIWidget widget = null;

    public float timeToBeginAnimation = 0;
    public float animationDuration = 0;

    public float startPoint;
    public float endPoint;

    /// <summary>
    /// Serves first as the delay timer and then as elapsed move time; any time past the delay
    /// threshold is dropped when it resets to 0.
    /// </summary>
    float progress = 0;

    public event EB.Action animationComplete;
    public event EB.Action animationStart;

    public void BeginAnimation()
    {
        progress = 0;
        state = State.WaitingToMove;
    }

    public void StopAnimation()
    {
        state = State.Stopped;
    }

    public bool IsAnimating()
    {
        return state != State.Stopped;
    }

    public float GetAnimationProgress()
    {
        // During the delay this divides delay time by the move duration, so it reads as move
        // progress only while Moving.
        return progress / animationDuration;
    }

    void Awake()
    {
        widget = EB.Util.FindComponent<UIWidget>(gameObject);
    }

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
                float newValue;
                progress += Time.deltaTime;

                // A zero duration finishes on the first Moving frame and never reaches the Lerp
                // division.
                if (progress >= animationDuration)
                {
                    state = State.Stopped;
                    progress = 0;
                    newValue = endPoint;
                    widget.alpha = newValue;
                    if (animationComplete != null)
                    {
                        animationComplete();
                    }
                }
                else
                {
                    newValue = Mathf.Lerp(startPoint, endPoint, progress / animationDuration);
                    widget.alpha = newValue;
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
