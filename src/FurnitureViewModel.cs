/*
 * Backs the UI for one piece of furniture in a boutique: it mirrors the furniture record's
 * placement, texture and color into bindable properties, turns user actions into commands that
 * call the furniture service, and tracks the stock and clean-up popover. The constructor copies
 * the stored record and then weak-subscribes to the furniture's on-sale product, quantity and max
 * quantity, so DisplayProduct, DisplayQuantity, SellPrice and the sell-out estimate stay current.
 * UpdateButton derives State from the furniture's clean-up checks, and DoAction reads State to
 * choose between an immediate clean-up, a staff task or opening the order screen. Stocking and
 * staff-driven clean-ups run through StaffTask callbacks, and the stock fill animation runs as a
 * main-thread coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using EvdaFen.Threading;
using DG.Tweening;
using SellaZo.Models.DB;
using SellaZo.Services;
using System.ComponentModel;

public class FurnitureViewModel : BaseViewModel
{
    #region Details

    /// <summary>
    /// Acts as a refresh signal for bindings: the setter raises a change notification on every
    /// assignment, even when the value is the same, and ChangeColorVariation raises it without
    /// assigning at all.
    /// </summary>
    private bool _UpdateInfo;
    public bool UpdateInfo
    {
        get
        {
            return _UpdateInfo;
        }

        set
        {
            _UpdateInfo = value;
            RaisePropertyChanged(() => UpdateInfo);
        }
    }

    /// <summary>
    /// Narrows the base Parent to the list view model; the cast throws if the base Parent was set
    /// to any other type.
    /// </summary>
    public FurnitureListViewModel Parent { get { return (FurnitureListViewModel)base.Parent; } protected set { base.Parent = value; } }

    /// <summary>
    /// Read from the game controller singleton when the instance is constructed, so the
    /// controller's FurnitureService must already exist at that point.
    /// </summary>
    private SellaZo.Services.FurnitureService _furnitureService = GameController.Instance.FurnitureService;

    public SellaZo.Services.OmgFurniture FurnitureNew { get; private set; }

    /// <summary>
    /// The steps run in a fixed order. UserDataService is copied from the parent first because
    /// OnSaleProductIdChanged reads products through it. OnSaleProductIdChanged runs before
    /// QuantityChanged because the price and sell-out estimate read DisplayProduct.
    /// </summary>
    public FurnitureViewModel(FurnitureListViewModel parent, SellaZo.Services.OmgFurniture furniture)
    {
        Parent = parent;
        UserDataService = parent.UserDataService;
        FurnitureNew = furniture;

        // Placement is copied straight from the stored user furniture record; later moves go
        // through Position and SetPosition, and are persisted only by SaveFurnitureLocation.
        Position = new Vector3(FurnitureNew.UserFurniture.PositionX, FurnitureNew.UserFurniture.PositionY, FurnitureNew.UserFurniture.PositionZ);
        AttachedToId = FurnitureNew.UserFurniture.AttachedToId;
        IsWallAttachedTo = FurnitureNew.UserFurniture.IsWallAttachedTo;
        // A zero X component is taken to mean the tiling and offset were never saved, so the
        // default (1, 1, 0, 0) is used in place of an all-zero vector.
        if (FurnitureNew.UserFurniture.TextureTilingAndOffsetX == 0)
        {
            TextureTilingAndOffset = new Vector4(1, 1, 0, 0);
        }
        else
        {
            TextureTilingAndOffset = new Vector4(FurnitureNew.UserFurniture.TextureTilingAndOffsetX, FurnitureNew.UserFurniture.TextureTilingAndOffsetY, FurnitureNew.UserFurniture.TextureTilingAndOffsetZ, FurnitureNew.UserFurniture.TextureTilingAndOffsetW);
        }
        // Only the Y angle is kept, reduced with C# remainder, which keeps the sign of the stored
        // value: 450 becomes 90, and -90 stays -90.
        Rotation = new Vector3(0, FurnitureNew.UserFurniture.RotationY % 360, 0);
        SelectedFurnitureColor = FurnitureNew.GetNowColor();

        // Each handler is called once by hand to set the initial values, then weak-subscribed so
        // that later changes to the matching furniture property run it again; AddDisposable
        // registers each subscription with the view model.
        OnSaleProductIdChanged();
        AddDisposable(FurnitureNew.WeakSubscribe(() => FurnitureNew.OnSaleProductId, OnSaleProductIdChanged));

        QuantityChanged();
        AddDisposable(FurnitureNew.WeakSubscribe(() => FurnitureNew.OnSaleQuantity, QuantityChanged));

        MaxQuantityChanged();
        AddDisposable(FurnitureNew.WeakSubscribe(() => FurnitureNew.OnSaleMaxQuantity, MaxQuantityChanged));

        // Called once so the popover State is set at creation; unlike the other handlers it is not
        // subscribed to anything here.
        NextCleanUpTimeChanged();

        // The style tags and the no-stock flag are computed getters with no backing field, so
        // bindings are told to re-read them now that DisplayProduct is known.
        RaisePropertyChanged(() => StyleTag1);
        RaisePropertyChanged(() => StyleTag2);
        RaisePropertyChanged(() => ShowNoStockView);
    }

    private FurnitureColor _SelectedFurnitureColor;
    public FurnitureColor SelectedFurnitureColor
    {
        get
        {
            return _SelectedFurnitureColor;
        }

        set
        {
            // The equality guard skips the notifications when the same color is assigned again.
            // Otherwise the index and material name are re-announced too, because both are derived
            // from this field.
            if (_SelectedFurnitureColor == value)
                return;
            _SelectedFurnitureColor = value;
            RaisePropertyChanged(() => SelectedFurnitureColor);
			RaisePropertyChanged(() => SelectedFurnitureColorIndex);
			RaisePropertyChanged(() => SelectedFurnitureColorMaterialName);
        }
    }

	/// <summary>
	/// Position of the selected color in the furniture's color list; List.IndexOf returns -1 when
	/// nothing is selected or the color is not in the list.
	/// </summary>
	public int SelectedFurnitureColorIndex
	{
		get
		{
			return FurnitureNew.FurnitureInfo.FurnitureColorList.IndexOf(_SelectedFurnitureColor);
		}
	}
    /// <summary>
    /// Prefers the color's own material name. When that is empty, it builds one from the
    /// furniture's resource path and the color name. With no color selected it returns an empty
    /// string.
    /// </summary>
    public string SelectedFurnitureColorMaterialName
    {
        get
        {
            if (_SelectedFurnitureColor != null)
            {
                if (!string.IsNullOrEmpty(_SelectedFurnitureColor.ColorMaterialName))
                    return _SelectedFurnitureColor.ColorMaterialName;
                else
                    return FurnitureColor.FurnitureColorMaterialName(FurnitureNew.FurnitureInfo.ResourcePath, _SelectedFurnitureColor.ColorName);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// FurnitureColor0 to FurnitureColor3 each expose one slot of the color list and fall back to
    /// white when the list is too short. For example, a two-color furniture reports white for slots
    /// 2 and 3.
    /// </summary>
    public Color FurnitureColor0
    {
        get
        {
            if (FurnitureNew.FurnitureInfo.FurnitureColorList.Count > 0)
            {
                return FurnitureNew.FurnitureInfo.FurnitureColorList[0].Color;
            }
            return Color.white;
        }
    }

    public Color FurnitureColor1
    {
        get
        {
            if (FurnitureNew.FurnitureInfo.FurnitureColorList.Count > 1)
            {
                return FurnitureNew.FurnitureInfo.FurnitureColorList[1].Color;
            }
            return Color.white;
        }
    }

    public Color FurnitureColor2
    {
        get
        {
            if (FurnitureNew.FurnitureInfo.FurnitureColorList.Count > 2)
            {
                return FurnitureNew.FurnitureInfo.FurnitureColorList[2].Color;
            }
            return Color.white;
        }
    }

    public Color FurnitureColor3
    {
        get
        {
            if (FurnitureNew.FurnitureInfo.FurnitureColorList.Count > 3)
            {
                return FurnitureNew.FurnitureInfo.FurnitureColorList[3].Color;
            }
            return Color.white;
        }
    }

    private bool _ShowImageDisplaySellCategorySprite;
    public bool ShowImageDisplaySellCategorySprite
    {
        get
        {
            // The getter compares the furniture's meta category id with the fixed value 5; the
            // backing field written by the setter does not take part in the result.
            var metaCategoryId = FurnitureNew.MetaCategoryId;
            return metaCategoryId == 5;
        }
        set
        {
            _ShowImageDisplaySellCategorySprite = value;
            RaisePropertyChanged(() => ShowImageDisplaySellCategorySprite);
        }
    }

    private string _ImageDisplaySellCategorySprite;
    /// <summary>
    /// Lazily cached. The first read looks up the category of the first display-sell category id
    /// and stores its sprite name. If the furniture has no such ids, the field stays null and the
    /// lookup is repeated on every read.
    /// </summary>
    public string ImageDisplaySellCategorySprite
    {
        get
        {
            if (_ImageDisplaySellCategorySprite == null)
            {
                if (FurnitureNew != null && FurnitureNew.FurnitureInfo != null)
                {
                    List<int> categoryIds = FurnitureNew.FurnitureInfo.GetDisplaySellCategoryIds();
                    if (categoryIds.Count > 0)
                    {
                        // Only the first display-sell category is used when there are several; the
                        // same rule picks the category passed to the order screen in DoAction.
                        Category category = UserDataService.GetCategory(categoryIds[0]);
                        _ImageDisplaySellCategorySprite = category.SpriteName;
                    }
                }
            }

            return _ImageDisplaySellCategorySprite;
        }
        set
        {
            _ImageDisplaySellCategorySprite = value;
            RaisePropertyChanged(() => ImageDisplaySellCategorySprite);
        }
    }
    #endregion

    #region Actions

    private bool _IsEdit;
    public bool IsEdit
    {
        get
        {
            return _IsEdit;
        }

        set
        {
            _IsEdit = value;
            RaisePropertyChanged(() => IsEdit);
        }
    }

    private bool _IsIntersect;
    public bool IsIntersect
    {
        get
        {
            return _IsIntersect;
        }
        set
        {
            // The equality guards here and on the following flags and ids stop repeated
            // assignments from raising redundant notifications, for example while a drag keeps
            // reporting the same state.
            if (_IsIntersect == value)
                return;
            _IsIntersect = value;
            RaisePropertyChanged(() => IsIntersect);
        }
    }

    private bool _ShowFurnitureHints;
    public bool ShowFurnitureHints
    {
        get
        {
            return _ShowFurnitureHints;
        }
        set
        {
            if (_ShowFurnitureHints == value)
                return;
            _ShowFurnitureHints = value;
            RaisePropertyChanged(() => ShowFurnitureHints);
        }
    }

    private Vector3 _rotation;

    public Vector3 Rotation
    {
        get
        {
            return _rotation;
        }

        // The setter passes the old and new values along with the notification, so listeners can
        // react to the size of the change and not just to the fact that it changed.
        set
        {
            var oldValue = _rotation;
            _rotation = value;
            RaisePropertyChanged(() => Rotation, oldValue, value);
        }
    }

    /// <summary>
    /// Writes the rotation without raising any notification, for updates that bindings must not
    /// see; SetPosition does the same for position.
    /// </summary>
    public void SetRotation(Vector3 value)
    {
        _rotation = value;
    }

    private Vector3 _position;

    public Vector3 Position
    {
        get
        {
            return _position;
        }

        set
        {
            var oldValue = _position;
            _position = value;
            RaisePropertyChanged(() => Position, oldValue, value);
        }
    }

    public void SetPosition(Vector3 value)
    {
        _position = value;
    }

    private int _AttachedToId;

    public int AttachedToId
    {
        get
        {
            return _AttachedToId;
        }

        set
        {
            if (_AttachedToId == value)
                return;
            _AttachedToId = value;
            RaisePropertyChanged(() => AttachedToId);
        }
    }

    private bool _IsWallAttachedTo;

    public bool IsWallAttachedTo
    {
        get
        {
            return _IsWallAttachedTo;
        }

        set
        {
            if (_IsWallAttachedTo == value)
                return;

            _IsWallAttachedTo = value;
            RaisePropertyChanged(() => IsWallAttachedTo);
        }
    }

    private Vector4 _TextureTilingAndOffset;

    public Vector4 TextureTilingAndOffset
    {
        get
        {
            return _TextureTilingAndOffset;
        }

        set
        {
            if (_TextureTilingAndOffset == value)
                return;
            _TextureTilingAndOffset = value;
            RaisePropertyChanged(() => TextureTilingAndOffset);
        }
    }

    public string FurnitureDisplayName
    {
        get
        {
            return FurnitureNew != null && FurnitureNew.FurnitureInfo != null ? FurnitureNew.FurnitureInfo.DisplayName : string.Empty;
        }
    }

    private ICommand _SaveFurnitureLocationCommand;

    public ICommand SaveFurnitureLocationCommand
    {
        get
        {
            // Every command property creates its MvxCommand on first read and caches it in the
            // backing field, so a binding always gets the same command instance.
            return _SaveFurnitureLocationCommand ?? (_SaveFurnitureLocationCommand = new MvxCommand(SaveFurnitureLocation));
        }
    }

    /// <summary>
    /// Persists the current position and the Y rotation snapped to the nearest multiple of 90. For
    /// example, 134 / 90 = 1.49 rounds to 1 and gives 90, while 136 / 90 = 1.51 rounds to 2 and
    /// gives 180.
    /// </summary>
    private void SaveFurnitureLocation()
    {
        _furnitureService.SavePositionAndRotation(FurnitureNew, Position, (Mathf.RoundToInt(Rotation.y / 90)) * 90);
    }

    private ICommand _SaveAttachedToCommand;

    public ICommand SaveAttachedToCommand
    {
        get
        {
            return _SaveAttachedToCommand ?? (_SaveAttachedToCommand = new MvxCommand<int>(SaveAttachedTo));
        }
    }

    /// <summary>
    /// Does nothing when the id is unchanged. Otherwise it logs the change, updates the bound
    /// property first so the UI reflects it at once, and then asks the service to persist it. The
    /// wall flag and texture saves below follow the same pattern.
    /// </summary>
    private void SaveAttachedTo(int attachedToId)
    {
        if (AttachedToId != attachedToId)
        {
            GameController.Instance.Log(string.Format("<color=teal>FurnitureViewModel</color>.SaveAttachedTo <color=blue>#{0}</color> -> <color=blue>#{1}</color>", FurnitureNew.UserFurniture.UserFurnitureId, attachedToId));

            AttachedToId = attachedToId;
            _furnitureService.SaveAttachedTo(FurnitureNew, attachedToId);
        }
    }

    private ICommand _SaveIsWallAttachedToCommand;
    public ICommand SaveIsWallAttachedToCommand
    {
        get
        {
            return _SaveIsWallAttachedToCommand ?? (_SaveIsWallAttachedToCommand = new MvxCommand<bool>(SaveIsWallAttachedTo));
        }
    }

    private void SaveIsWallAttachedTo(bool isWallAttachedTo)
    {
        if (IsWallAttachedTo != isWallAttachedTo)
        {
            GameController.Instance.Log(string.Format("<color=teal>FurnitureViewModel</color>.SaveIsWallAttachedTo <color=blue>#{0}</color> <color=blue>{1}</color>", FurnitureNew.UserFurniture.UserFurnitureId, isWallAttachedTo));
            IsWallAttachedTo = isWallAttachedTo;

            _furnitureService.SaveIsWallAttachedTo(FurnitureNew, isWallAttachedTo);
        }
    }

    private ICommand _FlipCommand;
    public ICommand FlipCommand
    {
        get
        {
            return _FlipCommand ?? (_FlipCommand = new MvxCommand(Flip));
        }
    }

    private void Flip()
    {
        // Each sticker and flip action looks up the live view for this furniture through the
        // service at call time, and works on that view's material changer directly instead of on
        // this view model's state.
        FurnitureView furnitureView = GameController.Instance.FurnitureService.GetFurnitureView(FurnitureNew);
        furnitureView.FurnitureController.MaterialChanger.FlipTexture();
    }

    private ICommand _SaveTextureTilingAndOffsetCommand;
    public ICommand SaveTextureTilingAndOffsetCommand
    {
        get
        {
            return _SaveTextureTilingAndOffsetCommand ?? (_SaveTextureTilingAndOffsetCommand = new MvxCommand<Vector4>(SaveTextureTilingAndOffset));
        }
    }

    private void SaveTextureTilingAndOffset(Vector4 tilingAndOffset)
    {
        // Vector4 comparison in Unity is approximate, so a tiling value that differs only by a
        // tiny float error counts as unchanged and is neither logged nor saved.
        if (TextureTilingAndOffset != tilingAndOffset)
        {
            GameController.Instance.Log(string.Format("<color=teal>FurnitureViewModel</color>.SaveTextureTilingAndOffset <color=blue>#{0}</color> <color=blue>{1}</color>", FurnitureNew.UserFurniture.UserFurnitureId, tilingAndOffset.ToString("F4")));

            TextureTilingAndOffset = tilingAndOffset;
            _furnitureService.SaveTextureTilingAndOffset(FurnitureNew, tilingAndOffset);
        }
    }

    private ICommand _StickerUpCommand;
    public ICommand StickerUpCommand
    {
        get
        {
            return _StickerUpCommand ?? (_StickerUpCommand = new MvxCommand(StickerUp));
        }
    }

    private void StickerUp()
    {
        FurnitureView furnitureView = GameController.Instance.FurnitureService.GetFurnitureView(FurnitureNew);
        furnitureView.FurnitureController.MaterialChanger.OffsetTextureUp();
    }

    private ICommand _StickerDownCommand;
    public ICommand StickerDownCommand
    {
        get
        {
            return _StickerDownCommand ?? (_StickerDownCommand = new MvxCommand(StickerDown));
        }
    }

    private void StickerDown()
    {
        FurnitureView furnitureView = GameController.Instance.FurnitureService.GetFurnitureView(FurnitureNew);
        furnitureView.FurnitureController.MaterialChanger.OffsetTextureDown();
    }

    private ICommand _RotateFurnitureCommand;
    public ICommand RotateFurnitureCommand
    {
        get
        {
            return _RotateFurnitureCommand ?? (_RotateFurnitureCommand = new MvxCommand(RotateFurniture));
        }
    }

    /// <summary>
    /// Turns the view's grid controller by 90 degrees from this view model's current Rotation.y;
    /// this method does not write the view model's own Rotation. It also counts the rotation in the
    /// user statistics.
    /// </summary>
    private void RotateFurniture()
    {
        FurnitureView furnitureView = GameController.Instance.FurnitureService.GetFurnitureView(FurnitureNew);
        furnitureView.GridController.Rotation = new Vector3(0, Rotation.y + 90, 0);
        UserDataService.UserStatLogger.RotateFurniTotal += 1;
    }

    private ICommand _ChangeColorVariationCommand;
    public ICommand ChangeColorVariationCommand
    {
        get
        {
            return _ChangeColorVariationCommand ?? (_ChangeColorVariationCommand = new MvxCommand<int>(ChangeColorVariation));
        }
    }

    /// <summary>
    /// The service decides the new color; a null result leaves the selection and the recolor
    /// statistic untouched. The UpdateInfo notification is raised in both cases, so bound info
    /// panels refresh either way.
    /// </summary>
    public void ChangeColorVariation(int index)
    {
        var newColor = _furnitureService.ChangeColor(FurnitureNew, index);
        if (newColor != null)
		{
            SelectedFurnitureColor = newColor;
            UserDataService.UserStatLogger.RecoloredTotal += 1;
        }
        RaisePropertyChanged(() => UpdateInfo);
    }

    private ICommand _BuyFurnitureCommand;
    public ICommand BuyFurnitureCommand
    {
        get
        {
            return _BuyFurnitureCommand ?? (_BuyFurnitureCommand = new MvxCommand(BuyFurniture));
        }
    }

    /// <summary>
    /// Buying requires free capacity for the furniture's type; otherwise the buy-capacity popup
    /// opens and nothing is bought. The follow-up work runs only when the service reports success
    /// through its callback.
    /// </summary>
    private void BuyFurniture()
    {
        if (_furnitureService.HaveAvailableCapacity(FurnitureNew.FurnitureTypeId))
        {
            _furnitureService.BuyFurniture(FurnitureNew, (success, showRewardRequest) =>
            {
                if (success == true)
                {
                    ShowRewardRequest = showRewardRequest;

                    // Both collection views are sent back to normal mode before the bought
                    // notification is published.
                    Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
                    Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
                    Publish(FurnitureUpdatedMessage.Buy(this, FurnitureNew.FurnitureId));

                    FurnitureNew.UpdateRecentChangedFurnitureTime();
                    GameController.Instance.QuestService.UpdatePlaceFurniture(FurnitureNew);
                    GameController.Instance.SoundService.PlaySoundEffect("UnlockSomething", false);
                    SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Buy_Furniture", UserDataService.UserData.UserLevel);
                    GameController.Instance.ContestRequirementService.OnFurnitureChanged();
                }
            });
        }
        else
        {
            GameController.Instance.ShowBuyCapacityPopup(FurnitureNew.FurnitureTypeId, null);
        }
    }

    private ICommand _PlaceFurnitureCommand;
    public ICommand PlaceFurnitureCommand
    {
        get
        {
            return _PlaceFurnitureCommand ?? (_PlaceFurnitureCommand = new MvxCommand(PlaceFurniture));
        }
    }

    private void PlaceFurniture()
    {
        // Furniture not flagged as a placeholder skips the capacity check. Only a placeholder for
        // new furniture needs free capacity before it can be placed.
        if (_furnitureService.HaveAvailableCapacity(FurnitureNew.FurnitureTypeId) || !FurnitureNew.IsPlaceHolder)
        {
            _furnitureService.PlaceFurniture(FurnitureNew);
            GameController.Instance.QuestService.UpdatePlaceFurniture(FurnitureNew);
            FurnitureNew.UpdateRecentChangedFurnitureTime();

            Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            UserDataService.UserStatLogger.FurniMoved += 1;

            SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Place_Furniture", UserDataService.UserData.UserLevel);
            SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogRetentionModel("Decorated_Boutique");

            GameController.Instance.ContestRequirementService.OnFurnitureChanged();
        }
        else
        {
            GameController.Instance.ShowBuyCapacityPopup(FurnitureNew.FurnitureTypeId, null);
        }
    }

    private ICommand _CancelBuildFurnitureCommand;
    public ICommand CancelBuildFurnitureCommand
    {
        get
        {
            return _CancelBuildFurnitureCommand ?? (_CancelBuildFurnitureCommand = new MvxCommand(CancelBuildFurniture));
        }
    }

    /// <summary>
    /// Returns both collection views to normal mode and then removes every placeholder from the
    /// service, not only the one backing this view model.
    /// </summary>
    private void CancelBuildFurniture()
    {
        Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        _furnitureService.RemoveAllPlaceHolder();
    }

    private ICommand _RemoveFurnitureCommand;
    public ICommand RemoveFurnitureCommand
    {
        get
        {
            return _RemoveFurnitureCommand ?? (_RemoveFurnitureCommand = new MvxCommand(RemoveFurniture));
        }
    }

    /// <summary>
    /// Only a parent in Move mode is switched back to normal mode. The ids and the sales check are
    /// read before the service removes the furniture, so the remove message and the stock
    /// notification use the values in effect before removal.
    /// </summary>
    public void RemoveFurniture()
    {
        if (Parent.Mode == FurnitureCollectionViewMode.Move)
        {
            Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        }

        var furnitureId = FurnitureNew.FurnitureId;
        var userFurnitureId = FurnitureNew.UserFurniture.UserFurnitureId;
        // The furniture counts as having sales only when it has both a positive product id and a
        // positive quantity; only then is the stock-changed notification sent.
        bool hasSales = FurnitureNew.OnSaleProductId > 0 && FurnitureNew.OnSaleQuantity > 0;

        _furnitureService.RemoveFurniture(FurnitureNew);
        GameController.Instance.QuestService.UpdatePlaceFurniture(FurnitureNew);
        FurnitureNew.UpdateRecentChangedFurnitureTime();

        Publish(FurnitureUpdatedMessage.Remove(this, furnitureId, userFurnitureId));

        UserDataService.UserStatLogger.PutbackTotal += 1;

        GameController.Instance.ContestRequirementService.OnFurnitureChanged();
        if (hasSales)
        {
            GameController.Instance.ContestRequirementService.OnStockChanged();
        }
    }

    #endregion

    #region Stats


    private Product _displayProduct;
    public Product DisplayProduct
    {
        get
        {
            return _displayProduct;
        }

        // Besides itself, this also re-announces CanPerformAction and SoldOutThumbnail, which are
        // computed from DisplayProduct. StyleTag1 and StyleTag2 are not re-announced here.
        set
        {
            if (_displayProduct == value)
                return;
            _displayProduct = value;
            RaisePropertyChanged(() => DisplayProduct);
            RaisePropertyChanged(() => CanPerformAction);
            RaisePropertyChanged(() => SoldOutThumbnail);
        }
    }

    private int _DisplayQuantity;
    public int DisplayQuantity
    {
        get
        {
            return _DisplayQuantity;
        }

        set
        {
            _DisplayQuantity = value;
            RaisePropertyChanged(() => DisplayQuantity);
        }
    }

    private int _DisplayMaxQuantity;
    public int DisplayMaxQuantity
    {
        get
        {
            return _DisplayMaxQuantity;
        }

        set
        {
            _DisplayMaxQuantity = value;
            RaisePropertyChanged(() => DisplayMaxQuantity);
        }
    }

    private int _SellPrice;
    public int SellPrice
    {
        get
        {
            return _SellPrice;
        }

        set
        {
            _SellPrice = value;
            RaisePropertyChanged(() => SellPrice);
        }
    }

    private float _EstimatedSoldSeconds;
    public float EstimatedSoldSeconds
    {
        get
        {
            return _EstimatedSoldSeconds;
        }

        set
        {
            _EstimatedSoldSeconds = value;
            RaisePropertyChanged(() => EstimatedSoldSeconds);
            RaisePropertyChanged(() => EstimatedSoldSecondsText);
        }
    }

    private bool _isBoostMode;
    public bool IsBoostMode
    {
        get
        {
            return _isBoostMode;
        }
        set
        {
            _isBoostMode = value;
            RaisePropertyChanged(() => IsBoostMode);
        }
    }

    /// <summary>
    /// The timer converter is given a different format argument depending on whether the sold-out
    /// booster has time left, and the booster variant wraps the time in an extra color tag. An
    /// estimate of zero or less replaces the text with a fixed message, and reading the text in
    /// that case also clears IsBoostMode.
    /// </summary>
    public string EstimatedSoldSecondsText
    {
        get
        {
            string estimatedText = string.Empty;
            if (GameController.Instance.UserDataService.SoldOutBoosterRemainTime > 0)
            {
                estimatedText = (string)Converters.TimerText.Convert(EstimatedSoldSeconds, null, 3, null);
                estimatedText = string.Format("[000000]Sells out in approx [-][27b200]{0}[-]", estimatedText);
            }
            else
            {
                estimatedText = (string)Converters.TimerText.Convert(EstimatedSoldSeconds, null, 2, null);
                estimatedText = string.Format("[000000]Sells out in approx {0}[-]", estimatedText);
            }

            if (EstimatedSoldSeconds <= 0)
            {
                estimatedText = "[000000]Sells out soon[-]";
                IsBoostMode = false;
            }
            return estimatedText;
        }
    }

    private int _CasualStyleScore;
    public int CasualStyleScore
    {
        get
        {
            return _CasualStyleScore;
        }

        set
        {
            _CasualStyleScore = value;
            RaisePropertyChanged(() => CasualStyleScore);
        }
    }

    private int _ClassyStyleScore;
    public int ClassyStyleScore
    {
        get
        {
            return _ClassyStyleScore;
        }

        set
        {
            _ClassyStyleScore = value;
            RaisePropertyChanged(() => ClassyStyleScore);
        }
    }

    private int _CuteStyleScore;
    public int CuteStyleScore
    {
        get
        {
            return _CuteStyleScore;
        }

        set
        {
            _CuteStyleScore = value;
            RaisePropertyChanged(() => CuteStyleScore);
        }
    }

    /// <summary>
    /// Idle shares None's value, so the two names are interchangeable in comparisons and switch
    /// statements.
    /// </summary>
    public enum PopoverState
    {
        None,
        Idle = None, // FurnitureService's name for no popover
        Coin,
        CleanUp,
        Waiting,
        SoldOut,
    }

    private PopoverState _state = PopoverState.None;
    public PopoverState State
    {
        get
        {
            return _state;
        }

        set
        {
            _state = value;
            RaisePropertyChanged(() => State);
            RaisePropertyChanged(() => ShowActionButton);
        }
    }

    /// <summary>
    /// True for every state except None, and so also for Idle.
    /// </summary>
    public bool ShowActionButton
    {
        get
        {
            return State != PopoverState.None;
        }
    }

    /// <summary>
    /// Any active popover state allows the action. With no popover, only stockable furniture with
    /// nothing on display allows it, which lets DoAction fall through to the order screen.
    /// </summary>
    public bool CanPerformAction
    {
        get
        {
            if (State == PopoverState.Waiting || State == PopoverState.Coin || State == PopoverState.CleanUp || State == PopoverState.SoldOut)
                return true;
                
            if (FurnitureNew.IsStockable)
            {
                if (DisplayProduct == null)
                    return true;
            }
            return false;
        }
    }

    private UserDataService.Reward _ShowRewardRequest;
    public UserDataService.Reward ShowRewardRequest
    {
        get
        {
            return _ShowRewardRequest;
        }

        set
        {
            _ShowRewardRequest = value;
            RaisePropertyChanged(() => ShowRewardRequest);
        }
    }

    private ICommand _StockCommand;
    public ICommand StockCommand
    {
        get
        {
            return _StockCommand ?? (_StockCommand = new MvxCommand(Stock));
        }
    }

    /// <summary>
    /// A reference holder for a flag that must be shared between the Stock failure callback and the
    /// Stocking coroutine. A plain bool passed to the coroutine would be copied, so a change made
    /// by one side would not be seen by the other.
    /// </summary>
    public class BoolWrapper
    {
        public BoolWrapper(bool value) 
        {
            this.Value = value;
        }

        public bool Value { get; set; }
    }

    /// <summary>
    /// Requires the parent's UserSlot to be set. The slot and the furniture are marked as stocking,
    /// the selection is cleared and the views are returned to normal mode before the staff task is
    /// requested. The start or failure callback then finishes the work.
    /// </summary>
    private void Stock()
    {
        UserSlot userSlot = Parent.UserSlot;
        userSlot.SlotState = SlotState.IsStocking;

        FurnitureNew.IsStocking = true;
        Parent.SelectedItem = null;

        Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));

        // Whichever of the failure callback and the coroutine checks this flag first and finds it
        // false claims the outcome. The other then backs out, so the slot is not both restored and
        // consumed.
        var actionCallbacked = new BoolWrapper(false);
        StaffTask stockTask = StaffTask.Create(HandleActionType.Stock, FurnitureNew.UserFurniture.UserFurnitureId, 0)
            .AddStartAction(() =>
            {
                // The product shown during stocking comes from the user slot, not from the
                // furniture's on-sale product. The fill animation starts from zero up to the
                // product's quantity.
                Product product = UserDataService.GetProduct(userSlot.ProductId);
                DisplayProduct = product;
                DisplayMaxQuantity = product.Quantity;
                DisplayQuantity = 0;

                UIThreadDispatcher.Instance.EnqueueOnMainThread(Stocking(userSlot, FurnitureNew, DisplayProduct, actionCallbacked));
            })
            .AddFailureAction(() =>
            {
                if (actionCallbacked.Value)
                    return;

                actionCallbacked.Value = true;

                FurnitureNew.IsStocking = false;
                userSlot.SlotState = SlotState.IsReady;

                // A furniture with no attachment id gets the cannot-reach alert; any other gets
                // the not-free alert. Both alerts are queued to the main thread.
                if (FurnitureNew.AttachmentId == 0)
                {
                    UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                    {
                        ShowAlert(AlertFactory.CreateStaffCannotReachAlert());
                    });
                }
                else
                {
                    UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                    {
                        ShowAlert(AlertFactory.CreateFurnitureNotFreeAlert());
                    });
                }
            });
        GameController.Instance.CharacterService.RequestStaffTask(stockTask);
    }

    /// <summary>
    /// Waits 4 seconds, then fills DisplayQuantity over about 2 seconds of game time in steps of
    /// 0.2 seconds, then waits until a character can be selected before committing the stock. For
    /// example, with a maximum of 20 and 1 second elapsed, progress is 0.5 and the display shows
    /// 10.
    /// </summary>
    IEnumerator Stocking(UserSlot userSlot, SellaZo.Services.OmgFurniture furniture, Product product, BoolWrapper actionCallbacked)
    {
        yield return new ContinueAfterSeconds(4f);

        float duration = 2f;
        float now = UserDataService.GameTime;
        float elapsed = 0;
        // A do-while loop, so the first frame always shows progress 0 even if the game time has
        // not advanced. Elapsed is measured from UserDataService.GameTime, not from real time.
        do
        {
            float progress = Mathf.Clamp01(elapsed / duration);
            DisplayQuantity = (int)(progress * DisplayMaxQuantity);
            yield return new ContinueAfterSeconds(duration * 0.1f);
            elapsed = UserDataService.GameTime - now;
        } while (elapsed < duration);

        while (!GameController.Instance.CharacterService.CanSelectCharacter)
        {
            yield return new ContinueAfterSeconds(0.5f);
        }

        // If the failure callback has already claimed the outcome, the display is reset and
        // nothing is stocked.
        if(actionCallbacked.Value)
        {
            DisplayQuantity = 0;
            yield break;
        }

        actionCallbacked.Value = true;

        DisplayQuantity = DisplayMaxQuantity;
        furniture.IsStocking = false;

        // The slot's asset is removed before the product is added to the furniture, and XP is
        // granted only when the reward's total is positive.
        UserDataService.RemoveAsset(userSlot);

        _furnitureService.AddProduct(furniture, product);

        UserDataService.Reward reward = new UserDataService.Reward { StockXpGain = product.OrderXpGain };

        UserDataService.UpdateFirstStockTime(product.ProductId);

        if (reward.TotalXpGain > 0)
        {
            // The product is looked up again by id to find its item. Without a matching item, XP
            // is still granted but logged with no sub-type and no item id.
            Item item = UserDataService.GetItem(UserDataService.GetProduct(product.ProductId).GetItemId());
            if (item != null)
            {
                UserDataService.EarnXp(reward.TotalXpGain, SellaZo.Services.StatisticsService.TransactionSubType.order, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), item.ItemId, item.ItemName);
                string trimAndRemoveWhiteSpaceCategoryName = UserDataService.GetCategory(item.CategoryId).DisplayName.Trim().RemoveWhitespace() as string;

            }
            
            else
            {
                UserDataService.EarnXp(reward.TotalXpGain, SellaZo.Services.StatisticsService.TransactionSubType.order, SellaZo.Services.StatisticsService.TransactionSubSubType.none, 0, string.Empty);
            }

        }

        GameController.Instance.QuestService.StockProduct(product, furniture.UserFurniture.UserBoutiqueId);

        // Setting this raises a notification that bindings can use to show the stock reward.
        ShowRewardRequest = reward;
        SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Stock", UserDataService.UserData.UserLevel);
        GameController.Instance.ContestRequirementService.OnStockChanged();
        yield break;
    }

    private ICommand _ActionCommand;
    public ICommand ActionCommand
    {
        get
        {
            return _ActionCommand ?? (_ActionCommand = new MvxCommand(DoAction));
        }
    }

    /// <summary>
    /// The order of checks matters. Waiting or a parent that blocks normal actions ignores the tap.
    /// SoldOut cleans up at once. CleanUp sends a staff task for stockable furniture and cleans up
    /// directly otherwise. Coin always needs a staff task. With no popover, the order screen opens.
    /// </summary>
    private void DoAction()
    {
        if (State == PopoverState.Waiting || !Parent.CanDoNormalAction)
            return;

        if (State == PopoverState.SoldOut)
        {
            CleanUpFurniture();
            GameController.Instance.SoundService.PlaySoundEffect("CollectMoney", false);
            return;
        }

        if (State == PopoverState.CleanUp)
        {
            if (FurnitureNew.IsStockable)
            {
                RequestCleanUpFurniture();
            }
            else
            {
                CleanUpFurniture();
                GameController.Instance.SoundService.PlaySoundEffect("CollectMoney", false);
            }

            return;
        }

        if (State == PopoverState.Coin)
        {
            RequestCleanUpFurniture();
            return;
        }
        // The order screen is opened for the first display-sell category, or category 0 when the
        // furniture has no info or no such categories.
        int categoryId = 0;
        if (FurnitureNew.FurnitureInfo != null)
        {
            List<int> categoryIds = FurnitureNew.FurnitureInfo.GetDisplaySellCategoryIds();
            if (categoryIds.Count > 0)
            {
                categoryId = categoryIds[0];
            }
        }

		SellaZo.Services.StateService.Instance.GoToOrderState(0, 0, categoryId);
    }

    /// <summary>
    /// Setting Waiting first makes DoAction ignore further taps and keeps UpdateButton from
    /// overwriting the state with Coin while the staff member is on the way.
    /// </summary>
    private void RequestCleanUpFurniture()
    {
        State = PopoverState.Waiting;
        StaffTask stockTask = StaffTask.Create(HandleActionType.CleanUp, FurnitureNew.UserFurniture.UserFurnitureId, 0)
            .AddStartAction(() =>
            {
                CleanUpFurniture();
                GameController.Instance.SoundService.PlaySoundEffect("CollectMoney", false);

            })
            .AddFailureAction(() =>
            {
                // On failure the popover is restored: register furniture goes back to Coin and
                // every other type to CleanUp. The alert is queued to the main thread.
                if (FurnitureNew.FurnitureTypeId == (int)FurnitureType.TypeIds.register)
                    State = PopoverState.Coin;
                else
                {
                    State = PopoverState.CleanUp;
                }
                UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
                {
                    ShowAlert(AlertFactory.CreateStaffCannotReachAlert());
                });
            });
        GameController.Instance.CharacterService.RequestStaffTask(stockTask);
    }

    /// <summary>
    /// Whether the popover was SoldOut is captured before State is reset, because it marks the
    /// reward as a bonus. The on-sale product is read before ClearFurniture, so the product in
    /// effect before the clear is used.
    /// </summary>
    private void CleanUpFurniture()
    {
        bool wasSoldOut = State == PopoverState.SoldOut;
        State = PopoverState.None;

        Product sold = UserDataService.GetProduct(FurnitureNew.OnSaleProductId);
        UserDataService.Reward reward = _furnitureService.ClearFurniture(FurnitureNew);
        reward.IsBonus = wasSoldOut;

        GameController.Instance.MainMenuViewModel.TryShowCleanupRewardTicketViewModel();

        // Register furniture pays out as register coins. Stockable furniture with a known product
        // pays as a sold-out collection, and any other case pays as a furniture clean-up. Coins
        // are credited even when zero, but transactions are logged only for a positive gain.
        if (FurnitureNew.FurnitureTypeId == (int)FurnitureType.TypeIds.register)
        {
            UserDataService.EarnCoin(reward.TotalCoinGain, TransactionPlace.REGISTER);
            if (reward.TotalCoinGain > 0)
            {
                StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.offline_sales, StatisticsService.TransactionSubSubType.none, reward.TotalCoinGain);
                SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("OfflineSale", UserDataService.UserData.UserLevel, reward.TotalCoinGain);
                SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogAIBuyEconomyEvent(UserDataService.UserData.UserLevel);
                SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogAIBuyTipsEconomyEvent(UserDataService.UserData.UserLevel);
            }

        }
        else if (FurnitureNew.IsStockable && sold != null)
        {
            UserDataService.EarnCoin(reward.TotalCoinGain, TransactionPlace.SOLD_OUT);
            // A product may carry an item id, a props id or both; each positive id whose record is
            // found is logged and rewarded separately, and each one sends a stock-changed
            // notification.
            if (sold.ItemId > 0)
            {
                Item item = UserDataService.GetItem(sold.ItemId);
                if (item != null)
                {
                    StatisticsService.TransactionSubSubType transactionSubSubType = StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId);
                    if (reward.TotalCoinGain > 0)
                    {
                        StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.collect_soldout, transactionSubSubType, reward.TotalCoinGain, item.ItemId, item.ItemName);
                        SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("SoldoutBonus", UserDataService.UserData.UserLevel, reward.TotalCoinGain);
                    }
                    if (reward.TotalXpGain > 0)
                    {
                        UserDataService.EarnXp(reward.TotalXpGain, StatisticsService.TransactionSubType.collect_soldout, transactionSubSubType, item.ItemId, item.ItemName);
                    }
                    GameController.Instance.ContestRequirementService.OnStockChanged();
                }
            }

            if (sold.PropsId > 0)
            {
                Props props = UserDataService.GetProps(sold.PropsId);
                if (props != null)
                {
                    StatisticsService.TransactionSubSubType transactionSubSubType = StatisticsService.GetTransactionSubSubTypeByCategory(props.CategoryId);
                    if (reward.TotalCoinGain > 0)
                    {
                        StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.collect_soldout, transactionSubSubType, reward.TotalCoinGain, props.PropsId, props.PropsName);
                        SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("SoldoutBonus", UserDataService.UserData.UserLevel, reward.TotalCoinGain);
                    }
                    if (reward.TotalXpGain > 0)
                    {
                        UserDataService.EarnXp(reward.TotalXpGain, StatisticsService.TransactionSubType.collect_soldout, transactionSubSubType, props.PropsId, props.PropsName);
                    }
                    GameController.Instance.ContestRequirementService.OnStockChanged();
                }
            }
        }
        else
        {
            UserDataService.EarnCoin(reward.TotalCoinGain, TransactionPlace.CLEAN_UP);
            // The statistics sub-type comes from the name of the furniture type enum value, so
            // changing those enum names changes the logged category.
            StatisticsService.TransactionSubSubType transactionSubSubType = StatisticsService.GetTransactionSubSubTypeByFurnitureType(((FurnitureType.TypeIds)FurnitureNew.FurnitureTypeId).ToString());
            if (reward.TotalCoinGain > 0)
            {
                StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.clean_furni, transactionSubSubType, reward.TotalCoinGain, FurnitureNew.FurnitureId, FurnitureNew.FurnitureInfo.DisplayName);
                SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("CleanFurni", UserDataService.UserData.UserLevel, reward.TotalCoinGain);
            }

            if (reward.TotalXpGain > 0)
            {
                UserDataService.EarnXp(reward.TotalXpGain, StatisticsService.TransactionSubType.clean_furni, transactionSubSubType, FurnitureNew.FurnitureId, FurnitureNew.FurnitureInfo.DisplayName);
            }

            // Only the generic clean-up branch reports the clean-up to the quest service.
            GameController.Instance.QuestService.CleanUpFurniture(FurnitureNew);
        }

        ShowRewardRequest = reward;
    }

    private ICommand _CheatOfflineSellCommand;
    public ICommand CheatOfflineSellCommand
    {
        get
        {
            return _CheatOfflineSellCommand ?? (_CheatOfflineSellCommand = new MvxCommand(CheatOfflineSell));
        }
    }

    /// <summary>
    /// Both cheat commands hand the furniture straight to the service without any capacity,
    /// currency or state checks.
    /// </summary>
    private void CheatOfflineSell()
    {
        _furnitureService.QuickSellRemoveAsset(FurnitureNew);
    }

    private ICommand _CheatCleanUpCommand;
    public ICommand CheatCleanUpCommand
    {
        get
        {
            return _CheatCleanUpCommand ?? (_CheatCleanUpCommand = new MvxCommand(CheatCleanUp));
        }
    }

    private void CheatCleanUp()
    {
        _furnitureService.SetFurnitureCleanUpNow(FurnitureNew);
    }

    #endregion Stats

    #region No Stock

    public bool ShowNoStockView
    {
        get
        {
            // True only for furniture with no product on sale that also cannot be stocked; a null
            // furniture gives false.
            return FurnitureNew != null ? FurnitureNew.OnSaleProductId <= 0 && !FurnitureNew.IsStockable : false;
        }
    }

    #endregion No Stock

    #region Behaviors

    void OnSaleProductIdChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        // Ids of zero or less mean nothing is on sale. In that case the popover is refreshed and
        // the trying type is reset to 0, so the functional-furniture message and flag below are
        // computed for type 0.
        DisplayProduct = FurnitureNew.OnSaleProductId <= 0 ? null : UserDataService.GetProduct(FurnitureNew.OnSaleProductId);
        if (DisplayProduct == null)
        {
            UpdateButton();
            ProductTryingFurnitureType = 0;
        }
        else
        {
            ProductTryingFurnitureType = UserDataService.GetTryingFurnitureTypeId(DisplayProduct);
        }

        _checkFunctionalFurniture();
        _refreshHasFunctionalFurniture();
    }

    /// <summary>
    /// Recomputes the price and the sell-out estimate from the current quantity and product. For
    /// example, 10 pieces at 20 customers per hour give 10 × 3600 / 20 = 1800 seconds.
    /// </summary>
    public void QuantityChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        DisplayQuantity = FurnitureNew.OnSaleQuantity;
        SellPrice = DisplayProduct == null ? 0 : DisplayProduct.SellPricePerPiece;
        // This first assignment is overwritten by the branch below. Because each assignment raises
        // a notification, listeners may see both values in turn.
        EstimatedSoldSeconds = DisplayProduct == null ? 0 : DisplayQuantity * 3600f / DisplayProduct.CustomersPerHour;

        if (DisplayProduct != null)
        {
            float originalSoldOutSeconds = DisplayQuantity * 3600f / DisplayProduct.CustomersPerHour;
			if (GameController.Instance.UserDataService.SoldOutBoosterRemainTime > 0)
            {
                IsBoostMode = true;
                // With the booster active, the time is divided by the speed-up factor. When the
                // booster runs out before sell-out, the two rates are blended. For example, a
                // factor of 2, 1800 s and 600 s of booster left give ratio 1/3 and 900 × 1/3 +
                // 1800 × 2/3 = 1500 s.
                float queckSelledSoldOutTime = originalSoldOutSeconds / GameController.Instance.SellFasterSpeedupPercent;
                if (originalSoldOutSeconds > GameController.Instance.UserDataService.SoldOutBoosterRemainTime)
                {
                    float ratio = GameController.Instance.UserDataService.SoldOutBoosterRemainTime / originalSoldOutSeconds;
                    queckSelledSoldOutTime = queckSelledSoldOutTime * ratio + originalSoldOutSeconds * (1 - ratio);
                }

                EstimatedSoldSeconds = queckSelledSoldOutTime;
            }
            else
            {
                IsBoostMode = false;
                EstimatedSoldSeconds = originalSoldOutSeconds;
            }
        }
        else
        {
            EstimatedSoldSeconds = 0;
        }

        // The quick-sell gem cost is priced from the estimate truncated to whole seconds, so it
        // follows the booster-adjusted time.
        QuickSellCost = UserDataService.GetQuickSellCost((int)EstimatedSoldSeconds);
        UpdateButton();
        _refreshHasFunctionalFurniture();
    }

    void MaxQuantityChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        DisplayMaxQuantity = FurnitureNew.OnSaleMaxQuantity;
    }

    void NextCleanUpTimeChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        UpdateButton();
    }

    /// <summary>
    /// Nothing happens until game time has started. Only owned furniture with a user record changes
    /// State, checked in this priority: offline clean-up, then product clean-up, then furniture
    /// clean-up, then none. The no-stock flag is re-announced in every case past the first check.
    /// </summary>
    public void UpdateButton()
    {
        if (UserDataService.GameTime <= 0)
            return;

        if (FurnitureNew.IsOwnedFurniture && FurnitureNew.UserFurniture != null)
        {
            if (FurnitureNew.HasOfflineCleanUp())
            {
                // A pending staff clean-up keeps its Waiting state against offline clean-up.
                // Product and furniture clean-ups still overwrite it.
                if (State != PopoverState.Waiting)
                    State = PopoverState.Coin;
            }
            else if (FurnitureNew.HasProductCleanUp())
            {
                State = PopoverState.SoldOut;
            }
            else if (FurnitureNew.HasFurnitureCleanUp())
            {
                State = PopoverState.CleanUp;
            }
            else
            {
                State = PopoverState.None;
            }
        }
        RaisePropertyChanged(() => ShowNoStockView);
    }

    private int _onSaleProductId;

    public int OnSaleProductId
    {
        get
        {
            return _onSaleProductId;
        }
    }

    private int _quickSellCost;
    public int QuickSellCost
    {
        get
        {
            return _quickSellCost;
        }
        set
        {
            _quickSellCost = value;
            RaisePropertyChanged(() => QuickSellCost);
        }
    } 

    private ICommand _quickSellCommand;
    public ICommand QuickSellCommand
    {
        get
        {
            return _quickSellCommand ?? (_quickSellCommand = new MvxCommand(_quickSell));
        }
    }

    /// <summary>
    /// Gems are spent first, and the sale is committed only when the spend callback reports
    /// success.
    /// </summary>
    private void _quickSell()
    {
        GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, QuickSellCost, (success) =>
        {
            if (success)
            {
                _commitQuickSellPurchase();
            }
        }, TransactionPlace.QUICK_SELL, false);
    }

    /// <summary>
    /// The cost and product id are read before the asset is removed, so the logged values are the
    /// ones in effect before the quick sell. Logging and the per-category event are skipped when
    /// the product has no matching item.
    /// </summary>
    private void _commitQuickSellPurchase()
    {
        int cost = QuickSellCost;
        int productId = FurnitureNew.OnSaleProductId;

        _furnitureService.QuickSellRemoveAsset(FurnitureNew);

        Product product = UserDataService.GetProduct(productId);
        Item item = UserDataService.GetItem(product.GetItemId());

        if (item != null)
        {
            StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.quick_sell, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), cost, productId, product.Name, 0, EstimatedSoldSeconds.ToString());
            SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("Quicksell", UserDataService.UserData.UserLevel, cost);
            string name = UserDataService.GetCategory(item.CategoryId).DisplayName.Trim().RemoveWhitespace() as string;
            TenjinService.SendEvent("QuickSell_" + name, product.ProductId);
        }
        GameController.Instance.SoundService.PlaySoundEffect("UnlockSomething", false);
        SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Quicksell", UserDataService.UserData.UserLevel);
    }
    #endregion

    #region StyleTag

    /// <summary>
    /// Recomputes and re-sorts the product's tag list on every read; StyleTag1 is the
    /// highest-scoring tag and StyleTag2 the second, or null when there are too few tags.
    /// </summary>
    public StyleTag StyleTag1
    {
        get
        {
            if (_displayProduct == null)
            {
                return null;
            }
            List<StyleTag> tagList = GetSortedAssetTagList(_displayProduct.ProductId);
            if (tagList.Count < 1)
            {
                return null;
            }
            return tagList[0];
        }
    }

    public StyleTag StyleTag2
    {
        get
        {
            if (_displayProduct == null)
            {
                return null;
            }
            List<StyleTag> tagList = GetSortedAssetTagList(_displayProduct.ProductId);
            if (tagList.Count < 2)
            {
                return null;
            }
            return tagList[1];
        }
    }

    /// <summary>
    /// Copies the service's list before sorting, so the service's own order is not changed. Sorts
    /// by score from high to low, for example scores 3, 7, 5 become 7, 5, 3. List.Sort is not
    /// stable, so tags with equal scores may come out in any order.
    /// </summary>
    List<StyleTag> GetSortedAssetTagList(int productId)
    {
        List<StyleTag> tagList = new List<StyleTag>(UserDataService.GetAssetTagList(StyleTag.ObjectTypeEnum.Product, productId));
        tagList.Sort((StyleTag x, StyleTag y) =>
        {
            return y.Score.CompareTo(x.Score);
        });
        return tagList;
    }

    public string SoldOutThumbnail
    {
        get
        {
            return DisplayProduct != null ? DisplayProduct.GetThumbnail() : string.Empty;
        }
    }


    #endregion

    #region Estimate Message

    public int ProductTryingFurnitureType { get; protected set; }
    public bool HasFunctionalFurniture { get; protected set; }
    public string FunctionalFurnitureMessage { get; protected set; }
    void _refreshHasFunctionalFurniture()
    {
        // With no product on sale the type is 0, and the flag reflects whatever the service
        // reports for type 0.
        HasFunctionalFurniture = _furnitureService.HasPlacedFurnitureType(ProductTryingFurnitureType);
        RaisePropertyChanged(() => HasFunctionalFurniture);
    }

    /// <summary>
    /// Only the seating, mirror, fitting room and vanity types get a message; every other type,
    /// including 0, clears it.
    /// </summary>
    void _checkFunctionalFurniture()
    {
        switch (ProductTryingFurnitureType)
        {
            case (int)FurnitureType.TypeIds.chair:
                FunctionalFurnitureMessage = "Add seating to sell this item!";
                break;
            case (int)FurnitureType.TypeIds.mirror:
                FunctionalFurnitureMessage = "Add mirrors to sell this item!";
                break;
            case (int)FurnitureType.TypeIds.fitting_room:
                FunctionalFurnitureMessage = "Add fitting rooms to sell this item!";
                break;
            case (int)FurnitureType.TypeIds.vanity:
                FunctionalFurnitureMessage = "Add vanities to sell this item!";
                break;
            default:
                FunctionalFurnitureMessage = string.Empty;
                break;
        }
        RaisePropertyChanged(() => FunctionalFurnitureMessage);
    }

    /// <summary>
    /// Refreshes only the HasFunctionalFurniture flag; FunctionalFurnitureMessage is updated only
    /// when the on-sale product changes.
    /// </summary>
    public void RefreshEstimateMessage()
    {
        _refreshHasFunctionalFurniture();
    }

    #endregion
}
