/*
 * Tab button that switches between its child objects named "selected" and "unselected" and can be
 * greyed out. Disable fades its widgets and turns off its collider, and while it is disabled,
 * Select and Deselect change nothing.
 */
using UnityEngine;

public class MyCarsTabButton : MonoBehaviour
{
  private GameObject _selected;
  private GameObject _unselected;
  private bool _enabled = true;

  private void Awake()
  {
    _selected = EB.Util.GetObjectExactMatch(gameObject, "selected");
    _unselected = EB.Util.GetObjectExactMatch(gameObject, "unselected");
  }

  public void Disable()
  {
    // Runs before _enabled is cleared because Deselect does nothing once the button is disabled,
    // so the tab is left showing its unselected state.
    Deselect();

    if(collider != null)
    {
      collider.enabled = false;
    }

    foreach(UIWidget widget in GetComponentsInChildren<UIWidget>())
    {
      // Only alpha changes. RGB is kept so that Enable can restore full opacity.
      widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, 0.15f);
    }

    _enabled = false;
  }

  public void Enable()
  {
    Deselect();

    if(collider != null)
    {
      collider.enabled = true;
    }

    foreach(UIWidget widget in GetComponentsInChildren<UIWidget>())
    {
      widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, 1f);
    }

    _enabled = true;
  }

  public void Select()
  {
    if(_enabled)
    {
      NGUITools.SetActive(_selected, true);
      NGUITools.SetActive(_unselected, false);
    }
  }

  public void Deselect()
  {
    if(_enabled)
    {
      NGUITools.SetActive(_selected, false);
      NGUITools.SetActive(_unselected, true);
    }
  }
}
