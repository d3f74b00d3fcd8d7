/*
 * Declares only the intro video status enum, whose single value is NONE.
 */
using UnityEngine;

public class IntroVideoUI : MonoBehaviour
{
    public enum INTRO_VIDEO_STATUS
    {
        NONE
    }
}
