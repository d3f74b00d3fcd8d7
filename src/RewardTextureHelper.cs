using UnityEngine;

/// <summary>
/// Shows a pooled texture on its UITexture and gives the texture back to the pool when it changes
/// or the object goes.
/// </summary>
public class RewardTextureHelper : MonoBehaviour
{
    string _loaded;

    public void LoadTexture(string name)
    {
        Release();
        _loaded = name;
        TexturePoolManager.Instance.LoadTexture(name, this, tex => GetComponent<UITexture>().mainTexture = tex);
    }

    void OnDestroy()
    {
        Release();
    }

    void Release()
    {
        if (_loaded != null)
        {
            TexturePoolManager.Instance.ReleaseTexture(_loaded);
            _loaded = null;
        }
    }
}
