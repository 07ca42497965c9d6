// Stand-in for NGUI's UIWidgetContainer (common base of grids, tables, buttons and other containers).
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }
