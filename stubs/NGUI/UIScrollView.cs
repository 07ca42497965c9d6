// Stand-in for NGUI's UIScrollView (moves a clipped panel over its content; nothing is dragged on screen here).
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public enum DragEffect { None, Momentum, MomentumAndSpring }
    public enum ShowCondition { Always, OnlyIfNeeded, WhenDragging }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public bool restrictWithinPanel = true;
    public bool disableDragIfFits;
    public bool smoothDragStart = true;
    public float momentumAmount = 35f;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
    public Vector3 currentMomentum = Vector3.zero;

    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    public bool isDragging { get { return false; } }

    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    public bool canMoveHorizontally
    {
        get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
    }

    public bool canMoveVertically
    {
        get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
    }

    // The visible area in the scroll view's own space: x min, y min, x max, y max.
    Vector4 ViewArea()
    {
        UIPanel p = panel;
        Vector4 cr = p != null ? p.finalClipRegion : Vector4.zero;
        Vector2 size = p != null ? p.GetViewSize() : Vector2.zero;
        return new Vector4(cr.x - size.x * 0.5f, cr.y - size.y * 0.5f, cr.x + size.x * 0.5f, cr.y + size.y * 0.5f);
    }

    // Moving the view over the content: the transform moves and the clip region moves back by as much.
    public virtual void MoveRelative(Vector3 relative)
    {
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset = p.clipOffset - new Vector2(relative.x, relative.y);
        UpdateScrollbars(false);
    }

    public void MoveAbsolute(Vector3 absolute)
    {
        Transform t = transform;
        Vector3 a = t.parent != null ? t.parent.InverseTransformPoint(absolute) : absolute;
        Vector3 b = t.parent != null ? t.parent.InverseTransformPoint(Vector3.zero) : Vector3.zero;
        MoveRelative(a - b);
    }

    // 0,0 shows the content's top-left corner, 1,1 its bottom-right.
    public virtual void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        Bounds b = bounds;
        Vector4 v = ViewArea();
        float hw = (v.z - v.x) * 0.5f, hh = (v.w - v.y) * 0.5f;
        float left = b.min.x + hw, right = Mathf.Max(left, b.max.x - hw);
        float top = b.max.y - hh, bottom = Mathf.Min(top, b.min.y + hh);
        float cx = Mathf.Lerp(left, right, x);
        float cy = Mathf.Lerp(top, bottom, y);
        float ox = (v.x + v.z) * 0.5f, oy = (v.y + v.w) * 0.5f;
        Vector3 rel = new Vector3(canMoveHorizontally ? ox - cx : 0f, canMoveVertically ? oy - cy : 0f, 0f);
        if (rel.x != 0f || rel.y != 0f) MoveRelative(rel);
        if (updateScrollbars) UpdateScrollbars(false);
    }

    public void ResetPosition()
    {
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        currentMomentum = Vector3.zero;
        SetDragAmount(pv.x, 1f - pv.y, false);
    }

    public bool RestrictWithinBounds(bool instant) { return RestrictWithinBounds(instant, true, true); }

    // Brings the content back inside the view; content smaller than the view is aligned to its pivot side.
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        Bounds b = bounds;
        Vector4 v = ViewArea();
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        float dx = Constrain(b.min.x, b.max.x, v.x, v.z, pv.x);
        float dy = Constrain(b.min.y, b.max.y, v.y, v.w, pv.y);
        if (!horizontal || !canMoveHorizontally) dx = 0f;
        if (!vertical || !canMoveVertically) dy = 0f;
        if (dx * dx + dy * dy < 0.0001f) return false;
        // The view moves by -d, so the content appears to move by d.
        if (instant) MoveRelative(new Vector3(-dx, -dy, 0f));
        else SpringPanel.Begin(gameObject, transform.localPosition + new Vector3(-dx, -dy, 0f), 13f);
        currentMomentum = Vector3.zero;
        return true;
    }

    // How far the content must move along one axis to fill the view (contentMin..Max vs viewMin..Max).
    static float Constrain(float cMin, float cMax, float vMin, float vMax, float pivot)
    {
        if (cMax - cMin < vMax - vMin)
        {
            float c = Mathf.Lerp(cMin, cMax, pivot), vv = Mathf.Lerp(vMin, vMax, pivot);
            return vv - c;
        }
        if (cMin > vMin) return vMin - cMin;
        if (cMax < vMax) return vMax - cMax;
        return 0f;
    }

    public void DisableSpring()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
    }

    public void InvalidateBounds() { }

    // Scroll bars show how far the view has moved over the content.
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (horizontalScrollBar == null && verticalScrollBar == null) return;
        Bounds b = bounds;
        Vector4 v = ViewArea();
        if (horizontalScrollBar != null)
        {
            float range = b.size.x - (v.z - v.x);
            horizontalScrollBar.value = range > 0f ? (v.x - b.min.x) / range : 0f;
            UIScrollBar sb = horizontalScrollBar as UIScrollBar;
            if (sb != null) sb.barSize = b.size.x > 0f ? Mathf.Clamp01((v.z - v.x) / b.size.x) : 1f;
        }
        if (verticalScrollBar != null)
        {
            float range = b.size.y - (v.w - v.y);
            verticalScrollBar.value = range > 0f ? (b.max.y - v.w) / range : 0f;
            UIScrollBar sb = verticalScrollBar as UIScrollBar;
            if (sb != null) sb.barSize = b.size.y > 0f ? Mathf.Clamp01((v.w - v.y) / b.size.y) : 1f;
        }
    }

    public void UpdatePosition() { }

    public void Scroll(float delta) { }
}
