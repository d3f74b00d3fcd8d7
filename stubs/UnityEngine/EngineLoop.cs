// Stand-in for Unity's engine (UnityEngine): EngineLoop, the stand-in's own driver doing the Unity player's frame loop.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static string _pendingLevel;
        static System.Action _touch;
        static bool _inFrame;

        public static string ResourcesRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static IEnumerable<GameObject> RootObjects
        {
            get
            {
                foreach (GameObject go in AllObjects())
                {
                    if (go._transform._parent == null)
                    {
                        yield return go;
                    }
                }
            }
        }

        internal static List<GameObject> AllObjects()
        {
            return _objects.FindAll(go => go._inScene && !go._destroyed);
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            RemoveRef(_objects, go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            _behaviours.Add(mb);
        }

        public static void LoadLevel(string name)
        {
            if (_inFrame)
            {
                _pendingLevel = name;
                return;
            }
            foreach (GameObject go in new List<GameObject>(RootObjects))
            {
                if (!go._dontDestroy)
                {
                    DestroyNow(go);
                }
            }
            Time._levelLoadTime = Time.time;
            Views.LoadLevel(name);
        }

        // A frame in which the player's touch, if any, reaches the UI as NGUI's UICamera reads it in its Update: after
        // the frame's start-up calls, so a screen that appeared last frame has set up its buttons.
        public static void Frame(System.Action touch)
        {
            _touch = touch;
            Frame();
        }

        public static void Frame()
        {
            _inFrame = true;
            try
            {
                Time.Advance();
                Input.BeginFrame();
                RunStarts();
                System.Action touch = _touch;
                _touch = null;
                touch?.Invoke();
                // FixedUpdate, the physics step and fixed-update coroutines run exactly once per
                // frame here whenever time runs. Unity instead runs as many fixed steps as the
                // elapsed time holds, which can be none or several in one frame.
                if (Time.timeScale > 0f)
                {
                    Each("FixedUpdate");
                    Physics.Step();
                    Scheduler.Run(Scheduler.Wait.FixedUpdate);
                }
                Each("Update");
                Scheduler.RunInvokes();
                Scheduler.Run(Scheduler.Wait.Frame);
                Each("LateUpdate");
                Scheduler.Run(Scheduler.Wait.EndOfFrame);
                while (_pendingDestroy.Count > 0)
                {
                    Object o = _pendingDestroy[0];
                    _pendingDestroy.RemoveAt(0);
                    DestroyNow(o);
                }
            }
            finally
            {
                _inFrame = false;
            }
            if (_pendingLevel != null)
            {
                string level = _pendingLevel;
                _pendingLevel = null;
                LoadLevel(level);
            }
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        public static void RunSeconds(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds - 1e-4f;
            while (Time.realtimeSinceStartup < end)
            {
                Frame();
            }
        }

        public static void Reset()
        {
            _inFrame = false;
            _pendingLevel = null;
            _pendingDestroy.Clear();
            foreach (GameObject go in new List<GameObject>(RootObjects))
            {
                DestroyNow(go);
            }
            _objects.Clear();
            _behaviours.Clear();
            Scheduler.Clear();
            Resources.ClearCache();
            Time.Reset();
            Random.Reset();
            Social.Reset();
        }

        static bool Runnable(MonoBehaviour mb)
        {
            return !mb._destroyed && mb._awoken && mb.enabled && mb._gameObject.activeInHierarchy;
        }

        // As Unity's delayed start-up calls: one pass a frame over the behaviours due before it began; what a Start
        // creates starts on the next frame.
        static void RunStarts()
        {
            foreach (MonoBehaviour mb in _behaviours.FindAll(mb => !mb._started && Runnable(mb)))
            {
                if (!mb._started && Runnable(mb))
                {
                    mb._started = true;
                    Messages.CallLifecycle(mb, "Start");
                }
            }
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._started && Runnable(mb))
                {
                    Messages.CallLifecycle(mb, message);
                }
            }
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb._destroyed)
            {
                return;
            }
            bool active = mb._gameObject.activeInHierarchy;
            if (active && !mb._awoken)
            {
                mb._awoken = true;
                Messages.CallLifecycle(mb, "Awake");
                if (mb._destroyed)
                {
                    return;
                }
                active = mb._gameObject.activeInHierarchy;
            }
            bool enable = active && mb.enabled && mb._awoken;
            if (enable && !mb._onEnabled)
            {
                mb._onEnabled = true;
                Messages.CallLifecycle(mb, "OnEnable");
            }
            else if (!enable && mb._onEnabled)
            {
                mb._onEnabled = false;
                Messages.CallLifecycle(mb, "OnDisable");
            }
            if (!active)
            {
                Scheduler.Stop(mb, c => true);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Refresh(mb);
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                RefreshTree(child._gameObject);
            }
        }

        internal static void SetInScene(GameObject go)
        {
            go._inScene = true;
            foreach (Transform child in go._transform._children)
            {
                SetInScene(child._gameObject);
            }
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (!obj)
            {
                return;
            }
            // Outside a frame the object is destroyed at once. Unity always puts Destroy off until
            // after the current update loop, so code that runs between frames here sees the object
            // gone sooner.
            if (immediate || !_inFrame)
            {
                DestroyNow(obj);
            }
            else if (!_pendingDestroy.Contains(obj))
            {
                _pendingDestroy.Add(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DisableTree(go);
                DestroyTree(go);
                if (go._transform._parent != null)
                {
                    RemoveRef(go._transform._parent._children, go._transform);
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb._onEnabled)
                    {
                        mb._onEnabled = false;
                        Messages.CallLifecycle(mb, "OnDisable");
                    }
                    EndBehaviour(mb);
                }
                c._destroyed = true;
                RemoveRef(c._gameObject._components, c);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        static void DisableTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && mb._onEnabled && !mb._destroyed)
                {
                    mb._onEnabled = false;
                    Messages.CallLifecycle(mb, "OnDisable");
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                DisableTree(child._gameObject);
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go._destroyed)
            {
                return;
            }
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb._destroyed)
                {
                    EndBehaviour(mb);
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                DestroyTree(child._gameObject);
            }
            foreach (Component c in go._components)
            {
                c._destroyed = true;
            }
            go._destroyed = true;
            RemoveRef(_objects, go);
        }

        static void EndBehaviour(MonoBehaviour mb)
        {
            Scheduler.Stop(mb, c => true);
            Scheduler.CancelInvoke(mb);
            if (mb._awoken)
            {
                Messages.CallLifecycle(mb, "OnDestroy");
            }
            mb._destroyed = true;
            RemoveRef(_behaviours, mb);
        }

        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0)
            {
                list.RemoveAt(i);
            }
        }

        internal static void LogException(Exception e)
        {
            Console.Error.WriteLine(e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }
    }
}
