/*
 * Lets the player preview a chosen wallpaper on individual walls, then commit or revert the
 * selection. Init loads the saved wallpapers onto the boutique's walls. StartChangeWallpaper
 * enters change mode, after which each tap on a wall toggles it between its previous wallpaper and
 * the chosen one, while _wallpaperChanges keeps the previous wallpaper per wall. The popover's
 * apply, cancel and expand actions commit through the supplied delegate, restore the previous
 * wallpapers, or extend the choice to every wall. Visual swaps go through LoadWallpaper and
 * WallpaperMaterialChanger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using UnityEngine;
using SellaZo.Models.DB;
using EvdaFen.IO;
using UnityExtensions;

[RequireComponent(typeof(WallpaperMaterialChanger))]
public class WallpaperController : MonoBehaviour
{
    public LayerMask CullingMask;
    public BoutiqueIndexer BoutiqueIndexer;
    private readonly List<Wall> _walls = new List<Wall>();
    private Camera _worldOverlayCamera;
    private TileApplierPopoverController _tileApplierPopoverController;
    private OmgWallpaper _currentOmgWallpaper;
    /// <summary>
    /// Holds one entry per wall changed in this session and not yet applied, recording the wall's
    /// previous wallpaper. Its count is the quantity passed to the cost display and to Apply.
    /// </summary>
    private readonly List<WallpaperChange> _wallpaperChanges = new List<WallpaperChange>();
    private WallpaperMode _mode;
    private System.Action _onCancelCallback;
    private WallpaperUtils.ChangeWallpaperDelegate _changeWallpaper;
    private WallpaperMaterialChanger _wallpaperMaterialChanger;
    private UserDataService _userDataService;

    public void Awake()
    {
        this._wallpaperMaterialChanger = GetComponent<WallpaperMaterialChanger>();
    }

    public void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps a single handler per enable and
        // stops taps from reaching a disabled controller.
        FingerGestures.OnGestureEvent += FingerGestures_OnGestureEvent;
    }

    public void OnDisable()
    {

        FingerGestures.OnGestureEvent -= FingerGestures_OnGestureEvent;
    }

    public void Init(IList<OmgWallpaper> omgWallpapers)
    {
        this._worldOverlayCamera = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
        this._tileApplierPopoverController = new TileApplierPopoverController(this._worldOverlayCamera);

        this._walls.Clear();
        // The walls must be copied before LoadWallpapers, which indexes _walls.
        this._walls.AddRange(this.BoutiqueIndexer.Walls);

        this.LoadWallpapers(omgWallpapers);
    }

    private void FingerGestures_OnGestureEvent(Gesture gesture)
    {
        // Only taps made in change mode, on a selected object inside CullingMask, are handled.
        if (this._mode != WallpaperMode.Change)
        {
            return;
        }
        if (!(gesture is TapGesture))
        {
            return;
        }
        if (gesture.Selection == null)
        {
            return;
        }
        if (!gesture.Selection.IsInLayerMask(this.CullingMask))
        {
            return;
        }

        // The tapped collider sits on a child of the wall object, so the Wall component is read
        // from the parent.
        var wall = gesture.Selection.transform.parent.GetComponent<Wall>();
        if (wall == null)
        {
            return;
        }

        if (!FileRequestManager.IsInstantiated)
        {
			FileRequestManager.Instantiate(StoragePath.Instantiate(), PlatformFileUtilities.Instantiate());
        }

        // A second tap on the same wall undoes it. Tapping wall W that shows A records (W, A) and
        // previews the chosen wallpaper; tapping W again reloads A and drops the entry.
        var wallpaperChange = this._wallpaperChanges.FirstOrDefault(x => x.Wall == wall);
        if (wallpaperChange == null)
        {
            var omgWallpaper = wall.OmgWallpaper;
            // Walls already carrying the chosen wallpaper are not recorded, so they add nothing to
            // the count.
            if (omgWallpaper == this._currentOmgWallpaper)
            {
                return;
            }

            this._wallpaperChanges.Add(new WallpaperChange(wall, omgWallpaper));
            this.LoadWallpaper(wall, this._currentOmgWallpaper);
        }
        else
        {
            this.LoadWallpaper(wall, wallpaperChange.OldOmgWallpaper);
            this._wallpaperChanges.Remove(wallpaperChange);
        }

        GameController.Instance.WallpaperService.UpdateDisplayCost(this._currentOmgWallpaper, this._wallpaperChanges.Count);

        string currentSelectedTile = GetCurrentSelectedTileName();
        // The popover follows the most recently changed wall and closes once the last pending
        // change is undone.
        var lastWallpaperChange = this._wallpaperChanges.LastOrDefault();
        if (lastWallpaperChange != null)
        {
            if (!this._tileApplierPopoverController.IsShowing)
            {
                this._tileApplierPopoverController.ShowPopover(this._currentOmgWallpaper, currentSelectedTile, true, 
                    this.Apply, this.Cancel, this.ExpandAll, null);
            }
            this._tileApplierPopoverController.SetFollowTarget(lastWallpaperChange.Wall.transform, 0);
            this._tileApplierPopoverController.SetIsBuy(GameController.Instance.WallpaperService.IsBuy(this._currentOmgWallpaper, this._wallpaperChanges.Count));
        }
        else
        {
            this._tileApplierPopoverController.ClosePopover();
        }
    }

    /// <summary>
    /// Previews the chosen wallpaper on every wall that isn't already pending and doesn't already
    /// show it, recording each wall's previous wallpaper the same way a tap does.
    /// </summary>
    private void ExpandAll()
    {
        foreach (Wall wall in this._walls)
        {
            if (!(this._wallpaperChanges.Any(x => x.Wall == wall)))
            {
                OmgWallpaper omgWallpaper = wall.OmgWallpaper;
                if (omgWallpaper == this._currentOmgWallpaper)
                {
                    continue;
                }

                this._wallpaperChanges.Add(new WallpaperChange(wall, omgWallpaper));
                this.LoadWallpaper(wall, this._currentOmgWallpaper);
            }
        }
    }

    private void Apply()
    {
        var newWallpapersToAdd = new List<Tuple<OmgWallpaper, int>>();
        // A single purchase entry: the chosen wallpaper paired with the number of pending walls.
        newWallpapersToAdd.Add(new Tuple<OmgWallpaper, int>(this._currentOmgWallpaper, this._wallpaperChanges.Count));
        var wallpapersToReturn = this.GetWallpapersToReturn(this._wallpaperChanges);
        // Read after the previews, so this lists the wallpapers the walls will carry once the
        // change is accepted.
        var allWalls = new List<OmgWallpaper>();
        foreach (var wall in this._walls)
        {
            allWalls.Add(wall.OmgWallpaper);
        }
        var changeWallpaperParams = new ChangeWallpaperParams(newWallpapersToAdd, wallpapersToReturn, allWalls);
        var result = _changeWallpaper(changeWallpaperParams);
        // On success the pending list is cleared without reverting, which makes the previews
        // final. On failure the changes stay pending and the popover stays open.
        if (result)
        {
            GameController.Instance.WallpaperService.ResetWallpaperQtyDisplay(this._currentOmgWallpaper);
            this._wallpaperChanges.Clear();
            this._tileApplierPopoverController.ClosePopover();

            
            GameController.Instance.QuestService.UpdatePlaceWallpaper();
            
            if (this._onCancelCallback != null)
            {
                this._onCancelCallback();
            }
        }
    }

    public void Cancel()
    {
        GameController.Instance.WallpaperService.ResetWallpaperQtyDisplay(this._currentOmgWallpaper);
        this.RevertChanges();
        if (this._tileApplierPopoverController.IsShowing)
        {
            this._tileApplierPopoverController.ClosePopover();
        }

        if (this._onCancelCallback != null)
        {
            this._onCancelCallback();
        }
    }

    /// <summary>
    /// Counts pending walls per previous wallpaper. Three changed walls, two that showed A and one
    /// that showed B, give (A,2) and (B,1).
    /// </summary>
    private IList<Tuple<OmgWallpaper, int>> GetWallpapersToReturn(IList<WallpaperChange> wallpaperChanges)
    {
        var tempWallpapers = new Dictionary<OmgWallpaper, int>();
        foreach (var wallpaperChange in this._wallpaperChanges)
        {
            var oldOmgWallpaper = wallpaperChange.OldOmgWallpaper;
            if (!tempWallpapers.ContainsKey(oldOmgWallpaper))
            {
                tempWallpapers.Add(oldOmgWallpaper, 0);
            }
            tempWallpapers[oldOmgWallpaper]++;
        }

        var newWallpapersToReturn = new List<Tuple<OmgWallpaper, int>>();
        foreach (var omgWallpaper in tempWallpapers.Keys)
        {
            newWallpapersToReturn.Add(new Tuple<OmgWallpaper, int>(omgWallpaper, tempWallpapers[omgWallpaper]));
        }
        return newWallpapersToReturn;
    }

    private void RevertChanges()
    {
        foreach (var wallpaperChange in this._wallpaperChanges)
        {
            this.LoadWallpaper(wallpaperChange.Wall, wallpaperChange.OldOmgWallpaper);
        }
        this._wallpaperChanges.Clear();
    }

    private void LoadWallpaper(Wall wall, OmgWallpaper omgWallpaper)
    {
        // The wall's record is set even when the wallpaper is null, but the material is then left
        // as it was.
        wall.OmgWallpaper = omgWallpaper;
        if (omgWallpaper == null)
        {
            return;
        }
        var wallpaper = omgWallpaper.Wallpaper;
        var bundleName = wallpaper.BundleName;
        this._wallpaperMaterialChanger.ChangeMaterial(wall.transform, bundleName, wallpaper.ResourcePath);
    }

    public void StartChangeWallpaper(OmgWallpaper omgWallpaper, WallpaperUtils.ChangeWallpaperDelegate changeWallpaper, System.Action onCancelCallback)
    {
        // Restarting with the same wallpaper does nothing, so pending changes survive.
        if (this._currentOmgWallpaper == omgWallpaper)
        {
            return;
        }
        // Switching wallpapers mid-session reverts the previews first. Otherwise the Clear below
        // would discard the recorded previous wallpapers and leave the previews with nothing to
        // restore.
        if (this._mode == WallpaperMode.Change)
        {
            GameController.Instance.WallpaperService.ResetWallpaperQtyDisplay(this._currentOmgWallpaper);
            this.RevertChanges();
            if (this._tileApplierPopoverController.IsShowing)
            {
                this._tileApplierPopoverController.ClosePopover();
            }
        }
        this._currentOmgWallpaper = omgWallpaper;
        this._wallpaperChanges.Clear();
        this._mode = WallpaperMode.Change;
        this._changeWallpaper = changeWallpaper;
        this._onCancelCallback = onCancelCallback;
    }

    public void StopChangeWallpaper()
    {
        // Leaves change mode only; pending changes and the popover are untouched here.
        this._currentOmgWallpaper = null;
        this._mode = WallpaperMode.Normal;
    }

    private void LoadWallpapers(IList<OmgWallpaper> omgWallpapers)
    {
        int wallsCount = this._walls.Count;
        int omgWallpapersCount = omgWallpapers.Count;
        int i;
        // Wallpapers are matched to walls by index. With 5 walls and 3 entries, walls 0 to 2 take
        // the list and walls 3 and 4 get the boutique default. Entries beyond the wall count are
        // ignored.
        for (i = 0; i < wallsCount && i < omgWallpapersCount; i++)
        {
            this.LoadWallpaper(this._walls[i], omgWallpapers[i]);
        }
        var defaultWallpaperId = this.UserDataService.GetBoutique(GameController.Instance.CurrentBoutiqueId).DefaultWallpaperId;
        var omgWallpaper = GameController.Instance.WallpaperService.GetOmgWallpaper(defaultWallpaperId);
        for (int j = omgWallpapersCount; j < wallsCount; j++)
        {
            this.LoadWallpaper(this._walls[j], omgWallpaper);
        }
    }

    public void UnloadAllWallpapers()
    {
        foreach (var wall in this._walls)
        {
            this._wallpaperMaterialChanger.UnloadMaterial(wall.transform);
        }
    }

    public int GetWallpaperCount(int wallpaperId = 0)
    {
        var defaultWallpaperId = this.UserDataService.GetBoutique(GameController.Instance.CurrentBoutiqueId).DefaultWallpaperId;
        if (wallpaperId == 0)
        {
            // With no id, this counts walls not showing the boutique default. Otherwise it counts
            // walls showing exactly that id, so GetWallpaperCount(7) counts walls with WallpaperId
            // 7.
            return this._walls.Where(x => x.OmgWallpaper.Wallpaper.WallpaperId != defaultWallpaperId).Count();
        }
        else
        {
            return this._walls.Where(x => x.OmgWallpaper.Wallpaper.WallpaperId == wallpaperId).Count();
        }
    }

    public List<OmgWallpaper> GetAllUsedWallpapers()
    {
        return this._walls.Select(x => x.OmgWallpaper).ToList();
    }

    protected UserDataService UserDataService
    {
        get
        {
            // Resolved from the Mvx container on first use and cached after that.
            return this._userDataService ?? (this._userDataService = Mvx.Resolve<UserDataService>());
        }
    }

    public string GetCurrentSelectedTileName()
    {
        return this._currentOmgWallpaper == null ? string.Empty : this._currentOmgWallpaper.Name;
    }
}

/// <summary>
/// A read-only record of one pending wall and the wallpaper it showed before the change, used to
/// revert that wall or to count wallpapers returned on apply.
/// </summary>
public class WallpaperChange
{
    public WallpaperChange(Wall wall, OmgWallpaper oldOmgWallpaper)
    {
        this.Wall = wall;
        this.OldOmgWallpaper = oldOmgWallpaper;
    }
    public Wall Wall
    {
        get;
        private set;
    }
    public OmgWallpaper OldOmgWallpaper
    {
        get;
        private set;
    }
}
