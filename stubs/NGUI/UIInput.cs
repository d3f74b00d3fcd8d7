// Replacement for the NGUI UI kit: UIInput (a text field: typed text goes through the validator, Submit sends it on).
using UnityEngine;

public partial class UIInput : MonoBehaviour
{
    public delegate char Validator(string currentText, char nextChar);

    public UILabel label;
    public int maxChars;
    public string caratChar = "|";
    public Validator validator;
    public GameObject eventReceiver;
    public string functionName = "OnSubmit";
    public System.Action<string> onSubmit;
    public System.Action<string> onChanged;
    public System.Action<bool> onKeyboardDisplay;

    [SerializeField] string _text = "";
    [SerializeField] string _defaultText = "";

    public bool selected => UICamera.selectedObject == gameObject;

    public string defaultText
    {
        get { return _defaultText; }
        set
        {
            _defaultText = value ?? "";
            UpdateLabel();
        }
    }

    // Setting the text types it in: each character goes through the validator and maxChars applies.
    public string text
    {
        get { return _text; }
        set
        {
            string typed = "";
            foreach (char c in value ?? "")
            {
                char v = validator != null ? validator(typed, c) : c;
                if (v != 0 && (maxChars <= 0 || typed.Length < maxChars))
                {
                    typed += v;
                }
            }
            if (_text != typed)
            {
                _text = typed;
                UpdateLabel();
                if (onChanged != null)
                {
                    onChanged(_text);
                }
            }
        }
    }

    void Awake()
    {
        if (label == null)
        {
            label = GetComponentInChildren<UILabel>();
        }
        UpdateLabel();
    }

    void OnSelect(bool isSelected)
    {
        UpdateLabel();
        if (onKeyboardDisplay != null)
        {
            onKeyboardDisplay(isSelected);
        }
    }

    // What the Enter key does: the text goes to onSubmit and to functionName on eventReceiver (or this object).
    public void Submit()
    {
        if (onSubmit != null)
        {
            onSubmit(_text);
        }
        if (!string.IsNullOrEmpty(functionName))
        {
            (eventReceiver != null ? eventReceiver : gameObject).SendMessage(functionName, _text, SendMessageOptions.DontRequireReceiver);
        }
    }

    void UpdateLabel()
    {
        if (label != null)
        {
            label.text = selected ? _text + caratChar : (_text.Length > 0 ? _text : _defaultText);
        }
    }
}
