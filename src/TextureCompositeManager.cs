/*
 * Composites a car's vinyl and decal textures into one texture and gives it to the car's body and
 * hood materials. Create builds one hidden instance that persists across scene loads. Start sets
 * up the shader, the two materials and a disabled orthographic camera, so CompositeTextures must
 * not run before Start has. The coroutine blits the vinyl into a temporary render texture and puts
 * copies of the body and hood meshes, using decal materials, on a dedicated layer. The camera
 * renders those meshes over the vinyl, and the result is read back into a Texture2D stored on the
 * CarCreator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;

public class TextureCompositeManager : MonoBehaviour
{
    /// <summary>
    /// Side length in pixels of the composite for player cars; AI cars use TEXTURE_SIZE_AI, so the
    /// target is 1024x1024 versus 512x512.
    /// </summary>
    const int TEXTURE_SIZE = 1024;
    const int TEXTURE_SIZE_AI = 512;

    #region Public Methods

    public static TextureCompositeManager Instance
    {
        get
        {
            return _this;
        }
    }

    /// <summary>
    /// Builds the instance only while _this is null, so repeat calls do nothing; HideAndDontSave
    /// and DontDestroyOnLoad keep it out of the hierarchy and alive across scene loads.
    /// </summary>
    public static void Create()
    {
        if(_this == null)
        {
            GameObject mgr = new GameObject("TextureCompositeManager");

            _this = mgr.AddComponent<TextureCompositeManager>();
            mgr.hideFlags = HideFlags.HideAndDontSave;

            DontDestroyOnLoad(mgr);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns the first supported format, trying ARGB4444 before ARGB32, and falls back to Default
    /// when neither is supported.
    /// </summary>
    RenderTextureFormat GetCompositeRenderTextureFormat()
    {
        RenderTextureFormat[] formats = new RenderTextureFormat[]
        {
            RenderTextureFormat.ARGB4444,
            RenderTextureFormat.ARGB32,
        };

        foreach(RenderTextureFormat format in formats)
        {
            if(SystemInfo.SupportsRenderTextureFormat(format) == true)
            {
                return format;
            }
        }

        return RenderTextureFormat.Default;
    }

    /// <summary>
    /// Everything the coroutine depends on (format, materials, layer, camera) is assigned here.
    /// </summary>
    void Start()
    {
        m_Format = GetCompositeRenderTextureFormat();

        m_CompositeShader = Shader.Find("EBG/Car/TextureComposite");
        if(!m_CompositeShader)
        {
            EB.Debug.Log("Couldn't find texture composite shader");
        }

        m_CompositeMaterialBody = new Material(m_CompositeShader);
        m_CompositeMaterialHood = new Material(m_CompositeShader);
        
        m_CompositeMaterialBody.hideFlags = HideFlags.NotEditable;
        m_CompositeMaterialHood.hideFlags = HideFlags.NotEditable;
        
        DontDestroyOnLoad(m_CompositeMaterialBody);
        DontDestroyOnLoad(m_CompositeMaterialHood);

        // This is a layer index, not a mask; the culling mask below shifts it so the camera sees
        // only objects on this layer.
        m_LayerMask = LayerMask.NameToLayer("DecalComposite");

        GameObject cameraGameObject = new GameObject("decal camera", typeof(Camera));
        DontDestroyOnLoad(cameraGameObject);
        m_Camera = cameraGameObject.camera;
        m_Camera.isOrthoGraphic = true;
        m_Camera.orthographicSize = 1.0f;
        m_Camera.nearClipPlane = -1.0f;
        m_Camera.farClipPlane = 100000000000.0f;
        // Clearing nothing keeps the vinyl already blitted into the target, so the meshes are
        // drawn on top of it.
        m_Camera.clearFlags = CameraClearFlags.Nothing;
        m_Camera.depthTextureMode = DepthTextureMode.None;
        m_Camera.cullingMask = 1 << m_LayerMask;
        // Kept disabled so it renders only when the coroutine calls Render.
        m_Camera.enabled = false;

        m_Camera.gameObject.hideFlags = HideFlags.HideAndDontSave;
    }

    /// <summary>
    /// Clearing _this lets a later Create build a fresh instance.
    /// </summary>
    void OnDestroy()
    {
        if(m_Camera)
        {
            DestroyImmediate(m_Camera);
        }

        DestroyImmediate(m_CompositeShader);
        DestroyImmediate(m_CompositeMaterialBody);
        DestroyImmediate(m_CompositeMaterialHood);

        _this = null;
    }

    /// <summary>
    /// Returns the Coroutine so callers can yield until the composite has been assigned.
    /// </summary>
    public Coroutine CompositeTextures(GameObject car, bool isAI, bool waitOneFrame = false)
    {
        return EB.Coroutines.Run(_CompositeTextures(car, isAI));
    }

    public IEnumerator _CompositeTextures(GameObject car, bool isAI)
    {
        // The car and CarCreator checks come after this wait, so a car destroyed while waiting
        // ends the coroutine quietly.
        yield return CarTexture.Wait();

        if(car == null)
        {
            yield break;
        }

        CarCreator cc = car.GetComponent<CarCreator>();
        if(cc == null)
        {
            yield break;
        }

        // For example, isAI true requests a 512x512 temporary texture in m_Format with no depth
        // buffer.
        int size = isAI ? TEXTURE_SIZE_AI : TEXTURE_SIZE;
        // create the composite texture
        RenderTexture renderTexture = RenderTexture.GetTemporary(size, size, 0, m_Format);
        if(renderTexture == null)
        {
            EB.Debug.LogError("Failed to create composite texture!");
            yield break;
        }

        // The first body part is expected to hold the body mesh as child 0 and the hood mesh as
        // child 1.
        List<GameObject> parts = CarCreator.GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, car);

        // create the body texture
        GameObject bodyGameObject = new GameObject(
            "mesh",
            typeof(MeshFilter),
            typeof(MeshRenderer));

        GameObject hoodGameObject = new GameObject(
            "mesh",
            typeof(MeshFilter),
            typeof(MeshRenderer));

        MeshRenderer bodyMeshRenderer = parts[0].transform.GetChild(0).gameObject.GetComponent<MeshRenderer>();
        MeshFilter bodyMeshFilter = parts[0].transform.GetChild(0).gameObject.GetComponent<MeshFilter>();

        MeshFilter bodyMesh = bodyGameObject.GetComponent<MeshFilter>();
        bodyMesh.sharedMesh = bodyMeshFilter.sharedMesh;

        {
            Texture decalTex = cc.DecalBodyTex;
            Texture vinylTex = cc.VinylTex;

            // Fills the whole target with the vinyl as the base layer before any decals are
            // rendered.
            Graphics.Blit(vinylTex, renderTexture);

            m_CompositeMaterialBody.SetTexture("_DecalTexture", decalTex);
        }

        MeshRenderer bodyRenderer = bodyGameObject.GetComponent<MeshRenderer>();
        bodyRenderer.sharedMaterial = m_CompositeMaterialBody;
        // Moving the temporary mesh onto the composite layer is what lets m_Camera, whose culling
        // mask holds only that layer, draw it.
        EB.Util.SetLayerRecursive(bodyGameObject, m_LayerMask);

        // create the hood texture
        MeshRenderer hoodMeshRenderer = parts[0].transform.GetChild(1).gameObject.GetComponent<MeshRenderer>();
        MeshFilter hoodMeshFilter = parts[0].transform.GetChild(1).gameObject.GetComponent<MeshFilter>();

        MeshFilter hoodMesh = hoodGameObject.GetComponent<MeshFilter>();
        hoodMesh.sharedMesh = hoodMeshFilter.sharedMesh;

        // handle the decals
        {
            Texture decalTex = cc.DecalHoodTex;
            m_CompositeMaterialHood.SetTexture("_DecalTexture", decalTex);
        }

        MeshRenderer hoodRenderer = hoodGameObject.GetComponent<MeshRenderer>();
        hoodRenderer.sharedMaterial = m_CompositeMaterialHood;
        EB.Util.SetLayerRecursive(hoodGameObject, m_LayerMask);

        // create a new composite
        m_Camera.targetTexture = renderTexture;
        m_Camera.Render();
        m_Camera.targetTexture = null;
        RenderTexture.active = null;

        // copy the result
        Texture2D result = EB.TextureUtils.FromRenderTexture(renderTexture, false, false);
        cc.Composite = result;

        // clean up
        RenderTexture.ReleaseTemporary(renderTexture);
        DestroyImmediate(bodyGameObject);
        DestroyImmediate(hoodGameObject);

        // When the texel height is negative, both car materials get a _DecalTex scale of (1, -1),
        // flipping that texture vertically.
        if (renderTexture.texelSize.y < 0.0f)
        {
            bodyMeshRenderer.material.SetTextureScale("_DecalTex", new Vector2(1.0f, -1.0f));
            hoodMeshRenderer.material.SetTextureScale("_DecalTex", new Vector2(1.0f, -1.0f));
        }

        // Reading .material gives each renderer its own material instance, so the composite
        // changes only this car's renderers.
        bodyMeshRenderer.material.SetTexture("_MainTex", result);
        hoodMeshRenderer.material.SetTexture("_MainTex", result);
    }

    #endregion

    #region Private Variables

    /// <summary>
    /// Backing field for Instance; set by Create and cleared in OnDestroy.
    /// </summary>
    static TextureCompositeManager _this;

    RenderTextureFormat m_Format;

    Shader m_CompositeShader;

    Material m_CompositeMaterialBody;
    Material m_CompositeMaterialHood;
    
    Camera m_Camera;

    int m_LayerMask;

    #endregion
}
