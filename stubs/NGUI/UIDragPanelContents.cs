// Replacement for the NGUI UI kit: UIDragPanelContents (drags on this object scroll its draggable panel).
using UnityEngine;

public partial class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    void OnDrag(Vector2 delta)
    {
        if (enabled && draggablePanel != null)
        {
            draggablePanel.MoveRelative(Vector3.Scale(draggablePanel.scale, delta));
        }
    }
}
