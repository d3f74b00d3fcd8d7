using UnityEngine;

/// <summary>
/// Marks the camera that billboards turn to face.
/// </summary>
public class BillboardTarget : MonoBehaviour
{
    public static Transform Target { get; private set; }

    void OnEnable()
    {
        Target = transform;
    }

    void OnDisable()
    {
        if (Target == transform)
        {
            Target = null;
        }
    }
}
