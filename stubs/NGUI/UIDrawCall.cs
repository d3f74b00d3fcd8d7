// Replacement for the NGUI UI kit: UIDrawCall (only its clipping modes are used).
using UnityEngine;

public partial class UIDrawCall : MonoBehaviour
{
    public enum Clipping
    {
        None,
        HardClip,
        SoftClip,
    }
}
