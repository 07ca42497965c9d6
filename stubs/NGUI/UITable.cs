// Stand-in for NGUI's UITable (lays its active children out in columns and rows sized by their contents).
using System.Collections.Generic;
using UnityEngine;

public class UITable : UIWidgetContainer
{
    public int columns;
    public System.Comparison<Transform> onCustomSort;

    bool mReposition;

    public bool repositionNow
    {
        get { return mReposition; }
        set { mReposition = value; if (value) enabled = true; }
    }

    // The active children in sibling order, or in the order of onCustomSort when one is given.
    public List<Transform> GetChildList()
    {
        List<Transform> list = UIGrid.ActiveChildren(transform);
        if (onCustomSort != null) UIGrid.StableSort(list, onCustomSort);
        return list;
    }

    // Rows run down from the table's origin, columns to a row (0: one row). Each column is as wide
    // as its widest child and each row as high as its highest; a child's top-left sits at its cell's.
    public void Reposition()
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
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(list[i]);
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
            for (int col = 0; col < cols && row * cols + col < n; col++)
            {
                int i = row * cols + col;
                Vector3 p = list[i].localPosition;
                p.x = x - bounds[i].min.x;
                p.y = -y - bounds[i].max.y;
                list[i].localPosition = p;
                x += colWidth[col];
            }
            y += rowHeight[row];
        }
    }

    protected virtual void Start() { Reposition(); }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
    }
}
