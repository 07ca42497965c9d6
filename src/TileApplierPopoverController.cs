/*
 * Keeps at most one popover alive: ShowPopover builds it from the resources prefab and gives it a
 * view model holding the caller's actions, SetFollowTarget and SetIsBuy act only while it shows,
 * and ClosePopover destroys it.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows one TileApplierPopover under the world overlay camera for the tile or wallpaper being applied,
/// and closes it again.
/// </summary>
public class TileApplierPopoverController
{
    private Camera _worldOverlayCamera;
    private TileApplierPopover _popover;

    public TileApplierPopoverController(Camera worldOverlayCamera)
    {
        _worldOverlayCamera = worldOverlayCamera;
    }

    public bool IsShowing
    {
        get { return _popover != null; }
    }

    public void ShowPopover(IDecorationElement tileObject, string tileName, bool isWallpaper, Action apply, Action cancel, Action expandAll, Action rotate)
    {
        // Closing first leaves no earlier popover in the scene without a reference to destroy it.
        ClosePopover();
        // The prefab is named after the popover class, as for the other world overlay popovers.
        var go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("Views/WorldOverlay/" + typeof(TileApplierPopover).Name));
        go.transform.parent = _worldOverlayCamera.transform;
        go.transform.localPosition = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        _popover = go.GetComponent<TileApplierPopover>();
        // The view model takes rotate before expandAll, the reverse of this method's parameter
        // order.
        _popover.DataContext = new TileApplierViewModel(tileObject, apply, cancel, rotate, expandAll) { TileName = tileName };
        _popover.SetIsWallpaper(isWallpaper);
    }

    public void SetFollowTarget(Transform target, float offsetY)
    {
        if (_popover == null)
        {
            return;
        }
        _popover.Follow.Target = target;
        _popover.Follow.Offset = new Vector3(0, offsetY, 0);
    }

    public void SetIsBuy(bool isBuy)
    {
        // Before ShowPopover this does nothing; the cast relies on the data context ShowPopover
        // set.
        if (_popover != null)
        {
            ((TileApplierViewModel)_popover.DataContext).IsBuy = isBuy;
        }
    }

    public void ClosePopover()
    {
        if (_popover == null)
        {
            return;
        }
        GameObject.Destroy(_popover.gameObject);
        // Clearing the field makes IsShowing false at once, though Destroy only completes at the
        // frame's end.
        _popover = null;
    }
}
