/*
 * Wraps one wallpaper database record and the player's inventory row for it as a bindable item for
 * decoration and unlock screens. Most properties read straight from the wrapped Wallpaper. The
 * price comes from gems when the wallpaper has a gem cost and from coins otherwise, and the
 * display prices scale with a buy quantity that the purchase page can change and reset. Changes to
 * Wallpaper, StockAvailable and DisplayCost raise property-changed notifications for bound views.
 */
using System;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;
using UnityEngine.UI;

public class OmgWallpaper : MvxNotifyPropertyChanged, IDecorationElement, IUnlockableElement
{
    #region Fields

    /// <summary>
    /// Set straight from the constructor argument, so no change notification is raised for it;
    /// later assignments should go through the Wallpaper property so that bound views refresh.
    /// </summary>
    private SellaZo.Models.DB.Wallpaper _wallpaper;
    private SellaZo.Models.DB.UserWallpaperInventory _userWallpaperInventory;
    /// <summary>
    /// Written only by the StockAvailable setter; the StockAvailable getter does not read it.
    /// </summary>
    private int _stockAvailable;
    private Action _SelectAction;

    /// <summary>
    /// Defines the buy quantity value when purchasing items from the store
    /// </summary>
    private int _buyQuantity = 1;

    #endregion Fields

    #region Constructor

    /// <summary>
    /// _wallpaper must be assigned before StockAvailable, because that setter reads Cost, which
    /// reads Wallpaper. With a null wallpaper, GemCost gives 0, so Cost falls through to CoinCost,
    /// which dereferences Wallpaper and throws. A null inventory gives a starting stock of 0.
    /// </summary>
    public OmgWallpaper(SellaZo.Models.DB.Wallpaper wallpaper, SellaZo.Models.DB.UserWallpaperInventory userWallpaperInventory)
    {
        _wallpaper = wallpaper;
        UserWallpaperInventory = userWallpaperInventory;
        StockAvailable = UserWallpaperInventory != null ? UserWallpaperInventory.Quantity : 0;
    }

    #endregion Constructor

    #region IDecorationElement Implementation

    public int OccupiedSize
    {
        get { return 1; }
    }

    /// <summary>
    /// Looks up the player's unlock record for this wallpaper by its unlock type and WallpaperId.
    /// If no record exists yet, it returns DateTime.MinValue.
    /// </summary>
    public DateTime OrderDecorateLastUpdateGameTime{
        get {
            var iut = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(SellaZo.Models.DB.UserUnlockItem.GetUnlockType(this.UnlockType), this.UnlockId);
            if (iut != null){ 
                return iut.OrderDecorateLastUpdateGameTime;
            }
            return DateTime.MinValue;
        }
    }

    #endregion IDecorationElement Implementation

    #region Properties

    public SellaZo.Models.DB.Wallpaper Wallpaper
    {
        get { return _wallpaper; }
        set
        {
            _wallpaper = value;
            RaisePropertyChanged(() => Wallpaper);
        }
    }

    public SellaZo.Models.DB.UserWallpaperInventory UserWallpaperInventory
    {
        get { return _userWallpaperInventory; }
        set { _userWallpaperInventory = value; }
    }

    /// <summary>
    /// This is the only cost property that guards against a null Wallpaper; it gives 0, which also
    /// makes IsGemItem false.
    /// </summary>
    public int GemCost
    {
        get { return Wallpaper != null ? Wallpaper.GemCost : 0; }
    }

    /// <summary>
    /// Needs a non-null Wallpaper, as do UnlockLevel, UnlockQuestId, Thumbnail, UnlockId, IsHidden
    /// and the tag properties.
    /// </summary>
    public int CoinCost
    {
        get { return Wallpaper.CoinCost; }
    }

    public bool IsGemItem
    {
        get { return GemCost > 0; }
    }

    public int UnlockLevel
    {
        get { return Wallpaper.UnlockLevel; }
    }

    public int UnlockQuestId
    {
        get { return Wallpaper.UnlockQuestId; }
    }

    /// <summary>
    /// A thumbnail value of "wp_01" becomes "Images/2x/wp_01".
    /// </summary>
    public string Thumbnail
    {
        get {
            // give resolution preference to 2x image.
            return string.Format("Images/2x/{0}", Wallpaper.Thumbnail); 
        }
    }

    public int StockAvailable
    {
        get { return 0; }// Always return 0, where to use quantity we can use UserWallpaperInventory.Quantity, to preserve UI update behaviour over time
        // When the item's Cost is 0, the stored value is forced to 0 whatever is passed in. A
        // notification is raised either way.
        set
        {
            if (Cost == 0)
            { //free wallpaper should not go to mystock, therefore its stock is zero
                _stockAvailable = 0;
            }
            else
                _stockAvailable = value;

            RaisePropertyChanged(() => StockAvailable);
        }
    }

    public bool NeedDesign
    {
        get { return true; } //wallpaper is always need design
    }

    public bool NeedStock
    {
        get { return false;  } //stock never take affect in wallpaper because it will place in infinite amount afterwards
    }

    /// <summary>
    /// A wallpaper with GemCost 5 and CoinCost 200 costs 5 gems. With GemCost 0 it costs 200 coins.
    /// </summary>
    public int Cost
    {
        get
        {
            return IsGemItem ? GemCost : CoinCost;
        }
    }

    public bool IsMaxStock
    {
        get { return false; }
    }

    public int MaxQuantity
    {
        get { return 0; }
    }

    public Action SelectAction
    {
        get { return _SelectAction; }
        set { _SelectAction = value; }
    }

    /// <summary>
    /// Items are ordered by unlock level; 99 is used only when there is no Wallpaper.
    /// </summary>
    public int DisplayOrder
    {
        get { return Wallpaper != null ? Wallpaper.UnlockLevel : 99; }
    }

    public int Id
    {
        get { return Wallpaper != null ? Wallpaper.WallpaperId : 99; }
    }

    public string Name
    {
        get { return Wallpaper != null ? Wallpaper.DisplayName : string.Empty; }
    }

    #endregion Properties

    #region IUnlockableElement Member

    /// <summary>
    /// Scales with the buy quantity: GemCost 5 with a quantity of 3 shows 15. DisplayCoinCost works
    /// the same way.
    /// </summary>
    public int DisplayGemCost
    {
        get { return this.GemCost * _buyQuantity; }
    }

    public int DisplayCoinCost
    {
        get { return this.CoinCost * _buyQuantity; }
    }

    /// <summary>
    /// Returns the single-unit Cost and is not multiplied by the buy quantity.
    /// </summary>
    public int DisplayCost
    {
        get { return Cost; }
    }

    /// <summary>
    /// Just to restore back original quantity, in case of player exits the purchase page
    /// </summary>
    public void ResetBuyQuantity()
    {
        this._buyQuantity = 1;
        this._refreshCost();
    }
    
    /// <summary>
    /// Change the purchase quantity
    /// </summary>
    public void ChangeBuyQuantity(int amt)
    {
        // The amount is stored as given, with no range check; 0 or a negative value makes
        // DisplayGemCost and DisplayCoinCost 0 or negative.
        this._buyQuantity = amt;
        this._refreshCost();
    }
   
   
    /// <summary>
    /// Notifies listeners only about DisplayCost.
    /// </summary>
    private void _refreshCost()
    {
        RaisePropertyChanged(() => DisplayCost);
    }
    #endregion

    public SellaZo.Models.DB.UnlockTypeEnum UnlockType
    {
        get
        {
            return SellaZo.Models.DB.UnlockTypeEnum.Wallpaper;
        }
    }

    public int UnlockId
    {
        get
        {
            return this.Wallpaper.WallpaperId;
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
        get{ return "wallpaper"; }
    }

    /// <summary>
    /// Every wallpaper reports the same constant.
    /// </summary>
    public int ManufacturerId
    {
        get
        {
            return 6;
        }
    }

    public bool IsHidden
    {
        get
        {
            return Wallpaper.IsHidden;
        }
    }

    public int BoutiqueId
    {
        get
        {
            return this._wallpaper.BoutiqueId;
        }
    }

    public DecorationTypeEnum DecorationType
    {
        get
        {
            return DecorationTypeEnum.Wallpaper;
           
        }
    }

    /// <summary>
    /// Reports the sixth feature tag as the display tag; a tag of 0 stays 0.
    /// </summary>
    public int DisplayTagId
    {
        get
        {
            // apply to wall paper the featureid 6
            return ((this.Wallpaper.FeatureTagId6 != 0) ? this.Wallpaper.FeatureTagId6 : 0);
        }
    }

    public int ColorTagId1
    {
        get
        {
            return Wallpaper.ColorTagId1;
        }
    }

    public int ColorTagId2
    {
        get
        {
            return Wallpaper.ColorTagId2;
        }
    }

    public int ColorTagId3
    {
        get
        {
            return Wallpaper.ColorTagId3;
        }
    }

    public int FeatureTagId1
    {
        get
        {
            return Wallpaper.FeatureTagId1;
        }
    }

    public int FeatureTagId2
    {
        get
        {
            return Wallpaper.FeatureTagId2;
        }
    }

    public int FeatureTagId3
    {
        get
        {
            return Wallpaper.FeatureTagId3;
        }
    }

    public int FeatureTagId4
    {
        get
        {
            return Wallpaper.FeatureTagId4;
        }
    }

    public int FeatureTagId5
    {
        get
        {
            return Wallpaper.FeatureTagId5;
        }
    }

    public int FeatureTagId6
    {
        get
        {
            return Wallpaper.FeatureTagId6;
        }
    }
}
