/*
 * Turns this transform's local rotation between two orientations after a delay, with the same
 * delay-then-move state machine as LerpAnimation. The public Euler-angle properties are stored as
 * quaternions. Update blends those quaternions with Quaternion.Lerp. When the duration is reached
 * it writes the exact end rotation and fires the complete event.
 */
using System;
using UnityEngine;

public class LerpRotationAnimation : MonoBehaviour
{
    private State state = State.Stopped;

    public float timeToBeginAnimation = 0;
    public float animationDuration = 0;

    /// <summary>
    /// Only the startPoint and endPoint setters assign these; Update interpolates between them.
    /// </summary>
    Quaternion startPointQuat = new Quaternion();
    Quaternion endPointQuat = new Quaternion();

    float progress = 0;

    public Vector3 startPoint
    {
        get
        {
            // Unity returns Euler angles in the 0 to 360 range, so a value read back can differ
            // from the one assigned; for example -90 comes back as 270.
            return startPointQuat.eulerAngles;
        }
        set
        {
            startPointQuat = new Quaternion();
            // The quaternion is rebuilt from the given Euler angles on every assignment.
            startPointQuat.eulerAngles = value;
        }
    }
    public Vector3 endPoint
    {
        get
        {
            return endPointQuat.eulerAngles;
        }
        set
        {
            endPointQuat = new Quaternion();
            endPointQuat.eulerAngles = value;
        }
    }
    public event EB.Action animationComplete;
    public event EB.Action animationStart;

    /*
     * Public Methods
     */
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
                Quaternion newRotation;
                progress += Time.deltaTime;

                if (progress >= animationDuration)
                {
                    state = State.Stopped;
                    progress = 0;
                    newRotation = endPointQuat;
                    transform.localRotation = newRotation;
                    if (animationComplete != null)
                    {
                        animationComplete();
                    }
                }
                else
                {
                    // Blends whole orientations rather than each Euler angle separately. With
                    // duration 4 and progress 1 the rotation is a quarter of the way along.
                    newRotation = Quaternion.Lerp(startPointQuat, endPointQuat, progress / animationDuration);
                    transform.localRotation = newRotation;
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
