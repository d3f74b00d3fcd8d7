// Stand-in for Unity's engine (UnityEngine): views, the plain JSON form of prefabs and levels, built into GameObject trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Builds GameObject trees from JSON view files, a path Unity does not have: Unity loads
    /// prefabs and scenes from its own serialized asset formats.
    /// </summary>
    internal static class Views
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        internal static GameObject LoadAsset(string file, Action<GameObject> register)
        {
            var pending = new List<(Component, JsonElement)>();
            using JsonDocument doc = Parse(file);
            GameObject root = Build(doc.RootElement, null, pending, Path.GetFileNameWithoutExtension(file));
            register(root);
            foreach (var (c, fields) in pending)
            {
                SetFields(c, fields, root);
            }
            return root;
        }

        internal static void LoadLevel(string name)
        {
            string file = Resources.FindPath("Levels/" + name, ".prefab");
            if (file == null)
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded: no view Levels/" + name + ".prefab");
                return;
            }
            var pending = new List<(Component, JsonElement)>();
            GameObject root;
            using (JsonDocument doc = Parse(file))
            {
                root = Build(doc.RootElement, null, pending, name);
                foreach (var (c, fields) in pending)
                {
                    SetFields(c, fields, root);
                }
            }
            var roots = new List<GameObject> { root };
            if (root._components.Count == 1)
            {
                roots.Clear();
                foreach (Transform child in root._transform._children)
                {
                    child._parent = null;
                    roots.Add(child._gameObject);
                }
                root._transform._children.Clear();
                root._destroyed = true;
                EngineLoop.Unregister(root);
            }
            foreach (GameObject go in roots)
            {
                EngineLoop.SetInScene(go);
            }
            foreach (GameObject go in roots)
            {
                EngineLoop.RefreshTree(go);
            }
        }

        static JsonDocument Parse(string file)
        {
            return JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        }

        static GameObject Build(JsonElement e, Transform parent, List<(Component, JsonElement)> pending, string fallbackName)
        {
            var go = new GameObject(e.TryGetProperty("name", out JsonElement n) ? n.GetString() : fallbackName, false);
            if (e.TryGetProperty("active", out JsonElement a))
            {
                go._activeSelf = a.GetBoolean();
            }
            if (e.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (e.TryGetProperty("layer", out JsonElement layer))
            {
                go.layer = layer.GetInt32();
            }
            Transform t = go._transform;
            if (e.TryGetProperty("position", out JsonElement pos))
            {
                t._localPosition = (Vector3)Convert(pos, typeof(Vector3), null);
            }
            if (e.TryGetProperty("rotation", out JsonElement rot))
            {
                t._localRotation = Quaternion.Euler((Vector3)Convert(rot, typeof(Vector3), null));
            }
            if (e.TryGetProperty("scale", out JsonElement scale))
            {
                t._localScale = (Vector3)Convert(scale, typeof(Vector3), null);
            }
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            if (e.TryGetProperty("components", out JsonElement comps))
            {
                foreach (JsonElement ce in comps.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogError("View " + go.name + ": unknown component type '" + typeName + "'");
                        continue;
                    }
                    Component c = type == typeof(Transform) ? t
                        : type.Namespace == "UnityEngine" && go.GetComponent(type) != null ? go.GetComponent(type) : go.Attach(type);
                    if (ce.TryGetProperty("fields", out JsonElement fields))
                    {
                        pending.Add((c, fields.Clone()));
                    }
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement ch in children.EnumerateArray())
                {
                    Build(ch, t, pending, "GameObject");
                }
            }
            return go;
        }

        static void SetFields(object target, JsonElement fields, GameObject root)
        {
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo f = FindField(target.GetType(), p.Name);
                try
                {
                    if (f != null)
                    {
                        f.SetValue(target, Convert(p.Value, f.FieldType, root));
                    }
                    else if (target.GetType().GetProperty(p.Name) is PropertyInfo prop && prop.CanWrite)
                    {
                        prop.SetValue(target, Convert(p.Value, prop.PropertyType, root));
                    }
                    else
                    {
                        Debug.LogError("View " + root.name + ": " + target.GetType().Name + " has no field '" + p.Name + "'");
                    }
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is ArgumentException)
                {
                    Debug.LogError("View " + root.name + ": bad value for " + target.GetType().Name + "." + p.Name + ": " + ex.Message);
                }
            }
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Flags);
                if (f != null && !f.IsStatic)
                {
                    return f;
                }
            }
            return null;
        }

        static object Convert(JsonElement v, Type t, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            }
            if (t == typeof(bool))
            {
                return v.GetBoolean();
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return System.Convert.ChangeType(v.GetDecimal(), t, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (t == typeof(object))
            {
                return v.ValueKind == JsonValueKind.String ? v.GetString() : (object)v.GetRawText();
            }
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Rect)
                || t == typeof(Quaternion))
            {
                var n = new List<float>();
                foreach (JsonElement x in v.EnumerateArray())
                {
                    n.Add(x.GetSingle());
                }
                float At(int i, float d) => i < n.Count ? n[i] : d;
                if (t == typeof(Vector2))
                {
                    return new Vector2(At(0, 0f), At(1, 0f));
                }
                if (t == typeof(Vector3))
                {
                    return new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
                }
                if (t == typeof(Vector4))
                {
                    return new Vector4(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
                }
                if (t == typeof(Rect))
                {
                    return new Rect(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
                }
                if (t == typeof(Quaternion))
                {
                    return n.Count == 4 ? new Quaternion(n[0], n[1], n[2], n[3]) : Quaternion.Euler(At(0, 0f), At(1, 0f), At(2, 0f));
                }
                return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                string path = v.GetString();
                if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    Transform found = path == "" || path == "." ? root._transform : root._transform.Find(path);
                    GameObject go = found != null ? found._gameObject : Resources.Load(path, typeof(GameObject)) as GameObject;
                    if (go == null)
                    {
                        Debug.LogError("View " + root.name + ": '" + path + "' is neither a child nor a view");
                        return null;
                    }
                    return t == typeof(GameObject) ? go : go.GetComponent(t);
                }
                return Resources.Load(path, t);
            }
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                var list = new List<object>();
                foreach (JsonElement x in v.EnumerateArray())
                {
                    list.Add(Convert(x, et, root));
                }
                Array array = Array.CreateInstance(et, list.Count);
                for (int i = 0; i < list.Count; i++)
                {
                    array.SetValue(list[i], i);
                }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement x in v.EnumerateArray())
                {
                    list.Add(Convert(x, t.GetGenericArguments()[0], root));
                }
                return list;
            }
            object obj = Activator.CreateInstance(t, true);
            SetFields(obj, v, root);
            return obj;
        }

        internal static Type FindType(string name)
        {
            if (_types.TryGetValue(name, out Type found))
            {
                return found;
            }
            for (int pass = 0; pass < 2 && found == null; pass++)
            {
                if (pass == 1)
                {
                    LoadReferencedAssemblies();
                }
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type t = asm.GetType(name);
                    if (t != null)
                    {
                        found = t;
                        break;
                    }
                    if (found == null && !name.Contains("."))
                    {
                        foreach (Type x in SafeTypes(asm))
                        {
                            if (x.Name == name && !x.IsNested)
                            {
                                found = x;
                                break;
                            }
                        }
                    }
                }
            }
            _types[name] = found;
            return found;
        }

        static Type[] SafeTypes(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, x => x != null);
            }
        }

        static void LoadReferencedAssemblies()
        {
            var names = new HashSet<string>();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                names.Add(asm.GetName().Name);
            }
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (AssemblyName r in asm.GetReferencedAssemblies())
                {
                    if (names.Add(r.Name) && !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft"))
                    {
                        try
                        {
                            Assembly.Load(r);
                        }
                        catch (IOException)
                        {
                        }
                    }
                }
            }
        }
    }
}
