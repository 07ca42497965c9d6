// Stand-in for NGUI's UIWidget (a sized, coloured, depth-ordered rectangle).
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }

    public delegate void OnDimensionsChanged();
    public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols);

    public static List<UIWidget> list = new List<UIWidget>();

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    public OnDimensionsChanged onChange;
    public OnPostFillCallback onPostFill;
    public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
    public float aspectRatio = 1f;
    public bool autoResizeBoxCollider;
    public bool hideIfOffScreen;
    public bool fillGeometry = true;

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

    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

    public Pivot pivot
    {
        get { return mPivot; }
        set { mPivot = value; }
    }

    public Pivot rawPivot { get { return mPivot; } set { mPivot = value; } }

    public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public int raycastDepth { get { UIPanel p = panel; return p != null ? p.depth * 1000 + mDepth : mDepth; } }

    public virtual int minWidth { get { return 2; } }
    public virtual int minHeight { get { return 2; } }

    public int width
    {
        get { return mWidth; }
        set
        {
            int w = Mathf.Max(value, minWidth);
            if (w == mWidth) return;
            mWidth = w;
            if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.RoundToInt(mWidth / aspectRatio);
            DimensionsChanged();
        }
    }

    public int height
    {
        get { return mHeight; }
        set
        {
            int h = Mathf.Max(value, minHeight);
            if (h == mHeight) return;
            mHeight = h;
            if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.RoundToInt(mHeight * aspectRatio);
            DimensionsChanged();
        }
    }

    // Nothing is drawn, so a widget never has a draw call.
    public UIDrawCall drawCall { get { return null; } }

    // Places the widget's rectangle (x, y its bottom-left corner in the parent's space) and sizes it.
    public void SetRect(float x, float y, float width, float height)
    {
        Vector2 po = pivotOffset;
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Lerp(x, x + width, po.x), Mathf.Lerp(y, y + height, po.y), p.z);
        SetDimensions(Mathf.RoundToInt(width), Mathf.RoundToInt(height));
    }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    public void SetDimensions(int w, int h)
    {
        mWidth = Mathf.Max(w, minWidth);
        mHeight = Mathf.Max(h, minHeight);
        DimensionsChanged();
    }

    void DimensionsChanged()
    {
        if (autoResizeBoxCollider) ResizeCollider();
        if (onChange != null) onChange();
        MarkAsChanged();
    }

    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector2 po = pivotOffset;
        box.center = new Vector3((0.5f - po.x) * mWidth, (0.5f - po.y) * mHeight, box.center.z);
        box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    // x0, y0, x1, y1 of the rectangle in the widget's own space.
    public virtual Vector4 drawingDimensions
    {
        get
        {
            Vector2 po = pivotOffset;
            float x0 = -po.x * mWidth;
            float y0 = -po.y * mHeight;
            return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight);
        }
    }

    public Vector3[] localCorners
    {
        get
        {
            Vector4 d = drawingDimensions;
            return new Vector3[] { new Vector3(d.x, d.y), new Vector3(d.x, d.w), new Vector3(d.z, d.w), new Vector3(d.z, d.y) };
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector3[] c = localCorners;
            for (int i = 0; i < 4; i++) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public virtual Texture mainTexture { get { return null; } set { } }
    public virtual Material material { get { return null; } set { } }
    public virtual Shader shader { get { return null; } set { } }

    public Bounds CalculateBounds() { return CalculateBounds(null); }

    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector3[] c = relativeParent == null ? localCorners : worldCorners;
        if (relativeParent != null) for (int i = 0; i < 4; i++) c[i] = relativeParent.InverseTransformPoint(c[i]);
        Bounds b = new Bounds(c[0], Vector3.zero);
        for (int i = 1; i < 4; i++) b.Encapsulate(c[i]);
        return b;
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

    protected virtual void OnDisable() { list.Remove(this); }

    public virtual void MarkAsChanged() { }

    public virtual void MakePixelPerfect() { }

    public void ParentHasChanged() { }
}
