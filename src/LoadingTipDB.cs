/*
 * Builds a static list of tip keys that the localizer actually has and hands out one of them at
 * random. Initialize fills the list only once, and the getters draw from whatever it holds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class LoadingTipDB
{
    private static readonly string GENERIC_TIP_PREFIX = "ID_UI_TIP_";
    private static readonly string GENERIC_TIP_PREFIX_FB = "ID_UI_TIP_FB";
    private static readonly int MAX_TIPS = 45;

    private static List< string > _tipIdList = new List< string >();

    private static bool _initialized = false;

    public static void Initialize()
    {
        if (_initialized) return;

        _tipIdList.Clear();

        LoadTips();

        _initialized = true;
    }

    private static void LoadTips()
    {
        for (int i = 0; i < MAX_TIPS; ++i)
        {
            // The {0:00} format pads to two digits, so the probed keys run from ID_UI_TIP_00 to
            // ID_UI_TIP_44. Numbers the localizer lacks are skipped, so the list holds only
            // existing keys and has no gaps.
            string generic_tip = GENERIC_TIP_PREFIX + string.Format("{0:00}", i);
            if (EB.Localizer.HasString(generic_tip)) _tipIdList.Add(generic_tip);            
        }
    }

    public static string GetRandomTipStringID()
    {
        return _tipIdList[UnityEngine.Random.Range(0, _tipIdList.Count)];
    }

    public static string GetRandomLocalizedTip()
    {
        return _tipIdList.Count > 0 ? EB.Localizer.GetString(_tipIdList[UnityEngine.Random.Range(0, _tipIdList.Count)]) : string.Empty;
    }
}
