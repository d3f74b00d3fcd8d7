// Replacement for the NGUI UI kit: UISlider (a 0..1 value, set by a touch along its collider; a change is sent to functionName on eventReceiver).
using UnityEngine;

public partial class UISlider : MonoBehaviour
{
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";

    [SerializeField] float _value = 1f;

    public float sliderValue
    {
        get { return _value; }
        set
        {
            value = Mathf.Clamp01(value);
            if (_value != value)
            {
                _value = value;
                if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                {
                    eventReceiver.SendMessage(functionName, _value, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    void OnPress(bool isPressed)
    {
        if (isPressed)
        {
            Follow();
        }
    }

    void OnDrag(Vector2 delta)
    {
        Follow();
    }

    // The touched point's place along the collider's width: 0 at its left edge, 1 at its right.
    void Follow()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null && box.enabled)
        {
            sliderValue = (transform.InverseTransformPoint(UICamera.lastHit.point).x - box.center.x) / box.size.x + 0.5f;
        }
    }
}
