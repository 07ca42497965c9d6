// Stand-in for NGUI's UIPanel (groups widgets: depth, alpha and an optional clip region).
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public delegate void OnClippingMoved(UIPanel panel);

    public static List<UIPanel> list = new List<UIPanel>();

    public OnClippingMoved onClipMove;
    public int startingRenderQueue = 3000;
    public int sortingOrder;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);
    [SerializeField] int mDepth;
    [SerializeField] Vector2 mClipOffset = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    public bool hasClipping { get { return mClipping == UIDrawCall.Clipping.SoftClip || mClipping == UIDrawCall.Clipping.TextureMask; } }

    // Center x, y and size of the clip area, before the clip offset.
    public Vector4 baseClipRegion
    {
        get { return mClipRange; }
        set { mClipRange = value; }
    }

    public Vector4 finalClipRegion
    {
        get { return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w); }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set
        {
            if (mClipOffset == value) return;
            mClipOffset = value;
            if (onClipMove != null) onClipMove(this);
        }
    }

    public Vector2 clipSoftness
    {
        get { return mClipSoftness; }
        set { mClipSoftness = value; }
    }

    public float width { get { return GetViewSize().x; } }
    public float height { get { return GetViewSize().y; } }

    public List<UIWidget> widgets
    {
        get { return new List<UIWidget>(GetComponentsInChildren<UIWidget>(true)); }
    }

    public Vector2 GetViewSize()
    {
        if (mClipping != UIDrawCall.Clipping.None) return new Vector2(mClipRange.z, mClipRange.w);
        UIRoot root = GetComponentInParent<UIRoot>();
        int h = root != null ? root.activeHeight : Screen.height;
        float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
        return new Vector2(h * aspect, h);
    }

    // Corners of the visible area in world space: bottom-left, top-left, top-right, bottom-right.
    public override Vector3[] worldCorners
    {
        get
        {
            Vector4 cr = finalClipRegion;
            Vector2 size = GetViewSize();
            float x0 = (mClipping != UIDrawCall.Clipping.None ? cr.x : 0f) - size.x * 0.5f;
            float y0 = (mClipping != UIDrawCall.Clipping.None ? cr.y : 0f) - size.y * 0.5f;
            float x1 = x0 + size.x, y1 = y0 + size.y;
            Transform t = transform;
            return new Vector3[] { t.TransformPoint(new Vector3(x0, y0)), t.TransformPoint(new Vector3(x0, y1)), t.TransformPoint(new Vector3(x1, y1)), t.TransformPoint(new Vector3(x1, y0)) };
        }
    }

    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }

    protected virtual void OnDisable() { list.Remove(this); }

    public void Refresh() { }

    public void SetDirty() { }

    public void RebuildAllDrawCalls() { }

    public static int CompareFunc(UIPanel a, UIPanel b)
    {
        if (a == b) return 0;
        if (a == null) return 1;
        if (b == null) return -1;
        return a.mDepth.CompareTo(b.mDepth);
    }
}
