// Replacement for the NGUI UI kit: UICamera (delivers touches to the UI as messages: OnPress, OnClick, OnSelect, OnDrag).
using System.Collections.Generic;
using UnityEngine;

public partial class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject current;
    }

    public delegate void OnCustomInput();

    static readonly List<UICamera> _list = new List<UICamera>();
    static readonly Dictionary<int, MouseOrTouch> _touches = new Dictionary<int, MouseOrTouch>();
    static GameObject _selected;

    public static OnCustomInput onCustomInput;
    public static MouseOrTouch currentTouch;
    public static GameObject hoveredObject;
    public static RaycastHit lastHit;
    public static bool fullScreen;

    public static Camera mainCamera => _list.Count > 0 ? _list[0].GetComponent<Camera>() : null;

    // Selecting an object tells the old one OnSelect(false) and the new one OnSelect(true).
    public static GameObject selectedObject
    {
        get { return _selected; }
        set
        {
            if (_selected == value)
            {
                return;
            }
            GameObject old = _selected;
            _selected = value;
            Notify(old, "OnSelect", false);
            Notify(value, "OnSelect", true);
        }
    }

    void OnEnable()
    {
        _list.Add(this);
    }

    void OnDisable()
    {
        _list.Remove(this);
    }

    void Update()
    {
        if (_list.Count > 0 && _list[0] == this && onCustomInput != null)
        {
            onCustomInput();
        }
    }

    // A tap on the object's collider, as a touch that goes down and up at its point without moving:
    // it is pressed, selected, released and clicked. Needs an active object with an enabled collider.
    public static void Tap(GameObject go)
    {
        if (go != null)
        {
            Drag(go, go.transform.position, go.transform.position);
        }
    }

    // A touch that goes down on the object's collider at one world point, moves to another and goes up: it is
    // pressed, selected, dragged and released, each with lastHit at the touch's point; one that does not move is clicked.
    public static void Drag(GameObject go, Vector3 from, Vector3 to)
    {
        Collider col = go != null && go.activeInHierarchy ? go.GetComponent<Collider>() : null;
        if (col == null || !col.enabled)
        {
            return;
        }
        currentTouch = GetTouch(-1);
        currentTouch.current = hoveredObject = go;
        lastHit.point = from;
        Notify(go, "OnPress", true);
        selectedObject = go;
        if (from != to)
        {
            lastHit.point = to;
            Notify(go, "OnDrag", new Vector2(to.x - from.x, to.y - from.y));
        }
        Notify(go, "OnPress", false);
        if (from == to)
        {
            Notify(go, "OnClick", null);
        }
        currentTouch = null;
    }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null)
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static MouseOrTouch GetTouch(int id)
    {
        if (!_touches.TryGetValue(id, out MouseOrTouch touch))
        {
            _touches[id] = touch = new MouseOrTouch();
        }
        return touch;
    }

    // What the UI cameras see at a screen position: the nearest enabled collider along the ray.
    public static bool Raycast(Vector3 inPos, ref RaycastHit hit)
    {
        foreach (UICamera ui in _list)
        {
            Camera cam = ui.GetComponent<Camera>();
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(inPos), out hit, float.MaxValue))
            {
                return true;
            }
        }
        return false;
    }

    public static void ForceFullScreen(bool force)
    {
        fullScreen = force;
    }
}
