// Stand-in for Unity's engine (UnityEngine): Input: keys, mouse presses and a phone's touches only as the player makes them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        public static void PressKey(KeyCode key)
        {
            _pressed.Add(key);
        }

        static Vector3? _press;
        static bool _mouseDown;

        // A press of the mouse button at a screen point, for the next frame (the Player's tap on a 3D object).
        public static void PressMouse(Vector3 screenPosition)
        {
            _press = screenPosition;
        }

        static readonly Queue<Touch> _touches = new Queue<Touch>();
        static Touch? _touch;

        // A finger on a phone's screen over the next three frames: down at one screen point, moved to another, lifted
        // (the Player's drag on a phone).
        public static void Swipe(Vector2 from, Vector2 to)
        {
            _touches.Enqueue(new Touch { position = from, phase = TouchPhase.Began });
            _touches.Enqueue(new Touch { position = to, deltaPosition = to - from, deltaTime = Time.deltaTime, phase = TouchPhase.Moved });
            _touches.Enqueue(new Touch { position = to, phase = TouchPhase.Ended });
        }

        internal static void BeginFrame()
        {
            _touch = _touches.Count > 0 ? _touches.Dequeue() : (Touch?)null;
            _down.Clear();
            _down.UnionWith(_pressed);
            _pressed.Clear();
            _mouseDown = _press.HasValue;
            if (_press.HasValue)
            {
                mousePosition = _press.Value;
            }
            _press = null;
        }

        public static int touchCount => _touch.HasValue ? 1 : 0;
        public static Vector3 mousePosition { get; private set; }
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;

        public static Touch GetTouch(int index)
        {
            return index == 0 && _touch.HasValue ? _touch.Value : default(Touch);
        }

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetMouseButton(int button) => button == 0 && _mouseDown;
        public static bool GetMouseButtonDown(int button) => button == 0 && _mouseDown;
    }

    public partial struct Touch
    {
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public float deltaTime { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Ended,
        Canceled
    }

    public enum DeviceOrientation
    {
        Unknown,
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    public enum KeyCode
    {
        Escape = 27,
        B = 98,
        G = 103,
        H = 104,
        P = 112,
        R = 114,
        S = 115,
        U = 117,
        V = 118,
        W = 119
    }
}
