// Replacement for the NGUI UI kit: TypewriterEffect (reveals a label's text a character at a time).
using UnityEngine;

public partial class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 40;

    UILabel _label;
    string _text;
    int _offset;
    float _nextChar;

    void Update()
    {
        if (_label == null)
        {
            _label = GetComponent<UILabel>();
            _text = _label.text;
            _label.text = "";
        }
        if (_offset >= _text.Length)
        {
            Destroy(this);
            return;
        }
        while (_offset < _text.Length && _nextChar <= Time.time)
        {
            float delay = 1f / Mathf.Max(1, charsPerSecond);
            char c = _text[_offset++];
            if (c == '.' || c == '\n' || c == '!' || c == '?')
            {
                delay *= 4f;
            }
            _nextChar = Mathf.Max(_nextChar, Time.time - delay) + delay;
            _label.text = _text.Substring(0, _offset);
        }
    }

    // Shows the whole text at once and ends the effect.
    public void Complete()
    {
        if (_label != null)
        {
            _label.text = _text;
        }
        Destroy(this);
    }
}
