using System;
using Rotorz.Tile;
using SellaZo.Services;
using UnityEngine;

/// <summary>
/// The floor tile painter: while enabled, a tap on the floor selects the square under it for the
/// floor tile service; it paints squares of the floor with its brushes and shows the apply popover
/// (the cursor) over the last painted square.
/// </summary>
public class TileController : MonoBehaviour
{
    public TileSystem Floor;
    public Brush[] Tiles;
    public int TileIndex;
    public int RotationIndex;

    private Action _confirm;
    private Action _cancel;
    private Action _expandAll;
    private Action _rotate;
    private TileApplierPopoverController _popoverController;
    private Transform _cursor;

    public void InitCursor(Action confirm, Action cancel, Action expandAll, Action rotate)
    {
        _confirm = confirm;
        _cancel = cancel;
        _expandAll = expandAll;
        _rotate = rotate;
    }

    void OnEnable()
    {
        FingerGestures.OnGestureEvent += OnGestureEvent;
    }

    void OnDisable()
    {
        FingerGestures.OnGestureEvent -= OnGestureEvent;
    }

    // The tap's ray from the main camera meets the floor's plane; the square is counted from the
    // floor's origin, one unit a square (row along x, column along z).
    private void OnGestureEvent(Gesture gesture)
    {
        if (!enabled || Floor == null || !(gesture is TapGesture) || Camera.main == null)
        {
            return;
        }
        Ray ray = Camera.main.ScreenPointToRay(gesture.Position);
        Vector3 origin = Floor.transform.position;
        if (Mathf.Approximately(ray.direction.y, 0f))
        {
            return;
        }
        float distance = (origin.y - ray.origin.y) / ray.direction.y;
        if (distance < 0f)
        {
            return;
        }
        Vector3 local = ray.origin + ray.direction * distance - origin;
        int row = Mathf.FloorToInt(local.x);
        int column = Mathf.FloorToInt(local.z);
        if (!Floor.InBounds(row, column))
        {
            return;
        }
        GameController.Instance.FloorTileService.OnTileSelected(row, column, origin + new Vector3(row + 0.5f, 0f, column + 0.5f));
    }

    public void PaintTile(int row, int column)
    {
        Brush brush = Tiles != null && TileIndex >= 0 && TileIndex < Tiles.Length ? Tiles[TileIndex] : null;
        Floor.SetTile(row, column, new TileData { brush = brush, tilesetIndex = TileIndex });
    }

    public void ShowCursor(string tileName, float offsetY)
    {
        if (_popoverController == null)
        {
            _popoverController = new TileApplierPopoverController(GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>());
        }
        if (_cursor == null)
        {
            _cursor = new GameObject("TileCursor").transform;
            _cursor.parent = transform;
        }
        _popoverController.ShowPopover(GameController.Instance.FloorTileService.CurrentFloorTile, tileName, false, _confirm, _cancel, _expandAll, _rotate);
        _popoverController.SetFollowTarget(_cursor, offsetY);
    }

    public void UpdateCursor(string tileName, Vector3 worldPosition, bool isBuy, float offsetY)
    {
        if (_popoverController == null || !_popoverController.IsShowing)
        {
            ShowCursor(tileName, offsetY);
        }
        _cursor.position = worldPosition;
        _popoverController.SetFollowTarget(_cursor, offsetY);
        _popoverController.SetIsBuy(isBuy);
    }

    public void HideCursor()
    {
        if (_popoverController != null)
        {
            _popoverController.ClosePopover();
        }
    }
}
