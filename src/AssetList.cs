/*
 * Sets up and drives a scrollable asset grid that can slide up and down, and turns sort button
 * choices into a single AssetSortOrder event. OnEnable captures the clipped panel's starting
 * position and offset, wires each SortButton to Sort, and, when Animate is set, moves the
 * container to its hidden y. Show restores the captured scroll state and lays out the grid again
 * before optionally sliding the container back up. Sort maps a sort type and direction to an
 * AssetSortOrder value and raises OnAssetSortOrderChanged.
 */
using System;
using UnityEngine;
using UIKit;
using DG.Tweening;


public class AssetList : MonoBehaviour
{
    bool Animate;

    public UIWidget UIContainer;
    public UICollectionView AssetCollectionView;

    public UIGrid AssetGrid;
    private Vector3 _showPosition;
    private Vector3 _hidingPosition;
    /// <summary>
    /// Captured in OnEnable and restored in Show, so each Show starts the list scrolled back to
    /// where it began.
    /// </summary>
    private Vector3 _clipPanelStartPosition;
    private Vector2 _clippPanelStartOffset;

    public UIPanel ClippedPanel;
    public UIScrollView ScrollView;

    public SortButton[] SortButtons;

    public event Action<AssetSortOrder> OnAssetSortOrderChanged;

    public void OnEnable()
    {
        if (ClippedPanel != null)
        {
            _clipPanelStartPosition = ClippedPanel.transform.localPosition;
            _clippPanelStartOffset = ClippedPanel.clipOffset;
        }

        foreach (var s in SortButtons)
        {
            s.OnSelectCallback = Sort;
            if (s.SortType == SortType.Level)
            {
                // Level sorting starts in descending order; the other sort types keep the order
                // set on the button.
                s.SortOrder = SortOrder.Descending;
            }
        }

        // Everything below runs only when Animate is set, so otherwise the container stays where
        // the layout puts it.
        if (!Animate) return;

        _showPosition = new Vector3(0, UIContainer.transform.localPosition.y, 0);
        // The hidden y is one container height below the shown y, for example y 100 with height
        // 300 gives -200.
        _hidingPosition = new Vector3(0, UIContainer.transform.localPosition.y - UIContainer.localSize.y, 0);
        // The top and bottom anchors are cleared so NGUI anchoring does not pull the container
        // back while it is placed off screen or tweened.
        UIContainer.bottomAnchor.target = null;
        UIContainer.topAnchor.target = null;
        UIContainer.transform.localPosition = new Vector3(UIContainer.transform.localPosition.x, _hidingPosition.y, UIContainer.transform.localPosition.z);
    }

    public void Start()
    {
    }

    public void Show()
    {
        if (ClippedPanel != null)
        {
            ClippedPanel.transform.localPosition = _clipPanelStartPosition;
            ClippedPanel.clipOffset = _clippPanelStartOffset;
        }
        if (ScrollView != null)
        {
            // Resetting before and after Reposition realigns the scroll view with the grid's newly
            // laid out content.
            ScrollView.ResetPosition();
        }
        AssetGrid.Reposition();
        if (ScrollView != null)
        {
            ScrollView.ResetPosition();
        }

        //show animate
        if (!Animate) return;
        DOTween.To(() => UIContainer.transform.localPosition, x => UIContainer.transform.localPosition = x, new Vector3(UIContainer.transform.localPosition.x, _showPosition.y, UIContainer.transform.localPosition.z), 0.5f);
    }
    
    public void Hide()
    {
        if (!Animate) return;
        var target = transform.localPosition;
        target.y = _hidingPosition.y;
        DOTween.To(() => UIContainer.transform.localPosition, x => UIContainer.transform.localPosition = x, new Vector3(UIContainer.transform.localPosition.x, _hidingPosition.y, UIContainer.transform.localPosition.z), 0.5f);
    }

    public void Sort(SortType sortType, SortOrder sortOrder)
    {
        // LevelAscending is the fallback if sortType matches none of the cases.
        var sortValue = AssetSortOrder.LevelAscending;
        switch (sortType)
        {
            case SortType.Level:
                if (sortOrder == SortOrder.Ascending)
                {
                    sortValue = AssetSortOrder.LevelAscending;
                }
                else
                {
                    sortValue = AssetSortOrder.LevelDescending;
                }
                break;
            case SortType.Time:
                if (sortOrder == SortOrder.Ascending)
                {
                    sortValue = AssetSortOrder.TimeAscending;
                }
                else
                {
                    sortValue = AssetSortOrder.TimeDescending;
                }
                break;
            case SortType.Recent:
                // Recent has a single order, so sortOrder is ignored here.
                sortValue = AssetSortOrder.RecentDescending;
                break;
            case SortType.Cost:
                if (sortOrder == SortOrder.Ascending)
                {
                    sortValue = AssetSortOrder.CostAscending;
                }
                else
                {
                    sortValue = AssetSortOrder.CostDescending;
                }
                break;
        }

        if (OnAssetSortOrderChanged != null)
        {
            OnAssetSortOrderChanged(sortValue);
        }
    }
}
