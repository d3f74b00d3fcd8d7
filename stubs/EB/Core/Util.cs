// Replacement for the studio's EB framework: EB.Util, object and component search in a GameObject's subtree.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace EB
{
    public static partial class Util
    {
        public static Vector2 ScreenSize
        {
            get { return new Vector2(Screen.width, Screen.height); }
        }

        public static GameObject GetObjectExactMatch(this GameObject root, string name)
        {
            return Search(root, name, true, true);
        }

        public static GameObject GetObject(GameObject root, string name, bool includeInactive = false)
        {
            return Search(root, name, false, includeInactive);
        }

        public static GameObject[] GetObjects(this GameObject root, string name)
        {
            var found = new List<GameObject>();
            Walk(root, go =>
            {
                if (go.name.Contains(name))
                {
                    found.Add(go);
                }
                return false;
            });
            return found.ToArray();
        }

        public static T FindComponent<T>(this GameObject root) where T : Component
        {
            T found = null;
            Walk(root, go => (found = go.GetComponent<T>()) != null);
            return found;
        }

        public static T[] FindAllComponents<T>(GameObject root) where T : Component
        {
            var found = new List<T>();
            Walk(root, go =>
            {
                found.AddRange(go.GetComponents<T>());
                return false;
            });
            return found.ToArray();
        }

        public static void SetLayerRecursive(GameObject root, int layer)
        {
            Walk(root, go =>
            {
                go.layer = layer;
                return false;
            });
        }

        public static T[] GetEnumValues<T>()
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        public static Color ColourFromString(object value, Color defaultColour)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim().TrimStart('#');
            if ((text.Length == 6 || text.Length == 8) && uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgba))
            {
                if (text.Length == 6)
                {
                    rgba = (rgba << 8) | 0xFF;
                }
                return new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f);
            }
            return defaultColour;
        }

        static GameObject Search(GameObject root, string name, bool exact, bool includeInactive)
        {
            GameObject found = null;
            Walk(root, go =>
            {
                if ((exact ? go.name == name : go.name.Contains(name)) && (includeInactive || go.activeInHierarchy))
                {
                    found = go;
                }
                return found != null;
            });
            return found;
        }

        // Depth-first over root and its descendants, inactive ones included; stops when visit returns true.
        static bool Walk(GameObject go, Func<GameObject, bool> visit)
        {
            if (go == null)
            {
                return false;
            }
            if (visit(go))
            {
                return true;
            }
            Transform t = go.transform;
            for (int i = 0; i < t.childCount; i++)
            {
                if (Walk(t.GetChild(i).gameObject, visit))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
