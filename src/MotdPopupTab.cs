/*
 * Page-indicator dot: Enable makes it fully opaque, Disable dims it to spriteAlpha; Awake must
 * find the "dot" child first.
 */
using UnityEngine;

public class MotdPopupTab : MonoBehaviour {
   
    private UIWidget _sprite;

    public float spriteAlpha = 0.20f;

    private void Awake() {
       _sprite = EB.Util.GetObjectExactMatch(gameObject, "dot").GetComponent<UIWidget>();
    }

    public void Enable() {
        _sprite.alpha = 1f;
    }

    public void Disable() {
        _sprite.alpha = spriteAlpha;
    }
}
