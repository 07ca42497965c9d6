// Stand-in for NGUI's UIScrollView (moves a clipped panel over its content; nothing is dragged on screen here).
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public bool restrictWithinPanel = true;
    public Vector3 currentMomentum = Vector3.zero;
    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }

    public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

    Bounds ContentBounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    // The box around the content, in the scroll view's own space.
    public Bounds bounds { get { return ContentBounds; } }

    // The visible area in the scroll view's own space: x min, y min, x max, y max.
    Vector4 ViewArea()
    {
        UIPanel p = panel;
        if (p == null) return Vector4.zero;
        Vector4 cr = p.finalClipRegion;
        Vector2 size = p.GetViewSize();
        return new Vector4(cr.x - size.x * 0.5f, cr.y - size.y * 0.5f, cr.x + size.x * 0.5f, cr.y + size.y * 0.5f);
    }

    // Moving the view over the content: the transform moves and the clip region moves back by as much.
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition = transform.localPosition + relative;
        UIPanel p = panel;
        if (p != null) p.clipOffset = p.clipOffset - new Vector2(relative.x, relative.y);
    }

    // 0,0 shows the content's top-left corner, 1,1 its bottom-right.
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        Bounds b = ContentBounds;
        Vector4 v = ViewArea();
        float hw = (v.z - v.x) * 0.5f, hh = (v.w - v.y) * 0.5f;
        float left = b.min.x + hw, right = Mathf.Max(left, b.max.x - hw);
        float top = b.max.y - hh, bottom = Mathf.Min(top, b.min.y + hh);
        float cx = Mathf.Lerp(left, right, x);
        float cy = Mathf.Lerp(top, bottom, y);
        float ox = (v.x + v.z) * 0.5f, oy = (v.y + v.w) * 0.5f;
        Vector3 rel = new Vector3(canMoveHorizontally ? ox - cx : 0f, canMoveVertically ? oy - cy : 0f, 0f);
        if (rel.x != 0f || rel.y != 0f) MoveRelative(rel);
    }

    public void ResetPosition()
    {
        currentMomentum = Vector3.zero;
        SetDragAmount(0f, 0f, false);
    }

    // Brings the content back inside the view; content smaller than the view goes to its top-left.
    public bool RestrictWithinBounds(bool instant, bool horizontal, bool vertical)
    {
        Bounds b = ContentBounds;
        Vector4 v = ViewArea();
        float dx = Constrain(b.min.x, b.max.x, v.x, v.z, 0f);
        float dy = Constrain(b.min.y, b.max.y, v.y, v.w, 1f);
        if (!horizontal || !canMoveHorizontally) dx = 0f;
        if (!vertical || !canMoveVertically) dy = 0f;
        if (dx * dx + dy * dy < 0.0001f) return false;
        // The view moves by -d, so the content appears to move by d.
        Vector3 move = new Vector3(-dx, -dy, 0f);
        if (instant) MoveRelative(move);
        else SpringPanel.Begin(gameObject, transform.localPosition + move, 13f);
        currentMomentum = Vector3.zero;
        return true;
    }

    // How far the content must move along one axis to fill the view; side 0 aligns small content to the minimum, 1 to the maximum.
    static float Constrain(float cMin, float cMax, float vMin, float vMax, float side)
    {
        if (cMax - cMin < vMax - vMin) return Mathf.Lerp(vMin, vMax, side) - Mathf.Lerp(cMin, cMax, side);
        if (cMin > vMin) return vMin - cMin;
        if (cMax < vMax) return vMax - cMax;
        return 0f;
    }
}
