// Stand-in for NGUI's UIPanel (groups widgets: depth, alpha and an optional clip region).
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public delegate void OnClippingMoved(UIPanel panel);

    internal static List<UIPanel> list = new List<UIPanel>();

    public OnClippingMoved onClipMove;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] int mDepth;
    [SerializeField] Vector2 mClipOffset = Vector2.zero;

    public override float alpha
    {
        get { return mAlpha; }
        // Only the clamped number is stored; in NGUI, a panel's alpha also fades every widget the
        // panel draws.
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int depth
    {
        get { return mDepth; }
        // The static list is not re-sorted here; NGUI's setter re-sorts its panels by depth when
        // the depth changes.
        set { mDepth = value; }
    }

    public UIDrawCall.Clipping clipping
    {
        get { return mClipping; }
        set { mClipping = value; }
    }

    // Centre x, y and size of the clip area, with the clip offset.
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

    // Nothing is drawn, so there are no draw calls to rebuild.
    public void Refresh() { }
}
