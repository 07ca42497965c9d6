// Stand-in for NGUI's UIWrapContent (reuses a scroll view's children as it moves; no member of it is called).
using UnityEngine;

public class UIWrapContent : MonoBehaviour { }
