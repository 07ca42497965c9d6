/*
 * Runs one placed furniture piece in a shop grid. Once the collection cell's view model is bound,
 * it registers with GameController, places its content and grid footprint, and starts loading art.
 * The Init steps then build bounds markers, colliders, podium and wall locators, mannequin rigs
 * and stock visuals. Grid occupancy is kept as paired add and subtract calls on the shared grid
 * system, with the occupied type set to Free while the piece is edited and Registered otherwise.
 * Ending an edit either rolls back an intersecting drop or saves location, podium link, wall state
 * and texture tiling through view-model commands, and CellDisplayingEnded undoes the setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AdvancedInspector;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using EvdaFen.Solvavo;
using EvdaFen.Simulation;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;
using UnityEngine.Events;
using UnityExtensions;

/// <summary>
/// SelectionBase makes a scene-view click on any child mesh select this object instead.
/// </summary>
[SelectionBase]
public class FurnitureView : BaseCollectionViewCell<FurnitureViewModel>
{
    /// <summary>
    /// Filled from the bound UserFurniture in DelayBind, or 0 when the furniture has no user
    /// record; marked read-only for the inspector.
    /// </summary>
    [AdvancedInspector.ReadOnly]
    public int UserFurnitureId;
    
    /// <summary>
    /// Falls back to GameController.Instance in Awake when left unassigned in the inspector.
    /// </summary>
    public GameController GameController;
    public BaseGridController GridController;
    public ArtLoader ArtLoader;
    public FurnitureController FurnitureController;
    
    /// <summary>
    /// Serializable so this UnityEvent subclass can be wired in the inspector; each change event
    /// below passes the view whose value changed.
    /// </summary>
    [Serializable]
    public class FurnitureViewEvent : UnityEvent<FurnitureView>
    {
    }

    /// <summary>
    /// Backing field for BoundsTop; assign through the property so BoundsTopChanged fires.
    /// </summary>
    [SerializeField]
    private Transform _BoundsTop;
    public FurnitureViewEvent BoundsTopChanged;

    [SerializeField]
    private Transform _BoundsCenter;
    public FurnitureViewEvent BoundsCenterChanged;

    /// <summary>
    /// Filled in Init2 by searching ContentView. Path-finding colliders are turned into triggers
    /// and toggled around edits, touch colliders forward gestures, and physical colliders are
    /// gathered or generated only when GameController.UsePhysics is set.
    /// </summary>
    public Collider[] PathFindingColliders;
    public Collider[] TouchColliders;
    public Collider[] PhysicalObjectColliders;
    
    /// <summary>
    /// Snapshot of each touch BoxCollider as six floats: size x, y, z, then center x, y, z.
    /// BeginEdit enlarges the boxes and EndEdit restores them from here, so it must be filled
    /// before the first edit starts.
    /// </summary>
    private Dictionary<BoxCollider, float[]> touchColliderBounds;
    /// <summary>
    /// Original layer of each touch BoxCollider, used by SetFocused to put the box back after it
    /// was moved to the Editable layer.
    /// </summary>
    private Dictionary<BoxCollider, int> touchColliderLayers;  

    public FurnitureActionPopover FurnitureActionPopover;
    public FurnitureStockPopover FurnitureStockPopover;

    public CharacterComponent MannequinComponent;
    public EquipmentController EquipmentController;
    
    /// <summary>
    /// These copies of the Furniture record are written in DelayBind and read by the occupancy,
    /// drag and Init3 code.
    /// </summary>
    public string FurnitureName;
    public FurnitureType.TypeIds FurnitureTypeId;
    public int OccupiedLayer;
    public bool HasPodium;
    public bool CanAttachToPodium;
    public bool HasWall;
    public bool CanAttachToWall;
    /// <summary>
    /// Not set from the Furniture record here; OnFingerDragged limits its raycast to walls only
    /// when both this and CanAttachToWall are true.
    /// </summary>
    public bool CanAttachToWallOnly;

    /// <summary>
    /// Backing field for WallAttachedTo; it holds either a Wall or another FurnitureView whose wall
    /// locator was picked while dragging.
    /// </summary>
    [SerializeField]
    private MonoBehaviour _WallAttachedTo;
    public FurnitureViewEvent WallAttachedToChanged;

    /// <summary>
    /// Optional; every use below checks it for null first.
    /// </summary>
    public WallVisibilityController WallVisibilityController;
    
    public Transform[] WallLocators;

    /// <summary>
    /// Occupied types passed to the grid system: Free while the piece is being edited, Registered
    /// once it is placed. The type in GridController.OccupiedType when a subtract runs must match
    /// the type used by the add it pairs with.
    /// </summary>
    private const int Free = 1;
    private const int Registered = 2;

    /// <summary>
    /// Occupied type written to the decoration layer of podium furniture, and added to the current
    /// type on the container layer of the podium type itself, so podium areas are marked apart from
    /// plain footprints.
    /// </summary>
    private const int PodiumModifier = 4;

    /// <summary>
    /// Layer indices and one-bit masks, computed in Awake from layer names; the masks feed the
    /// raycasts in OnFingerDragged and DetectAndPlaceOnPodium.
    /// </summary>
    private int GridLayer, GridLayerMask;
    private int WallLayer, WallLayerMask;
    private int PodiumLayer, PodiumLayerMask;
  
    /// <summary>
    /// Sorted by name in Init2, with a single default created when the art has none; element 0 is
    /// the spot an attached piece follows.
    /// </summary>
    public Transform[] PodiumLocators;
    public Collider[] PodiumColliders;

    /// <summary>
    /// Used instead of a FixedJoint to stick to a podium locator when physics is off.
    /// </summary>
    public LocationFollow LocationFollow;
    
    /// <summary>
    /// Rigidbody is made non-kinematic while jointed to a podium and kinematic again by Unfollow;
    /// FixedJoint is the joint Follow creates.
    /// </summary>
    public Rigidbody Rigidbody;
    public FixedJoint FixedJoint;

    /// <summary>
    /// Podium held when an edit began; EndEdit compares it with Podium to decide whether to save a
    /// new attachment, and restores it when the drop intersects.
    /// </summary>
    public FurnitureView BeginDragPodium;
    /// <summary>
    /// Podium is the piece this one sits on; Attachment is the reverse link held by the podium, so
    /// each podium tracks at most one piece on top.
    /// </summary>
    public FurnitureView Podium;
    public FurnitureView Attachment;
    /// <summary>
    /// Turns on the occupancy and lifecycle logging throughout the class.
    /// </summary>
    public bool DebugOccupied;
    
    /// <summary>
    /// Each ContextMenuItem adds an inspector right-click entry on the field that calls
    /// SpawnBakedAssets, so these values can be tried by hand; StockFurniture overwrites them from
    /// the item and product.
    /// </summary>
    [ContextMenuItem("Spawn baked assets", "SpawnBakedAssets")] 
    public string BakedAssetTemplateSolvavoFileName;

    [ContextMenuItem("Spawn baked assets", "SpawnBakedAssets")] 
    public string BakedAssetTextureSolvavoFileName;

    [ContextMenuItem("Spawn baked assets", "SpawnBakedAssets")] 
    public float BakedAssetShoeHeight;

    [ContextMenuItem("Spawn baked assets", "SpawnBakedAssets")] 
    public Vector3 BakedAssetOffset;

    [ContextMenuItem("Spawn baked assets", "SpawnBakedAssets")] 
    public Vector3 BakedAssetRotation;

    [ContextMenuItem("Spawn baked assets", "SpawnBakedAssets")] 
    public Vector3 BakedAssetScale = Vector3.one;

    /// <summary>
    /// Set from the display product in StockFurniture; Props is the record looked up from it and
    /// feeds props mappings, colours and display graphics.
    /// </summary>
    public int PropsId;
    private Props Props; //read from PropsId
    /// <summary>
    /// Whether a display product was present at the last check; OnDisplayProductChanged compares
    /// against it so product occupancy changes only on a null-to-product or product-to-null
    /// transition.
    /// </summary>
    private bool hadDisplayProduct;

    /// <summary>
    /// Raised at the end of Init3, after art, colliders, locators, mannequin and stock have been
    /// set up.
    /// </summary>
    public UnityEvent InitComplete;

    /// <summary>
    /// This and the next two properties read through ViewModel.FurnitureNew, so they can be used
    /// only after the view model is bound.
    /// </summary>
    public SellaZo.Models.DB.Furniture Furniture
    {
        get { return ViewModel.FurnitureNew.FurnitureInfo; }
    }

    public UserFurniture UserFurniture
    {
        get { return ViewModel.FurnitureNew.UserFurniture; }
    }

    public OmgFurniture FurnitureNew
    {
        get { return ViewModel.FurnitureNew; }
    }

    /// <summary>
    /// Bundle name and prefab path handed to ArtLoader in DelayBind.
    /// </summary>
    private string AssetBundleName
    {
        get { return FurnitureNew.FurnitureInfo.BundleName; }
    }

    private string PrefabName
    {
        get { return FurnitureNew.FurnitureInfo.ResourcePath; }
    }

    /// <summary>
    /// These forward to FurnitureController; ArtRoot and ArtModel are the parents used for the
    /// generated markers, podium colliders and locators in Init2.
    /// </summary>
    public Transform ArtRoot
    {
        get { return FurnitureController.ArtRoot; }
    }

    public Transform ArtModel
    {
        get { return FurnitureController.ArtModel; }
    }

    public Transform[] Spots
    {
        get { return FurnitureController.Spots; }
    }

    /// <summary>
    /// Every assignment fires BoundsTopChanged, even when the same transform is set again.
    /// </summary>
    public Transform BoundsTop
    {
        get { return _BoundsTop; }
        set
        {
            _BoundsTop = value;
            BoundsTopChanged.Invoke(this);
        }
    }

    public Transform BoundsCenter
    {
        get { return _BoundsCenter; }
        set
        {
            _BoundsCenter = value;
            BoundsCenterChanged.Invoke(this);
        }
    }

    /// <summary>
    /// Every assignment fires WallAttachedToChanged; OnFingerDragged assigns it on each drag step
    /// of wall-attachable furniture, so listeners can receive the same value repeatedly.
    /// </summary>
    public MonoBehaviour WallAttachedTo
    {
        get { return _WallAttachedTo; }
        set
        {
            _WallAttachedTo = value;
            WallAttachedToChanged.Invoke(this);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (DebugOccupied)
        {
            Debug.LogFormat(this, "<color=teal>FurnitureView</color>.Awake <color=blue>#?</color>");
        }

        // If a layer name does not exist, NameToLayer gives -1, and since C# masks the shift
        // count, 1 << -1 yields the top bit rather than zero.
        GridLayer = LayerMask.NameToLayer("Grid");
        GridLayerMask = 1 << GridLayer; //same as LayerMask.GetMask("Grid")
        
        WallLayer = LayerMask.NameToLayer("Wall");
        WallLayerMask = 1 << WallLayer; //same as LayerMask.GetMask("Wall");
        
        PodiumLayer = LayerMask.NameToLayer("Podium");
        PodiumLayerMask = 1 << PodiumLayer; //same as LayerMask.GetMask("Podium");

        if (!GameController)
            GameController = GameController.Instance;

        // DelayBind runs the lambda once the binding context supplies a view model, so everything
        // that reads ViewModel or FurnitureNew waits here; the try block logs any exception
        // instead of letting it escape the bind callback.
        this.DelayBind(() =>
            {
                try
                {
                    // UserFurniture can be null here, in which case the id stays 0.
                    UserFurnitureId = FurnitureNew.UserFurniture == null
                        ? 0
                        : FurnitureNew.UserFurniture.UserFurnitureId;

                    FurnitureName = FurnitureNew.FurnitureName;
                    // The numeric type id is cast straight to the enum; it drives the podium check
                    // in EditOccupiedWith and the hanger, mannequin and equipment branches in
                    // Init3.
                    FurnitureTypeId = (FurnitureType.TypeIds) Furniture.FurnitureTypeId;
                    FurnitureController.FurnitureName = FurnitureName;
                    FurnitureController.FurnitureTypeId = FurnitureTypeId;
                    FurnitureController.GameController = GameController;

                    HasPodium = Furniture.HasPodium;
                    CanAttachToPodium = Furniture.CanAttachToPodium;
                    HasWall = Furniture.HasWall;
                    CanAttachToWall = Furniture.CanAttachToWall;
                    OccupiedLayer = Furniture.OccupiedLayer;

                    if (DebugOccupied)
                    {
                        Debug.LogFormat(this, "<color=teal>FurnitureView</color>.DelayBind Register <color=blue>#{0}</color>",
                            UserFurniture.UserFurnitureId);
                    }

                    //Register has no dependency on other members.
                    GameController.RegisterFurnitureView(this);

                    // ContentView takes the saved position and rotation before the grid controller
                    // is set up, and gestures on it are forwarded to the collection's view
                    // controller object.
                    ContentView.position = ViewModel.Position;
                    ContentView.eulerAngles = ViewModel.Rotation;
                    ContentView.AddGestureForwardEvents(CollectionView.ViewController.gameObject);

                    //Prevent intersect while DelayBind
                    GridController.enabled = false;

                    //Need to grab its GridSystem from Scene.
                    GridController.GridSystem = BaseGridSystem.Instance;
                    // Size takes the record's footprint in X and Z but keeps the controller's
                    // current Y scale. SaveLastTransform records this loaded placement as the
                    // fallback EndEdit restores when a drop intersects.
                    GridController.Position = ViewModel.Position;
                    GridController.Rotation = ViewModel.Rotation;
                    GridController.Size = new Vector3(FurnitureNew.FurnitureInfo.SizeX, GridController.Scale.y, FurnitureNew.FurnitureInfo.SizeZ);
                    GridController.SaveLastTransform();
                    GridController.GridLayer = OccupiedLayer; //To inform the GridController the LayerMask to use for Raycast
                    // Registered must be set before AddOccupied, since EditOccupiedWith reads
                    // GridController.OccupiedType at call time.
                    GridController.OccupiedType = Registered;
                    AddOccupied();
                    // Seeds hadDisplayProduct so the first DisplayProduct change compares against
                    // the loaded state, matching the product occupancy added just below.
                    hadDisplayProduct = ViewModel.DisplayProduct != null;
                    if (ViewModel.DisplayProduct != null)
                    {
                        AddProductOccupied();
                    }
                    GridController.enabled = true;

                    // Load is given a callback that requests a download of the furniture's
                    // streaming bundle URL through OmgBundleUpdateService; the Init steps live in
                    // OnArtLoaded and OnArtLoadError.
                    ArtLoader.AssetBundleName = AssetBundleName;
                    ArtLoader.PrefabName = PrefabName;
                    ArtLoader.Load(() =>
                        {
                            string Url = Furniture.StreamingBundleGgl;
                            GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(Url);
                        }
                        );
                    // Restores a saved podium link; when the podium's view is not found, nothing
                    // happens and the piece stays unattached.
                    PlaceOnPodium();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            });
    }

    /// <summary>
    /// Container-layer furniture shows hints exactly while it intersects; every other layer keeps
    /// hints hidden. Nothing happens before a view model is bound.
    /// </summary>
    public void UpdateViewModelIsIntersect(bool isIntersect)
    {
        if (ViewModel != null)
        {
            ViewModel.IsIntersect = isIntersect;
            if(OccupiedLayer == BaseGridSystem.GridLayerForContainer)
            {
                ViewModel.ShowFurnitureHints = isIntersect;
            }
            else
            {
                ViewModel.ShowFurnitureHints = false;
            }
        }
    }

    /// <summary>
    /// Pushes grid controller moves back into the view model, skipping when none is bound.
    /// </summary>
    public void UpdateViewModelPosition(Vector3 oldPosition, Vector3 position)
    {
        if (ViewModel != null)
        {
            ViewModel.Position = position;
        }
    }

    public void UpdateViewModelRotation(Vector3 oldRotation, Vector3 rotation)
    {
        if (ViewModel != null)
        {
            ViewModel.Rotation = rotation;
        }
    }

    #region Occupied

    /// <summary>
    /// The parameterless overloads use the grid controller's current position and scale.
    /// </summary>
    private void AddOccupied()
    {
        AddOccupied(GridController.Position, GridController.Scale);
    }

    private void AddOccupied(Vector3 position, Vector3 scale)
    {
        if (DebugOccupied)
        {
            Debug.LogFormat(this, "<color=teal>FurnitureView</color>.AddOccupied <color=blue>#{0}</color> {1} +{2}", UserFurniture.UserFurnitureId, position, GridController.OccupiedType);
        }
        EditOccupiedWith(GridController.GridSystem.AddOccupied, "+", position, scale);
    }

    private void AddProductOccupied()
    {
        AddProductOccupied(GridController.Position, GridController.Scale);
    }

    private void AddProductOccupied(Vector3 position, Vector3 scale)
    {
        if (DebugOccupied)
        {
            Debug.LogFormat(this, "<color=teal>FurnitureView</color>.AddProductOccupied <color=blue>#{0}</color> {1} +{2}",
                UserFurniture.UserFurnitureId, position, GridController.OccupiedType);
        }
        EditProductOccupiedWith(GridController.GridSystem.AddOccupied, "+", position, scale);
    }

    /// <summary>
    /// Applies one grid-system function, add or subtract, across this piece's occupancy layers.
    /// Rugs and wall decorations touch only their own layer. Everything else touches item,
    /// decoration and container layers: with OccupiedType Registered (2) and no podium each gets 2;
    /// with a podium the decoration layer gets 4, and a podium-type piece gets 4 + 2 = 6 on the
    /// container layer.
    /// </summary>
    private void EditOccupiedWith(Action<Vector3, Vector3, int, int> editOccupiedFunction, string debugSign, Vector3 position, Vector3 scale)
    {
        // Read once, so every layer written by one call uses the same type.
        int occupiedType = GridController.OccupiedType;

        if (OccupiedLayer == BaseGridSystem.GridLayerForRug)
        {
            if (DebugOccupied)
            {
                Debug.LogFormat(this, "<color=blue>#{0}</color> Rug {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, occupiedType);
            }
            editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForRug, occupiedType);
        }
        else if (OccupiedLayer == BaseGridSystem.GridLayerForWallDecoration)
        {
            if (DebugOccupied)
            {
                Debug.LogFormat(this, "<color=blue>#{0}</color> WallDecoration {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, occupiedType);
            }
            editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForWallDecoration, occupiedType);
        }
        else
        {
            if (DebugOccupied)
            {
                Debug.LogFormat(this, "<color=blue>#{0}</color> Occupied {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, occupiedType);
            }
            editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForItem, occupiedType);
            if (HasPodium)
            {
                if (DebugOccupied)
                {
                    Debug.LogFormat(this, "<color=blue>#{0}</color> Decoration {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, PodiumModifier);
                }
                editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForDecoration, PodiumModifier);
            }
            else
            {
                if (DebugOccupied)
                {
                    Debug.LogFormat(this, "<color=blue>#{0}</color> Decoration {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, occupiedType);
                }
                editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForDecoration, occupiedType);
            }
            if (HasPodium)
            {
                if (FurnitureTypeId != FurnitureType.TypeIds.podium)
                {
                    if (DebugOccupied)
                    {
                        Debug.LogFormat(this, "<color=blue>#{0}</color> Container {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, PodiumModifier);
                    }
                    editOccupiedFunction(position, scale, 3, PodiumModifier);
                }
                else
                {
                    if (DebugOccupied)
                    {
                        Debug.LogFormat(this, "<color=blue>#{0}</color> Container {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, PodiumModifier + occupiedType);
                    }
                    editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForContainer, PodiumModifier + occupiedType);
                }
            }
            else
            {
                if (DebugOccupied)
                {
                    Debug.LogFormat(this, "<color=blue>#{0}</color> Container {1} {2}{3}", UserFurniture.UserFurnitureId, position, debugSign, occupiedType);
                }
                editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForContainer, occupiedType);
            }
        }
    }

    /// <summary>
    /// Product occupancy exists only for podium furniture. It marks item, decoration and container
    /// layers with Registered regardless of GridController.OccupiedType, so BeginEdit and EndEdit
    /// can remove and restore it apart from the Free/Registered switch.
    /// </summary>
    private void EditProductOccupiedWith(Action<Vector3, Vector3, int, int> editOccupiedFunction, string debugSign, Vector3 position, Vector3 scale)
    {
        if (HasPodium)
        {
            int occupiedType = Registered;
            if (DebugOccupied)
            {
                Debug.LogFormat(this, "<color=teal>FurnitureView</color>.AddProductOccupied <color=blue>#{0}</color> {1} {2}{3}",
                    UserFurniture.UserFurnitureId, position, debugSign, occupiedType);
            }
            editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForItem, occupiedType);
            editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForDecoration, occupiedType);
            editOccupiedFunction(position, scale, BaseGridSystem.GridLayerForContainer, occupiedType);
        }
    }

    /// <summary>
    /// Subtract goes through the same EditOccupiedWith branching as AddOccupied, so it passes the
    /// same layer and type pairs only when position, scale, OccupiedType, OccupiedLayer and
    /// HasPodium are unchanged since the add.
    /// </summary>
    private void SubtractOccupied()
    {
        SubtractOccupied(GridController.Position, GridController.Scale);
    }

    private void SubtractOccupied(Vector3 position, Vector3 scale)
    {
        if (DebugOccupied)
        {
            Debug.LogFormat(this, "<color=teal>FurnitureView</color>.SubtractOccupied <color=blue>#{0}</color> {1} -{2}",
                UserFurniture.UserFurnitureId, position, GridController.OccupiedType);
        }
        EditOccupiedWith(GridController.GridSystem.SubtractOccupied, "-", position, scale);
    }

    private void SubtractProductOccupied()
    {
        SubtractProductOccupied(GridController.Position, GridController.Scale);
    }

    private void SubtractProductOccupied(Vector3 position, Vector3 scale)
    {
        if (DebugOccupied)
        {
            Debug.LogFormat(this, "<color=teal>FurnitureView</color>.SubtractProductOccupied <color=blue>#{0}</color> {1} -{2}",
                UserFurniture.UserFurnitureId, position, GridController.OccupiedType);
        }
        EditProductOccupiedWith(GridController.GridSystem.SubtractOccupied, "-", position, scale);
    }

    #endregion

    /// <summary>
    /// Reattaches to a saved podium on load. Both BeginDragPodium and Podium are set, so a later
    /// edit sees no podium change unless the piece is moved.
    /// </summary>
    private void PlaceOnPodium()
    {
        int attachmentId = ViewModel.AttachedToId;
        if (attachmentId > 0 && !Podium)
        {
            FurnitureView found = GameController.FurnitureService.GetFurnitureView(attachmentId);
            if (found)
            {
                if (DebugOccupied)
                {
                    Debug.LogFormat(this, "<color=teal>FurnitureView</color>.PlaceOnPodium <color=blue>#{0}</color> -> <color=blue>#{1}</color>",
                        UserFurniture.UserFurnitureId, attachmentId);
                    
                }
                BeginDragPodium = found;
                Podium = found;
                found.Attach(this);
                // The podium may not have run Init2 yet, so following waits in a coroutine until
                // its locators exist.
                StartCoroutine(WaitForPodiumReady());
            }
        }
    }

    /// <summary>
    /// Attach and Detach are called on the podium and keep FurnitureNew.AttachmentId in step with
    /// the Attachment link; a new Attach replaces any previous attachment.
    /// </summary>
    private void Attach(FurnitureView attachment)
    {
        Attachment = attachment;
        FurnitureNew.AttachmentId = attachment.UserFurniture.UserFurnitureId;
    }

    private void Detach()
    {
        Attachment = null;
        FurnitureNew.AttachmentId = 0;
    }

    private IEnumerator WaitForPodiumReady()
    {
        // Waits until the podium is destroyed, using Unity's overloaded null check, or has at
        // least one locator, which Init2 creates whenever HasPodium is set.
        yield return new WaitUntil(() => !Podium || (Podium.PodiumLocators != null && Podium.PodiumLocators.Length > 0));

        if (Podium)
        {
            // Repeats the wait condition in case the podium was destroyed while waiting.
            if (Podium.PodiumLocators != null && Podium.PodiumLocators.Length > 0)
            {
                Transform nearestPodiumLocator = Podium.GetNearestPodiumLocator(GridController.Position);
                Follow(nearestPodiumLocator);
            }
            else
            {
                Debug.LogWarningFormat("<color=teal>FurnitureView</color>.WaitForPodiumReady Cannot find podium locators");
            }
        }
        yield break;
    }

    /// <summary>
    /// Returns the first locator, or null when there are none; since GetSortedTransformsWithPrefix
    /// sorts by name, this is the lowest-named PodiumLoc_ transform.
    /// </summary>
    public Transform GetNearestPodiumLocator(Vector3 position)
    {

        Transform nearestPodiumLocator = null;
        if (PodiumLocators != null && PodiumLocators.Length > 0)
        {
            nearestPodiumLocator = PodiumLocators[0];
        }
        return nearestPodiumLocator;
    }

    /// <summary>
    /// With physics, a FixedJoint on ContentView ties the piece to the locator's kinematic
    /// Rigidbody, added in the podium's Init2, and the piece's own physical colliders are turned
    /// off while jointed. Without physics, LocationFollow tracks the locator and keeps the rotation
    /// difference between piece and locator as an offset.
    /// </summary>
    private void Follow(Transform locator)
    {
        if (GameController.UsePhysics)
        {
            FixedJoint = ContentView.gameObject.AddComponent<FixedJoint>();
            FixedJoint.connectedBody = locator.GetComponent<Rigidbody>();
            Rigidbody.isKinematic = false;
            PhysicalObjectColliders.SetEnabled(false);
        }
        else
        {
            LocationFollow.Target = locator;
            // Example: a piece at yaw 90 on a locator at yaw 30 keeps an offset of 60 degrees in
            // Y.
            LocationFollow.RotationOffset = GridController.Rotation - locator.rotation.eulerAngles;
            LocationFollow.enabled = true;
        }
    }

    /// <summary>
    /// Undoes Follow for whichever mode GameController.UsePhysics selects; the mode must be the
    /// same as when Follow ran, or the joint or follow target is left in place.
    /// </summary>
    private void Unfollow()
    {
        if (GameController.UsePhysics)
        {
            if (FixedJoint)
            {
                UnityEngine.Object.Destroy(FixedJoint);
            }
            Rigidbody.isKinematic = true;
            PhysicalObjectColliders.SetEnabled(true);
        }
        else
        {
            LocationFollow.enabled = false;
            LocationFollow.Target = null;
            LocationFollow.RotationOffset = Vector3.zero;
        }
    }

    /// <summary>
    /// Picks the locator closest to the point by squared distance, which ranks the same as distance
    /// without a square root; returns null when there are no wall locators.
    /// </summary>
    public Transform GetNearestWallLocator(Vector3 position)
    {
        Transform nearestWallLocator = null;

        if (WallLocators != null && WallLocators.Length > 0)
        {
            nearestWallLocator = WallLocators.MinBy(x => (x.position - position).sqrMagnitude);
        }

        return nearestWallLocator;
    }

    //Init

    public void OnArtLoaded()
    {
        // Order matters: Init prepares FurnitureController before Init2 reads its renderers, and
        // Init3 relies on the colliders and locators Init2 builds.
        Init();
        Init2();
        Init3();
    }

    public void OnArtLoadError()
    {
        // Falls back to a placeholder prefab from Resources, parented to ContentView with its
        // local transform kept, then runs the same three init steps.
        GameObject prefab = Resources.Load<GameObject>("FurniturePlaceHolder");
        GameObject instance = Instantiate(prefab);
        Transform instanceT = instance.transform;
        instanceT.SetParent(ContentView, false);

        Init();
        Init2();
        Init3();
    }

    [Inspect]
    [ContextMenu("Init")]
    private void Init()
    {
        // Exposed through the context menu and inspector so each init stage can be rerun by hand.
        FurnitureController.Init();
    }

    [Inspect]
    [ContextMenu("Init2")]
    private void Init2()
    {
        //Note : Calculate the position offset from size.
        int sizeX = Mathf.RoundToInt(GridController.Size.x);
        int sizeZ = Mathf.RoundToInt(GridController.Size.z);
        // Shifts markers by half a cell on the even side when the two side lengths differ in
        // parity. Example: size 2 x 3 sums to 5, so X, the even side, gets -0.5 and Z stays 0,
        // putting BoundsTop at local X +0.5. A 2 x 2 or 3 x 3 footprint sums to an even number and
        // keeps a zero offset.
        Vector3 positionOffset = Vector3.zero;
        if ((sizeX + sizeZ) % 2 != 0)
        {
            if (sizeX % 2 == 0)
            {
                positionOffset.x -= 0.5f;
            }

            if (sizeZ % 2 == 0)
            {
                positionOffset.z -= 0.5f;
            }
        }

        //Calculate Bounds
        Bounds bounds = new Bounds { };
        // Without renderers the bounds stay all zero, no BoundsTop or BoundsCenter is made, and
        // the default podium locator further down lands at height 0.
        if (FurnitureController.Renderers != null && FurnitureController.Renderers.Length > 0)
        {
            bounds = FurnitureController.Renderers[0].bounds;
            for (int i = 1; i < FurnitureController.Renderers.Length; i++)
            {
                bounds.Encapsulate(FurnitureController.Renderers[i].bounds);
            }
            // Turns the combined world-space bounds into ArtRoot-relative values; only max.y is
            // used below.
            bounds.center -= ArtRoot.transform.position; //Assumption : ArtRoot always at the center of the world.

            Transform boundsTop = new GameObject("BoundsTop").transform;
            boundsTop.parent = ArtModel;
            // BoundsTop sits at the top of the renderers and BoundsCenter at half that height,
            // both shifted by the negated footprint offset.
            boundsTop.localPosition = new Vector3(-positionOffset.x, bounds.max.y, -positionOffset.z);
            boundsTop.localRotation = Quaternion.identity;
            boundsTop.localScale = Vector3.one;
            BoundsTop = boundsTop;

            Transform boundsCenter = new GameObject("BoundsCenter").transform;
            boundsCenter.parent = ArtModel;
            boundsCenter.localPosition = new Vector3(-positionOffset.x, bounds.max.y * 0.5f, -positionOffset.z);
            boundsCenter.localRotation = Quaternion.identity;
            boundsCenter.localScale = Vector3.one;
            BoundsCenter = boundsCenter;
        }

        //Get collider references.
        TouchColliders = ContentView.GetTouchColliders().ToArray();

        // When physics is on but the art has no physical colliders, each touch collider's
        // GameObject is cloned onto the PhysicalObject layer under ArtRoot as a solid, non-trigger
        // collider, one per touch collider.
        if (GameController.UsePhysics)
        {
            PhysicalObjectColliders = ContentView.GetPhysicalObjectColliders().ToArray();
            if (PhysicalObjectColliders.Length == 0) //Create Physics colliders if needed
            {
                PhysicalObjectColliders = new Collider[TouchColliders.Length];
                int physicalObjectLayer = LayerMask.NameToLayer("PhysicalObject");
                int i = 0;
                foreach (Collider touchCollider in TouchColliders)
                {
                    GameObject result = Instantiate(touchCollider.gameObject);
                    result.name = "PhysicalObject";
                    result.gameObject.layer = physicalObjectLayer;
                    result.transform.SetParent(ArtRoot, false);
                    Collider physicalObjectCollider = PhysicalObjectColliders[i] = result.GetComponent<Collider>();
                    physicalObjectCollider.isTrigger = false;
                    i++;
                }
            }
        }

        //Add gesture events
        TouchColliders.AddGestureForwardEvents(ContentView.gameObject);

        // The snapshots must be taken before any edit alters the touch boxes; colliders that are
        // not BoxColliders are left out of both maps.
        GetTouchColliderBounds();
        GetTouchColliderLayers();

        PathFindingColliders = ContentView.GetPathFindingColliders().ToArray();
        //So that the stacking won't affect Path Finding.
        foreach (Collider collider in PathFindingColliders)
        {
            collider.isTrigger = true;
        }
        PathFindingColliders.UpdateGraph();

        //Create Podium if needed
        var subTransforms = ContentView.GetComponentsInChildren<Transform>();
        // subTransforms is gathered before any podium or wall objects are created here, so the
        // name search sees only locators that came with the art.
        if (HasPodium)
        {
            PodiumColliders = ContentView.GetPodiumColliders().ToArray();
            if (PodiumColliders.Length == 0) //Create Podium if needed
            {
                //Note : Podium has no mesh, box use the ArtModel bounds.
                var go = new GameObject("Podium", typeof(BoxCollider));
                // The Podium layer is what DetectAndPlaceOnPodium's mask selects; as a trigger the
                // box does not block physics, while Unity's default query setting still lets
                // raycasts hit triggers.
                go.layer = PodiumLayer;
                Transform t = go.transform;
                t.parent = ArtRoot; //Not ArtModel because we targeted no one will want to hide the furniture body when podium children on view.
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;

                var boxCollider = go.GetComponent<BoxCollider>();
                boxCollider.isTrigger = true; 
                // A 0.02-high box centred at 0.01 spans Y 0 to 0.02, covering the whole sizeX by
                // sizeZ footprint at floor level.
                boxCollider.center = new Vector3(0, 0.01f, 0);
                boxCollider.size = new Vector3(sizeX, 0.02f, sizeZ);

                PodiumColliders = new Collider[] { boxCollider };
            }

            // Sorting by name keeps locator order stable across loads, so element 0 is the same
            // transform each time.
            PodiumLocators = GetSortedTransformsWithPrefix(subTransforms, "PodiumLoc_");
            if (PodiumLocators.Length == 0)
            {
                Transform t = new GameObject("PodiumLoc_01").transform;
                t.parent = ArtModel;
                // Placed at the top height of the renderer bounds; X and Z stay at the model
                // origin without the parity offset.
                t.localPosition = new Vector3(0, bounds.max.y, 0);
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;

                PodiumLocators = new Transform[] { t };
            }

            // Each locator gets a kinematic Rigidbody so Follow's FixedJoint on an attached piece
            // has a body to connect to.
            if (GameController.UsePhysics)
            {
                foreach (Transform locator in PodiumLocators)
                {
                    Rigidbody rigidbody = locator.gameObject.GetComponent<Rigidbody>();
                    if (!rigidbody)
                    {
                        rigidbody = locator.gameObject.AddComponent<Rigidbody>();
                    }
                    rigidbody.isKinematic = true;
                }
            }
        }

        if (HasWall)
        {
            //Create wall locator if needed
            WallLocators = GetSortedTransformsWithPrefix(subTransforms, "WallLoc_");
            if (WallLocators.Length == 0)
            {
                Transform t = new GameObject("WallLoc_01").transform;
                t.parent = ArtModel;
                // The default wall locator sits one unit in front of the model along its local Z.
                t.localPosition = Vector3.forward;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;

                WallLocators = new Transform[] { t };
            }
        }
    }

    private void Init3()
    {

        // Applies the saved colour once, then follows later changes; the subscription is kept
        // through AddDisposable like the others below.
        OnFurnitureColorChanged();
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedFurnitureColorMaterialName, OnFurnitureColorChanged));

        if (FurnitureTypeId == FurnitureType.TypeIds.rack || FurnitureTypeId == FurnitureType.TypeIds.display_brapanties)
        {
            SpawnHangers();
        }

        // Three furniture types get a mannequin rig; only model_show also turns on heel updates.
        bool hasMannequin = FurnitureTypeId == FurnitureType.TypeIds.mannequin ||
                            FurnitureTypeId == FurnitureType.TypeIds.display_hosieries ||
                            FurnitureTypeId == FurnitureType.TypeIds.model_show;
        
        bool hasHeel = FurnitureTypeId == FurnitureType.TypeIds.model_show;

        //If it is mannequin, do some fixing.
        if (hasMannequin)
        {
            SolvavoRootComponent bodySolvavoComponent;
            SolvavoRootComponent headSolvavoComponent;
            EnsureBoneStructure(out bodySolvavoComponent, out headSolvavoComponent);

            // A CharacterComponent is attached only when a body root component was found or
            // created; an existing one on ArtRoot is reused.
            if (bodySolvavoComponent)
            {
                MannequinComponent = ArtRoot.GetComponent<CharacterComponent>();
                if (!MannequinComponent)
                {
                    MannequinComponent = ArtRoot.gameObject.AddComponent<CharacterComponent>();
                }

                MannequinComponent.Body = bodySolvavoComponent;
                if (headSolvavoComponent)
                {
                    MannequinComponent.Head = headSolvavoComponent;
                }
            }
        }

        // Any CharacterComponent, whether found above or assigned in the inspector, gets an
        // EquipmentController set to boutique quality and wired to the game's asset service.
        if (MannequinComponent != null)
        {
            MannequinComponent.IsUpdateHeel = hasHeel;

            EquipmentController = ArtRoot.GetComponent<EquipmentController>();
            if (!EquipmentController)
            {
                EquipmentController = ArtRoot.gameObject.AddComponent<MannequinEquipmentController>();
            }
            EquipmentController.SetQuality(EquipmentController.EquipmentQualityEnum.BOUTIQUE);

            EquipmentController.GameController = GameController;
            EquipmentController.AssetSolvavoService = GameController.AssetSolvavoService;
            EquipmentController.CharacterComponent = MannequinComponent;
        }

        // Only true mannequins that have a user record and are not placeholders load saved
        // equipment here; other mannequin-like types are dressed through the display product in
        // StockFurniture.
        if (FurnitureTypeId == FurnitureType.TypeIds.mannequin && EquipmentController && !ViewModel.FurnitureNew.IsPlaceHolder &&
            FurnitureNew.UserFurniture != null)
        {
            List<Item> equippedItems = GameController.FurnitureService.GetAllMannequinEquippedItems(FurnitureNew.UserFurniture.UserFurnitureId).ToList();
            EquipmentController.EquipAllItems(equippedItems, true);
            EquipmentController.AdjustHeelHeight();
        }

        // Stockable furniture shows its current product and stock bar now, then refreshes on
        // product, stocking and quantity changes.
        if (FurnitureNew.IsStockable)
        {
            StockFurniture(ViewModel.DisplayProduct);
            DisplayStock();

            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DisplayProduct, OnDisplayProductChanged));
            AddDisposable(FurnitureNew.WeakSubscribe(() => FurnitureNew.IsStocking, DisplayStock));
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DisplayQuantity, DisplayStock));
        }

        // Subscribed before the check below, so an edit already in progress starts here and later
        // toggles go through OnIsEditChanged.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsEdit, OnIsEditChanged));

        //The visual is changed according to isWallAttachedTo
        if (WallVisibilityController)
        {
            // The wall visibility controller runs only for pieces saved as attached to a wall;
            // otherwise the piece is forced visible.
            WallVisibilityController.enabled = ViewModel.IsWallAttachedTo;
            if (!ViewModel.IsWallAttachedTo)
            {
                WallVisibilityController.SetVisible(true);
            }
        }

        FurnitureController.MaterialChanger.SetTextureTilingAndOffset(ViewModel.TextureTilingAndOffset);

        if (ViewModel.IsEdit)
        {
            BeginEdit();
        }

        //This is for the case wherein texture or mesh is read only, so by invoking this, we can avoid those conditions.
        MeshFilter[] meshFilters = ArtRoot.GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter mesh in meshFilters)
        {
            // UploadMeshData(true) sends a readable mesh to the GPU and marks it no longer
            // readable, freeing the CPU-side copy; meshes already unreadable are skipped.
            if (mesh.sharedMesh!=null && mesh.sharedMesh.isReadable)
                mesh.sharedMesh.UploadMeshData(true);

        }
        
        //Let everyone know we are initialized!
        InitComplete.Invoke();
    }

    /// <summary>
    /// Prepares mannequin art built on a biped skeleton rooted at a transform named Bip01. Without
    /// one it only returns any SolvavoRootComponent on ArtRoot as the body and leaves the head
    /// null. With one, the head root comes from the parent of Bip01 HeadNub, and the body component
    /// sits on Bip01's parent, holding the bones under Bip01 minus the head's.
    /// </summary>
    private void EnsureBoneStructure(out SolvavoRootComponent bodySolvavoComponent, out SolvavoRootComponent headSolvavoComponent)
    {
        bodySolvavoComponent = null;
        headSolvavoComponent = null;

        //Get all transform generated by FBX
        Transform[] transforms = ArtRoot.GetComponentsInChildren<Transform>();

        //Declare the references which will be used later.
        Transform bodyBone = null;
        Transform headBone = null;

        Transform rootBone = transforms.FirstOrDefault(x => x.name == "Bip01");
        if (!rootBone) //Not a fbx for mannequin
        {
            bodySolvavoComponent = ArtRoot.GetComponent<SolvavoRootComponent>();
            return;
        }

        Transform modelHeadNub = transforms.FirstOrDefault(x => x.name == "Bip01 HeadNub");

        if (modelHeadNub) //If there is HeadNub, we can extract Body and Head
        {
            headBone = modelHeadNub.parent;
            // When the head bone is the raw Bip01 Head, its children other than the nub move under
            // a new Head transform, which then becomes a child of Bip01 Head and is used as the
            // head root from here on.
            if (headBone.name != "Head" && headBone.name == "Bip01 Head") //If it's Mannequin, we need to group head with a smart pivot.
            {
                Transform head = new GameObject("Head").transform;

                // Children are collected first and moved in a second loop, because reparenting
                // while indexing with GetChild would shift the indices.
                var childrenTransform = new List<Transform>();
                for (int i = 0; i < headBone.childCount; i++)
                {
                    var childTransform = headBone.GetChild(i);
                    if (childTransform != modelHeadNub)
                        childrenTransform.Add(childTransform);
                }

                for (int i = 0; i < childrenTransform.Count; i++)
                {
                    childrenTransform[i].SetParent(head, false);
                }

                head.SetParent(headBone, false);
                headBone = head;
            }

            headSolvavoComponent = headBone.GetComponent<SolvavoRootComponent>();

            // Components already present are kept as they are; new ones are created with
            // CleanUpOnDestroy off and gather the bones under their root.
            if (!headSolvavoComponent)
            {
                //Add head components
                headSolvavoComponent = headBone.gameObject.AddComponent<SolvavoRootComponent>();
                headSolvavoComponent.ParentNode = "Bip01 Head";
                headSolvavoComponent.CleanUpOnDestroy = false;

                //Move all head bones component to the headBone.
                headSolvavoComponent.AddAllBones(headBone);
            }
        }

        bodyBone = rootBone.parent;
        bodySolvavoComponent = bodyBone.GetComponent<SolvavoRootComponent>();

        if (!bodySolvavoComponent)
        {
            bodySolvavoComponent = bodyBone.gameObject.AddComponent<SolvavoRootComponent>();
            bodySolvavoComponent.CleanUpOnDestroy = false;
            bodySolvavoComponent.AddAllBones(rootBone);

            // With a head root present, its bones are removed from the body so the two components
            // do not share them.
            if (headBone)
            {
                //Remove those bone from body
                bodySolvavoComponent.RemoveAllBones(headBone);
            }
        }
    }

    /// <summary>
    /// Filters by name prefix and sorts with string.CompareTo, which is culture-aware; zero-padded
    /// suffixes such as _01, _02, _10 sort in numeric order.
    /// </summary>
    private static Transform[] GetSortedTransformsWithPrefix(Transform[] transforms, string prefix)
    {
        var outputTransforms = transforms.Where(x => x.name.StartsWith(prefix)).ToArray();
        Array.Sort(outputTransforms, (x, y) => x.name.CompareTo(y.name));
        return outputTransforms;
    }

    private void GetTouchColliderBounds()
    {
        // Builds a fresh map on each call; Dictionary.Add throws if the same BoxCollider appears
        // twice in TouchColliders.
        touchColliderBounds = new Dictionary<BoxCollider, float[]>();
        foreach (Collider collider in TouchColliders)
        {
            BoxCollider boxCollider = collider as BoxCollider;
            if (!boxCollider)
                continue;
            
            Vector3 size = boxCollider.size;
            Vector3 center = boxCollider.center;
            touchColliderBounds.Add(boxCollider, new[] {size.x, size.y, size.z, center.x, center.y, center.z});
        }
    }
    
    private void GetTouchColliderLayers()
    {
        touchColliderLayers = new Dictionary<BoxCollider, int>();
        foreach (Collider collider in TouchColliders)
        {
            BoxCollider boxCollider = collider as BoxCollider;
            if (!boxCollider)
                continue;

            touchColliderLayers.Add(boxCollider, boxCollider.gameObject.layer);
        }
    }

    /// <summary>
    /// Tears down what DelayBind and the Init steps set up: unequips and removes the equipment
    /// controller, despawns baked assets, props, display graphics and hangers, disables
    /// path-finding colliders, detaches from the podium, removes occupancy and unregisters.
    /// </summary>
    public void CellDisplayingEnded()
    {
        if (DebugOccupied)
        {
            Debug.LogFormat(this, "<color=teal>FurnitureView</color>.CellDisplayingEnded <color=blue>#{0}</color>", UserFurniture.UserFurnitureId);
        }

        if (EquipmentController)
        {
            EquipmentController.UnequipAllItems(true);
            EquipmentController.AdjustHeelHeight();
            Destroy(EquipmentController);
        }

        DespawnBakedAssets();
        DespawnProps();
        ResetDisplayGraphics();
        DespawnHangers();

        if (PathFindingColliders != null)
        {
            //Turn this off so the map is clean for new furniture.
            PathFindingColliders.SetEnabled(false);
            PathFindingColliders.UpdateGraph();
        }

        if (Podium)
        {
            Podium.Detach();
        }

        if (GridController)
        {
            // Product occupancy is removed before the main footprint, the reverse of the add order
            // in DelayBind; the main footprint uses the OccupiedType currently on the grid
            // controller.
            if (ViewModel.DisplayProduct != null)
            {
                SubtractProductOccupied();
            }
            SubtractOccupied();
        }

        if(GameController)
        {
            GameController.UnregisterFurnitureView(this);
        }
    }

    /// <summary>
    /// Casts against the Podium layer only, up to 100 units. A hit on a FurnitureView with podium
    /// locators makes it the Podium and snaps the grid position to its locator; it also returns
    /// true, without moving, when that view already is the Podium.
    /// </summary>
    bool DetectAndPlaceOnPodium(Ray ray)
    {
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 100, PodiumLayerMask))
        {
            FurnitureView dummy = hit.transform.GetComponentInParent<FurnitureView>();
            FurnitureView podium = dummy;
            if (dummy && podium.HasPodium && podium.PodiumLocators != null && podium.PodiumLocators.Length > 0)
            {
                if (Podium == podium)
                {
                    return true;
                }
                Podium = podium;
                Transform locator = Podium.GetNearestPodiumLocator(hit.point);
                Vector3 position = locator.position;
                GridController.Position = position;
                return true;
            }
        }
        return false;
    }

    public void OnFingerDragged(Ray ray)
    {
        // When both CanAttachToWall and CanAttachToWallOnly are set, only walls are hit; any other
        // combination hits grid or wall.
        int gridLayerMask = (!CanAttachToWall || !CanAttachToWallOnly) ? (GridLayerMask | WallLayerMask) : WallLayerMask;

        RaycastHit hit;
        if (!Physics.Raycast(ray, out hit, 100, gridLayerMask))
        {
            return;
        }
        Vector3 position;

        position = hit.point;
        // The hit is flattened to floor height, then clamped and aligned to the grid before any
        // podium or wall handling.
        position.y = 0;
        position = GridController.Clamp(position);
        position = GridController.Align(position);

        if (CanAttachToPodium)
        {
            // The down ray starts above the aligned point, so a podium under the cursor cell takes
            // precedence over grid and wall placement and the rest of the drag is skipped.
            if (DetectAndPlaceOnPodium(GetDownRay(position)))
            {
                return;
            }
        }

        // Rotation starts from the current one and is replaced only by the wall branches.
        Vector3 rotation = GridController.Rotation;
        
        if (CanAttachToWall)
        {
            //By default, it will move on Wall or grid.

            bool isHandled = false;

            // A hit on anything off the Wall layer clears the wall attachment and keeps the grid
            // position.
            if (!isHandled && hit.collider.gameObject.layer != WallLayer)
            {
                isHandled = true;
                WallAttachedTo = null;
            }

            if (!isHandled)
            {
                //Since we are attaching it to wall, we need to check if it is a piece of Mannequin, Rack..etc.
                FurnitureView attachTo = hit.collider.transform.GetComponentInParent<FurnitureView>();
                // A wall-layer collider belonging to furniture with wall locators snaps the piece
                // to the nearest locator's position, clamped and aligned, and takes the locator's
                // rotation.
                if (attachTo && attachTo.HasWall && attachTo.WallLocators != null && attachTo.WallLocators.Length > 0)
                {
                    isHandled = true;
                    WallAttachedTo = attachTo;
                    Transform locator = attachTo.GetNearestWallLocator(hit.point);
                    position = locator.position;
                    position = GridController.Clamp(position);
                    position = GridController.Align(position);
                    rotation = locator.eulerAngles;
                }
            }

            if (!isHandled)
            {
                //Otherwise, if a wall, we attach it to that wall
                Wall wall = hit.collider.transform.GetComponentInParent<Wall>();
                if (wall)
                {
                    isHandled = true;
                    WallAttachedTo = wall;

                    Vector3 wallDirection = wall.transform.forward;

                    //Position
                    position = hit.point;
                    // The hit is projected onto the wall's local X axis at the wall origin's
                    // height and depth, pushed one unit out along the wall's forward, then clamped
                    // and aligned; rotation faces the wall's forward. Example: a hit 2.3 units
                    // along the wall and 1.5 up becomes local (2.3, 0, 0) before the one-unit
                    // push.
                    position = wall.transform.InverseTransformPoint(position);
                    position.y = 0;
                    position.z = 0;
                    position = wall.transform.TransformPoint(position);
                    position += wallDirection;
                    position = GridController.Clamp(position);
                    position = GridController.Align(position);

                    //Rotation
                    Quaternion lookRotation = Quaternion.LookRotation(wallDirection);
                    rotation = lookRotation.eulerAngles;
                }
            }

            // Any other wall-layer hit falls back to no wall attachment.
            if (!isHandled)
            {
                isHandled = true;
                WallAttachedTo = null;
            }

            if (!isHandled)
            {
                Debug.LogWarning("Wall collider but not expected type to attach to, dev should investigate", hit.collider);
            }
        }

        bool isPositionChanged = false;
        if (position != GridController.Position) isPositionChanged = true;

        bool isRotationChanged = false;
        if (rotation != GridController.Rotation) isRotationChanged = true;

        // Reaching here means the podium path did not return, so any change in position or
        // rotation drops the podium; Position and Rotation are assigned only when they differ.
        if (isPositionChanged || isRotationChanged)
        {
            Podium = null;

            if (isPositionChanged)
            {
                GridController.Position = position;
            }
            if (isRotationChanged)
            {
                GridController.Rotation = rotation;
            }
        }
    }

    private static Ray GetDownRay(Vector3 targetPosition)
    {
        // Starts 10 units above the target and points straight down, so DetectAndPlaceOnPodium's
        // 100-unit cast reaches 90 units below the floor point.
        return new Ray(targetPosition + new Vector3(0, 10f, 0), Vector3.down);
    }

    /// <summary>
    /// Removes the footprint stored under the old rotation's scale at the current position and adds
    /// the new one. For footprints of mixed parity the half-cell offset turns with the piece, so
    /// the position moves by the old minus the new rotated offset and is realigned. Example: size 2
    /// x 3 has offset (-0.5, 0, 0); turning from 0 to 90 degrees rotates it to (0, 0, 0.5), moving
    /// the position by (-0.5, 0, -0.5) before alignment.
    /// </summary>
    public void UpdateOccupiedOnRotationChanged(Vector3 oldRotation, Vector3 rotation)
    {
        Vector3 oldScale = GridController.GetScale(oldRotation.y);
        SubtractOccupied(GridController.Position, oldScale); //assuming update old ones
        AddOccupied();

        int sizeX = Mathf.RoundToInt(GridController.Size.x);
        int sizeZ = Mathf.RoundToInt(GridController.Size.z);
        Vector3 positionOffset = Vector3.zero;
        if ((sizeX + sizeZ) % 2 != 0)
        {
            if (sizeX % 2 == 0)
            {
                positionOffset.x -= 0.5f;
            }

            if (sizeZ % 2 == 0)
            {
                positionOffset.z -= 0.5f;
            }

            Vector3 oldOffsetPosition = Quaternion.Euler(0, oldRotation.y, 0) * positionOffset;
            Vector3 offsetPosition = Quaternion.Euler(0, GridController.Rotation.y, 0) * positionOffset;

            Vector3 relativeOffsetPosition = oldOffsetPosition - offsetPosition;

            Vector3 newPosition = GridController.Position + relativeOffsetPosition;
            newPosition = GridController.GridSystem.Align(newPosition, GridController.Scale);

            GridController.Position = newPosition;
        }
        else
        {
            GridController.CheckIntersect();
        }
    }

    /// <summary>
    /// Removes the footprint at the old position and adds it at GridController's current position,
    /// using the current scale for both.
    /// </summary>
    public void UpdateOccupiedOnPositionChanged(Vector3 oldPosition, Vector3 position)
    {
        SubtractOccupied(oldPosition, GridController.Scale); //assuming update old ones
        AddOccupied();
        GridController.CheckIntersect();
    }

    /// <summary>
    /// Applies the first texture whose name equals the selected material name; when none matches,
    /// the current texture stays.
    /// </summary>
    private void OnFurnitureColorChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        string selectedFurnitureColorMaterialName = ViewModel.SelectedFurnitureColorMaterialName;

        foreach (Texture t in FurnitureController.MaterialChanger.Textures)
        {
            if (t.name == selectedFurnitureColorMaterialName)
            {
                FurnitureController.MaterialChanger.TextureToUse = t;
                FurnitureController.MaterialChanger.UseTexture();
                break;
            }
        }
    }

    void OnDisplayProductChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        //DisplayProduct add/remove means to occupy/free the decoration(podium layer)
        bool hasDisplayProduct = ViewModel.DisplayProduct != null;
        // Swapping one product for another leaves occupancy as it is and only restocks the
        // visuals.
        if (hasDisplayProduct && !hadDisplayProduct)
        {
            AddProductOccupied();
        }
        else if (!hasDisplayProduct && hadDisplayProduct)
        {
            SubtractProductOccupied();
        }
        hadDisplayProduct = hasDisplayProduct;

        StockFurniture(ViewModel.DisplayProduct);
    }

    /// <summary>
    /// Clears equipment, baked assets, props and display graphics before anything new is spawned,
    /// and stops after clearing when there is no product. Props then set up mappings, spawn, colour
    /// and display graphics in that order; an item is equipped on any equipment controller and
    /// spawned as baked assets with the product's offset, rotation and behaviour scale.
    /// </summary>
    private void StockFurniture(Product displayProduct)
    {
        if (EquipmentController)
        {
            EquipmentController.UnequipAllItems(true);
            EquipmentController.AdjustHeelHeight();
        }

        //Remove all assets before swapping graphics or texture, need to do this first to prevent inheritance issue
        DespawnBakedAssets();
        DespawnProps();
        ResetDisplayGraphics();

        if (displayProduct == null)
        {
            return;
        }

        // google analytics event tracking
        OmgGoogleAnalyticsService.Instance.LogRetentionModel("Stocked_Fashion");

        if (displayProduct.PropsId != 0)
        {
            PropsId = displayProduct.PropsId; //keep to use it when the structure loaded
            // When the lookup fails, an error is logged and Props stays null, so the props steps
            // below are skipped.
            Props = ViewModel.UserDataService.GetProps(displayProduct.PropsId);

            if (Props == null)
            {
                Debug.LogError("Failed to get Props with PropsId: " + displayProduct.PropsId);
            }
            
            if (Props != null)
            {
                SetupPropsMappings();
                SpawnProps();
                SetupPropsColor();
                ChangePropsColor();
                SetupDisplayGraphics();
                ChangeDisplayGraphics();
            }
        }

        if (displayProduct.ItemId != 0)
        {
            Item item = ViewModel.UserDataService.GetItem(displayProduct.ItemId);

            if (item == null)
            {
                Debug.LogError("Failed to get Item with ItemId: " + displayProduct.ItemId);
            }
            else
            {
                if (EquipmentController)
                {
                    EquipmentController.EquipItem(item, true);
                    EquipmentController.AdjustHeelHeight();
                }

                ProductBehaviour productBehaviour = ViewModel.UserDataService.GetProductBehaviour(displayProduct.ProductBehaviourId);
                BakedAssetTemplateSolvavoFileName = item.TemplatePackageFileName;
                BakedAssetTextureSolvavoFileName = item.SolvavoFileName;
                BakedAssetShoeHeight = item.ShoeHeight;
                BakedAssetOffset = displayProduct.Offset;
                BakedAssetRotation = displayProduct.Rotation;
                // Scale defaults to one when the product has no behaviour record.
                BakedAssetScale = productBehaviour == null ? Vector3.one : productBehaviour.OnFurnitureScale;
                SpawnBakedAssets();
            }
        }
    }

    [Inspect]
    [ContextMenu("Despawn baked assets")]
    public void DespawnBakedAssets()
    {
        FurnitureController.DespawnBakedAssets();
    }

    [Inspect]
    [ContextMenu("Spawn baked assets")]
    public void SpawnBakedAssets()
    {
        // Copies the current baked-asset fields into FurnitureController before spawning, so
        // values edited in the inspector take effect on the next call.
        FurnitureController.BakedAssetTemplateSolvavoFileName = BakedAssetTemplateSolvavoFileName;
        FurnitureController.BakedAssetTextureSolvavoFileName = BakedAssetTextureSolvavoFileName;
        FurnitureController.BakedAssetShoeHeight = BakedAssetShoeHeight;
        FurnitureController.BakedAssetOffset = BakedAssetOffset;
        FurnitureController.BakedAssetRotation = BakedAssetRotation;
        FurnitureController.BakedAssetScale = BakedAssetScale;
        FurnitureController.SpawnBakedAssets();
    }

    [Inspect]
    [ContextMenu("Despawn Props")]
    private void DespawnProps()
    {
        FurnitureController.DespawnProps();
    }

    [Inspect]
    [ContextMenu("Spawn Props")]
    private void SpawnProps()
    {
        FurnitureController.SpawnProps();
    }

    [Inspect]
    [ContextMenu("Setup props mappings")]
    private void SetupPropsMappings()
    {
        // Builds up to four mappings from the numbered props slots, skipping slots whose type is
        // null or empty; the result always replaces FurnitureController.PropsMappings and is empty
        // when Props is null.
        List<FurnitureController.PropsMapping> propsMappingsList = new List<FurnitureController.PropsMapping>();

        if (Props != null)
        {
            if (!string.IsNullOrEmpty(Props.PropsType1))
            {
                propsMappingsList.Add(new FurnitureController.PropsMapping
                {
                    PropsType = Props.PropsType1,
                    PropsBundleName = Props.PropsBundleName1,
                    PropsResourcePath = Props.PropsResourcePath1
                });
            }

            if (!string.IsNullOrEmpty(Props.PropsType2))
            {
                propsMappingsList.Add(new FurnitureController.PropsMapping
                {
                    PropsType = Props.PropsType2,
                    PropsBundleName = Props.PropsBundleName2,
                    PropsResourcePath = Props.PropsResourcePath2
                });
            }

            if (!string.IsNullOrEmpty(Props.PropsType3))
            {
                propsMappingsList.Add(new FurnitureController.PropsMapping
                {
                    PropsType = Props.PropsType3,
                    PropsBundleName = Props.PropsBundleName3,
                    PropsResourcePath = Props.PropsResourcePath3
                });
            }

            if (!string.IsNullOrEmpty(Props.PropsType4))
            {
                propsMappingsList.Add(new FurnitureController.PropsMapping
                {
                    PropsType = Props.PropsType4,
                    PropsBundleName = Props.PropsBundleName4,
                    PropsResourcePath = Props.PropsResourcePath4
                });
            }
        }

        FurnitureController.PropsMappings = propsMappingsList.ToArray();
    }

    [Inspect]
    [ContextMenu("Change Props Color")]
    private void ChangePropsColor()
    {
        FurnitureController.ChangePropsColor();
    }

    [Inspect]
    [ContextMenu("Setup Props Color")]
    private void SetupPropsColor()
    {
        // Without Props, five colours are generated, each from a random first HSV component in 0
        // to 1 with the other two at 1; the ref local writes each one straight into the array.
        if (Props != null)
        {
            FurnitureController.PropsColors = Props.GetPropsColors();
        }
        else
        {
            // there is no PropsColor, just random.
            FurnitureController.PropsColors = new Color[5];
            for (int i = 0; i < FurnitureController.PropsColors.Length; i++)
            {
                ref Color color = ref FurnitureController.PropsColors[i];
                color = new HSV(UnityEngine.Random.Range(0f, 1f), 1, 1f).ToRGB();
            }
        }
    }

    [Inspect]
    [ContextMenu("Setup Display Graphics")]
    private void SetupDisplayGraphics()
    {
        // With no Props, the previous display-graphics bundle and path stay on
        // FurnitureController.
        if (Props != null)
        {
            FurnitureController.DisplayGraphicsBundleName = Props.DisplayGraphicsBundleName;
            FurnitureController.DisplayGraphicsResourcePath = Props.DisplayGraphicsResourcePath;
        }
    }

    [Inspect]
    [ContextMenu("Change Display Graphics")]
    private void ChangeDisplayGraphics()
    {
        FurnitureController.ChangeDisplayGraphics();
    }

    [Inspect]
    [ContextMenu("Reset Display Graphics")]
    private void ResetDisplayGraphics()
    {
        FurnitureController.ResetDisplayGraphics();
    }

    [Inspect]
    [ContextMenu("Despawn hangers")]
    private void DespawnHangers()
    {
        FurnitureController.DespawnHangers();
    }

    [Inspect]
    [ContextMenu("Spawn hangers")]
    private void SpawnHangers()
    {
        FurnitureController.SpawnHangers();
    }

    /// <summary>
    /// Stock bar fill from 0 to 1: a placeholder or no product gives 0; while stocking it is
    /// DisplayQuantity / DisplayMaxQuantity, so 3 of 10 gives 0.3; otherwise 1 when any quantity
    /// remains and 0 when none does.
    /// </summary>
    void DisplayStock(object sender = null, PropertyChangedEventArgs e = null)
    {
        if (ViewModel == null)
        {
            return;
        }

        //update the stock bar
        float displayStockPercentage = 0;
        if (FurnitureNew.IsPlaceHolder)
        {
            displayStockPercentage = 0;
        }
        else if (ViewModel.DisplayProduct == null)
        {
            displayStockPercentage = 0;
        }
        else if (FurnitureNew.IsStocking)
        {
            displayStockPercentage = (float) ViewModel.DisplayQuantity/ ViewModel.DisplayMaxQuantity;
        }
        else if (ViewModel.DisplayProduct != null && ViewModel.DisplayQuantity > 0)
        {
            displayStockPercentage = 1; //100%
        }

        FurnitureController.DisplayStockPercentage = displayStockPercentage;

        FurnitureController.DisplayStock();
    }

    private void OnIsEditChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        // Runs on every IsEdit change notification, so each true starts BeginEdit and each false
        // runs EndEdit.
        if (ViewModel.IsEdit)
        {
            BeginEdit();
        }
        else
        {
            EndEdit();
        }
    }

    private void BeginEdit()
    {
        // Records the starting podium for EndEdit, stops following it, and shows only this piece's
        // occupied layer with grid lines while dragging is allowed.
        BeginDragPodium = Podium;

        Unfollow();

        GridController.GridSystem.SetOccupiedLayersToShow(new[] {OccupiedLayer});

        GridController.GridSystem.ShowOccupied = true;
        GridController.GridSystem.ShowLine = true;
        GridController.AllowDragging = true;

        // Swaps occupancy from Registered to Free: the attachment on top, the product and this
        // piece's footprint are removed while their types still match the earlier adds, then the
        // footprint is added again as Free and intersection rechecked.
        if (Attachment)
        {
            Attachment.SubtractOccupied();
        }
        if (ViewModel.DisplayProduct != null)
        {
            SubtractProductOccupied();
        }
        SubtractOccupied();
        GridController.OccupiedType = Free;
        AddOccupied();
        GridController.CheckIntersect();

        GridController.CompleteTween();

        PathFindingColliders.SetEnabled(false);
        PathFindingColliders.UpdateGraph();

        SetFocused(true);

        // Touch boxes grow to the full footprint, 5 units high and centred at the origin; EndEdit
        // restores them from the snapshot.
        foreach (BoxCollider boxCollider in touchColliderBounds.Keys)
        {
            boxCollider.size = new Vector3(FurnitureNew.FurnitureInfo.SizeX, 5, FurnitureNew.FurnitureInfo.SizeZ);
            boxCollider.center = new Vector3(0, 0, 0);
        }
        FurnitureController.RaiseFurniture();

        if (CanAttachToPodium)
        {
            // Checks straight below the piece at once, so a piece standing over a podium has
            // Podium set before dragging begins.
            DetectAndPlaceOnPodium(GetDownRay(GridController.Position));
        }

        //If the furniture is wall-attachable, it will show its visual for user for convenience, unless the furniture is actually attached to the wall.
        if (WallVisibilityController)
        {
            WallVisibilityController.enabled = false;
            WallVisibilityController.SetVisible(true);
        }
    }

    private void EndEdit()
    {
        GridController.CompleteTween();
        GridController.GridSystem.ShowOccupied = false;
        GridController.GridSystem.ShowLine = false;
        GridController.AllowDragging = false;

        // An intersecting drop is rolled back: the starting podium and last saved transform
        // return, the piece refollows its podium or stops following, and the attachment's
        // occupancy is added back.
        if (GridController.IsIntersect)
        {
            Podium = BeginDragPodium;
            GridController.RestoreFromLastTransform();

            Transform locator = Podium ? Podium.GetNearestPodiumLocator(GridController.Position) : null;
            if (locator)
            {
                Follow(locator);
            }
            else
            {
                Unfollow();
            }

            if (Attachment)
            {
                Attachment.AddOccupied();
            }
        }
        else
        {
            // A valid drop saves location; when the podium changed, the new podium's id, or 0, is
            // saved and the Attachment links on the old and new podiums are updated.
            ViewModel.SaveFurnitureLocationCommand.Execute();

            if (BeginDragPodium != Podium)
            {
                ViewModel.SaveAttachedToCommand.Execute(Podium ? Podium.UserFurniture.UserFurnitureId : 0);
                if (BeginDragPodium)
                {
                    BeginDragPodium.Detach();
                }
                if (Podium)
                {
                    Podium.Attach(this);
                }
            }

            Transform locator = Podium ? Podium.GetNearestPodiumLocator(GridController.Position) : null;
            if (locator)
            {
                Follow(locator);
            }
            else
            {
                Unfollow();
            }

            if (Attachment)
            {
                // The piece on top moves along with this one and has its location saved through
                // EndEditOfAttachment.
                EndEditOfAttachment(Attachment);
            }

            // Only a real Wall enables the wall visibility controller and is saved as
            // wall-attached; snapping to another furniture's wall locator counts as not attached.
            bool isWallAttachedToWall = WallAttachedTo is Wall;
            if (WallVisibilityController)
            {
                WallVisibilityController.enabled = isWallAttachedToWall;
                if (!isWallAttachedToWall)
                {
                    WallVisibilityController.SetVisible(true);
                }
            }
            ViewModel.SaveIsWallAttachedToCommand.Execute(isWallAttachedToWall);

            Vector4 textureTilingAndOffset = FurnitureController.MaterialChanger.GetTextureTilingAndOffset();
            ViewModel.SaveTextureTilingAndOffsetCommand.Execute(textureTilingAndOffset);
        }

        // The Free footprint at the final position is removed, the transform saved as the new
        // fallback, and the footprint added again as Registered, followed by product occupancy
        // when there is a product.
        SubtractOccupied();
        GridController.SaveLastTransform();
        GridController.OccupiedType = Registered;
        AddOccupied();

        if (ViewModel.DisplayProduct != null)
        {
            AddProductOccupied();
        }

        GridController.CompleteTween();

        PathFindingColliders.SetEnabled(true);
        PathFindingColliders.UpdateGraph();

        // Restores the touch box sizes and centres recorded by GetTouchColliderBounds.
        foreach (KeyValuePair<BoxCollider, float[]> pair in touchColliderBounds)
        {
            BoxCollider boxCollider = pair.Key;
            float[] data = pair.Value;
            boxCollider.size = new Vector3(data[0], data[1], data[2]);
            boxCollider.center = new Vector3(data[3], data[4], data[5]);
        }

        SetFocused(false);
        FurnitureController.LowerFurniture();
    }

    /// <summary>
    /// As in DelayBind, the attachment's grid controller is disabled while its position and
    /// rotation are set from where LocationFollow.Do placed it, saved as its last transform and in
    /// its view model; its occupancy, removed in BeginEdit, is added back before re-enabling.
    /// </summary>
    private void EndEditOfAttachment(FurnitureView attachment)
    {
        //follow the parent
        attachment.GridController.enabled = false;
        attachment.GridController.CompleteTween();
        attachment.LocationFollow.Do();
        Vector3 position = attachment.GridController.transform.position;
        Vector3 rotation = attachment.GridController.transform.eulerAngles;
        attachment.GridController.Position = position;
        attachment.GridController.Rotation = rotation;
        attachment.GridController.SaveLastTransform();
        attachment.ViewModel.SetPosition(position);
        attachment.ViewModel.SetRotation(rotation);
        attachment.ViewModel.SaveFurnitureLocationCommand.Execute();
        attachment.AddOccupied();
        attachment.GridController.enabled = true;
    }

    /// <summary>
    /// Focusing moves touch boxes to Editable, puts podium colliders on Ignore Raycast so
    /// DetectAndPlaceOnPodium's podium-mask cast skips this piece's own podium, and makes the
    /// camera raycaster ignore Default instead of Editable. Unfocusing reverses each step,
    /// returning every touch box to its saved layer.
    /// </summary>
    public void SetFocused(bool focused)
    {
        string layer_to_unexclude = (focused ? "Editable" : "Default");
        string layer_to_exclude = (focused ? "Default" : "Editable");
        int layer_editable_id = LayerMask.NameToLayer("Editable");
        foreach (KeyValuePair<BoxCollider, int> pair in touchColliderLayers)
        {
            BoxCollider boxCollider = pair.Key;
            int layer = pair.Value;
            boxCollider.SetLayer(focused ? layer_editable_id : layer);
        }
        PodiumColliders.SetLayer(LayerMask.NameToLayer(focused ? "Ignore Raycast" : "Podium"));
        CameraController.Instance.Raycaster.IgnoreLayerMask = CameraController.Instance.Raycaster.IgnoreLayerMask
            .AddToMask(layer_to_exclude)
            .RemoveFromMask(layer_to_unexclude);
    }

    /// <summary>
    /// Hides or shows every renderer; touch colliders stay enabled only while the piece is neither
    /// hidden nor transparent, so this setter and Transparent compute the same expression.
    /// </summary>
    public bool HiddenFromCamera
    {
        get { return _hiddenFromCamera; }
        set
        {
            if (_hiddenFromCamera == value)
            {
                return;
            }
            
            _hiddenFromCamera = value;
            if (FurnitureController.Renderers != null)
            {
                foreach (var t in FurnitureController.Renderers)
                {
                    t.enabled = !_hiddenFromCamera;
                }
            }
            TouchColliders.SetEnabled(!_transparent && !_hiddenFromCamera);
        }
    }

    [Inspect]
    private bool _hiddenFromCamera;

    /// <summary>
    /// Moves the art model and all its children to the RenderTransparent layer, or back to Default
    /// when cleared.
    /// </summary>
    public bool Transparent
    {
        get { return _transparent; }
        set
        {
            if (_transparent == value)
            {
                return;
            }

            _transparent = value;
            string layerName =
                _transparent
                    ? "RenderTransparent"
                    : "Default";
            if (ArtModel)
            {
                ArtModel.gameObject.SetLayerRecursively(LayerMask.NameToLayer(layerName));
            }
            TouchColliders.SetEnabled(!_transparent && !_hiddenFromCamera);
        }
    }

    [Inspect]
    private bool _transparent;

    public void PlayAnimation(int animationIndex = 0)
    {
        // The index stays set on FurnitureController after playing, so later calls there use it
        // too.
        FurnitureController.AnimationIndex = animationIndex;
        FurnitureController.PlayAnimation();
    }

    public void PlayAnimationBackwards(int animationIndex = 0)
    {
        FurnitureController.AnimationIndex = animationIndex;
        FurnitureController.PlayAnimationBackwards();
    }
}
