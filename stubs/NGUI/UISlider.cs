// Replacement for the NGUI UI kit: UISlider (a 0..1 value; a change is sent to functionName on eventReceiver).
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
}
