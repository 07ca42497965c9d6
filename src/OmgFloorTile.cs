/*
 * Wraps a FloorTile record and the user's floor tile inventory so a floor tile can be shown,
 * priced and unlocked through the decoration and unlock interfaces. Most members read straight
 * through to the wrapped FloorTile, while size, stock, design and purchase flags are fixed
 * constants. A buy quantity, reset to 1 or set by ChangeBuyQuantity, scales the displayed gem and
 * coin totals. Replacing FloorTile or the inventory raises MvvmCross property-change notifications
 * so bound views refresh.
 */
using SellaZo.Models.DB;
using System;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Services;

public class OmgFloorTile : MvxNotifyPropertyChanged, IDecorationElement, IUnlockableElement
{
    private FloorTile _floorTile;
    private UserFloorTileInventory _userFloorTileInventory;
    private int _stockAvailable;

    /// <summary>
    /// The inventory is assigned through its property, so a change notification fires during
    /// construction, while the tile goes straight into the field without one.
    /// </summary>
    public OmgFloorTile(FloorTile floorTile, UserFloorTileInventory userFloorTileInventory)
    {
        _floorTile = floorTile;
        UserFloorTileInventory = userFloorTileInventory;
    }



    public int OccupiedSize
    {
        get
        {
            return 1;
        }
    }

    public DateTime OrderDecorateLastUpdateGameTime
    {
        get
        {
            // Looks up the user's unlock record through the global GameController, keyed by the
            // type string mapped from UnlockType and by UnlockId, and falls back to
            // DateTime.MinValue when no record exists, which sorts before any real game time.
            var unlockItem = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockType), UnlockId);
            if (unlockItem != null)
            {
                return unlockItem.OrderDecorateLastUpdateGameTime;
            }
            return DateTime.MinValue;
        }
    }
    public FloorTile FloorTile
    {
        get
        {
            return _floorTile;
        }
        set
        {
            _floorTile = value;
            RaisePropertyChanged(() => FloorTile);
        }
    }

    protected UserFloorTileInventory UserFloorTileInventory
    {
        get
        {
            return _userFloorTileInventory;
        }
        set
        {
            _userFloorTileInventory = value;
            RaisePropertyChanged(() => UserFloorTileInventory);
        }
    }

    public int RealStockAvaliable
    {
        get
        {
            return 0;
        }
    }

    public int StockAvailable
    {
        get
        {
            return 0;
        }
    }


    public bool NeedDesign
    {
        get
        {
            return true;
        }
    }

    public bool NeedStock
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Multiplier for DisplayGemCost and DisplayCoinCost, starting at 1 so the totals equal the
    /// per-piece costs until ChangeBuyQuantity is called.
    /// </summary>
    private int _buyQuantity = 1;
    public void ResetBuyQuantity()
    {
        _buyQuantity = 1;
        _refreshCost();
    }
    /// <summary>
    /// The amount is stored unchanged; for example amt 4 with a GemCost of 3 makes DisplayGemCost
    /// 12.
    /// </summary>
    public void ChangeBuyQuantity(int amt)
    {
        _buyQuantity = amt;
        _refreshCost();
    }

    private void _refreshCost()
    {
    }

    public int DisplayGemCost
    {
        get
        {
            return FloorTile.GemCost * _buyQuantity;
        }
    }

    public int DisplayCoinCost
    {
        get
        {
            return FloorTile.CoinCost * _buyQuantity;
        }
    }

    /// <summary>
    /// Unlike DisplayGemCost and DisplayCoinCost, this is the single-piece Cost and ignores the buy
    /// quantity.
    /// </summary>
    public int DisplayCost { get { return Cost; } }

    public int GemCostPerPiece
    {
        get
        {
            return FloorTile.GemCost;
        }
    }

    public int CoinCostPerPiece
    {
        get
        {
            return FloorTile.CoinCost;
        }
    }

    public bool IsGemItem
    {
        get
        {
            // Depends on the scaled gem total, so with a buy quantity of 0 a gem-priced tile
            // reports false, since 3 times 0 is not above 0.
            return (DisplayGemCost > 0);
        }
    }

    public int UnlockLevel
    {
        get { return FloorTile.UnlockLevel; }
    }

    public int UnlockQuestId
    {
        get { return FloorTile.UnlockQuestId; }
    }

    public string Thumbnail
    {
        // The stored thumbnail name is placed under the Images/2x/ folder, so tile.png becomes
        // Images/2x/tile.png.
        get { return string.Format("Images/2x/{0}", FloorTile.Thumbnail); }
    }

    public bool IsMaxStock
    {
        get { return false; }
    }

    public int MaxQuantity
    {
        get
        {
            return 0;
        }
    }

    #region Default implementations

    Action _SelectAction;
    public Action SelectAction
    {
        get { return _SelectAction; }
        set { _SelectAction = value; }
    }

    public int GemCost
    {
        get
        {
            return this.FloorTile.GemCost;
        }
    }

    public int CoinCost
    {
        get
        {
            return this.FloorTile.CoinCost;
        }
    }

    public int Cost
    {
        get
        {
            // The gem price wins whenever it is positive: GemCost 0 and CoinCost 50 give 50, while
            // GemCost 2 and CoinCost 50 give 2.
            return GemCost > 0 ? GemCost : CoinCost;
        }
    }

    public int DisplayOrder
    {
        get
        {
            // Without a tile, DisplayOrder and Id fall back to 99 and Name falls back to an empty
            // string.
            return FloorTile != null ? FloorTile.DisplayOrder : 99;
        }
    }

    public int Id
    {
        get
        {
            return FloorTile != null ? FloorTile.FloorTileId : 99;
        }
    }

    public string Name
    {
        get
        {
            return FloorTile != null ? FloorTile.DisplayName : String.Empty;
        }
    }

    public int BoutiqueId
    {
        get
        {
            return 0;
        }
    }

    public UnlockTypeEnum UnlockType { get { return UnlockTypeEnum.FloorTile; } }
    /// <summary>
    /// Together with UnlockType, this tile id forms the key of the unlock-record lookup in
    /// OrderDecorateLastUpdateGameTime.
    /// </summary>
    public int UnlockId
    {
        get
        {
            return _floorTile.FloorTileId;
        }
    }

    public bool RequiresPurchaseInDressup
    {
        get
        {
            return false;
        }
    }

    public string FurnitureSubSubType
    {
        get { return "floor_tile"; }
    }

    public int ManufacturerId
    {
        get
        {
            return 5;
        }
    }

    public bool IsHidden
    {
        get
        {
            return _floorTile.IsHidden;
        }
    }


    public DecorationTypeEnum DecorationType
    {
        get { return DecorationTypeEnum.FloorTile; }
    }

    public int DisplayTagId
    {
        get
        {
            // A zero FeatureTagId6 already yields 0, so both branches return the same value as
            // FeatureTagId6.
            if (_floorTile.FeatureTagId6 != 0)
            {
                return _floorTile.FeatureTagId6;
            }
            return 0;
        }
    }


    public int ColorTagId1
    {
        get
        {
            return _floorTile.ColorTagId1;
        }
    }

    public int ColorTagId2
    {
        get
        {
            return _floorTile.ColorTagId2;
        }
    }

    public int ColorTagId3
    {
        get
        {
            return _floorTile.ColorTagId3;
        }
    }

    public int FeatureTagId1
    {
        get
        {
            return _floorTile.FeatureTagId1;
        }
    }

    public int FeatureTagId2
    {
        get
        {
            return _floorTile.FeatureTagId2;
        }
    }

    public int FeatureTagId3
    {
        get
        {
            return _floorTile.FeatureTagId3;
        }
    }

    public int FeatureTagId4
    {
        get
        {
            return _floorTile.FeatureTagId4;
        }
    }

    public int FeatureTagId5
    {
        get
        {
            return _floorTile.FeatureTagId5;
        }
    }

    public int FeatureTagId6
    {
        get
        {
            return _floorTile.FeatureTagId6;
        }
    }
    #endregion
}
