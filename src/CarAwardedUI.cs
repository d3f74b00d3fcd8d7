/*
 * Popup announcing an awarded car. SetParams fills three labels and asks the texture pool for a
 * large thumbnail. OnCarTextureLoaded shows the thumbnail and sweeps two glow objects across in
 * opposite directions. The yes button raises a sequence event and closes the popup, and the pooled
 * texture is released by path on destroy.
 */
using UnityEngine;

public class CarAwardedUI : PopupScript
{
    private string _curTexturePath = null;
    private int _frameCount;

    protected override void OnStart()
    {
        base.OnStart();

        GameObject buttonYes = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonYes");
        // Without a ButtonYes child no yes handler is attached.
        if (buttonYes != null)
        {
            ButtonScript btn = EB.Util.FindComponent<ButtonScript>(buttonYes);
            btn.onButtonClick += OnYes;
        }

        _frameCount = Time.frameCount;
    }

    public void SetParams(CarDB.CarMetaData carMetaData)
    {
        if (carMetaData != null)
        {
            string description = EB.Localizer.Format("ID_UI_CAR_REWARD_DELIVERY_DESC", carMetaData.friendlyName);
            EB.UIUtils.SetLabelContents(this.gameObject, "LabelDescription", description);
            EB.UIUtils.SetLabelContents(this.gameObject, "LabelPopupTitle", "ID_UI_PURCHASE_CONFIRM_TITLE");
            EB.UIUtils.SetLabelContents(this.gameObject, "LabelSubtitle", "ID_UI_CAR_REWARD_DELIVERY_SUB");

            // The path is "ui_thumbnails/", the car name, then "_large"; it is kept so
            // ReleaseTexture returns the same pooled entry.
            _curTexturePath = "ui_thumbnails/" + carMetaData.name + "_large";
            TexturePoolManager.Instance.LoadTexture(_curTexturePath, this, new EB.Action<Texture2D>(OnCarTextureLoaded));
        }
    }

    private void OnYes(GameObject caller)
    {
        EB.Sequence.Component.Activate(this.gameObject, "OnCarAwardedUIYes", typeof(SequenceEvent_GameEvent));
        ClosePopup();
    }

    private void OnCarTextureLoaded(Texture2D texture)
    {
        // A null texture leaves the holder and glows unchanged.
        if (texture != null)
        {
            GameObject textureHolder = EB.Util.GetObjectExactMatch(this.gameObject, "TextureHolder");
            UITexture ui = EB.Util.FindComponent<UITexture>(textureHolder);
            if (ui != null)
            {
                ui.mainTexture = texture;
            }

            GameObject goTopGlow = EB.Util.GetObjectExactMatch(this.gameObject, "TopGlow");
            GameObject goBotGlow = EB.Util.GetObjectExactMatch(this.gameObject, "BottomGlow");
            if (goTopGlow != null)
            {
                // Both glows move 2000 units along x, top to the left and bottom to the right,
                // over 0.9 seconds after a 0.1 second delay.
                AnimatePosition.Do(goTopGlow, EZAnimation.ANIM_MODE.By, new Vector3(-2000, 0, 0), new EZAnimation.Interpolator(EZAnimation.linear),
                    0.9f, 0.1f, null, null);
            }

            if (goBotGlow != null)
            {
                AnimatePosition.Do(goBotGlow, EZAnimation.ANIM_MODE.By, new Vector3(2000, 0, 0), new EZAnimation.Interpolator(EZAnimation.linear),
                    0.9f, 0.1f, null, null);
            }
        }
    }

    private void ReleaseTexture()
    {
        TexturePoolManager.Instance.ReleaseTexture(_curTexturePath);
    }

    private void OnDestroy()
    {

        // Releases the path SetParams stored, pairing the load with one release when the popup
        // goes away.
        ReleaseTexture();
    }
}
