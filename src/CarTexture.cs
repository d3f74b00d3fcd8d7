using UnityEngine;
using System.Collections;


/// <summary>
/// this component is attached to an object whose renderer needs a texture in runtime.
/// the reason it's not referencing in the prefab is because textures will go through a pipeline in building into
/// bundles so the safest way is to load them in runtime
/// </summary>
public class CarTexture : MonoBehaviour
{
    public string _textureName                            = string.Empty;
    public CarDB.VISUAL_UPGRADE_CATEGORY _visualUpgradeCategory;
    public bool _oem                                      = false;

    private Texture2D _loadedTexture;
    public Texture2D _texture
    {
        get
        {
            return _loadedTexture;
        }
    }


    /// <summary>
    /// Runs DoLoad as a coroutine. cb is always called, with null if the texture name is empty or
    /// the load failed.
    /// </summary>
    public Coroutine Load(EB.Action<Texture2D> cb)
    {
        return EB.Coroutines.Run(DoLoad(cb));
    }

    /// <summary>
    /// Shared by every instance. Wait blocks until all outstanding loads have finished.
    /// </summary>
    private static int _loadingCount = 0;
    public static Coroutine Wait()
    {
        return EB.Coroutines.Run(DoWait());
    }

    private static IEnumerator DoWait()
    {
        // Yields once per frame until the counter returns to zero.
        while (_loadingCount != 0)
        {
            EB.Debug.Log("Waiting for textures to be loaded: " + _loadingCount);
            yield return 1;
        }
    }

    private IEnumerator DoLoad(EB.Action<Texture2D> cb)
    {

        // Incremented before any early path so that the decrement below always balances it.
        _loadingCount++;
        
        // If a texture is already loaded, the cached one is passed to cb without reloading.
        if (!string.IsNullOrEmpty(_textureName) && _loadedTexture == null)
        {
            string path = EB.Assets.FindDiskAsset(_textureName);
            yield return 1;
            if(!string.IsNullOrEmpty(path))
            {
                WWW request = new WWW(path);
                yield return request;
                if(string.IsNullOrEmpty(request.error))
                {
                    // The texture is non-readable, so its pixels cannot be read back on the CPU.
                    // Clamp wrapping avoids edge bleeding.
                    _loadedTexture = request.textureNonReadable;
                    _loadedTexture.wrapMode = TextureWrapMode.Clamp;
                }
                else
                {
                    EB.Debug.LogError("Failed to load texture: " + _textureName + " " + request.error);
                }
            }
        }
        _loadingCount--;
        cb(_loadedTexture);
    }

}
