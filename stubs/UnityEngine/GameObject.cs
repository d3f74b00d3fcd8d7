// Stand-in for Unity's engine (UnityEngine): GameObject, with active state, components, tag, layer and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _inScene;
        internal bool _dontDestroy;

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            _inScene = inScene;
            EngineLoop.Register(this);
        }

        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || !_inScene)
                {
                    return false;
                }
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            _activeSelf = value;
            EngineLoop.RefreshTree(this);
        }

        public Camera camera => GetComponent<Camera>();
        public Collider collider => GetComponent<Collider>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = Attach(componentType);
            foreach (Component other in _components.ToArray())
            {
                if (other is MonoBehaviour mb)
                {
                    EngineLoop.Refresh(mb);
                }
            }
            return c;
        }

        internal Component Attach(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null)
                {
                    Attach(req.m_Type0 == typeof(Collider) ? typeof(BoxCollider) : req.m_Type0);
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb)
            {
                EngineLoop.Register(mb);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (Transform t = _transform._parent; t != null && !includeInactive; t = t._parent)
            {
                if (!t._gameObject._activeSelf)
                {
                    return list.ToArray();
                }
            }
            Collect(_transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            GameObject go = t._gameObject;
            if (!includeInactive && !go._activeSelf)
            {
                return;
            }
            foreach (Component c in go._components)
            {
                if (c is T tc)
                {
                    list.Add(tc);
                }
            }
            foreach (Transform child in t._children.ToArray())
            {
                Collect(child, includeInactive, list);
            }
        }


        public void SendMessage(string methodName)
        {
            Messages.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 0);
        }

        public void SendMessage(string methodName, object value)
        {
            Messages.Send(this, methodName, value, SendMessageOptions.RequireReceiver, 0);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messages.Send(this, methodName, null, options, 0);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Messages.Send(this, methodName, value, options, 0);
        }

        public void BroadcastMessage(string methodName)
        {
            Messages.Send(this, methodName, null, SendMessageOptions.RequireReceiver, 1);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            Messages.Send(this, methodName, parameter, SendMessageOptions.RequireReceiver, 1);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            Messages.Send(this, methodName, null, options, 1);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            Messages.Send(this, methodName, parameter, options, 1);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            Messages.Send(this, methodName, value, SendMessageOptions.RequireReceiver, -1);
        }

        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (go.name != first || !go.activeInHierarchy || (rooted && go._transform._parent != null))
                {
                    continue;
                }
                if (slash < 0)
                {
                    return go;
                }
                Transform found = go._transform.Find(path.Substring(slash + 1));
                if (found != null && found._gameObject.activeInHierarchy)
                {
                    return found._gameObject;
                }
            }
            return null;
        }


        /// <summary>
        /// A tag that is not defined just gives an empty array in this stub, unlike Unity, which
        /// throws a UnityException for a tag missing from the tag manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }
}
