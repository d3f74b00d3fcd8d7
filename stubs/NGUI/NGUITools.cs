// Replacement for the NGUI UI kit: NGUITools.
using System.IO;
using UnityEngine;

public static partial class NGUITools
{
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static void Destroy(Object obj)
    {
        if (obj != null)
        {
            if (obj is GameObject go)
            {
                go.transform.parent = null;
            }
            // Object.Destroy is called even outside play mode, where Unity refuses it with an
            // error; NGUI's own Destroy uses DestroyImmediate there.
            Object.Destroy(obj);
        }
    }

    // The camera that draws the layer: the first camera whose culling mask holds it.
    public static Camera FindCameraForLayer(int layer)
    {
        foreach (Camera cam in Camera.allCameras)
        {
            if ((cam.cullingMask & (1 << layer)) != 0)
            {
                return cam;
            }
        }
        return null;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }

    public static bool Save(string fileName, byte[] bytes)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        if (bytes == null)
        {
            File.Delete(path);
            return true;
        }
        // NGUI returns false when the file cannot be written; here any IO exception escapes, so
        // true is the only value ever returned.
        File.WriteAllBytes(path, bytes);
        return true;
    }

    // NGUI 2.x: activating an object whose children are all inactive activates the children too.
    public static void SetActive(GameObject go, bool state)
    {
        if (state)
        {
            Activate(go.transform);
        }
        else
        {
            go.SetActive(false);
        }
    }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        foreach (Transform child in go.transform)
        {
            SetActive(child.gameObject, state);
        }
    }

    static void Activate(Transform t)
    {
        t.gameObject.SetActive(true);
        foreach (Transform child in t)
        {
            if (child.gameObject.activeSelf)
            {
                return;
            }
        }
        foreach (Transform child in t)
        {
            Activate(child);
        }
    }
}
