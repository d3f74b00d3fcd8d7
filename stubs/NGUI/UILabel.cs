// Replacement for the NGUI UI kit: UILabel.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public partial class UILabel : UIWidget
{
    // Glyph advance as a share of the font size (the label's scale): the stand-in's fixed-pitch font.
    const float GlyphWidth = 0.5f;
    static readonly Regex ColourCodes = new Regex(@"\[([0-9a-fA-F]{6}|-)\]");

    // The game sets string ids straight into labels; the string tables (EB.Localizer) hook in here to show them translated.
    public static System.Func<string, string> Localize;

    [SerializeField] string _text = "";
    [SerializeField] UIFontBase _font;
    [SerializeField] int _lineWidth;
    [SerializeField] int _maxLineCount;

    // What the label shows: its text, with the string ids in it translated.
    public string processedText
    {
        get { return Localize != null ? Localize(_text) : _text; }
    }

    public string text
    {
        get { return _text; }
        set
        {
            value = value ?? "";
            if (_text != value)
            {
                _text = value;
                MarkAsChanged();
            }
        }
    }

    public UIFontBase font
    {
        get { return _font; }
        set
        {
            _font = value;
            MarkAsChanged();
        }
    }

    public int lineWidth
    {
        get { return _lineWidth; }
        set
        {
            _lineWidth = value;
            MarkAsChanged();
        }
    }

    public int maxLineCount
    {
        get { return _maxLineCount; }
        set
        {
            _maxLineCount = value;
            MarkAsChanged();
        }
    }

    // Printed size in units of the font size: x = the widest line, y = the number of lines after wrapping.
    public override Vector2 relativeSize
    {
        get
        {
            List<int> lines = LineLengths();
            int widest = 0;
            foreach (int n in lines)
            {
                widest = Mathf.Max(widest, n);
            }
            return new Vector2(widest * GlyphWidth, Mathf.Max(1, lines.Count));
        }
    }

    List<int> LineLengths()
    {
        float scale = transform.localScale.x;
        int maxChars = _lineWidth > 0 && scale > 0f ? Mathf.Max(1, Mathf.FloorToInt(_lineWidth / (scale * GlyphWidth))) : int.MaxValue;
        var lines = new List<int>();
        foreach (string line in ColourCodes.Replace(_text, "").Split('\n'))
        {
            int length = 0;
            foreach (string word in line.Split(' '))
            {
                int needed = length == 0 ? word.Length : length + 1 + word.Length;
                if (needed > maxChars && length > 0)
                {
                    lines.Add(length);
                    length = word.Length;
                }
                else
                {
                    length = needed;
                }
            }
            lines.Add(length);
        }
        if (_maxLineCount > 0 && lines.Count > _maxLineCount)
        {
            lines.RemoveRange(_maxLineCount, lines.Count - _maxLineCount);
        }
        return lines;
    }
}
