// Replacement for the studio's EB framework: EB.Assets, asset loading over UnityEngine.Resources and level loading.
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace EB
{
    public static partial class Assets
    {
        public static bool IsLoadingScene { get; private set; }

        public static UnityEngine.Object Load(string path)
        {
            return Resources.Load(path);
        }

        public static UnityEngine.Object Load(string path, Type type)
        {
            return Resources.Load(path, type);
        }

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            return Resources.Load(path, typeof(T)) as T;
        }

        public static UnityEngine.Object[] LoadAll(string path, Type type)
        {
            return Resources.LoadAll(path, type);
        }

        public static Coroutine LoadAsync(string path, Type type, Action<UnityEngine.Object> callback)
        {
            return Coroutines.Run(DoLoadAsync(path, type, callback));
        }

        static IEnumerator DoLoadAsync(string path, Type type, Action<UnityEngine.Object> callback)
        {
            yield return null;
            callback(Resources.Load(path, type));
        }

        public static Coroutine LoadPacks(bool required, Action<bool> callback)
        {
            return Coroutines.Run(DoLoadPacks(callback));
        }

        static IEnumerator DoLoadPacks(Action<bool> callback)
        {
            yield return null;
            callback(Directory.Exists(EngineLoop.ResourcesRoot));
        }

        public static Coroutine ForceLoadLevel(string name)
        {
            return Coroutines.Run(DoLoadLevel(name));
        }

        static IEnumerator DoLoadLevel(string name)
        {
            IsLoadingScene = true;
            yield return null;
            EngineLoop.LoadLevel(name);
            yield return null;
            IsLoadingScene = false;
        }

        public static void Unload(object asset)
        {
            if (asset is UnityEngine.Object obj && !(obj is GameObject) && !(obj is Component))
            {
                Resources.UnloadAsset(obj);
            }
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return Resources.UnloadUnusedAssets();
        }

        public static void FlushAllAndUnload()
        {
            Resources.UnloadUnusedAssets();
        }

        public static void FixupEditorMaterials(GameObject obj)
        {
            // Editor-only material fix-up; a player build has nothing to fix.
        }

        public static string FindDiskAsset(string name)
        {
            string root = EngineLoop.ResourcesRoot;
            if (!Directory.Exists(root))
            {
                return null;
            }
            foreach (string file in Directory.EnumerateFiles(root, Path.GetFileName(name) + ".*", SearchOption.AllDirectories))
            {
                if (file.EndsWith(".png") || file.EndsWith(".jpg"))
                {
                    return "file://" + file;
                }
            }
            return null;
        }
    }
}
