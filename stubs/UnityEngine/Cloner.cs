// Stand-in for Unity's engine (UnityEngine): Instantiate, cloning a GameObject tree with its serialized fields (references inside the tree remapped to the clones).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy._destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root = CopyNode(source, null, map, pairs);
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map, 0);
            }
            root.name = source.name + "(Clone)";
            if (position.HasValue)
            {
                root._transform._localPosition = position.Value;
                root._transform._localRotation = rotation.Value;
            }
            EngineLoop.SetInScene(root);
            EngineLoop.RefreshTree(root);
            return original is Component ? (Object)map[original] : root;
        }

        static GameObject CopyNode(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, false)
            {
                tag = src.tag,
                layer = src.layer,
                isStatic = src.isStatic,
                _activeSelf = src._activeSelf
            };
            Transform st = src._transform, dt = dst._transform;
            dt._localPosition = st._localPosition;
            dt._localRotation = st._localRotation;
            dt._localScale = st._localScale;
            if (parent != null)
            {
                dt._parent = parent;
                parent._children.Add(dt);
            }
            map[src] = dst;
            map[st] = dt;
            foreach (Component c in src._components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = dst;
                dst._components.Add(copy);
                if (copy is MonoBehaviour mb)
                {
                    EngineLoop.Register(mb);
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st._children)
            {
                CopyNode(child._gameObject, dt, map, pairs);
            }
            return dst;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (!t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (IsSerialized(f))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                    }
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            Type t = v.GetType();
            // Values nested deeper than this are shared with the original instead of copied in
            // this stub. Unity copies serialized data down to its own depth limit and drops what
            // lies below it.
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Namespace == "UnityEngine") || depth > 7)
            {
                return v;
            }
            if (v is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            object obj = Activator.CreateInstance(t, true);
            CopyFields(v, obj, map, depth + 1);
            return obj;
        }
    }
}
