// Replacement for the NGUI UI kit: UIRoot.
using UnityEngine;

public partial class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}
