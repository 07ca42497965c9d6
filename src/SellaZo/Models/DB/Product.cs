/*
 * Maps one row of the product table to an object through SQLite attributes, and can also be filled
 * one value at a time through the name-keyed IDataSetter methods. Each product is backed either by
 * an item, when ItemId is above zero, or else by the props record named by PropsId. The asset,
 * thumbnail, unlock and tag accessors all branch on that same test and read the chosen record
 * through GameController.Instance.UserDataService. Item and Props are looked up lazily and kept
 * after the first non-null result. Derived values such as sell-out time per customer, total sale
 * price and the placement vectors are recomputed from the stored columns on every read.
 */
using System;
using UnityEngine;
using SQLite;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
	/// <summary>
	/// The Column attributes below name the stored columns, but the IDataSetter methods further
	/// down match on property names instead, so the key is "ProductId" and not "product_id".
	/// </summary>
	[Table("product")]
	public class Product : IDataAccessObject, IDataSetter, IDressupObject, IUnlockableElement {

        #region "SQlite DatabaseDefinitions"

        /// <summary>
        /// This id is returned by GetProductId, GetId and SortId, so dressup identity and ordering
        /// both follow it and not the backing item or props.
        /// </summary>
        [PrimaryKey]
        [Column("product_id")]
        public int ProductId { get; set; }

        [Indexed]
        [Column("brand_id")]
        public int BrandId { get; set; } 
        
        /// <summary>
        /// A value above zero makes the product item-backed, and every Item/Props branch below then
        /// uses the item. Zero or a negative value falls back to the props record named by PropsId.
        /// </summary>
        [Indexed]
        [Column("item_id")]
        public int ItemId { get; set; }
        
        [Indexed]
        [Column("category_id")]
        public int CategoryId { get; set; }

        /// <summary>
        /// Read only when ItemId is not above zero, so a PropsId on an item-backed product is
        /// ignored by every accessor here.
        /// </summary>
        [Indexed]
        [Column("props_id")]
        public int PropsId { get; set; }
        
        /// <summary>
        /// Holds the same key that ProductBehaviour uses as its primary key.
        /// </summary>
        [Indexed]
        [Column("product_behaviour_id")]
        public int ProductBehaviourId { get; set; }
        
        [Column("name")]
        public string Name { get; set; }
        
        [Indexed]
        [Column("furniture_type_id")]
        public int FurnitureTypeId { get; set; }
        
        [Indexed]
        [Column("furniture_type")]
        public String FurnitureType { get; set; }

        [Column("min_vip_level")]
        public int MinVipLevel { get; set; }

        [Column("unlock_level")]
        public int UnlockLevel { get; set; }
        
        [Column("unlock_quest_id")]
        public int UnlockQuestId { get; set; }
        
        [Column("order_time")]
        public int OrderTime { get; set; }
        
        [Column("sell_price_per_piece")]
        public int SellPricePerPiece { get; set; }
        
        [Column("quantity")]
        public int Quantity { get; set; }
        
        [Column("clean_up_coin_gain")]
        public int CleanUpCoinGain { get; set; }
        
        [Column("clean_up_xp_gain")]
        public int CleanUpXpGain { get; set; }
        
        [Column("order_cost")]
        public int OrderCost { get; set; }
        
        [Column("gem_order_cost")]
        public int GemOrderCost { get; set; }
        
        [Column("order_xp_gain")]
        public int OrderXpGain { get; set; }
        
        [Column("customers_per_hour")]
        public int CustomersPerHour { get; set; }
        
        [Column("offset_x")]
        public float OffsetX { get; set; }
        
        [Column("offset_y")]
        public float OffsetY { get; set; }
        
        [Column("offset_z")]
        public float OffsetZ { get; set; }
        
        [Column("rotation_x")]
        public float RotationX { get; set; }
        
        [Column("rotation_y")]
        public float RotationY { get; set; }
        
        [Column("rotation_z")]
        public float RotationZ { get; set; }
        
        [Column("close_up_offset_x")]
        public float CloseUpOffsetX { get; set; }
        
        [Column("close_up_offset_y")]
        public float CloseUpOffsetY { get; set; }
        
        [Column("close_up_offset_z")]
        public float CloseUpOffsetZ { get; set; }
        
        [Column("close_up_rotation_x")]
        public float CloseUpRotationX { get; set; }
        
        [Column("close_up_rotation_y")]
        public float CloseUpRotationY { get; set; }
        
        [Column("close_up_rotation_z")]
        public float CloseUpRotationZ { get; set; }
        
        [Indexed]
        [Column("boutique_id")]
        public int BoutiqueId { get; set; }
        
        [Column("design_cost")]
        public int DesignCost { get; set; }

        [Column("gem_design_cost")]
        public int GemDesignCost { get; set; }

        [Column("is_hidden")]
        public bool IsHidden { get; set; }

        [Column("is_nux_early_item")]
        public bool IsNUXEarlyItem { get; set; }
        
        [Column("quest_event_id")]
        public int QuestEventId { get; set; }
        
        /// <summary>
        /// Through the setter path this can be assigned only by SetDateTime. Until then it keeps
        /// DateTime's default value, DateTime.MinValue.
        /// </summary>
        [Column("daily_limited_date")]
        public DateTime DailyLimitedDate { get; set; }
        
        public int GetQuestEventId()
	    {
	        return QuestEventId;
	    }
	    
	    #endregion
	    
        /// <summary>
        /// A plain field rather than a property with a Column attribute, and no setter method names
        /// it. It starts empty and changes only by direct assignment.
        /// </summary>
        public string ProductType = string.Empty;

        /// <summary>
        /// Filled on the first read of Item and never cleared. If ItemId is changed later through
        /// SetInt, Item keeps returning the old record, so set the id before the first access.
        /// </summary>
        private Item _Item;

        public Item Item {
            get {
                // A lookup runs only while the cache is null, so a service call that returns null
                // is simply repeated on the next read.
                if (_Item == null) {
                    _Item = GameController.Instance.UserDataService.GetItem(GetItemId());
                }
                return _Item;
            }
        }

        /// <summary>
        /// Cached the same way as _Item and never refreshed when PropsId changes.
        /// </summary>
        private Props _Props;

        public Props Props {
            get {
                if (_Props == null) {
                    _Props = GameController.Instance.UserDataService.GetProps(PropsId);
                }
                return _Props;
            }
        }

        /// <summary>
        /// Looks the record up fresh on every call and bypasses the Item and Props caches. The
        /// result is whichever record the ItemId test selects, returned through its IAssetTag
        /// interface.
        /// </summary>
        public IAssetTag GetIAssetTag() {
            IAssetTag assetTag = null;
            if (ItemId > 0) {
                assetTag = GameController.Instance.UserDataService.GetItem(ItemId);
            } else {
                assetTag = GameController.Instance.UserDataService.GetProps(PropsId);
            }
            return assetTag;
        }
        
        /// <summary>
        /// Takes the thumbnail from the item when ItemId is above zero and from the props
        /// otherwise. A missing record yields null instead of an exception, and a missing item does
        /// not fall back to the props.
        /// </summary>
        public string GetThumbnail() {
            if (ItemId > 0) {
                var item = GameController.Instance.UserDataService.GetItem(ItemId);
                if (item != null) {
                    return item.Thumbnail;
                }
            } else {
                var props = GameController.Instance.UserDataService.GetProps(PropsId);
                if (props != null) {
                    return props.Thumbnail;
                }
            }
            return null;
        }

        /// <summary>
        /// Sell out time per customer in seconds.
        /// 
        /// For example:
        /// If the customers per hour is 6, 1 customer equals to 10 minutes, which equals to 600 seconds.
        /// </summary>
        public float UnitSellOutTimeInSeconds {
            get {
                // Float division, so a CustomersPerHour of 0 yields positive infinity instead of
                // throwing, and with 4 customers per hour the result is 900 seconds.
                return 3600.0f / (float)CustomersPerHour;
            }
        }

        public int TotalSellPrice {
            get {
                // Integer multiplication: Quantity 5 at SellPricePerPiece 20 gives 100.
                return Quantity * SellPricePerPiece;
            }
        } 

        /// <summary>
        /// Coins gain per customer
        /// </summary>
        /// <value>The total coins gain.</value>
        public int TotalCoinsGain {
            get {
                // Adds the clean-up bonus on top of the sale total, so the example above with
                // CleanUpCoinGain 15 gives 115.
                return TotalSellPrice + CleanUpCoinGain;
            }
        }

        public int GetUnlockLevel() {
            return UnlockLevel;
        }

        public int GetMinVipLevel() {
            return MinVipLevel;
        }

        #region IAssetTag implementation

        public bool IsProduct()
        {
            return true;
        }

        public string GetName()
        {
            return Name;
        }

        public int GetItemId()
        {
            return ItemId;
        }

        public int GetProductId()
        {
            return ProductId;
        }

        #endregion
        
        public int GetUnlockQuestId()
        {
            return UnlockQuestId;
        }

        /// <summary>
        /// Each vector below is rebuilt from its three stored components on every read and has no
        /// setter, so change the individual columns instead.
        /// </summary>
        public Vector3 Offset {
            get {
                return new Vector3(OffsetX, OffsetY, OffsetZ);
            }
        }

        public Vector3 Rotation {
            get {
                return new Vector3(RotationX, RotationY, RotationZ);
            }
        }
        
        public Vector3 CloseUpOffset {
            get {
                return new Vector3(CloseUpOffsetX, CloseUpOffsetY, CloseUpOffsetZ);
            }
        }

        public Vector3 CloseUpRotation {
            get {
                return new Vector3(CloseUpRotationX, CloseUpRotationY, CloseUpRotationZ);
            }
        }

        #region IDressupObject implementation

        /// <summary>
        /// The dressup id is the product id. The backing item or props id is exposed separately
        /// through UnlockId.
        /// </summary>
        public int GetId()
        {
            return ProductId;
        }

        /// <summary>
        /// UnlockType and UnlockId use the same test and change together: ItemId 12 gives (Item,
        /// 12), while ItemId 0 with PropsId 7 gives (Prop, 7).
        /// </summary>
        public UnlockTypeEnum UnlockType {
            get {
                if (ItemId > 0) {
                    return UnlockTypeEnum.Item;
                } else {
                    return UnlockTypeEnum.Prop;
                }
            }
        }

        public int UnlockId {
            get {
                if (ItemId > 0) {
                    return ItemId;
                } else {
                    return PropsId;
                }
            }
        }

        public bool RequiresPurchaseInDressup {
            get {
                return false;
            }
        }

        public int SortId {
            get {
                return ProductId;
            }
        }

        #endregion
        
        /// <summary>
        /// The Ignore attribute keeps this flag out of the SQLite mapping, so it is never stored
        /// with the row.
        /// </summary>
        [Ignore]
        public bool IsShowingInfo { get; set; }

        /// <summary>
        /// This tag property and the ones after it read through the cached Item or Props. If the
        /// lookup returned null, the access throws NullReferenceException, whereas GetThumbnail
        /// returns null in that case.
        /// </summary>
        public int ColorTagId1 {
            get {
                if (ItemId > 0) {
                    return this.Item.ColorTagId1;
                } else {
                    return this.Props.ColorTagId1;
                }
            }
        }

        public int ColorTagId2 {
            get {
                if (ItemId > 0) {
                    return this.Item.ColorTagId2;
                } else {
                    return this.Props.ColorTagId2;
                }
            }
        }

        public int ColorTagId3 {
            get {
                if (ItemId > 0) {
                    return this.Item.ColorTagId3;
                } else {
                    return this.Props.ColorTagId3;
                }
            }
        }

        public int FeatureTagId1 {
            get {
                if (ItemId > 0) {
                    return this.Item.FeatureTagId1;
                } else {
                    return this.Props.FeatureTagId1;
                }
            }
        }

        public int FeatureTagId2 {
            get {
                if (ItemId > 0) {
                    return this.Item.FeatureTagId2;
                } else {
                    return this.Props.FeatureTagId2;
                }
            }
        }

        public int FeatureTagId3 {
            get {
                if (ItemId > 0) {
                    return this.Item.FeatureTagId3;
                } else {
                    return this.Props.FeatureTagId3;
                }
            }
        }

        public int FeatureTagId4 {
            get {
                if (ItemId > 0) {
                    return this.Item.FeatureTagId4;
                } else {
                    return this.Props.FeatureTagId4;
                }
            }
        }
        
        public int FeatureTagId5 {
            get {
                if (ItemId > 0) {
                    return this.Item.FeatureTagId5;
                } else {
                    return this.Props.FeatureTagId5;
                }
            }
        }
        
        public int FeatureTagId6 {
            get {
                if (ItemId > 0) {
                    return this.Item.FeatureTagId6;
                } else {
                    return this.Props.FeatureTagId6;
                }
            }
        }

        public DateTime GetDailyLimitedDate()
        {
            return DailyLimitedDate;
        }
        
        #region IDataSetter implementation
        /// <summary>
        /// Matching is on property names and is case-sensitive. An unrecognised name throws
        /// InvalidOperationException with that name in the message, so every new int property needs
        /// its own case here.
        /// </summary>
        public virtual void SetInt (string columnName, int value)
        {
            switch (columnName) {
				case "ProductId":
					ProductId = value;
					break;
					case "QuestEventId":
    					QuestEventId = value;
		    			break;
                case "BrandId":
                    BrandId = value;
                    break;
                case "ItemId":
                    ItemId = value;
                    break;
                case "CategoryId":
                    CategoryId = value;
                    break;
                case "PropsId":
                    PropsId = value;
                    break;
                case "ProductBehaviourId":
                    ProductBehaviourId = value;
                    break;
                case "FurnitureTypeId":
                    FurnitureTypeId = value;
                    break;
				case "MinVipLevel":
					MinVipLevel = value;
					break;
                case "UnlockLevel":
                    UnlockLevel = value;
                    break;
                case "UnlockQuestId":
                    UnlockQuestId = value;
                    break;
                case "OrderTime":
                    OrderTime = value;
                    break;
                case "SellPricePerPiece":
                    SellPricePerPiece = value;
                    break;
                case "Quantity":
                    Quantity = value;
                    break;
                case "CleanUpCoinGain":
                    CleanUpCoinGain = value;
                    break;
                case "CleanUpXpGain":
                    CleanUpXpGain = value;
                    break;
                case "OrderCost":
                    OrderCost = value;
                    break;
                case "GemOrderCost":
                    GemOrderCost = value;
                    break;
                case "OrderXpGain":
                    OrderXpGain = value;
                    break;
                case "CustomersPerHour":
                    CustomersPerHour = value;
                    break;
				case "BoutiqueId":
					BoutiqueId = value;
					break;
                case "DesignCost":
                    DesignCost = value;
                    break;
                case "GemDesignCost":
                    GemDesignCost = value;
                    break;
                default:
                    throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }
		/// <summary>
		/// Covers the twelve placement floats behind Offset, Rotation, CloseUpOffset and
		/// CloseUpRotation. Unknown names throw, as in SetInt.
		/// </summary>
		public virtual void SetFloat (string columnName, float value)
        {
            switch(columnName) {
                case "OffsetX":
                    OffsetX = value;
                    break;
                case "OffsetY":
                    OffsetY = value;
                    break;
                case "OffsetZ":
                    OffsetZ = value;
                    break;
                case "RotationX":
                    RotationX = value;
                    break;
                case "RotationY":
                    RotationY = value;
                    break;
                case "RotationZ":
                    RotationZ = value;
                    break;
                case "CloseUpOffsetX":
                    CloseUpOffsetX = value;
                    break;
                case "CloseUpOffsetY":
                    CloseUpOffsetY = value;
                    break;
                case "CloseUpOffsetZ":
                    CloseUpOffsetZ = value;
                    break;
                case "CloseUpRotationX":
                    CloseUpRotationX = value;
                    break;
                case "CloseUpRotationY":
                    CloseUpRotationY = value;
                    break;
                case "CloseUpRotationZ":
                    CloseUpRotationZ = value;
                    break;
                default:
                    throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }
        /// <summary>
        /// No double-typed property is listed, so every call throws.
        /// </summary>
        public virtual void SetDouble (string columnName, double value)
        {
            switch(columnName) {
            default:
                throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }
        public virtual void SetBool (string columnName, bool value)
        {
            switch(columnName) {
                case "IsHidden":
                    this.IsHidden = value;
                    break;
				case "IsNUXEarlyItem":
					this.IsNUXEarlyItem = value;
					break;
                default:
                    throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }
        /// <summary>
        /// This sets the string FurnitureType. The numeric FurnitureTypeId goes through SetInt.
        /// </summary>
        public virtual void SetString (string columnName, string value)
        {
            switch(columnName) {
                case "Name":
                    Name = value;
                    break;
                case "FurnitureType":
                    this.FurnitureType = value;
                    break;
                default:
                    throw new InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }
		
		/// <summary>
		/// Unlike the int, float, bool and string setters, an unknown name here is ignored instead
		/// of throwing.
		/// </summary>
		public virtual void SetDateTime (string columnName, DateTime value)
        {
            switch(columnName) {
                case "DailyLimitedDate":
                    this.DailyLimitedDate = value;
                    break;
            }
        }
		
        public virtual void SetByte (string columnName, byte value)
        {
            switch(columnName) {
            }
        }
        public virtual void SetSByte (string columnName, sbyte value)
        {
            switch(columnName) {
            }
        }
        public virtual void SetInt16 (string columnName, short value)
        {
            switch(columnName) {
            }
        }
        public virtual void SetUInt16 (string columnName, ushort value)
        {
            switch(columnName) {
            }
        }
        public virtual void SetUInt32 (string columnName, uint value)
        {
            switch(columnName) {
            }
        }
        public virtual void SetLong (string columnName, long value)
        {
            switch(columnName) {
            }
        }
        public virtual void SetDecimal (string columnName, decimal value)
        {
            switch(columnName) {
            }
        }
        public virtual void SetByteArray (string columnName, byte[] value)
        {
            switch(columnName) {
            }
        }
        #endregion
	}
}
