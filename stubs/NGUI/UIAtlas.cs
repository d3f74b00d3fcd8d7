// Replacement for the NGUI UI kit: UIAtlas (the sprite sheet a UISprite names its sprite in; no art here).
using UnityEngine;

public partial class UIAtlas : MonoBehaviour
{
}
