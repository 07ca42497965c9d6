/*
 * Recycles a fixed set of child items under an NGUI grid so they can stand in for a longer index
 * range while a scroll view moves. Awake reads columns, arrangement and cell size from the UIGrid,
 * lays the children out, runs a first wrap and hooks the panel's clip-move callback so every
 * scroll step calls WrapContent. Each wrap moves any child that drifts more than half the
 * children's span from the panel centre to the opposite end, derives a real index from its new
 * position, renames it and reports it through onInitializeItem. A child whose new index would fall
 * outside [minIndex, maxIndex) stays put, and the scroll view is then restricted to the panel.
 * Only the horizontal grid arrangement is handled; the ScrollTo methods jump by a delta or to an
 * absolute index and re-wrap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Wrap Grid Content")]
public class UIWrapGridContent : MonoBehaviour
{
    /// <summary>
    /// Step between items in local units; if left at 0, Awake takes it from the grid's cell width
    /// (horizontal arrangement) or cell height.
    /// </summary>
    public int itemSize = 100;
    public bool cullContent = true;

    /// <summary>
    /// Items per grid line; Awake overwrites it with the grid's maxPerLine, and a value of 0
    /// becomes 1 so the divisions by it below stay defined.
    /// </summary>
    public int GridColumns = 1;
    //for scrolling controls
    public int ScrollTargetIndex;
    public int ScrollDeltaIndex;

    /// <summary>
    /// Half-open range of real indices a child may be moved to; a wrap that would give an index
    /// below minIndex or at or above maxIndex leaves the child where it is.
    /// </summary>
    public int minIndex;
    public int maxIndex;
    /// <summary>
    /// Receives the child's GameObject, its position in mChildren, and the real index UpdateItem
    /// computes from its local position.
    /// </summary>
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);
    public OnInitializeItem onInitializeItem;
    Transform mTrans;
    UIPanel mPanel;
    UIScrollView mScroll;
    public UIGrid mGrid;
    bool mHorizontal = false;
    /// <summary>
    /// True only while Awake runs the first wrap.
    /// </summary>
    bool mFirstTime = true;
    /// <summary>
    /// Children of this transform, refilled in hierarchy order whenever the layout is reset;
    /// wrapping addresses them by list position.
    /// </summary>
    List<Transform> mChildren = new List<Transform>();

    protected virtual void Awake()
    {
        mGrid = GetComponent<UIGrid>();
        if (mGrid != null)
        {
            this.GridColumns = mGrid.maxPerLine;
            switch (mGrid.arrangement)
            {
                case UIGrid.Arrangement.Horizontal:
                    this.mHorizontal = true;
                    break;
                case UIGrid.Arrangement.Vertical:
                    this.mHorizontal = false;
                    break;
            }
            if (GridColumns == 0)
            {
                GridColumns = 1;
            }
            if (this.itemSize == 0)
            {
                if (this.mHorizontal)
                    this.itemSize = (int)mGrid.cellWidth;
                else
                    this.itemSize = (int)mGrid.cellHeight;
            }
        }
        // Layout must come before the first wrap, and SortBasedOnScrollMovement also caches
        // mTrans, mPanel and mScroll, which WrapContent reads.
        SortBasedOnScrollMovement();

        WrapContent();
        if (mScroll != null)
        {
            // From here on, every clip move of the panel re-runs WrapContent through OnMove.
            mScroll.GetComponent<UIPanel>().onClipMove = OnMove;
        }
        mFirstTime = false;
    }

    protected virtual void OnMove(UIPanel panel)
    {
        WrapContent();
    }

    public void SortBasedOnScrollMovement()
    {
        if (!CacheScrollView())
        {
            Debug.Log("Unable to cache the scroll view!!!");
            return;
        }

        mChildren.Clear();
        for (int i = 0; i < mTrans.childCount; i++)
        {
            mChildren.Add(mTrans.GetChild(i));
        }
        if (this.mHorizontal)
        {
            mChildren.Sort(UIGrid.SortHorizontal);
        }
        else
        {
            mChildren.Sort(UIGrid.SortVertical);
        }
        // ResetChildPositions lets the UIGrid place the children and then rebuilds mChildren in
        // hierarchy order, so wrapping follows child order rather than this sort.
        ResetChildPositions();
    }

    public void SortAlphabetically()
    {
        if (!CacheScrollView())
        {
            Debug.Log("Unable to cache the scrollview!!!");
            return;
        }

        mChildren.Clear();
        for (int i = 0; i < mTrans.childCount; i++)
        {
            mChildren.Add(mTrans.GetChild(i));
        }
        mChildren.Sort(UIGrid.SortByName);
        ResetChildPositions();
    }
    /// <summary>
    /// Refreshes the cached transform, the nearest parent UIPanel and that panel's UIScrollView;
    /// mScroll is null when the panel has no scroll view, which the ScrollTo methods check.
    /// </summary>
    protected bool CacheScrollView()
    {
        mTrans = transform;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
        mScroll = mPanel.GetComponent<UIScrollView>();
        return true;
    }

    void ResetChildPositions()
    {
        if (mGrid != null)
        {
            mGrid.Reposition();
        }
        mChildren.Clear();
        for (int i = 0; i < mTrans.childCount; i++)
        {
            mChildren.Add(mTrans.GetChild(i));
        }
    }
#pragma warning disable

    /// <summary>
    /// Handles scrolling along y: children further than half the span above or below the panel
    /// centre are shifted by the whole span, and the result is false if any of them was blocked by
    /// the index range.
    /// </summary>
    public bool WrapContentScrollMovementVertical()
    {
        // Half the span covered by all children; for example itemSize 100, 2 columns and 10
        // children give 50 * 10 * 0.5 = 250.
        float extents = ((float)itemSize / this.GridColumns) * mChildren.Count * 0.5f;
        // Panel corners are brought into this transform's local space so they compare directly
        // with child localPosition values; corners 0 and 2 are opposite, so their midpoint is the
        // panel centre.
        Vector3[] corners = mPanel.worldCorners;
        for (int j = 0; j < 4; ++j)
        {
            Vector3 w = corners[j];
            w = mTrans.InverseTransformPoint(w);
            corners[j] = w;
        }
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

        bool allWithinRange = true;
        // A child leaving the window moves by the full span so it lands at the far end; extents
        // 250 give a shift of 500.
        float extendOffset = extents * 2f;


        for (int i = 0, imax = mChildren.Count; i < imax; ++i)
        {
            Transform t = mChildren[i];
            float diff = t.localPosition.y - center.y;
            if (diff < -extents)
            {
                // Any child that cannot move makes the result false.
                if (!WrapContentUpdateItem(t, i, extendOffset)) allWithinRange = false;
            }
            else if (diff > extents)
            {
                if (!WrapContentUpdateItem(t, i, -extendOffset)) allWithinRange = false;
            }
            else if (mFirstTime)
            {
            }
        }
        return allWithinRange;
    }

    /// <summary>
    /// Moves one child by extendOffset only when the resulting real index is in range, then
    /// refreshes and renames it; returns whether the move was allowed.
    /// </summary>
    private bool WrapContentUpdateItem(Transform t, int i, float extendOffset)
    {
        bool allWithinRange = true;



        Vector3 pos = t.localPosition;
        pos.y = pos.y + extendOffset;
        // Example: itemSize 100 and 2 columns give a step of 50; a new y of -300 gives -round(-6)
        // = 6, and i = 3 adds 3 % 2 = 1, so realIndex is 7 and the child is named "007".
        int realIndex = -Mathf.RoundToInt(pos.y / ((float)this.itemSize / this.GridColumns)) + (i % GridColumns); ;

        bool withinRange = this.minIndex <= realIndex && realIndex < this.maxIndex;
        if (withinRange)
        {
            // The position is written only on success, so a blocked child keeps its old place.
            t.localPosition = pos;//tp ensure the moved item is not repositioning incorrectly
            UpdateItem(t, i);
            t.name = realIndex.ToString("000");
        }


        allWithinRange = withinRange;

        return allWithinRange;
    }


    /// <summary>
    /// Mirror of the vertical pass along x, with the real index counted upward from x instead of
    /// downward from y.
    /// </summary>
    public bool WrapContentScrollMovementHorizontal()
    {
        // itemSize / GridColumns is integer division here, so 100 and 3 give 33 before the float
        // multiply.
        float extents = (itemSize / this.GridColumns) * mChildren.Count * 0.5f;
        Vector3[] corners = mPanel.worldCorners;
        for (int j = 0; j < 4; ++j)
        {
            Vector3 w = corners[j];
            w = mTrans.InverseTransformPoint(w);
            corners[j] = w;
        }
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

        bool allWithinRange = true;
        float dx = corners[0].x - itemSize;
        float dy = corners[2].x + itemSize;
        float extendOffset = extents * 2f;
        int col = 0;

        for (int i = 0, imax = mChildren.Count; i < imax; ++i)
        {
            Transform t = mChildren[i];
            float diff = t.localPosition.x - center.x;
            if (diff < -extents)
            {
                Vector3 pos = t.localPosition;
                pos.x = pos.x + extendOffset;
                diff = pos.x - center.x;


                // Determine which grid index these are
                int realIndex = Mathf.RoundToInt(pos.x / (this.itemSize / this.GridColumns)) + (i % GridColumns); ;

                // Same half-open range test as the vertical path; out of range leaves the child
                // untouched and makes the result false.
                bool withinRange = this.minIndex <= realIndex && realIndex < this.maxIndex;

                if (withinRange)
                {
                    col = (int)(i % GridColumns);
                    t.localPosition = pos;//to ensure the moved item is not repositioning incorrectly
                    UpdateItem(t, i);
                    t.name = realIndex.ToString("000");
                }
                else
                {
                    allWithinRange = false;
                }
            }
            else if (diff > extents)
            {
                Vector3 pos = t.localPosition;
                // Child is past the far side of the centre, so it moves back by the full span.
                pos.x = pos.x - extendOffset;
                diff = pos.x - center.x;

                int realIndex = Mathf.RoundToInt(pos.x / (this.itemSize / this.GridColumns)) + (i % GridColumns); ;

                bool withinRange = this.minIndex <= realIndex && realIndex < this.maxIndex;
                if (withinRange)
                {
                    t.localPosition = pos;//to ensure the moved item is not repositioning incorrectly
                    UpdateItem(t, i);
                    t.name = realIndex.ToString("000");
                }
                else
                {
                    allWithinRange = false;
                }
            }
            else if (mFirstTime)
            {
            }
        }
        return allWithinRange;
    }

    public void WrapContent()
    {
        // Nothing to wrap before the children have been collected.
        if (mChildren.Count == 0)
        {
            return;
        }
        bool allWithinRange = true;

        // Only the horizontal grid arrangement is handled, for either scroll direction; two-way
        // scrolling or a vertical arrangement throws.
        if (this.mHorizontal == true)
        {
            if (mScroll.movement == UIScrollView.Movement.Horizontal)
            {
                allWithinRange = WrapContentScrollMovementHorizontal();
            }
            else if (mScroll.movement == UIScrollView.Movement.Vertical)
            {
                allWithinRange = WrapContentScrollMovementVertical();
            }

            else
            {
                throw new Exception("Unimplemented for 2 ways scrolling");
            }
        }
        else
        {
            throw new Exception("Unimplemented for vertical arrangement");
        }

        // If any child was blocked at the index bounds, the scroll view keeps its content inside
        // the panel; when every child could wrap, scrolling stays unrestricted.
        mScroll.restrictWithinPanel = !allWithinRange;

    }

    /// <summary>
    /// Editor validation keeps maxIndex at or above minIndex, so an inverted range becomes an empty
    /// one.
    /// </summary>
    void OnValidate()
    {
        if (maxIndex < minIndex)
        {
            maxIndex = minIndex;
        }
        if (minIndex > maxIndex)
        {
            maxIndex = minIndex;
        }
    }

    /// <summary>
    /// Reports an item only when a handler is set; the real index comes from the item's current
    /// position, not from its name.
    /// </summary>
    protected virtual void UpdateItem(Transform item, int index)
    {
        if (onInitializeItem != null)
        {
            int realIndex = 0;
            if (this.mHorizontal)
            {
                // Example: x 200, y -300, itemSize 100, cellHeight 100 and 3 columns give col 2,
                // row 3 and realIndex 2 + 3 * 3 = 11; mGrid must be set for the row step.
                int col = Mathf.RoundToInt(item.localPosition.x / this.itemSize);
                int row = -Mathf.RoundToInt(item.localPosition.y / (int)this.mGrid.cellHeight);

                realIndex = col + (row * GridColumns);
            }
            else
            {
                throw new System.Exception("Unimplemented!!!");
            }

            onInitializeItem(item.gameObject, index, realIndex);
        }
    }

    public void ScrollToDeltaIndex(int deltaIndex)
    {
        if (mScroll != null)
        {
            // Example: deltaIndex 2 and itemSize 100 move the panel by x -200 when scrolling
            // horizontally or by y +200 when scrolling vertically.
            float xoffset = -this.itemSize * deltaIndex;
            Vector3 offset = new Vector3();
            switch (this.mScroll.movement)
            {
                case UIScrollView.Movement.Horizontal:
                    offset.x = xoffset;
                    break;
                case UIScrollView.Movement.Vertical:
                    offset.y = -xoffset;
                    break;
            }
            mScroll.MoveRelative(offset);
            // Re-layout and wrap so the children match the new panel position.
            SortBasedOnScrollMovement();
            WrapContent();
        }
    }

    /// <summary>
    /// Lays the children out for the window that starts at absoluteIndex, names and reports them,
    /// and returns the offset the scroll view must move by to reach that window.
    /// </summary>
    public Vector3 GetAbsoluteIndexPosition(int absoluteIndex)
    {
        if (this.mScroll != null)
        {
            float extents = (itemSize / this.GridColumns) * mChildren.Count * 0.5f;
            Vector3[] corners = mPanel.worldCorners;
            for (int j = 0; j < 4; ++j)
            {
                Vector3 w = corners[j];
                w = mTrans.InverseTransformPoint(w);
                corners[j] = w;
            }


            // With NGUI's corner order (bottom-left, top-left, top-right, bottom-right) these give
            // the panel width in x and height in y.
            Vector3 cornerOffset = corners[3] - corners[0];
            Vector3 cornerXOffset = corners[1] - corners[0];

            Vector2 cornerTotalSize = new Vector2(cornerOffset.x, cornerXOffset.y);
            int halfAbsoluteIndex = absoluteIndex;


            int halfTotalSize;
            if (this.GridColumns == 1)
            {
                // Single column: clamp so the last window of children does not run past maxIndex;
                // maxIndex 50, 10 children and index 45 give 40.
                halfAbsoluteIndex = Mathf.Min(absoluteIndex, this.maxIndex - this.mChildren.Count);
            }
            else
            {
                // Calculate how much the grid will scroll to
                int colIndex = absoluteIndex / this.GridColumns;
                //Total number of cells can see use it to calculate how far the cells of selected index will go beyon the total item due to stop scrolling rule
                halfTotalSize = (this.maxIndex / this.GridColumns) - (int)(cornerTotalSize.y / this.itemSize);
                // Example: maxIndex 30, 3 columns, panel height 400 and itemSize 100 give 10 - 4 =
                // 6 scrollable rows; index 25 is row 8, so the start row is 6.
                halfAbsoluteIndex = Mathf.Min(halfTotalSize, colIndex);
            }



            // Horizontal scrolling returns this target minus the scroll view's current local x;
            // vertical flips the sign and uses y.
            float scrollOffset = (-this.itemSize) * halfAbsoluteIndex;

            Vector3 GimbleInnerSceneOffset = new Vector3();
            switch (this.mScroll.movement)
            {
                case UIScrollView.Movement.Horizontal:
                    {
                        // Calculate how much needs to scroll by 
                        float scrollDifference = scrollOffset - mScroll.transform.localPosition.x;
                        GimbleInnerSceneOffset.x = scrollDifference;
                    }
                    break;
                case UIScrollView.Movement.Vertical:
                    {
                        scrollOffset = -scrollOffset;
                        float scrollDifference = scrollOffset - mScroll.transform.localPosition.y;
                        GimbleInnerSceneOffset.y = scrollDifference;
                    }
                    break;
            }

            for (int i = 0, imax = mChildren.Count; i < imax; ++i)
            {
                int testindex = (int)(halfAbsoluteIndex + i);
                if (GridColumns >= 1)
                {
                    // Names count from the start row's first index; start row 6 in 3 columns names
                    // child 0 "018".
                    testindex = (int)(halfAbsoluteIndex * GridColumns + i);
                }
                mChildren[i].gameObject.name = testindex.ToString("000");


                Vector3 pos = mChildren[i].localPosition;


                int col = i % this.GridColumns;
                int row = (int)(i / this.GridColumns);
                if (this.mHorizontal)
                {
                    if (this.GridColumns == 1)
                    {
                        pos.x = this.itemSize * testindex;
                    }
                    else
                    {

                        pos.x = (int)mGrid.cellWidth * (col);
                        pos.y = (int)-mGrid.cellHeight * (row);
                    }
                }
                else
                {
                    // A non-horizontal arrangement returns zero on the first pass, so no child is
                    // moved.
                    return Vector3.zero;
                }
                mChildren[i].localPosition = pos;
                UpdateItem(mChildren[i], i);
            }
            // Names are zero-padded to three digits, so name order matches index order for 0 to
            // 999.
            mChildren.Sort(UIGrid.SortByName);

            return GimbleInnerSceneOffset;

        }

        return Vector3.zero;
    }

    public void ScrollToAbsoluteIndex(int absoluteIndex)
    {
        if (this.mScroll != null)
        {
            Vector3 GimbleInnerSceneOffset = GetAbsoluteIndexPosition(absoluteIndex);
            mScroll.MoveRelative(GimbleInnerSceneOffset);
            int actualIndex = absoluteIndex / this.GridColumns;
            int actualChildCount = (int)(mChildren.Count / GridColumns);

            // No extra wrapping is done when there are fewer children than GridColumns.
            int loopcount = actualChildCount > 0 ? actualIndex / actualChildCount : 0;
            // Each WrapContent call shifts a child at most once by one span, so a long jump needs
            // several passes; index 45 with 1 column and 10 children gives 45 / 10 = 4 passes.
            for (int i = 0; i < loopcount; i++)
            {
                this.WrapContent();
            }
        }
    }

    [ContextMenu("Scroll To Delta Index")]
    public void ScrollToDeltaIndex()
    {
        this.ScrollToDeltaIndex(this.ScrollDeltaIndex);
    }

    [ContextMenu("Scroll To TargetIndex")]
    public void ScrollToTargetIndex()
    {
        this.ScrollToAbsoluteIndex(this.ScrollTargetIndex);
    }

    [ContextMenu("Get clipping size")]
    public void DumpClipping()
    {
        // Reads mPanel and mTrans, so it needs the caches filled by Awake.
        Vector3[] corners = mPanel.worldCorners;
        for (int j = 0; j < 4; ++j)
        {
            Vector3 w = corners[j];
            w = mTrans.InverseTransformPoint(w);
            corners[j] = w;
            Debug.Log("Corner:" + j + ":" + w);
        }
        Vector3 cornerOffset = corners[3] - corners[0];
        Vector3 cornerXOffset = corners[1] - corners[0];

        Vector2 cornerTotalSize = new Vector2(cornerOffset.x, cornerXOffset.y);
        Debug.Log("size:" + cornerTotalSize);
    }
}
#pragma warning restore
