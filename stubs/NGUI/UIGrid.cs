// Stand-in for NGUI's UIGrid (lays its children out in fixed-size cells, sorted as chosen).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public delegate void OnReposition();

    public enum Arrangement { Horizontal, Vertical, CellSnap }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool animateSmoothly;
    public bool hideInactive = true;
    public bool keepWithinPanel;
    public OnReposition onReposition;
    public System.Comparison<Transform> onCustomSort;

    bool mReposition;

    public bool repositionNow
    {
        get { return mReposition; }
        set { mReposition = value; if (value) enabled = true; }
    }

    // The children in layout order: active ones only when inactive ones are hidden.
    public List<Transform> GetChildList()
    {
        Transform t = transform;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!hideInactive || (c != null && c.gameObject.activeSelf)) list.Add(c);
        }
        if (sorting != Sorting.None && arrangement != Arrangement.CellSnap)
        {
            if (sorting == Sorting.Alphabetic) Sort(list, SortByName);
            else if (sorting == Sorting.Horizontal) Sort(list, SortHorizontal);
            else if (sorting == Sorting.Vertical) Sort(list, SortVertical);
            else if (onCustomSort != null) Sort(list, onCustomSort);
        }
        return list;
    }

    // A stable sort, so equal keys keep their sibling order.
    static void Sort(List<Transform> list, System.Comparison<Transform> cmp)
    {
        List<Transform> copy = new List<Transform>(list);
        list.Sort((a, b) => { int c = cmp(a, b); return c != 0 ? c : copy.IndexOf(a).CompareTo(copy.IndexOf(b)); });
    }

    public static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }
    public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }
    public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

    public virtual void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList();
        if (arrangement == Arrangement.CellSnap)
        {
            foreach (Transform t in list)
            {
                Vector3 p = t.localPosition;
                if (cellWidth > 0) p.x = Mathf.Round(p.x / cellWidth) * cellWidth;
                if (cellHeight > 0) p.y = Mathf.Round(p.y / cellHeight) * cellHeight;
                t.localPosition = p;
            }
        }
        else
        {
            int x = 0, y = 0, maxX = 0, maxY = 0;
            Vector3[] positions = new Vector3[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                Vector3 p = list[i].localPosition;
                positions[i] = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, p.z) : new Vector3(cellWidth * y, -cellHeight * x, p.z);
                if (x > maxX) maxX = x;
                if (y > maxY) maxY = y;
                if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
            }

            // The pivot says which point of the laid-out block sits at the grid's origin.
            Vector2 po = NGUIMath.GetPivotOffset(pivot);
            float w = (arrangement == Arrangement.Horizontal ? maxX : maxY) * cellWidth;
            float h = (arrangement == Arrangement.Horizontal ? maxY : maxX) * cellHeight;
            float fx = Mathf.Lerp(0f, w, po.x);
            float fy = Mathf.Lerp(-h, 0f, po.y);
            for (int i = 0; i < list.Count; i++)
            {
                Vector3 p = positions[i];
                p.x -= fx;
                p.y -= fy;
                list[i].localPosition = p;
            }
        }
        if (onReposition != null) onReposition();
    }

    protected virtual void Start() { Reposition(); }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
    }
}
