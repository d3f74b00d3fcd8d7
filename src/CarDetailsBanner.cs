/*
 * Gives SaleBannerBase its widgets by looking up child objects by exact name; the base class then
 * fills and shows them from the current sale.
 */
using UnityEngine;

public class CarDetailsBanner : SaleBannerBase
{
	/// <summary>
	/// Runs from the base OnAwake before the first refresh. A missing child leaves its slot null,
	/// and BeforeLoading is stored exactly as the lookup returns it.
	/// </summary>
	protected override void InitializeWidgets()
	{
        _widgets.BeforeLoading = EB.Util.GetObjectExactMatch(gameObject, "BeforeLoading");
        GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "Backing");
        if (obj != null)
        {
            _widgets.Backing = obj.GetComponent<UISprite>();
        }

        obj = EB.Util.GetObjectExactMatch(gameObject, "LabelDescription");
        if (obj != null)
        {
            _widgets.LabelDescription = obj.GetComponent<UILabel>();
        }

        obj = EB.Util.GetObjectExactMatch(gameObject, "LabelTimer");
        if (obj != null)
        {
            _widgets.LabelTimer = obj.GetComponent<UILabel>();
        }

        obj = EB.Util.GetObjectExactMatch(gameObject, "Texture");
        if (obj != null)
        {
            _widgets.Texture = obj.GetComponent<UITexture>();
        }
	}
}
