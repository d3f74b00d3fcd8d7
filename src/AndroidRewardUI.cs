/*
 * Shows a one-time reward popup. Start fills the labels and the vinyl preview and grants the
 * reward. OnOk fires a close event and closes the popup, and OnDestroy releases the pooled texture
 * that Start requested.
 */
using UnityEngine;

public class AndroidRewardUI : MonoBehaviour
{
	/// <summary>
	/// Hash passed to CarDB to get the metadata of the visual upgrade that is granted.
	/// </summary>
	private const int ANDROID_VINYL_VISUAL_UPGRADE_HASH = -172002896;
    UITexture _vinylTexture;
	
	void Start()
	{
        GameObject description = EB.Util.GetObjectExactMatch(this.gameObject, "Description");
        description.GetComponent<UILabel>().text = "ID_UI_ANDROID_REWARD";
        GameObject vinylTitle = EB.Util.GetObjectExactMatch(this.gameObject, "VinylLabel");
        vinylTitle.GetComponent<UILabel>().text = "ID_UI_SUMMER_VINYL";
	    _vinylTexture = EB.Util.GetObjectExactMatch(this.gameObject, "VinylTexture").GetComponent<UITexture>();
        // The load is asynchronous and OnVinyl receives the result. ReleaseTexture releases the
        // same path, so the two strings must stay equal.
        TexturePoolManager.Instance.LoadTexture("ui_samsungreward/android_summer", this, OnVinyl);
        Reward();
	}

    private void Reward()
    {
        // The unlock flag makes the grant happen once, so opening the popup again skips the
        // inventory add.
        if (!UnlocksManager.Instance.IsUnlocked("summervinyl"))
        {
            UnlocksManager.Instance.Unlock("summervinyl");
            Profile.AddItemToInventory(Profile.Instance.Recipe.Name, CarDB.GetVisualUpgradeMetaData(ANDROID_VINYL_VISUAL_UPGRADE_HASH));
            // Saving comes after both the unlock and the item, so they are persisted together.
            Profile.Instance.Save();
        }
    }

    private void OnOk()
    {
        EB.Sequence.Runtime.Event.Activate(null, "OnCloseRewardUI", typeof(SequenceEvent_GameEvent));
        ScreenManager.Instance.ClosePopup("AndroidRewardUI");
    }

    private void OnVinyl(Texture2D texture)
    {
        if (texture != null)
        {
            _vinylTexture.mainTexture = texture;
            _vinylTexture.MakePixelPerfect();
        }
    }

    void OnDestroy()
    {
        ReleaseTexture();
    }

    void ReleaseTexture()
    {
        TexturePoolManager.Instance.ReleaseTexture("ui_samsungreward/android_summer");
    }
}
