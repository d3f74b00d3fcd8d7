// Stand-in for the Unity player: loads the first level "boot", runs frames and takes a person's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = Console.In;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--script" && i + 1 < args.Length)
            {
                input = new StreamReader(args[++i]);
            }
        }
        Start();
        string line;
        while ((line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            if (!Run(line, Console.Out))
            {
                break;
            }
        }
        return 0;
    }

    // As Unity does: the game's scripts are loaded, then the first level.
    public static void Start()
    {
        System.Reflection.Assembly.Load("Game");
        EngineLoop.LoadLevel("boot");
        EngineLoop.Frame();
    }

    // Carries out one command; false on quit.
    public static bool Run(string line, TextWriter output)
    {
        string[] parts = line.Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "frames":
                EngineLoop.RunFrames(int.Parse(arg));
                break;
            case "wait":
                EngineLoop.RunSeconds(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "screen":
                output.Write(DescribeScreen());
                break;
            case "tap":
            {
                GameObject go = FindActive(arg);
                if (go == null)
                {
                    output.WriteLine("no active object " + arg);
                    break;
                }
                Transform uiRoot = UIRootOf(go.transform);
                Collider collider = go.GetComponent<Collider>();
                bool own = collider != null;
                if (uiRoot != null && go.transform.parent != uiRoot && !own)
                {
                    collider = ButtonCollider(go);
                    go = collider != null ? collider.gameObject : go;
                }
                Action touch = null;
                if (uiRoot == null && Camera.main != null)
                {
                    // An object of the 3D world: a touch at its point on the screen.
                    Input.PressMouse(Camera.main.WorldToScreenPoint(go.transform.position));
                }
                else if (uiRoot != null && (collider == null || own && !collider.enabled))
                {
                    // A part of the UI that takes no tap: a touch on the screen at its point.
                    Input.PressMouse(uiRoot.GetComponentInChildren<Camera>().WorldToScreenPoint(go.transform.position));
                }
                else
                {
                    touch = () => Touch(go, () => UICamera.Tap(go), arg, output);
                }
                EngineLoop.Frame(touch);
                break;
            }
            case "drag":
            {
                // PATH FROM TO: FROM and TO are places across the object's collider, 0 at its left edge, 1 at its right.
                // On a phone it is also the finger's touch, over three frames; an object with no collider is then
                // swiped across the screen at its height.
                string[] words = arg.Split(' ');
                GameObject go = words.Length > 2 ? FindActive(string.Join(" ", words, 0, words.Length - 2)) : null;
                BoxCollider box = go != null ? go.GetComponent<BoxCollider>() : null;
                string from = words[words.Length - 2], to = words[words.Length - 1];
                bool phone = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
                if (box == null && (go == null || !phone))
                {
                    output.WriteLine("no collider " + arg);
                    break;
                }
                if (phone)
                {
                    Transform uiRoot = UIRootOf(go.transform);
                    Camera camera = uiRoot != null ? uiRoot.GetComponentInChildren<Camera>() : Camera.main;
                    Input.Swipe(ScreenPoint(camera, go, box, from), ScreenPoint(camera, go, box, to));
                }
                EngineLoop.Frame(box == null ? null : () => Touch(go, () => UICamera.Drag(go, Across(box, from), Across(box, to)), arg, output));
                if (phone)
                {
                    EngineLoop.RunFrames(2);
                }
                break;
            }
            case "press":
            case "release":
            {
                // A touch that goes down on the object and stays, or that lifts from it: OnPress(true) / OnPress(false).
                // As a tap, it needs an enabled collider.
                GameObject go = FindActive(arg);
                Collider collider = go != null ? go.GetComponent<Collider>() : null;
                if (collider == null || !collider.enabled)
                {
                    output.WriteLine("no active object with an enabled collider " + arg);
                    break;
                }
                EngineLoop.Frame(() => Touch(go, () => UICamera.Notify(go, "OnPress", parts[0] == "press"), arg, output));
                break;
            }
            case "type":
            {
                int split = arg.IndexOf(' ');
                GameObject go = FindActive(split < 0 ? arg : arg.Substring(0, split));
                UIInput field = go != null ? go.GetComponent<UIInput>() : null;
                if (field == null)
                {
                    output.WriteLine("no input field " + arg);
                    break;
                }
                EngineLoop.Frame(() =>
                {
                    field.text = split < 0 ? "" : arg.Substring(split + 1);
                    field.Submit();
                });
                break;
            }
            case "back":
                Input.PressKey(KeyCode.Escape);
                EngineLoop.Frame();
                break;
            case "quit":
                return false;
            default:
                output.WriteLine("commands: frames N, wait S, screen, tap PATH, drag PATH FROM TO, press PATH, release PATH, type PATH TEXT, back, quit");
                break;
        }
        return true;
    }

    // The collider of the button that a widget with none of its own belongs to: the one under it (a popup's button,
    // through its background), else its parent's, where the parent is that button: its own, or its ButtonScript's
    // Background's. One turned off takes the tap and presses nothing.
    static Collider ButtonCollider(GameObject go)
    {
        Collider[] under = go.GetComponentsInChildren<Collider>();
        foreach (Collider drawn in under)
        {
            if (drawn.enabled)
            {
                return drawn;
            }
        }
        if (under.Length > 0)
        {
            return under[0];
        }
        Transform parent = go.transform.parent;
        Collider collider = parent.GetComponent<Collider>();
        GameObject background = EB.Util.GetObjectExactMatch(parent.gameObject, "Background");
        if (collider == null && background != null && parent.GetComponent<ButtonScript>() != null)
        {
            collider = background.GetComponent<Collider>();
        }
        return collider;
    }

    static Vector3 Across(BoxCollider box, string place)
    {
        float x = (float.Parse(place, System.Globalization.CultureInfo.InvariantCulture) - 0.5f) * box.size.x;
        return box.transform.TransformPoint(box.center + new Vector3(x, 0, 0));
    }

    // A place on the screen: across the object's collider, or without one across the screen at the object's height.
    static Vector2 ScreenPoint(Camera camera, GameObject go, BoxCollider box, string place)
    {
        if (box != null)
        {
            return camera.WorldToScreenPoint(Across(box, place));
        }
        return new Vector2(float.Parse(place, System.Globalization.CultureInfo.InvariantCulture) * Screen.width, camera.WorldToScreenPoint(go.transform.position).y);
    }

    // A touch on a button, inside the frame: the button's own start-up may have turned its collider off, and a popup
    // opened over it takes the touch on its full-screen background.
    static void Touch(GameObject go, Action touch, string path, TextWriter output)
    {
        Collider collider = go.GetComponent<Collider>();
        GameObject cover = Cover(go);
        if (cover != null)
        {
            Transform view = cover.transform;
            while (view.parent.GetComponent<UIRoot>() == null)
            {
                view = view.parent;
            }
            output.WriteLine(path + " is under " + view.name + ": its background takes the touch");
            UICamera.Tap(cover);
        }
        else if (collider == null || collider.enabled)
        {
            touch();
        }
        else
        {
            output.WriteLine("no active object with an enabled collider " + path);
        }
    }

    // A full-screen background in a view that stands in front of the object's view under the UI root: one nearer to the
    // UI camera (a popup, over every screen), or as near and opened after it. The UI camera gives a touch anywhere on
    // the screen to that background's collider.
    static GameObject Cover(GameObject go)
    {
        Transform root = UIRootOf(go.transform);
        if (root == null)
        {
            return null;
        }
        Transform view = go.transform;
        while (view.parent != root)
        {
            view = view.parent;
        }
        float height = root.GetComponent<UIRoot>().manualHeight;
        bool after = false;
        for (int i = 0; i < root.childCount; i++)
        {
            float z = root.GetChild(i).localPosition.z;
            if (z < view.localPosition.z || z == view.localPosition.z && after)
            {
                foreach (BoxCollider box in root.GetChild(i).GetComponentsInChildren<BoxCollider>())
                {
                    if (box.enabled && box.size.y >= height && box.size.x >= height * Screen.width / Screen.height)
                    {
                        return box.gameObject;
                    }
                }
            }
            after |= root.GetChild(i) == view;
        }
        return null;
    }

    static Transform UIRootOf(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            if (t.GetComponent<UIRoot>() != null)
            {
                return t;
            }
        }
        return null;
    }

    public static string DescribeScreen()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject root in EngineLoop.RootObjects)
        {
            Describe(root.transform, root.name, sb);
        }
        return sb.ToString();
    }

    static void Describe(Transform t, string path, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        string what = null;
        UILabel label = t.GetComponent<UILabel>();
        UISprite sprite = t.GetComponent<UISprite>();
        UITexture texture = t.GetComponent<UITexture>();
        UISlider slider = t.GetComponent<UISlider>();
        if (slider != null)
        {
            what = "slider " + slider.sliderValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (label != null && label.enabled)
        {
            what = "\"" + label.processedText + "\"";
        }
        else if (sprite != null && sprite.enabled)
        {
            what = "sprite " + sprite.spriteName;
        }
        else if (texture != null && texture.enabled && texture.mainTexture != null)
        {
            what = "texture " + texture.mainTexture.name;
        }
        // The alpha a player sees: the widget's times that of the panels above it.
        UIWidget widget = t.GetComponent<UIWidget>();
        if (what != null && widget != null)
        {
            float alpha = widget.alpha;
            for (Transform above = t; above != null; above = above.parent)
            {
                UIPanel panel = above.GetComponent<UIPanel>();
                alpha *= panel != null ? panel.alpha : 1f;
            }
            if (alpha < 1f)
            {
                what += " alpha " + alpha.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        Collider collider = t.GetComponent<Collider>();
        bool tappable = collider != null && collider.enabled;
        if (what != null || tappable)
        {
            sb.Append(tappable ? "[tap] " : "      ").Append(path);
            if (what != null)
            {
                sb.Append("  ").Append(what);
            }
            sb.AppendLine();
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            Describe(child, path + "/" + child.name, sb);
        }
    }

    // An active object by its full path from a root, or else by its name; "PATH#N" picks the Nth of several alike.
    public static GameObject FindActive(string pathOrName)
    {
        int index = 1;
        int hash = pathOrName.LastIndexOf('#');
        if (hash > 0 && int.TryParse(pathOrName.Substring(hash + 1), out index))
        {
            pathOrName = pathOrName.Substring(0, hash);
        }
        List<GameObject> byPath = new List<GameObject>();
        List<GameObject> byName = new List<GameObject>();
        foreach (GameObject root in EngineLoop.RootObjects)
        {
            Find(root.transform, root.name, pathOrName, byPath, byName);
        }
        List<GameObject> found = byPath.Count > 0 ? byPath : byName;
        return index >= 1 && index <= found.Count ? found[index - 1] : null;
    }

    static void Find(Transform t, string path, string wanted, List<GameObject> byPath, List<GameObject> byName)
    {
        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }
        if (path == wanted || path.EndsWith("/" + wanted) && wanted.Contains("/"))
        {
            byPath.Add(t.gameObject);
        }
        else if (t.name == wanted)
        {
            byName.Add(t.gameObject);
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            Find(child, path + "/" + child.name, wanted, byPath, byName);
        }
    }
}
