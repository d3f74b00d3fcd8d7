// Replacement for the NGUI UI kit: TweenPosition (moves the local position).
using UnityEngine;

public partial class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = from * (1f - factor) + to * factor;
    }
}
