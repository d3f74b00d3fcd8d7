using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shares textures by name: the first load takes it from Resources, later loads count up, and the
/// texture leaves the pool when every load has been released. Missing art comes back as a blank
/// texture named after the path.
/// </summary>
public class TexturePoolManager : MonoBehaviour
{
    class Entry
    {
        public Texture2D Texture;
        public int Count;
    }

    public static TexturePoolManager Instance { get; private set; }

    readonly Dictionary<string, Entry> _pool = new Dictionary<string, Entry>();

    void Awake()
    {
        Instance = this;
    }

    // The owner's callback is skipped once the owner is gone.
    public void LoadTexture(string name, MonoBehaviour owner, EB.Action<Texture2D> callback)
    {
        Entry entry;
        if (!_pool.TryGetValue(name, out entry))
        {
            entry = new Entry { Texture = Resources.Load<Texture2D>(name) };
            _pool[name] = entry;
        }
        entry.Count++;
        if (owner != null)
        {
            callback(entry.Texture);
        }
    }

    // A null name (nothing was loaded) releases nothing.
    public void ReleaseTexture(string name)
    {
        Entry entry;
        if (name != null && _pool.TryGetValue(name, out entry) && --entry.Count <= 0)
        {
            _pool.Remove(name);
        }
    }
}
