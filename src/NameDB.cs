using System;
using UnityEngine;

// Names shown for other drivers, one a line in the "NameDB" text asset; read again when the
// language changes.
public static class NameDB
{
    static string[] _names = new string[0];

    public static void Initialize()
    {
        TextAsset asset = EB.Assets.Load<TextAsset>("NameDB");
        _names = asset != null ? asset.text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries) : new string[0];
        EB.Debug.Log("NameDB: " + _names.Length + " names");
    }
}
