using UnityEngine;

/// <summary>
/// One selectable rim paint option in a scroll list. Selecting it raises the icon 20 units, and
/// every sibling under the same parent is lowered.
/// </summary>
public class VisualUpgradeRimPaintItem : MonoBehaviour
{
	// Children of a rim paint item
	private UITexture	_iconTexture;

	// These are for determining the position of the UI and any animation offset that we have
	private Vector3 	_defaultIconTexturePosition;

	// Fields to cache
	private string				_callbackFunctionName;
	private CarDB.VisualUpgradeMetaData _vuMetaData;
	private BoxCollider			_boxCollider;
	private GameObject			_callbackGameObject;
	private GameObject			_ownedGameObj;

	// private texture path
	private string _texutrePath;
	
	
	void Awake()
	{
		// Set up references for the children of the prefab
		GameObject icon = EB.Util.GetObjectExactMatch( gameObject, "Icon" );
		_iconTexture = EB.Util.FindComponent<UITexture>( icon );

		// With the position in the editor is the position that we need to return to at the end of an animation
		_defaultIconTexturePosition = _iconTexture.transform.localPosition;
		
		// Cache the collider and owned gameobject, so we do not find it all the time.
		_boxCollider = gameObject.GetComponent<BoxCollider>();
		_ownedGameObj = EB.Util.GetObjectExactMatch(gameObject, "OwnedIcon");

		// Flip the Container Gameobject scale, so the texture used for the button frame is flipped justified.
		GameObject container = EB.Util.GetObjectExactMatch(gameObject, "Container");
		container.transform.localScale = new Vector3(-container.transform.localScale.x, container.transform.localScale.y, container.transform.localScale.z);

		// Items start with the owned marker hidden; callers show it with ToggleOwned(true).
		ToggleOwned(false);
	}
	
	public CarDB.VisualUpgradeMetaData VisualUpgradeMetadata
	{
		get { return _vuMetaData; }
	}

	public void SetParameters(GameObject callbackGameObject, string callbackFunctionName, CarDB.VisualUpgradeMetaData metaData)
	{
		// OnDestroy releases the pooled texture under this same path, so the path must be set
		// before LoadTexture runs.
		_texutrePath = "ui_visualupgrade/" + metaData.visualUpgradeUIIconName;

		_callbackGameObject 		= callbackGameObject;
		_callbackFunctionName 		= callbackFunctionName;
		_vuMetaData					= metaData;

		LoadTexture();
	}
	
	public void SelectItemWithNoCallback()
	{
        // The broadcast reaches every sibling and this item too, so this item is lowered first and
        // then raised. Swapping the two lines would leave nothing selected.
        gameObject.transform.parent.BroadcastMessage("ToggleItemSelected", false, SendMessageOptions.DontRequireReceiver);
        ToggleItemSelected(true);
	}

	public virtual void OnScrollItemClicked()
	{
        gameObject.transform.parent.BroadcastMessage("ToggleItemSelected", false, SendMessageOptions.DontRequireReceiver);
        ToggleItemSelected(true);
		// The receiver gets this item's metadata. SendMessage logs an error if no method with that
		// name exists on the callback object.
		_callbackGameObject.SendMessage(_callbackFunctionName, _vuMetaData);
	}
	
	public void ToggleItemSelected(bool selected)
	{
		if (selected)
		{
			_iconTexture.transform.localPosition = new Vector3(_defaultIconTexturePosition.x, _defaultIconTexturePosition.y + 20, _defaultIconTexturePosition.z);
		}
		else
		{
			_iconTexture.transform.localPosition = _defaultIconTexturePosition;
		}
	}
	
    public void ToggleOwned(bool visible)
    {
        NGUITools.SetActive( _ownedGameObj, visible );
    }
	
	public Vector3 GetSize()
	{
		return _boxCollider.size;
	}
	
	void LoadTexture()
    {
		TexturePoolManager.Instance.LoadTexture(_texutrePath, this, OnTextureLoaded);
	}

	void ReleaseTexture()
	{
		TexturePoolManager.Instance.ReleaseTexture(_texutrePath);
	}

	void OnTextureLoaded(Texture2D texture)
	{
		// A null texture from the pool keeps whatever icon was shown before.
		if(texture != null)
		{
			_iconTexture.mainTexture = texture;
			_iconTexture.MakePixelPerfect();
		}
	}
	
	void OnDestroy()
	{
		ReleaseTexture();
	}
}
