// Stand-in for NGUI's UIGrid (lays its active children out in fixed-size cells, in sibling order or sorted).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical, CellSnap }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    bool mReposition;

    public bool repositionNow
    {
        get { return mReposition; }
        set { mReposition = value; if (value) enabled = true; }
    }

    // The active children in layout order.
    public List<Transform> GetChildList()
    {
        List<Transform> list = ActiveChildren(transform);
        if (sorting == Sorting.Alphabetic) StableSort(list, SortByName);
        else if (sorting == Sorting.Horizontal) StableSort(list, SortHorizontal);
        else if (sorting == Sorting.Vertical) StableSort(list, SortVertical);
        return list;
    }

    internal static List<Transform> ActiveChildren(Transform t)
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (c != null && c.gameObject.activeSelf) list.Add(c);
        }
        return list;
    }

    // Equal keys keep their sibling order.
    internal static void StableSort(List<Transform> list, System.Comparison<Transform> cmp)
    {
        List<Transform> copy = new List<Transform>(list);
        list.Sort((a, b) => { int c = cmp(a, b); return c != 0 ? c : copy.IndexOf(a).CompareTo(copy.IndexOf(b)); });
    }

    public static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }
    public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
    public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

    // Cells run right then down (Horizontal) or down then right (Vertical) from the grid's origin,
    // maxPerLine to a line (0: one line); CellSnap only rounds each child to the nearest cell.
    public void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList();
        int x = 0, y = 0;
        foreach (Transform t in list)
        {
            Vector3 p = t.localPosition;
            if (arrangement == Arrangement.CellSnap)
            {
                if (cellWidth > 0) p.x = Mathf.Round(p.x / cellWidth) * cellWidth;
                if (cellHeight > 0) p.y = Mathf.Round(p.y / cellHeight) * cellHeight;
            }
            else
            {
                p = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, p.z) : new Vector3(cellWidth * y, -cellHeight * x, p.z);
                if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
            }
            t.localPosition = p;
        }
    }

    protected virtual void Start() { Reposition(); }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
    }
}
