// Stand-in for Unity's engine (UnityEngine): Resources, reading views (*.prefab), text assets and blank art placeholders under EngineLoop.ResourcesRoot.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Resources
    {
        /// <summary>
        /// Maps Resources paths to files under EngineLoop.ResourcesRoot, matching each folder and
        /// file name case-insensitively when the exact path is missing. Load tries a .prefab view
        /// for GameObject, Component and plain Object requests, then a .json, .txt or .bytes text
        /// asset. For art types it makes an empty object named after the path instead of reading
        /// any file. Results are cached per path and kind and loaded again once destroyed.
        /// </summary>
        static readonly string[] TextExtensions = { ".json", ".txt", ".bytes" };
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        internal static void ClearCache()
        {
            _cache.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance;
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject view = LoadView(path);
                if (view != null || type != typeof(Object))
                {
                    return type == typeof(Object) || type == typeof(GameObject) ? view : view?.GetComponent(type);
                }
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                return Cached(path + "|text", () => LoadText(path));
            }
            if (IsArt(type))
            {
                return Cached(path + "|" + type.Name, () =>
                {
                    var art = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
                    art.name = path;
                    return art;
                });
            }
            return null;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            string dir = FindPath(path, "");
            if (dir == null || !Directory.Exists(dir))
            {
                return list.ToArray();
            }
            var files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                string rel = Path.GetRelativePath(EngineLoop.ResourcesRoot, file).Replace('\\', '/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                if (seen.Add(rel) && Load(rel, systemTypeInstance) is Object o && systemTypeInstance.IsInstanceOfType(o))
                {
                    list.Add(o);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// Returns at once without unloading anything, unlike Unity, which unloads assets that are
        /// no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        static bool IsArt(Type t)
        {
            return typeof(Texture).IsAssignableFrom(t) || t == typeof(Material) || t == typeof(Shader) || t == typeof(Mesh)
                || t == typeof(LightProbes) || t == typeof(AnimationClip);
        }

        static Object Cached(string key, Func<Object> load)
        {
            if (!_cache.TryGetValue(key, out Object o) || (!ReferenceEquals(o, null) && !o))
            {
                o = load();
                _cache[key] = o;
            }
            return o;
        }

        static GameObject LoadView(string path)
        {
            string key = path + "|view";
            if (_cache.TryGetValue(key, out Object o) && (ReferenceEquals(o, null) || o))
            {
                return (GameObject)o;
            }
            string file = FindPath(path, ".prefab");
            if (file == null)
            {
                _cache[key] = null;
                return null;
            }
            return Views.LoadAsset(file, view => _cache[key] = view);
        }

        static TextAsset LoadText(string path)
        {
            foreach (string ext in TextExtensions)
            {
                string file = FindPath(path, ext);
                if (file != null)
                {
                    return new TextAsset { name = Path.GetFileNameWithoutExtension(file), _bytes = File.ReadAllBytes(file) };
                }
            }
            return null;
        }

        internal static string FindPath(string path, string extension)
        {
            string exact = Path.Combine(EngineLoop.ResourcesRoot, path + extension);
            if (File.Exists(exact) || (extension.Length == 0 && Directory.Exists(exact)))
            {
                return exact;
            }
            string current = EngineLoop.ResourcesRoot;
            string[] parts = (path + extension).Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(current))
                {
                    return null;
                }
                string match = null;
                bool last = i == parts.Length - 1;
                foreach (string entry in Directory.EnumerateFileSystemEntries(current))
                {
                    if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase)
                        && (last ? File.Exists(entry) == (extension.Length > 0) : Directory.Exists(entry)))
                    {
                        match = entry;
                        break;
                    }
                }
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return parts.Length == 0 ? null : current;
        }
    }
}
