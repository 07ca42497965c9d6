// Stand-in for NGUI's NGUITools (helpers for finding, activating and ordering UI objects).
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    // Both ends included.
    public static int RandomRange(int min, int max)
    {
        if (min == max) return min;
        return Random.Range(min, max + 1);
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go != null ? FindInParents<T>(go.transform) : null;
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static void SetActive(GameObject go, bool state, bool compatibilityMode)
    {
        if (go != null) go.SetActive(state);
    }

    // Moves the depths of the panels under go, or of its widgets when it has no panels: 1 for panels, 2 for widgets, 0 for nothing.
    public static int AdjustDepth(GameObject go, int adjustment)
    {
        if (go == null) return 0;
        UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
        if (panels.Length > 0)
        {
            foreach (UIPanel p in panels) p.depth = p.depth + adjustment;
            return 1;
        }
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
        if (widgets.Length == 0) return 0;
        foreach (UIWidget w in widgets) w.depth = w.depth + adjustment;
        return 2;
    }

    // Renumbers all panels 0, 1, 2... in depth order, panels of equal depth keeping equal numbers.
    public static void NormalizePanelDepths()
    {
        List<UIPanel> list = new List<UIPanel>(UIPanel.list);
        list.Sort((a, b) => a.depth.CompareTo(b.depth));
        int start = int.MinValue, depth = -1;
        foreach (UIPanel p in list)
        {
            if (p.depth != start || depth < 0) { start = p.depth; depth++; }
            p.depth = depth;
        }
    }

    // Renumbers all widgets 0, 1, 2... in depth order, widgets of equal depth keeping equal numbers.
    public static void NormalizeWidgetDepths()
    {
        List<UIWidget> list = new List<UIWidget>(UIWidget.list);
        list.Sort((a, b) => a.depth.CompareTo(b.depth));
        int start = int.MinValue, depth = -1;
        foreach (UIWidget w in list)
        {
            if (w.depth != start || depth < 0) { start = w.depth; depth++; }
            w.depth = depth;
        }
    }
}
