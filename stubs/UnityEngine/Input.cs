// Stand-in for Unity's engine (UnityEngine): Input, answering as a desktop with no touch or mouse presses; keys only as the player presses them.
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

        internal static void BeginFrame()
        {
            _down.Clear();
            _down.UnionWith(_pressed);
            _pressed.Clear();
        }

        public static int touchCount => 0;
        public static Vector3 mousePosition => Vector3.zero;
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;

        public static Touch GetTouch(int index)
        {
            return default(Touch);
        }

        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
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
