using UnityEngine;

public class ChatWrapContent : MonoBehaviour
{
    /// <summary>
    /// Minimum index that can be used.
    /// </summary>

    int ItemSize;
    int minIndex = 0;

    /// <summary>
    /// Maximum index that can be used.
    /// </summary>
    [HideInInspector]
    int maxIndex = 0;

    /// <summary>
    /// Whether the content will be culled (hidden away while outside the panel's bounds).
    /// </summary>

    public bool cullContent = true;

    Transform mTrans;
    UIPanel mPanel;
    UIScrollView mScroll;
    bool mHorizontal = false;
    float _LastSize;
    float _LastChildCount;

    /// <summary>
    /// Cache the scroll view and its parameters.
    /// </summary>

    void Start()
    {
        CacheScrollView();
        WrapContent();
    }

    /// <summary>
    /// Cache the scroll view and ensure it's valid.
    /// </summary>

    protected bool CacheScrollView()
    {
        mTrans = transform;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        // A handler is added on every call to CacheScrollView, so calling it more than once makes
        // WrapContent run several times per clip move.
        mPanel.onClipMove += (panel) => { WrapContent(); };
        mScroll = mPanel.GetComponent<UIScrollView>();
        if (mScroll == null)
        {
            return false;
        }
        else if (mScroll.movement == UIScrollView.Movement.Horizontal)
        {
            mHorizontal = true;
        }
        else if (mScroll.movement == UIScrollView.Movement.Vertical)
        {
            mHorizontal = false;
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Wrap all content, repositioning all children as needed.
    /// </summary>

    public void WrapContent()
    {

        float totalSize = TotalSize();

        int childCount = mTrans.childCount;

        // The panel's corners are moved into this transform's local space so they compare directly
        // with the children's localPosition.
        Vector3[] corners = mPanel.worldCorners;
        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = mTrans.InverseTransformPoint(v);
            corners[i] = v;
        }

        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

        // The goal here is that if we have active pressed objects within our parent, we do not want to unlock
        // our content and restrict within panel or we will have a jump when we process the restriction.
        bool restrictVisibility = true;
        if (mHorizontal)
        {
            for (int i = 0, imax = childCount; i < imax; ++i)
            {
                Transform t = mTrans.GetChild(i);
                ItemSize = (int)NGUIMath.CalculateRelativeWidgetBounds(t, true).size.x;

                // The visible range is widened by one item size on each side, so items just
                // outside the clip area stay active and do not pop in while scrolling.
                float min = corners[0].x - ItemSize;
                float max = corners[2].x + ItemSize;

                float distance = t.localPosition.x - center.x;

                if (cullContent)
                {
                    distance += mPanel.clipOffset.x - mTrans.localPosition.x;

                    // A pressed child is never toggled, since deactivating it mid-press would
                    // break the touch or drag in progress.
                    if (!UICamera.IsPressed(t.gameObject))
                    {
                        NGUITools.SetActive(t.gameObject, (distance > min && distance < max), false);
                    }
                }


            }
        }
        else
        {
            for (int i = 0, imax = childCount; i < imax; ++i)
            {
                Transform t = mTrans.GetChild(i);
                ItemSize = (int)NGUIMath.CalculateRelativeWidgetBounds(t, true).size.y;

                float min = corners[0].y - ItemSize;
                float max = corners[2].y + ItemSize;

                float distance = (t.localPosition.y - center.y);

                if (cullContent)
                {
                    distance += mPanel.clipOffset.y - mTrans.localPosition.y;

                    if (!UICamera.IsPressed(t.gameObject))
                    {

                        // We allow a fudge factor of ItemSize / 2 because the center of our object can go out of bounds, but we want the visuals to be okay since the mask will hide anything that goes OOB.
                        bool activeState = (distance + ItemSize / 2f > min && distance - ItemSize / 2f < max);

                        //if this is already our state, no need to toggle the activation again, this was causing a lot of churn before
                        if (t.gameObject.activeSelf != activeState)
                            t.gameObject.SetActive(activeState);


                        //If we have an item on the boundary that is active, then we do not want to restrict our movement as we may have a jump
                        //This is where we have to add a little fudge factor, since we dont want a jump at the top or bottom we lock down that center
                        if (i == 0 || i == childCount - 1)
                        {
                            if (activeState)
                                restrictVisibility = false;
                        }

                    }

                }
            }
        }

        mScroll.restrictWithinPanel = !restrictVisibility;
    }

    float TotalSize()
    {
        int childCount = mTrans.childCount;
        // The cached size is reused while the child count is unchanged, so children that resize
        // without the count changing keep a stale total. Starting from 0, an empty list returns 0
        // without measuring.
        if (_LastChildCount == childCount)
        {
            return _LastSize;
        }

        _LastChildCount = childCount;
        float size = 0;
        foreach (Transform who in mTrans)
        {

            if (mHorizontal)
            {

                size += NGUIMath.CalculateRelativeWidgetBounds(who, true).size.x;
            }
            else
            {
                var WhoSize = NGUIMath.CalculateRelativeWidgetBounds(who, true).size.y;
                size += WhoSize;
            }

        }
        // The result is half the summed extent. For example, three 40-unit rows give 60.
        size *= 0.5f;
        return _LastSize = size;

    }

    void Update()
    {

    }
}
