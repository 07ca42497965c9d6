// Stand-in for NGUI's UIRoot (the top of a UI hierarchy: the virtual screen height it lays out in).
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    const int MinimumHeight = 320;
    const int MaximumHeight = 1536;

    // The screen height, kept within the range the UI is laid out for.
    public int activeHeight { get { return Mathf.Clamp(Screen.height, MinimumHeight, MaximumHeight); } }
}
