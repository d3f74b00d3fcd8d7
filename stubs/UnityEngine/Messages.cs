// Stand-in for Unity's engine (UnityEngine): script messages found and called by name (SendMessage and the lifecycle).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Finds script methods by name through reflection and calls them for SendMessage, name-started
    /// coroutines, Invoke and lifecycle messages. Candidates walks from the script's type up to
    /// MonoBehaviour and keeps methods with at most one parameter, skipping overrides of a method
    /// it already found, then caches the result per type and name. FindMethod prefers a
    /// one-parameter match when a value is given and a parameterless one otherwise. Call logs any
    /// exception and returns null, and a returned IEnumerator is started as a coroutine.
    /// </summary>
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> _cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Candidates(Type type, string name)
        {
            if (_cache.TryGetValue((type, name), out MethodInfo[] found))
            {
                return found;
            }
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                        && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                    {
                        list.Add(m);
                    }
                }
            }
            found = list.ToArray();
            _cache[(type, name)] = found;
            return found;
        }

        internal static MethodInfo FindMethod(Type type, string name, object value, bool hasValue)
        {
            MethodInfo none = null, one = null;
            foreach (MethodInfo m in Candidates(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    none = none ?? m;
                }
                else if (value == null ? !ps[0].ParameterType.IsValueType || hasValue : ps[0].ParameterType.IsInstanceOfType(value))
                {
                    one = one ?? m;
                }
            }
            return hasValue ? one ?? none : none ?? one;
        }

        internal static MethodInfo Lifecycle(Type type, string name)
        {
            foreach (MethodInfo m in Candidates(type, name))
            {
                if (m.GetParameters().Length == 0)
                {
                    return m;
                }
            }
            return null;
        }

        internal static object Call(MonoBehaviour target, MethodInfo m, object value)
        {
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                EngineLoop.LogException(e);
            }
            return null;
        }

        internal static bool CallLifecycle(MonoBehaviour target, string name)
        {
            MethodInfo m = Lifecycle(target.GetType(), name);
            if (m == null)
            {
                return false;
            }
            if (Call(target, m, null) is IEnumerator e && target)
            {
                target.StartCoroutine(e);
            }
            return true;
        }

        internal static void Send(GameObject go, string name, object value, SendMessageOptions options, int direction)
        {
            var targets = new List<GameObject>();
            if (direction < 0)
            {
                for (Transform t = go._transform; t != null; t = t._parent)
                {
                    targets.Add(t._gameObject);
                }
            }
            else if (direction > 0)
            {
                AddTree(go, targets);
            }
            else
            {
                targets.Add(go);
            }
            bool received = false;
            foreach (GameObject target in targets)
            {
                if (!target.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in target._components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb)
                    {
                        MethodInfo m = FindMethod(mb.GetType(), name, value, value != null);
                        if (m != null)
                        {
                            received = true;
                            if (Call(mb, m, value) is IEnumerator e && mb)
                            {
                                mb.StartCoroutine(e);
                            }
                        }
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + name + " has no receiver!");
            }
        }

        static void AddTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go._transform._children)
            {
                AddTree(child._gameObject, list);
            }
        }
    }
}
