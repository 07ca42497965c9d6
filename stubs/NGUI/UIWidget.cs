// Stand-in for NGUI's UIWidget (a sized, coloured, depth-ordered rectangle).
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    public delegate void OnDimensionsChanged();

    internal static List<UIWidget> list = new List<UIWidget>();

    const int MinSize = 2;

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    public OnDimensionsChanged onChange;
    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;

    public UIPanel panel { get { return GetComponentInParent<UIPanel>(); } }

    public Color color
    {
        get { return mColor; }
        set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; color = c; }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        // Only the field changes, so the widget shifts; NGUI's pivot setter moves the transform to
        // keep the widget in place.
        set { mPivot = value; }
    }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    // With a kept aspect ratio, the other side follows in the proportion the widget had.
    public int width
    {
        get { return mWidth; }
        set
        {
            int w = Mathf.Max(value, MinSize);
            if (w == mWidth) return;
            if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(MinSize, Mathf.RoundToInt(w * (float)mHeight / mWidth));
            mWidth = w;
            DimensionsChanged();
        }
    }

    public int height
    {
        get { return mHeight; }
        set
        {
            int h = Mathf.Max(value, MinSize);
            if (h == mHeight) return;
            if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(MinSize, Mathf.RoundToInt(h * (float)mWidth / mHeight));
            mHeight = h;
            DimensionsChanged();
        }
    }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    public void SetDimensions(int w, int h)
    {
        mWidth = Mathf.Max(w, MinSize);
        mHeight = Mathf.Max(h, MinSize);
        DimensionsChanged();
    }

    void DimensionsChanged()
    {
        if (onChange != null) onChange();
        MarkAsChanged();
    }

    // Places the widget's rectangle (x, y its bottom-left corner in the parent's space) and sizes it.
    public void SetRect(float x, float y, float width, float height)
    {
        Vector2 po = pivotOffset;
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Lerp(x, x + width, po.x), Mathf.Lerp(y, y + height, po.y), p.z);
        SetDimensions(Mathf.RoundToInt(width), Mathf.RoundToInt(height));
    }

    // Nothing is drawn, so a widget never has a draw call.
    public UIDrawCall drawCall { get { return null; } }

    // Corners in world space: bottom-left, top-left, top-right, bottom-right.
    public override Vector3[] worldCorners
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            Transform t = transform;
            return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)), t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
        }
    }

    public virtual Texture mainTexture { get { return null; } set { } }
    public virtual Material material { get { return null; } set { } }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

    protected virtual void OnDisable() { list.Remove(this); }

    // Nothing is drawn, so there is no geometry to rebuild.
    public virtual void MarkAsChanged() { }

    /// <summary>
    /// Does nothing here; in NGUI, it snaps the widget to whole pixels.
    /// </summary>
    public virtual void MakePixelPerfect() { }
}
