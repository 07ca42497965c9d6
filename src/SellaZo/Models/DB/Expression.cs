/*
 * Maps expression, one row per face expression with its cost, unlock level, unlock quest and
 * hidden flag, and lets loaders set it field by field through IDataSetter. The same object serves
 * the IDressupObject and IUnlockableElement contracts. Some of their members are derived from
 * ExpressionId and the cost columns. The rest return fixed zeros, false or DateTime.MinValue,
 * since this table has no columns for them.
 */
using SQLite;
using System;
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.Models.DB
{
    [Table("expression")]
    public class Expression : IDataAccessObject, IDataSetter, IDressupObject, IUnlockableElement
    {
        [Column("expression_id")]
        [PrimaryKey]
        public int ExpressionId { get; set; }
        /// <summary>
        /// Indexed, as UnlockQuestId is, so lookups by face animation asset or by unlock quest can
        /// use an index.
        /// </summary>
        [Column("face_animation_asset_id")]
        [Indexed]
        public int FaceAnimationAssetId { get; set; }
        [Column("deal_id")]
        public int DealId { get; set; }
        [Column("unlock_level")]
        public int UnlockLevel { get; set; }
        [Column("coin_cost")]
        public int CoinCost { get; set; }
        [Column("gem_cost")]
        public int GemCost { get; set; }
        /// <summary>
        /// Computed from ExpressionId rather than stored in a [Column]. GetThumbnail below adds a
        /// prefix, so ExpressionId 12 gives "Expression/icon/12.png" here and
        /// "Images/2x/Expression/icon/12.png" there.
        /// </summary>
        public string Thumbnail { get { return string.Format("Expression/icon/{0}.png", ExpressionId); } }
        [Column("name")]
        public string Name { get; set; }
        [Column("is_hidden")]
        public bool IsHidden { get; set; }
        [Column("unlock_quest_id")]
        [Indexed]
        public int UnlockQuestId { get; set; }
        [Column("quest_event_id")]
        public int QuestEventId { get; set; }

        public int GetQuestEventId()
        {
            return QuestEventId;
        }
        
        public string GetThumbnail()
        {
            return string.Format("Images/2x/{0}", Thumbnail);
        }
        
        /// <summary>
        /// These are fixed values for interface members that have no column here: VIP level 0,
        /// never a product, and item and product ids of 0.
        /// </summary>
        public int GetMinVipLevel()
        {
            return 0;
        }
        
        public int GetUnlockLevel()
        {
            return UnlockLevel;
        }
        
        public bool IsProduct()
        {
            return false;
        }
        
        public string GetName()
        {
            return Name;
        }
        
        public int GetItemId()
        {
            return 0;
        }
        
        public int GetProductId()
        {
            return 0;
        }
        
        public int GetUnlockQuestId()
        {
            return UnlockQuestId;
        }
        
        public UnlockTypeEnum UnlockType { get { return UnlockTypeEnum.Expression; } }
        
        /// <summary>
        /// UnlockId and SortId both return ExpressionId, so ordering by SortId orders expressions
        /// by id.
        /// </summary>
        public int UnlockId { get { return ExpressionId; } }
        
        /// <summary>
        /// True when either cost is positive. CoinCost 0 with GemCost 5 gives true, both at 0 gives
        /// false, and a negative cost counts as free.
        /// </summary>
        public bool RequiresPurchaseInDressup { get { return (GemCost > 0 || CoinCost > 0); } }
        
        public int SortId { get { return ExpressionId; } }

        /// <summary>
        /// Keyed by property name. Name comes through SetString and IsHidden through SetBool.
        /// Thumbnail and the interface members are computed, so they have no setter case.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "ExpressionId":
                    ExpressionId = value;
                    break;
                case "QuestEventId":
                    QuestEventId = value;
                    break;
                case "FaceAnimationAssetId":
                    FaceAnimationAssetId = value;
                    break;
                case "DealId":
                    DealId = value;
                    break;
                case "UnlockLevel":
                    UnlockLevel = value;
                    break;
                case "CoinCost":
                    CoinCost = value;
                    break;
                case "GemCost":
                    GemCost = value;
                    break;
                case "UnlockQuestId":
                    UnlockQuestId = value;
                    break;
            }
        }
        
        /// <summary>
        /// This setter and the other empty ones ignore every call, because the table has no columns
        /// of these types.
        /// </summary>
        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetDouble(string columnName, double value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetBool(string columnName, bool value)
        {
            switch (columnName)
            {
                case "IsHidden":
                    IsHidden = value;
                    break;
            }
        }
        
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Name":
                    Name = value;
                    break;
            }
        }
        
        public virtual void SetDateTime(string columnName, DateTime value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetByte(string columnName, byte value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetSByte(string columnName, sbyte value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetInt16(string columnName, Int16 value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetUInt16(string columnName, UInt16 value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetUInt32(string columnName, UInt32 value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetLong(string columnName, long value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetDecimal(string columnName, decimal value)
        {
            switch (columnName)
            {
            }
        }
        
        public virtual void SetByteArray(string columnName, byte[] value)
        {
            switch (columnName)
            {
            }
        }
        
        /// <summary>
        /// [Ignore] makes this an in-memory flag that is not stored, so it is false on every newly
        /// loaded object.
        /// </summary>
        [Ignore]
        public bool IsShowingInfo { get; set; }
        
        /// <summary>
        /// All nine tag ids are the constant 0, so every tag id an expression reports through the
        /// interface is 0.
        /// </summary>
        public int ColorTagId1 { get { return 0; } }
        
        public int ColorTagId2 { get { return 0; } }
        
        public int ColorTagId3 { get { return 0; } }
        
        public int FeatureTagId1 { get { return 0; } }
        
        public int FeatureTagId2 { get { return 0; } }
        
        public int FeatureTagId3 { get { return 0; } }
        
        public int FeatureTagId4 { get { return 0; } }
        
        public int FeatureTagId5 { get { return 0; } }
        
        public int FeatureTagId6 { get { return 0; } }
        
        /// <summary>
        /// Returns DateTime.MinValue for every expression, since no date column exists here.
        /// </summary>
        public DateTime GetDailyLimitedDate()
        {
            return DateTime.MinValue;
        }
    }
}
