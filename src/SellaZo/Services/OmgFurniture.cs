/*
 * A bindable view model for one owned or placeholder furniture piece. At construction it copies
 * the sale product, quantities and cleanup time from a UserFurniture into its own properties, most
 * of which raise change notifications. ChangeToOwned turns a placeholder into an owned piece and
 * rereads the cleanup time. Three cleanup checks read these copied values; HasFurnitureCleanUp
 * also asks the FurnitureService for the piece's view and may zero the timer. Asset tag members
 * come either from the Furniture record or from the piece's current colour variant, falling back
 * to 0 when no colour applies.
 */
#region Namespaces

using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;

#endregion Namespaces

namespace SellaZo.Services
{
    // This is a view model
    public class OmgFurniture : MvxNotifyPropertyChanged, IAssetTag
    {
        /// <summary>
        /// uf is dereferenced at once and must not be null; its values are copied, so later changes
        /// to uf show up here only where a member reads UserFurniture again. isPlaceHolder defaults
        /// to an owned piece.
        /// </summary>
        public OmgFurniture(FurnitureService furnitureService, Furniture fInfo, UserFurniture uf, bool canTakeFromStock, bool isPlaceHolder = false)
        {
            CanTakeFromStock = canTakeFromStock;
            _userFurniture = uf;
            // These setters already raise property-changed notifications while the constructor
            // runs.
            OnSaleProductId = _userFurniture.ProductId;
            OnSaleQuantity = _userFurniture.Quantity;
            OnSaleMaxQuantity = _userFurniture.MaxQuantity;
            NextCleanUpTime = _userFurniture.NextCleanUpTime;
            FurnitureDisplayType = isPlaceHolder ? FurnitureDisplayType.PlaceHolder : FurnitureDisplayType.OwnedFurniture;
            FurnitureInfo = fInfo;
            FurnitureService = furnitureService;
        }

        private FurnitureService FurnitureService { get; set; }

        private UserFurniture _userFurniture;

        public UserFurniture UserFurniture { get { return _userFurniture; } }

        public void UpdateRecentChangedFurnitureTime()
        {
            // When this furniture id has no unlock record, nothing is updated; OmgDisplayFurniture
            // reads the same record's time back.
            var userUnlockItem = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Furniture), FurnitureId);
            if (userUnlockItem != null)
                userUnlockItem.UpdateOrderDecorateLastUpdateGameTime();
        }

        public bool CanTakeFromStock { get; private set; }

        public FurnitureDisplayType FurnitureDisplayType { get; private set; }

        public bool IsPlaceHolder { get { return FurnitureDisplayType == FurnitureDisplayType.PlaceHolder; } }
        public bool IsOwnedFurniture { get { return FurnitureDisplayType == FurnitureDisplayType.OwnedFurniture; } }

        public int FurnitureTypeId {
            get { return FurnitureInfo.FurnitureTypeId; }
        }

        public int FurnitureId {
            // Only FurnitureId guards against a missing record and returns 0; FurnitureTypeId,
            // FurnitureName and the IAssetTag members dereference it directly.
            get { return FurnitureInfo == null ? 0 : FurnitureInfo.FurnitureId; }
        }

        public Furniture FurnitureInfo { get; private set; }

        private string _FurnitureName;
        /// <summary>
        /// The name is cached on first read; FurnitureInfo is set only in the constructor, so the
        /// cached value stays in step with it.
        /// </summary>
        public string FurnitureName { get { return _FurnitureName ?? (_FurnitureName = FurnitureInfo.FurnitureName); } }

        private int _OnSaleProductId;
        public int OnSaleProductId { get { return _OnSaleProductId; } set { _OnSaleProductId = value; RaisePropertyChanged(() => OnSaleProductId); } }

        private int _OnSaleQuantity;
        /// <summary>
        /// ShowEmptyCallToAction depends on the quantity, so it is notified as well.
        /// </summary>
        public int OnSaleQuantity { get { return _OnSaleQuantity; } set { _OnSaleQuantity = value; RaisePropertyChanged(() => OnSaleQuantity); RaisePropertyChanged(()=>ShowEmptyCallToAction); } }

        private int _OnSaleMaxQuantity;
        /// <summary>
        /// Unlike its neighbours, this setter raises no notification, so bound views will not
        /// refresh on its changes.
        /// </summary>
        public int OnSaleMaxQuantity { get { return _OnSaleMaxQuantity; } set { _OnSaleMaxQuantity = value; } }

        private float _NextCleanUpTime;
        public float NextCleanUpTime { get { return _NextCleanUpTime; } set { _NextCleanUpTime = value; RaisePropertyChanged(() => NextCleanUpTime); } }

        public FurnitureColor GetNowColor()
        {
            // A colour id of 0 or less means no chosen colour, and the method returns null.
            if (_userFurniture != null && _userFurniture.FurnitureColorId > 0)
            {
                var colorInfo = FurnitureInfo.FurnitureColorList.FirstOrDefault(x => x.FurnitureColorId == _userFurniture.FurnitureColorId);
                if (colorInfo == null)
                    colorInfo = FurnitureInfo.FurnitureColorList.FirstOrDefault(x => x.FurnitureId == _userFurniture.FurnitureId); // needed for some fake associations
                return colorInfo; 
            }

            return null;
        }

        public bool IsStockable { get
        {
            // The type is looked up on every read, and an unknown type counts as not stockable.
            FurnitureType ft = GameController.Instance.UserDataService.GetFurnitureType(this.FurnitureTypeId);
            return ft != null && ft.IsStockable;
        } }

        public FurnitureColor GetColor(int colorIndex)
        {
            // Out-of-range indexes such as -1 or Count return null instead of throwing.
            if(FurnitureInfo != null && colorIndex >= 0 && 
                FurnitureInfo.FurnitureColorList.Count > colorIndex)
                return FurnitureInfo.FurnitureColorList[colorIndex];
            return null;
        }

        private bool _isStocking;
        public bool IsStocking { get { return _isStocking; } set {
                // Equal values return early, so listeners are not notified without a change.
                if(_isStocking == value)
                    return;
                _isStocking = value;
                RaisePropertyChanged(()=>IsStocking);
            } }

        private int _AttachmentId;
        public int AttachmentId
        {
            get { return _AttachmentId; }
            set {
                if(_AttachmentId == value)
                    return;
                _AttachmentId = value;
                RaisePropertyChanged(()=>AttachmentId);
            }
        }

        public bool ShowEmptyCallToAction
        {
            // Example: a stockable owned piece with quantity 0 gives true, while the same values
            // on a placeholder give false.
            get { return IsStockable && OnSaleQuantity <= 0 && !IsPlaceHolder; }
        }

        public void ChangeToOwned()
        {
            // The display type changes before the notification below, so ShowEmptyCallToAction is
            // recomputed with IsPlaceHolder false; CanTakeFromStock changes without a
            // notification.
            FurnitureDisplayType = FurnitureDisplayType.OwnedFurniture;
            CanTakeFromStock = true;
            // The cleanup time is reread from the UserFurniture, picking up any change made since
            // construction.
            NextCleanUpTime = UserFurniture.NextCleanUpTime;
            RaisePropertyChanged(()=>ShowEmptyCallToAction);
        }

        public bool HasOfflineCleanUp()
        {
            // Placeholders return before _userFurniture is read.
            if (IsPlaceHolder)
                return false;

            return _userFurniture.OfflineCoinGain > 0;
        }

        public bool HasProductCleanUp()
        {
            // A product cleanup is pending when a product is assigned but its quantity has reached
            // zero.
            return OnSaleProductId > 0 && OnSaleQuantity == 0;
        }

        public bool HasFurnitureCleanUp()
        {
            var furnitureView = FurnitureService.GetFurnitureView(UserFurniture.UserFurnitureId);
            // Side effect: when the piece's view has a stock popover, the cleanup timer is zeroed
            // on both the UserFurniture and this model, so the check below returns false.
            if (furnitureView != null && furnitureView.FurnitureStockPopover != null)
            {
                UserFurniture.NextCleanUpTime = 0;
                NextCleanUpTime = UserFurniture.NextCleanUpTime;
            }
            // A furniture cleanup needs a running timer and no product on the piece.
            return NextCleanUpTime > 0 && OnSaleProductId == 0;
        }

        #region IAssetTag impl - for paper dolls in my closet

        public int BrandId
        {
            get { return FurnitureInfo.ManufacturerId; }
        }
        public int CollectionId
        {
            get { return FurnitureInfo.CollectionId; }
        }
        public int DealId
        {
            get { return FurnitureInfo.DealId; }
        }
        public int TypeId
        {
            get { return FurnitureInfo.FurnitureTypeId; }
        }
        public int SpecificId
        {
            get { return FurnitureId; }
        }
        public int MetaCategoryId
        {
            // Each colour-based tag calls GetNowColor twice per read and gives 0 when the piece
            // has no current colour.
            get { return GetNowColor() != null ? GetNowColor().MetaCategoryId : 0; }
        }
        public int ColorTagId1
        {
            get { return GetNowColor() != null ? GetNowColor().ColorTagId1 : 0; }
        }
        public int ColorTagId2
        {
            get { return GetNowColor() != null ? GetNowColor().ColorTagId2 : 0; }
        }
        public int ColorTagId3
        {
            get { return GetNowColor() != null ? GetNowColor().ColorTagId3 : 0; }
        }
        public int FeatureTagId1
        {
            get { return GetNowColor() != null ? GetNowColor().FeatureTagId1 : 0; }
        }
        public int FeatureTagId2
        {
            get { return GetNowColor() != null ? GetNowColor().FeatureTagId2 : 0; }
        }
        public int FeatureTagId3
        {
            get { return GetNowColor() != null ? GetNowColor().FeatureTagId3 : 0; }
        }
        public int FeatureTagId4
        {
            get { return GetNowColor() != null ? GetNowColor().FeatureTagId4 : 0; }
        }
        public int FeatureTagId5
        {
            get { return GetNowColor() != null ? GetNowColor().FeatureTagId5 : 0; }
        }
        public int FeatureTagId6
        {
            get { return GetNowColor() != null ? GetNowColor().FeatureTagId6 : 0; }
        }

        /// <summary>
        /// These four members return fixed values for every furniture piece.
        /// </summary>
        public bool IsAwardItem
        {
            get { return false; }
        }

        public bool IsUsedItem
        {
            get { return false; }
        }

        public int LastSubmitedContestId
        {
            get { return 0; }
        }

        public int ParentTypeId
        {
            get { return 0; }
        }
        #endregion IAssetTag impl - for paper dolls in my closet
    }
}
