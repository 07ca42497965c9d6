/*
 * Keeps a background sprite, and optionally a box collider, sized around a label plus padding in
 * both play and edit mode. Update redoes the layout only when resizeNow is set, the label's
 * relativeSize changes, or a different padding object is assigned. The style value picks which
 * axes are touched.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUIExtensions/UI/Widget Resize")]
public class UIWidgetResize : MonoBehaviour
{
    public enum Style : int
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Both = 3
    }

    public RectOffset padding;
    public Style style;
    public bool resizeNow = false;
    public UILabel label;
    public UISprite background;
    public BoxCollider Collider;

    private Transform mTrans;
    private Vector2 relativeSize = Vector2.zero;
    private RectOffset previousPadding = null;

    void Awake()
    {
        mTrans = transform;
    }

    void Update()
    {
        //Sprite resizing
        if (resizeNow == true
            || (background != null && label != null))
        {
            // relativeSize and previousPadding remember the last applied inputs, so unchanged
            // frames skip the work.
            if (resizeNow == true
                || relativeSize != label.relativeSize
                || previousPadding != padding)
            {
                resizeNow = false;
                relativeSize = label.relativeSize;
                previousPadding = padding;

                Vector3 newScale = background.cachedTransform.localScale;
                Vector3 newPosition = background.cachedTransform.localPosition;

                if (style == Style.Horizontal || style == Style.Both)
                {
                    // Width is the label's scaled size plus the left and right padding: a scale of
                    // 20 with relativeSize 3 and padding 10/6 gives 76, and the centring offset is
                    // (6-10)*0.5 = -2.
                    newScale.x = label.cachedTransform.localScale.x * relativeSize.x + padding.horizontal;
                    newPosition.x = (padding.right - padding.left) * 0.5f;
                }

                if (style == Style.Vertical || style == Style.Both)
                {
                    newScale.y = label.cachedTransform.localScale.y * relativeSize.y + padding.vertical;
                    newPosition.y = (padding.top - padding.bottom) * 0.5f;
                }

                background.cachedTransform.localScale = newScale;
                background.cachedTransform.localPosition = newPosition;

                if (Collider != null)
                {
                    // The collider matches the new x/y size and centre but keeps its own depth.
                    Collider.size = new Vector3(newScale.x, newScale.y, Collider.size.z);
                    Collider.center = new Vector3(newPosition.x, newPosition.y, Collider.center.z);
                }
            }
        }
    }
}
