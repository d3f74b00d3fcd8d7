/*
 * Sets up a blocking popup's title, description, fader and info panel in one call.
 */
using UnityEngine;

public class BlockingOperationUI : MonoBehaviour
{
    public void SetParameters(string title, string description, bool displayFader = true, bool displayInfo = true)
    {
        EB.UIUtils.SetLabelContents(gameObject, "LabelTitle", title);
        EB.UIUtils.SetLabelContents(gameObject, "LabelDesc", description);
        
        // The fader is optional, and a missing child is skipped.
        GameObject fader = EB.Util.GetObjectExactMatch(gameObject, "fader");
        if (fader != null)
        {
            NGUITools.SetActive(fader, displayFader);
        }
        // This only acts when info is hidden: the backing and description are deactivated and the
        // title moves to y = 0, keeping x and z. Passing true does not reactivate them.
        if (!displayInfo)
        {
            GameObject bg = EB.Util.GetObjectExactMatch(gameObject, "bg");
            GameObject l1 = EB.Util.GetObjectExactMatch(gameObject, "LabelDesc");
            GameObject l2 = EB.Util.GetObjectExactMatch(gameObject, "LabelTitle");
            if (bg != null)
                NGUITools.SetActive(bg, displayInfo);
            if (l1 != null)
                NGUITools.SetActive(l1, displayInfo);
            if (l2 != null)
                l2.transform.localPosition = new Vector3(l2.transform.localPosition.x, 0, l2.transform.localPosition.z);
        }
    }
}
