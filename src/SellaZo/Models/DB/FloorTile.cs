/*
 * Maps floor_tile, one row per floor tile indexed by boutique. Each row carries cost, unlock level
 * and quest, display order, a thumbnail id, and up to three color tag ids and six feature tag ids.
 * Loaders can fill it by property name through IDataSetter, where integer, boolean and string
 * fields each come through their own setter. The members after the setters serve the IAssetTag
 * contract: some come from the row, and the rest are fixed values shared by every floor tile.
 */
using SQLite;
using System;
using EvdaFen.Data;
using SellaZo.Models.DB;

namespace SellaZo.Models.DB
{
    [Table("floor_tile")]
    public class FloorTile : IDataAccessObject, IDataSetter, IAssetTag
    {
        [Column("floor_tile_id")]
        [PrimaryKey]
        public int FloorTileId { get; set; }
        /// <summary>
        /// Indexed, as UnlockQuestId is, so tiles can be queried by boutique or by unlock quest
        /// without a scan. Many tiles can share one boutique.
        /// </summary>
        [Column("boutique_id")]
        [Indexed]
        public int BoutiqueId { get; set; }
        [Column("tile_order")]
        public int TileOrder { get; set; }
        [Column("display_name")]
        public string DisplayName { get; set; }
        [Column("collection_id")]
        public int CollectionId { get; set; }
        [Column("deal_id")]
        public int DealId { get; set; }
        [Column("coin_cost")]
        public int CoinCost { get; set; }
        [Column("gem_cost")]
        public int GemCost { get; set; }
        [Column("unlock_level")]
        public int UnlockLevel { get; set; }
        [Column("unlock_quest_id")]
        [Indexed]
        public int UnlockQuestId { get; set; }
        /// <summary>
        /// Separate from TileOrder. Both are plain integers, and this class does not sort by
        /// either.
        /// </summary>
        [Column("display_order")]
        public int DisplayOrder { get; set; }
        /// <summary>
        /// A string, not an int, so the icon file name need not match FloorTileId.
        /// </summary>
        [Column("thumbnail_id")]
        public string ThumbnailId { get; set; }
        /// <summary>
        /// Built on each read, so ThumbnailId "t01" gives "FloorTile/icon/t01.png". A null
        /// ThumbnailId is formatted as empty, giving "FloorTile/icon/.png".
        /// </summary>
        public string Thumbnail { get { return string.Format("FloorTile/icon/{0}.png", ThumbnailId); } }
        [Column("is_hidden")]
        public bool IsHidden { get; set; }
        /// <summary>
        /// The tag slots hold ids and stay 0 where the loader never sets them. Nothing here checks
        /// that they refer to existing tags.
        /// </summary>
        [Column("color_tag_id_1")]
        public int ColorTagId1 { get; set; }
        [Column("color_tag_id_2")]
        public int ColorTagId2 { get; set; }
        [Column("color_tag_id_3")]
        public int ColorTagId3 { get; set; }
        [Column("feature_tag_id_1")]
        public int FeatureTagId1 { get; set; }
        [Column("feature_tag_id_2")]
        public int FeatureTagId2 { get; set; }
        [Column("feature_tag_id_3")]
        public int FeatureTagId3 { get; set; }
        [Column("feature_tag_id_4")]
        public int FeatureTagId4 { get; set; }
        [Column("feature_tag_id_5")]
        public int FeatureTagId5 { get; set; }
        [Column("feature_tag_id_6")]
        public int FeatureTagId6 { get; set; }
        [Column("quest_event_id")]
        public int QuestEventId { get; set; }

        /// <summary>
        /// Twenty integer properties are matched here by property name. Names not listed, including
        /// the snake_case column names, are ignored.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "FloorTileId":
                    FloorTileId = value;
                    break;
                case "QuestEventId":
                    QuestEventId = value;
                    break;
                case "BoutiqueId":
                    BoutiqueId = value;
                    break;
                case "TileOrder":
                    TileOrder = value;
                    break;
                case "CollectionId":
                    CollectionId = value;
                    break;
                case "DealId":
                    DealId = value;
                    break;
                case "CoinCost":
                    CoinCost = value;
                    break;
                case "GemCost":
                    GemCost = value;
                    break;
                case "UnlockLevel":
                    UnlockLevel = value;
                    break;
                case "UnlockQuestId":
                    UnlockQuestId = value;
                    break;
                case "DisplayOrder":
                    DisplayOrder = value;
                    break;
                case "ColorTagId1":
                    ColorTagId1 = value;
                    break;
                case "ColorTagId2":
                    ColorTagId2 = value;
                    break;
                case "ColorTagId3":
                    ColorTagId3 = value;
                    break;
                case "FeatureTagId1":
                    FeatureTagId1 = value;
                    break;
                case "FeatureTagId2":
                    FeatureTagId2 = value;
                    break;
                case "FeatureTagId3":
                    FeatureTagId3 = value;
                    break;
                case "FeatureTagId4":
                    FeatureTagId4 = value;
                    break;
                case "FeatureTagId5":
                    FeatureTagId5 = value;
                    break;
                case "FeatureTagId6":
                    FeatureTagId6 = value;
                    break;
            }
        }
        
        /// <summary>
        /// An empty switch; like the other empty setters here, it drops values of types the table
        /// does not use.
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
        
        /// <summary>
        /// IsHidden is the only boolean field, and it is the only one handled here.
        /// </summary>
        public virtual void SetBool(string columnName, bool value)
        {
            switch (columnName)
            {
                case "IsHidden":
                    IsHidden = value;
                    break;
            }
        }
        
        /// <summary>
        /// Both text fields are set here. A change to ThumbnailId shows in Thumbnail and
        /// FloorTileThumbnail on their next read.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "DisplayName":
                    DisplayName = value;
                    break;
                case "ThumbnailId":
                    ThumbnailId = value;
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
        /// Adds the "Images/2x/" prefix to Thumbnail, so ThumbnailId "t01" gives
        /// "Images/2x/FloorTile/icon/t01.png".
        /// </summary>
        public string FloorTileThumbnail { get { return string.Format("Images/2x/{0}", Thumbnail); } }
        
        /// <summary>
        /// BrandId, TypeId and MetaCategoryId are fixed numbers returned for every floor tile, not
        /// columns. Changing one changes it for all tiles at once.
        /// </summary>
        public int BrandId { get { return 5; } }
        
        public int TypeId { get { return 9; } }
        
        /// <summary>
        /// The only IAssetTag member taken from the row; it equals FloorTileId.
        /// </summary>
        public int SpecificId { get { return FloorTileId; } }
        
        public int MetaCategoryId { get { return 4; } }
        
        /// <summary>
        /// These are fixed defaults: never an award item or a used item, last submitted contest id
        /// 0 and parent type id 0.
        /// </summary>
        public bool IsAwardItem { get { return false; } }
        
        public bool IsUsedItem { get { return false; } }
        
        public int LastSubmitedContestId { get { return 0; } }
        
        public int ParentTypeId { get { return 0; } }
    }
}
