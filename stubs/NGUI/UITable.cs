// Stand-in for NGUI's UITable (lays its children out in columns and rows sized by their contents).
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
    public delegate void OnReposition();

    public enum Direction { Down, Up }
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public int columns;
    public Direction direction = Direction.Down;
    public Sorting sorting = Sorting.None;
    public bool hideInactive = true;
    public bool keepWithinPanel;
    public Vector2 padding = Vector2.zero;
    public OnReposition onReposition;
    public System.Comparison<Transform> onCustomSort;

    bool mReposition;

    public bool repositionNow
    {
        get { return mReposition; }
        set { mReposition = value; if (value) enabled = true; }
    }

    public List<Transform> GetChildList()
    {
        Transform t = transform;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (!hideInactive || (c != null && c.gameObject.activeSelf)) list.Add(c);
        }
        System.Comparison<Transform> cmp = sorting == Sorting.Alphabetic ? UIGrid.SortByName
            : sorting == Sorting.Horizontal ? UIGrid.SortHorizontal
            : sorting == Sorting.Vertical ? UIGrid.SortVertical
            : sorting == Sorting.Custom ? onCustomSort : null;
        if (cmp != null)
        {
            List<Transform> copy = new List<Transform>(list);
            list.Sort((a, b) => { int c = cmp(a, b); return c != 0 ? c : copy.IndexOf(a).CompareTo(copy.IndexOf(b)); });
        }
        return list;
    }

    // Each column is as wide as its widest child and each row as high as its highest; children sit at their cell's top-left.
    public virtual void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList();
        int n = list.Count;
        int cols = columns > 0 ? columns : Mathf.Max(1, n);
        Bounds[] bounds = new Bounds[n];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[(n + cols - 1) / cols];
        for (int i = 0; i < n; i++)
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(list[i], !hideInactive);
            Vector3 s = list[i].localScale;
            b = new Bounds(Vector3.Scale(b.center, s), Vector3.Scale(b.size, s));
            bounds[i] = b;
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
        }

        float y = 0f;
        for (int row = 0; row < rowHeight.Length; row++)
        {
            float x = 0f;
            for (int col = 0; col < cols; col++)
            {
                int i = row * cols + col;
                if (i >= n) break;
                Bounds b = bounds[i];
                Vector3 p = list[i].localPosition;
                p.x = x + padding.x - b.min.x;
                p.y = direction == Direction.Down ? -(y + padding.y) - b.max.y : y + padding.y - b.min.y;
                list[i].localPosition = p;
                x += colWidth[col] + padding.x * 2f;
            }
            y += rowHeight[row] + padding.y * 2f;
        }
        if (onReposition != null) onReposition();
    }

    protected virtual void Start() { Reposition(); }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
    }
}
