/*
 * Shows a pressed-state texture while the "Background" child is held down. On click it plays an
 * optional AudioEmitter and then calls every handler registered through onButtonClick. Handlers
 * live in an ArrayList, which lets the add accessor drop duplicates.
 */
using UnityEngine;

using System.Collections;

public class UIButtonTextureOnClick : MonoBehaviour
{
    public GameObject TextureOnClick;

    public delegate void buttonEventHandler(GameObject go);

    private ArrayList _onButtonClick = new ArrayList();
    public event buttonEventHandler onButtonClick
    {
        add
        {
            // IndexOf compares delegates by equality, so subscribing the same handler twice keeps
            // only one entry.
            if (_onButtonClick.IndexOf(value) < 0)
            {
                EB.Debug.Log("Adding a button event handler");
                _onButtonClick.Add(value);
            }
        }

        remove
        {
            _onButtonClick.Remove(value);
        }
    }

    void Start()
    {
        GameObject backgroundObject = EB.Util.GetObjectExactMatch(gameObject, "Background");
        if (backgroundObject != null)
        {
            UIEventListener.Get(backgroundObject).onPress += ButtonPress;
            UIEventListener.Get(backgroundObject).onClick += ButtonClick;
        }
        if (TextureOnClick != null)
        {
            // The texture stays hidden until ButtonPress shows it for the length of a press.
            NGUITools.SetActive(TextureOnClick, false);
        }
        else
        {
            EB.Debug.LogError("Unable to add UIEventListener to TextureOnClick " + name, this);
        }
    }

    void ButtonPress(GameObject go, bool isPressed)
    {
        if (TextureOnClick != null)
            NGUITools.SetActive(TextureOnClick, isPressed);
    }

    void ButtonClick(GameObject go)
    {
        AudioEmitter emitter = GetComponent<AudioEmitter>();
        if (emitter != null)
        {
            emitter.Play();
        }
        // Handlers run from a snapshot, so one of them can subscribe or unsubscribe during the
        // callback without changing the ArrayList while it is being enumerated.
        ArrayList currentTemp = new ArrayList();
        foreach (object n in _onButtonClick)
        {
            currentTemp.Add(n);
        }

        foreach (buttonEventHandler n in currentTemp)
        {
            n(gameObject);
        }
    }
}
