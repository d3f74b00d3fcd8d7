// Replacement for the studio's EB framework: EB.Cache, files fetched ahead of use (local files only; no network).
using System;
using System.IO;

namespace EB
{
    public static partial class Cache
    {
        public static void Precache(string url, Action<string> callback)
        {
            string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            callback(File.Exists(path) ? path : null);
        }
    }
}
