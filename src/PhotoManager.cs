/*
 * Captures race screenshots as textures and caches them in a dictionary under string keys. Awake
 * sets the singleton and creates the dictionary, so the storage methods cannot be used before it
 * has run. Start requests a locale-specific watermark texture, which arrives later through a
 * callback. Each photo method picks a camera by race type or by name, temporarily hides the flag
 * girl and the other car, asks the culling components to enable everything for a frame, renders a
 * screenshot and stores it. The sharing photo is first passed through a coroutine that composites
 * it with the watermark overlay, and only then is it stored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PhotoManager : MonoBehaviour
{
    /// <summary>
    /// Cache keys for the race-start photos taken by TakePlayerRaceStartPhoto and
    /// TakeAiRaceStartPhoto.
    /// </summary>
    public const string playerCar = "player";

    public const string aiCar = "ai";

	public const int MyCarsWidth = 300;
	public const int MyCarsHeight = 152;

    /// <summary>
    /// Photo cache keyed by "player", "ai", "sharing" or any caller-supplied key; storing under an
    /// existing key replaces the old texture.
    /// </summary>
    private Dictionary<string, Texture2D> _photos;

    // Watermark
    private Texture2D _watermark = null;

    // Flag girl
    private GameObject _flaggirl = null;

    /// <summary>
    /// Assigned in Awake, so a later instance's Awake replaces the earlier reference.
    /// </summary>
    public static PhotoManager Instance
    {
        get;
        private set;
    }

    void Awake()
    {
        Instance = this;
        _photos = new Dictionary<string, Texture2D>();
    }

    void Start()
    {
        string path = "watermark/fb_watermark_logo_" + Misc.GetLocaleSuffix();
        TexturePoolManager.Instance.LoadTexture(path, this, OnTextureLoaded);
    }

    /// <summary>
    /// Until this callback runs, _watermark stays null, and GenerateCompositeImage assigns that
    /// null to the overlay texture.
    /// </summary>
    void OnTextureLoaded(Texture2D texture)
    {
        _watermark = texture;
    }    

    public void StorePhoto(string key, Texture2D val)
    {
        // The indexer overwrites duplicates, where Add would throw.
        _photos[key] = val;
    }

    public Texture2D GetPhoto(string key)
    {
        Texture2D val = null;
        // TryGetValue leaves val null for a missing key, so callers get null rather than an
        // exception.
        _photos.TryGetValue(key, out val);
        return val;
    }

    public bool RemovePhoto(string key)
    {
        // Returns false when the key was not present.
        return _photos.Remove(key);
    }

    public void ClearPhotos()
    {
        _photos.Clear();
    }

    /// <summary>
    /// The name lookup runs only until the object is found once; if it is never found, the
    /// visibility change is silently skipped.
    /// </summary>
    void SetFlagGirlVisibility( bool show )
    {
        if( _flaggirl == null )
        {
            _flaggirl = GameObject.Find( "flaggirl" );
        }
    
        if( _flaggirl != null )
        {
            _flaggirl.SetActive( show );
        }
    }

	public void TakePlayerRaceStartPhoto()
	{
		// The flag girl and AI car are hidden so only the player's car is captured, and both are
		// shown again at the end.
		SetFlagGirlVisibility( false );

		GameObject aiCar = RaceManager.Instance.AiCarGameObject;
		if (aiCar != null)
		{
			aiCar.SetActive(false);
		}

		RaceDB.RACE_TYPE type = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType;
		Camera cam = null;
		// Drag and drift races use one camera and the other listed types use the heist camera; any
		// other type leaves cam null, so no photo is stored but the hidden objects are still
		// restored.
		if( type == RaceDB.RACE_TYPE.DRAG || type == RaceDB.RACE_TYPE.DRIFT || type == RaceDB.RACE_TYPE.DRIFT_LAP)
		{
            cam = GameObject.Find( "PlayerCarScreenShotCam" ).camera;
		}
		else if( type == RaceDB.RACE_TYPE.HEIST || type == RaceDB.RACE_TYPE.WAREHOUSE || type == RaceDB.RACE_TYPE.LAP || type == RaceDB.RACE_TYPE.SPEED_TRAP )
		{
            cam = GameObject.Find( "PlayerCarScreenShotCamHeist" ).camera;
        }

		GameObject demandGroup = GameObject.Find("DC");
		if (demandGroup
		    && demandGroup.camera)          // dont force the demandGroup to be loaded if not
		{
			// Both cull components are told to enable everything for a frame so culled geometry
			// can still appear in the screenshot.
			demandGroup.camera.GetComponent<PartitionCull>().EnableAllForAFrame();
			demandGroup.camera.GetComponent<BlockCull>().EnableAllForAFrame();	
		}		
		if (cam != null)
		{
			Texture2D outTex = TextureUtils.TakeScreenshot(cam, Tuning.Instance.ResultsWidth, Tuning.Instance.ResultsHeight, 2, 2);
			StorePhoto(playerCar, outTex);
		}

		SetFlagGirlVisibility( true );

		if (aiCar != null)
		{
			aiCar.SetActive(true);
		}
	}







	public void TakeAiRaceStartPhoto()
	{
		SetFlagGirlVisibility( false );

		// Hidden so only the AI car is captured; re-enabled after the screenshot.
		RaceManager.Instance.PlayerCarGameObject.SetActive(false);


		Camera cam = GameObject.Find("AICarScreenShotCam").camera;

		if (cam != null)
		{
			Texture2D outTex = TextureUtils.TakeScreenshot(cam, Tuning.Instance.ResultsWidth, Tuning.Instance.ResultsHeight, 2, 2);
			StorePhoto(aiCar, outTex);
		}

		SetFlagGirlVisibility( true );

		RaceManager.Instance.PlayerCarGameObject.SetActive(true);
	}

    public void TakeSharingPhoto()
    {
        RaceDB.RACE_TYPE type = RaceDB.GetRaceDB(Profile.Instance.CurrentRaceId).RaceType;
        Camera cam = null;
        // Drag and drift use a separate share camera here, while the heist group shares its camera
        // with the race-start photo.
        if( type == RaceDB.RACE_TYPE.DRAG || type == RaceDB.RACE_TYPE.DRIFT || type == RaceDB.RACE_TYPE.DRIFT_LAP)
        {
            cam = GameObject.Find( "PlayerCarScreenShotCamShare" ).camera;
        }
        else if( type == RaceDB.RACE_TYPE.HEIST || type == RaceDB.RACE_TYPE.WAREHOUSE || type == RaceDB.RACE_TYPE.LAP || type == RaceDB.RACE_TYPE.SPEED_TRAP )
        {
            cam = GameObject.Find( "PlayerCarScreenShotCamHeist" ).camera;
        }

        GameObject demandGroup = GameObject.Find("DC");
        if (demandGroup
            && demandGroup.camera)          // dont force the demandGroup to be loaded if not
        {
            demandGroup.camera.GetComponent<PartitionCull>().EnableAllForAFrame();
            demandGroup.camera.GetComponent<BlockCull>().EnableAllForAFrame();
        }

        if (cam != null)
        {
            // fixed 512x384 size for the sharing photo
            Texture2D srcTex = TextureUtils.TakeScreenshot(cam, 512, 384, 2, 2);

            // Storage happens asynchronously, so GetPhoto("sharing") returns the previous texture
            // or null until the coroutine calls back.
            StartCoroutine(GenerateCompositeImage(srcTex, (Texture2D compositeTex) =>
                {
                    StorePhoto("sharing", compositeTex);
                }
            ));
        }
        
    }
    
    /// <summary>
    /// Builds a container scene, places the watermark overlay over the source image, renders the
    /// container's camera into a temporary render texture and passes the result to callback. If the
    /// container, its camera or the overlay prefab is missing, callback is never called.
    /// </summary>
    public IEnumerator GenerateCompositeImage(Texture2D sourceImage, EB.Action<Texture2D> callback)
    {
        // Unused assets are unloaded before any prefab is loaded or instantiated.
        yield return EB.Assets.UnloadUnusedAssets();
        
        Texture2D outTex = sourceImage;
        
        // Load container for the material
        Object containerPrefab = EB.Assets.Load("Bundles/global/Branding/ScreenShotContainer");
        if (containerPrefab != null)
        {
            GameObject containerInstance = Object.Instantiate(containerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            
            Camera viewCam = containerInstance.GetComponentInChildren<Camera>();
            
            if (viewCam != null)
            {
                // Load screenshot overlay.  Contain texture overlay itself and will be applied 
                // to main camera to be rendered.
                string overlayName = "WatermarkOverlay";
                Object overlayPrefab = EB.Assets.Load("Bundles/global/Branding/" + overlayName);
                if (overlayPrefab != null)
                {
                    GameObject overlayInstance = Object.Instantiate(overlayPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                    
                    GameObject panelObj = EB.Util.GetObjectExactMatch(containerInstance,"Panel");
                    
                    overlayInstance.transform.parent = panelObj.transform;
                    
                    // The overlay is offset to local z of -5 within the panel, with neutral
                    // rotation and scale.
                    overlayInstance.transform.localPosition = Vector3.back * 5.0f;
                    overlayInstance.transform.localRotation = Quaternion.identity;
                    overlayInstance.transform.localScale = Vector3.one;
                    
                    // Add watermark to overlay texture
                    UITexture overlayTex = EB.Util.GetObjectExactMatch(overlayInstance,"Texture").GetComponent<UITexture>();
                    overlayTex.mainTexture = _watermark;
                    overlayTex.MakePixelPerfect();
                    
                    GameObject textureObj = EB.Util.GetObjectExactMatch(containerInstance,"Texture");
                    
                    UITexture carTex = textureObj.GetComponent<UITexture>();
                    if (carTex != null)
                    {
                        carTex.mainTexture = sourceImage;
                        
                        carTex.MakePixelPerfect();
                    }               
                
                    // The render is deferred until the end of the current frame.
                    yield return new WaitForEndOfFrame();
                    
                    // The render target matches the source size, for example 512x384 for the
                    // sharing photo, and has a 32-bit depth buffer.
                    RenderTexture rt = RenderTexture.GetTemporary(sourceImage.width, sourceImage.height, 32, RenderTextureFormat.Default);
                
                    viewCam.targetTexture = rt;     
                
                    viewCam.Render();
                
                    // The target is detached before the temporary texture is released below.
                    viewCam.targetTexture = null;
                    
                    outTex = EB.TextureUtils.FromRenderTexture(rt,false,true);
                    
                    outTex.wrapMode = TextureWrapMode.Clamp;
                    
                    RenderTexture.ReleaseTemporary(rt);
                    
                    if (callback != null)
                    {
                        callback(outTex);
                    }
                    
                }
            }
            
            // The overlay was parented to the container's Panel, so destroying the container also
            // destroys it.
            Object.Destroy(containerInstance);            
        }        
        
        yield break;
    }
    
}
