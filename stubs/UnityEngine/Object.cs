// Stand-in for Unity's engine (UnityEngine): Object, the base of every engine object.
using System;

namespace UnityEngine
{
    public partial class Object
    {
        /// <summary>
        /// Gives Unity-style null semantics: a destroyed object equals null and converts to false,
        /// and otherwise only reference identity counts. Cloning, destruction and lookup forward to
        /// Cloner and EngineLoop.
        /// </summary>
        internal bool _destroyed;
        string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is Object other ? this == other : o == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }


        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.IsDestroyed;
        }

        internal virtual bool IsDestroyed => _destroyed;

        internal virtual Object CloneAsset()
        {
            return (Object)MemberwiseClone();
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            EngineLoop.Destroy(obj, false);
        }

        public static void DestroyImmediate(Object obj)
        {
            EngineLoop.Destroy(obj, true);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject._dontDestroy = true;
            }
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        internal static Object[] FindObjectsOfType(Type type)
        {
            var list = new System.Collections.Generic.List<Object>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    list.Add(go);
                }
                foreach (Component c in go._components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        list.Add(c);
                    }
                }
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// Only three members here, while Unity's HideFlags has more, among them None, and gives
    /// DontSave and HideAndDontSave other values.
    /// </summary>
    public enum HideFlags
    {
        DontSave = 4,
        NotEditable = 8,
        HideAndDontSave = 13
    }
}
