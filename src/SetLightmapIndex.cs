/*
 * Declares a Unity component with an empty body, so it adds no behavior.
 */
using UnityEngine;

public class SetLightmapIndex : MonoBehaviour
{
}
