// Replacement for the NGUI UI kit: UIFontBase (the font a UILabel prints with; no glyphs here).
using UnityEngine;

public partial class UIFontBase : MonoBehaviour
{
}
