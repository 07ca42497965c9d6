/*
 * Presents one Furniture record as a decoration and unlock element, taking identity, costs, unlock
 * data and tags straight from the record. Stock and price are read from the game's user data
 * service on every property read: available stock is the owned inventory quantity minus the number
 * that the constructor-supplied function reports as placed for this furniture id. IsMaxStock
 * combines that stock figure with the service's maximum quantity, and IsGemItem builds on
 * IsMaxStock. Nothing is cached, so each read reflects the user data at that moment.
 */
#region Namespaces

using System;
using SellaZo.Models.DB;
using UnityEngine;

#endregion Namespaces

namespace SellaZo.Services
{
    // uses the furniture id as the id.
    public class OmgDisplayFurniture : IDecorationElement, IUnlockableElement
    {
        /// <summary>
        /// countFunc maps a furniture id to the number of pieces already placed; passing null makes
        /// StockAvailable report 0.
        /// </summary>
        public OmgDisplayFurniture(Furniture fInfo, Func<int, int> countFunc)
        {
            _info = fInfo;
            _getFurnitureOnMap = countFunc;
        }

        // furniture related methods
        public int OccupiedSize { get { return _info.SizeX * _info.SizeZ; } }

        public DateTime OrderDecorateLastUpdateGameTime
        {
            get
            {
                // The unlock record is keyed by the furniture unlock type and the furniture id;
                // without a record the time is DateTime.MinValue, which sorts before any real
                // time.
                var unlockItem = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockType), UnlockId);
                if (unlockItem != null)
                    return unlockItem.OrderDecorateLastUpdateGameTime;
                return DateTime.MinValue;
            }
        }

        private Furniture _info;
        public Furniture FurnitureInfo { get { return _info; } }

        private Func<int, int> _getFurnitureOnMap;

        public int StockAvailable
        {
            get
            {
                if (_getFurnitureOnMap == null)
                    return 0;
                // Example: inventory quantity 5 with 3 placed gives 2; the result goes negative if
                // more are placed than the inventory holds.
                var has = _getFurnitureOnMap(_info.FurnitureId);
                var allowed = GameController.Instance.UserDataService.GetUserFurnitureInventory(_info.FurnitureId).Quantity;
                return allowed - has;
            }
        }

        public bool NeedDesign { get { return false; } }
        public bool NeedStock { get { return true; } }
        public int GemCost { get { return _info.GemCost; } }
        public int CoinCost { get { return _info.CoinCost; } }
        /// <summary>
        /// A piece counts as a gem item either because it has a gem price or because its stock is
        /// maxed, even when its gem cost is zero.
        /// </summary>
        public bool IsGemItem { get { return GemCost > 0 || IsMaxStock; } }

        public int UnlockLevel { get { return _info.UnlockLevel; } }
        public int UnlockQuestId { get { return _info.UnlockQuestId; } }
        public string Thumbnail { get { return _info.GetThumbnail(); } }

        public int Cost
        {
            get
            {
                // The insufficiency flag from the price lookup is discarded; only the price is
                // returned.
                bool unsufficient;
                return GameController.Instance.UserDataService.GetFurniturePrice(FurnitureInfo.FurnitureId, out unsufficient);
            }
        }
        public int DisplayCost { get { return Cost; } }
        public int BoutiqueId { get { return _info.BoutiqueId; } }

        public bool IsMaxStock
        {
            get
            {
                // Maxed needs both conditions: with max 3 and inventory 3, three placed gives
                // true, but two placed leaves one available and gives false.
                return (GameController.Instance.UserDataService.GetUserFurnitureInventory(_info.FurnitureId).Quantity >= MaxQuantity &&
                    StockAvailable <= 0)
                    ? true
                    : false;
            }
        }
        public int MaxQuantity { get { return GameController.Instance.UserDataService.GetFurnitureMaxQty(_info.FurnitureId); } }

        private Action _SelectAction;
        public Action SelectAction { get { return _SelectAction; } set { _SelectAction = value; } }

        #region parent interface members

        public int DisplayOrder
        {
            // DisplayOrder is the unlock level, with 99 as the fallback when there is no record;
            // Id uses the same fallback, although most other members dereference the record
            // without a check.
            get { return _info != null ? _info.UnlockLevel : 99; }
        }
        public int Id
        {
            get { return _info != null ? _info.FurnitureId : 99; }
        }
        public string Name
        {
            get { return _info != null ? _info.DisplayName : string.Empty; }
        }
        public UnlockTypeEnum UnlockType
        {
            get { return UnlockTypeEnum.Furniture; }
        }
        public int UnlockId
        {
            get { return FurnitureInfo.FurnitureId; }
        }
        public bool RequiresPurchaseInDressup
        {
            get { return false; }
        }
        public string FurnitureSubSubType
        {
            get { return FurnitureInfo.FurnitureType; }
        }
        public int ManufacturerId
        {
            get { return FurnitureInfo.ManufacturerId; }
        }

        public bool IsHidden
        {
            get { return FurnitureInfo.IsHidden; }
        }

        public DecorationTypeEnum DecorationType { get { return DecorationTypeEnum.Furniture; } }
        // furniture column for displayTagId
        public int DisplayTagId
        {
            get
            {
                // This is the record's sixth feature tag, so 0 means no display tag.
                int toReturn = FurnitureInfo.FeatureTagId6;
                if(toReturn != 0)
                    return toReturn;
                return 0;
            }
        }

        public int ColorTagId1
        {
            get { return FurnitureInfo.ColorTagId1; }
        }
        public int ColorTagId2
        {
            get { return FurnitureInfo.ColorTagId2; }
        }
        public int ColorTagId3
        {
            get { return FurnitureInfo.ColorTagId3; }
        }
        public int FeatureTagId1
        {
            get { return FurnitureInfo.FeatureTagId1; }
        }
        public int FeatureTagId2
        {
            get { return FurnitureInfo.FeatureTagId2; }
        }
        public int FeatureTagId3
        {
            get { return FurnitureInfo.FeatureTagId3; }
        }
        public int FeatureTagId4
        {
            get { return FurnitureInfo.FeatureTagId4; }
        }
        public int FeatureTagId5
        {
            get { return FurnitureInfo.FeatureTagId5; }
        }
        public int FeatureTagId6
        {
            get { return FurnitureInfo.FeatureTagId6; }
        }

        #endregion parent interface members
    }
}
