using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("global_group")]
    public class GlobalGroup : IDataAccessObject, IDataSetter
    {
        public GlobalGroup()
        {
        }

        [PrimaryKey]
        [Column("global_group_id")]
        public Int32 GlobalGroupId { get; set; }

        [Column("game_browser")]
        public Boolean GameBrowser { get; set; }

        [Column("title")]
        public String Title { get; set; }

        [Column("url")]
        public String Url { get; set; }

        [Column("country1")]
        public String Country1 { get; set; }

        [Column("country2")]
        public String Country2 { get; set; }

        [Column("country3")]
        public String Country3 { get; set; }

        [Column("country4")]
        public String Country4 { get; set; }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "GlobalGroupId":
                    GlobalGroupId = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
        }

        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
            switch (columnName)
            {
                case "GameBrowser":
                    GameBrowser = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Title":
                    Title = value;
                    break;
                case "Url":
                    Url = value;
                    break;
                case "Country1":
                    Country1 = value;
                    break;
                case "Country2":
                    Country2 = value;
                    break;
                case "Country3":
                    Country3 = value;
                    break;
                case "Country4":
                    Country4 = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }

        public virtual void SetSByte(string columnName, sbyte value)
        {
        }

        public virtual void SetInt16(string columnName, short value)
        {
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
        }

        public virtual void SetUInt32(string columnName, uint value)
        {
        }

        public virtual void SetLong(string columnName, long value)
        {
        }

        public virtual void SetDecimal(string columnName, decimal value)
        {
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

    }

    [Table("iap")]
    public class Iap : IDataAccessObject, IDataSetter
    {
        public Iap()
        {
        }

        [PrimaryKey]
        [Column("iap_id")]
        public Int32 IapId { get; set; }

        [Indexed]
        [Column("type")]
        public String Type { get; set; }

        [Column("cost")]
        public Single Cost { get; set; }

        [Column("gain")]
        public Int32 Gain { get; set; }

        [Column("description")]
        public String Description { get; set; }

        [Column("sku")]
        public String Sku { get; set; }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "IapId":
                    IapId = value;
                    break;
                case "Gain":
                    Gain = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
                case "Cost":
                    Cost = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
        }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Type":
                    Type = value;
                    break;
                case "Description":
                    Description = value;
                    break;
                case "Sku":
                    Sku = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }

        public virtual void SetSByte(string columnName, sbyte value)
        {
        }

        public virtual void SetInt16(string columnName, short value)
        {
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
        }

        public virtual void SetUInt32(string columnName, uint value)
        {
        }

        public virtual void SetLong(string columnName, long value)
        {
        }

        public virtual void SetDecimal(string columnName, decimal value)
        {
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

    }

    [Table("item")]
    public class Item : IDataAccessObject, IDataSetter, IAssetTag, EvdaFen.CharacterSystem.IEquipableAsset
    {
        private string _SolvavoFileName;

        public Item()
        {
        }

        [PrimaryKey]
        [Column("item_id")]
        public Int32 ItemId { get; set; }

        [Column("item_name")]
        public String ItemName { get; set; }

        [Indexed]
        [Column("category_id")]
        public Int32 CategoryId { get; set; }

        [Indexed]
        [Column("asset_type")]
        public String AssetType { get; set; }

        [Column("json_data")]
        public String JsonData { get; set; }

        [Indexed]
        [Column("json_type")]
        public String JsonType { get; set; }

        [Column("app_library_json_asset_id")]
        public Int32 AppLibraryJsonAssetId { get; set; }

        [Column("app_library_3d_asset_id")]
        public Int32 AppLibrary3DAssetId { get; set; }

        [Column("app_library_3d_texture_id")]
        public Int32 AppLibrary3DTextureId { get; set; }

        [Column("app_library_3d_template_id")]
        public Int32 AppLibrary3DTemplateId { get; set; }

        /// <summary>Local thumbnail path based on <see cref="AppLibraryJsonAssetId" />.</summary>
        public string JsonThumbnailFileName
        {
            get { return string.Format("3DPackages/Json/{0}.png", AppLibraryJsonAssetId); }
        }

        /// <summary>Local thumbnail path based on <see cref="AppLibrary3DAssetId" />.</summary>
        public string SolvavoThumbnailFileName
        {
            get { return string.Format("3DPackages/Asset/{0}.png", AppLibrary3DAssetId); }
        }

        /// <summary>High-definition material package path based on <see cref="AppLibrary3DTextureId" />.</summary>
        public string MaterialColorHdPackageFileName
        {
            get { return string.Format("3DPackages/Material/texture_c_hd.{0}.solvavo", AppLibrary3DTextureId); }
        }

        /// <summary>High-definition material package in PVR format path based on <see cref="AppLibrary3DTextureId" />.</summary>
        public string MaterialColorHdPvrPackageFileName
        {
            get { return string.Format("3DPackages/Material/texture_c_hd_pvr.{0}.solvavo", AppLibrary3DTextureId); }
        }

        /// <summary>High-definition material package in PVRETC1 format path based on <see cref="AppLibrary3DTextureId" />.</summary>
        public string MaterialColorHdPvretc1PackageFileName
        {
            get { return string.Format("3DPackages/Material/texture_c_hd_pvretc1.{0}.solvavo", AppLibrary3DTextureId); }
        }

        /// <summary>Local package path based on <see cref="AppLibrary3DTemplateId" />.</summary>
        public string TemplatePackageFileName
        {
            get { return string.Format("3DPackages/Template/template.{0}.solvavo", AppLibrary3DTemplateId); }
        }

        [Indexed]
        [Column("meta_category_id")]
        public Int32 MetaCategoryId { get; set; }

        [Column("color_tag_id_1")]
        public Int32 ColorTagId1 { get; set; }

        [Column("color_tag_id_2")]
        public Int32 ColorTagId2 { get; set; }

        [Column("color_tag_id_3")]
        public Int32 ColorTagId3 { get; set; }

        [Column("feature_tag_id_1")]
        public Int32 FeatureTagId1 { get; set; }

        [Column("feature_tag_id_2")]
        public Int32 FeatureTagId2 { get; set; }

        [Column("feature_tag_id_3")]
        public Int32 FeatureTagId3 { get; set; }

        [Column("feature_tag_id_4")]
        public Int32 FeatureTagId4 { get; set; }

        [Column("feature_tag_id_5")]
        public Int32 FeatureTagId5 { get; set; }

        [Column("feature_tag_id_6")]
        public Int32 FeatureTagId6 { get; set; }

        [Column("render_queue")]
        public Int32 RenderQueue { get; set; }

        [Column("conflict_layer_id_1")]
        public Int32 ConflictLayerId1 { get; set; }

        [Column("conflict_layer_id_2")]
        public Int32 ConflictLayerId2 { get; set; }

        [Column("conflict_layer_id_3")]
        public Int32 ConflictLayerId3 { get; set; }

        [Column("conflict_layer_id_4")]
        public Int32 ConflictLayerId4 { get; set; }

        [Column("is_award_item")]
        public Boolean IsAwardItem { get; set; }

        [Column("is_limited_brand_item")]
        public Boolean IsLimitedBrandItem { get; set; }

        [Indexed]
        [Column("brand_id")]
        public Int32 BrandId { get; set; }

        [Indexed]
        [Column("collection_id")]
        public Int32 CollectionId { get; set; }

        [Indexed]
        [Column("deal_id")]
        public Int32 DealId { get; set; }

        [Indexed]
        [Column("parent_category_id")]
        public Int32 ParentCategoryId { get; set; }

        [Column("item_type")]
        public String ItemType { get; set; }

        [Ignore]
        public string SolvavoFileName
        {
            get
            {
                if (_SolvavoFileName == null)
                {
                    if (this.AppLibrary3DTextureId == 0)
                    {
                    }
                    _SolvavoFileName = MaterialColorHdPvretc1PackageFileName;
                    if (CategoryId == 46)
                    {
                        _SolvavoFileName = MaterialColorHdPackageFileName;
                    }
                }

                return _SolvavoFileName;
            }

            set { _SolvavoFileName = value; }
        }

        /// <summary>Local thumbnail path.</summary>
        public string Thumbnail
        {
            get { return string.Format("Images/2x/{0}", AssetType == "solvavo" ? SolvavoThumbnailFileName : JsonThumbnailFileName); }
        }

        public float ShoeHeight
        {
            get
            {
                switch (this.AppLibrary3DTemplateId)
                {
                    case 49:
                        return 0.01f;
                    case 50:
                        return 0.01f;
                    case 51:
                        return 0.01f;
                    case 52:
                        return 0.01f;
                    case 57:
                        return 0.045f;
                    case 183:
                        return 0.015f;
                    case 184:
                        return 0.015f;
                    case 185:
                        return 0.03f;
                    case 188:
                        return 0.055f;
                    case 192:
                        return 0.01f;
                    case 1:
                        return 0.02f;
                    case 2:
                        return 0.015f;
                    case 3:
                        return 0.005f;
                    case 166:
                        return 0.01f;
                    case 167:
                        return 0.02f;
                    case 169:
                        return 0.01f;
                    case 614:
                        return 0.01f;
                    case 615:
                        return 0.01f;
                    case 618:
                        return 0.1f;
                    case 82:
                        return 0.025f;
                    case 83:
                        return 0.025f;
                    case 21:
                        return 0.015f;
                    case 27:
                        return 0.015f;
                    case 32:
                        return 0.015f;
                    case 36:
                        return 0.02f;
                    case 77:
                        return 0.015f;
                    case 143:
                        return 0.01f;
                    case 158:
                        return 0.015f;
                    case 202:
                        return 0.01f;
                    case 213:
                        return 0.015f;
                    case 235:
                        return 0.055f;
                    case 244:
                        return 0.035f;
                    case 272:
                        return 0.01f;
                    case 277:
                        return 0.005f;
                    case 357:
                        return 0.035f;
                    case 397:
                        return 0.02f;
                    case 578:
                        return 0.015f;
                    case 701:
                        return 0.01f;
                    case 738:
                        return 0.02f;
                    case 760:
                        return 0.025f;
                    default:
                        return 0;                
                }
            }
        }

        public bool IsUsedItem
        {
            get
            {
                try
                {
                    UserUnlockItem userUnlockInfo = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), ItemId);
                    if (userUnlockInfo != null)
                    {
                        TimeSpan SubmitTime = DateTime.Now - userUnlockInfo.LastSubmitedGameTime;
                        if (SubmitTime.TotalDays < GameController.Instance.ContestService.MaxDressupObjCountdownTime.TotalDays)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }

        public int LastSubmitedContestId
        {
            get
            {
                try
                {
                    UserUnlockItem userUnlockInfo = GameController.Instance.UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Item), ItemId);
                    if (userUnlockInfo != null)
                    {
                        return userUnlockInfo.LastSubmitedContestId;
                    }
                    else
                    {
                        return 0;
                    }
                }
                catch
                {
                    return 0;
                }
            }
        }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "ItemId":
                    ItemId = value;
                    break;
                case "CategoryId":
                    CategoryId = value;
                    break;
                case "AppLibraryJsonAssetId":
                    AppLibraryJsonAssetId = value;
                    break;
                case "AppLibrary3DAssetId":
                    AppLibrary3DAssetId = value;
                    break;
                case "AppLibrary3DTextureId":
                    AppLibrary3DTextureId = value;
                    break;
                case "AppLibrary3DTemplateId":
                    AppLibrary3DTemplateId = value;
                    break;
                case "MetaCategoryId":
                    MetaCategoryId = value;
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
                case "RenderQueue":
                    RenderQueue = value;
                    break;
                case "ConflictLayerId1":
                    ConflictLayerId1 = value;
                    break;
                case "ConflictLayerId2":
                    ConflictLayerId2 = value;
                    break;
                case "ConflictLayerId3":
                    ConflictLayerId3 = value;
                    break;
                case "ConflictLayerId4":
                    ConflictLayerId4 = value;
                    break;
                case "CollectionId":
                    CollectionId = value;
                    break;
                case "DealId":
                    DealId = value;
                    break;
                case "BrandId":
                    BrandId = value;
                    break;
                case "ParentCategoryId":
                    ParentCategoryId = value;
                    break;
                default:
                    throw new System.InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
                default:
                    throw new System.InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }

        public virtual void SetDouble(string columnName, double value)
        {
            switch (columnName)
            {
                default:
                    throw new System.InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }

        public virtual void SetBool(string columnName, bool value)
        {
            switch (columnName)
            {
                case "IsAwardItem":
                    IsAwardItem = value;
                    break;
                case "IsLimitedBrandItem":
                    IsLimitedBrandItem = value;
                    break;
                default:
                    throw new System.InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "ItemName":
                    ItemName = value;
                    break;
                case "AssetType":
                    AssetType = value;
                    break;
                case "JsonData":
                    JsonData = value;
                    break;
                case "JsonType":
                    JsonType = value;
                    break;
                case "ItemType":
                    ItemType = value;
                    break;
                default:
                    throw new System.InvalidOperationException("columnName " + columnName + " not defined in setter");
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }

        public virtual void SetSByte(string columnName, sbyte value)
        {
        }

        public virtual void SetInt16(string columnName, short value)
        {
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
        }

        public virtual void SetUInt32(string columnName, uint value)
        {
        }

        public virtual void SetLong(string columnName, long value)
        {
        }

        public virtual void SetDecimal(string columnName, decimal value)
        {
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

        public int SpecificId { get { return this.ItemId; } }
        public int TypeId { get { return this.CategoryId; } }

        public int ParentTypeId
        {
            get
            {
                return this.ParentCategoryId;
            }
        }

        public bool IsSolvavoAsset
        {
            get { return this.AssetType == "solvavo"; }
        }

        public bool IsJsonAsset
        {
            get { return this.AssetType == "json"; }
        }

        public System.Collections.Generic.IEnumerable<int> GetConflictLayerIds()
        {
            if (_conflictLayerIds == null)
            {
                _conflictLayerIds = new System.Collections.Generic.List<int>();
                if (this.ConflictLayerId1 > 0)
                {
                    _conflictLayerIds.Add(this.ConflictLayerId1);
                }
                if (this.ConflictLayerId2 > 0)
                {
                    _conflictLayerIds.Add(this.ConflictLayerId2);
                }
                if (this.ConflictLayerId3 > 0)
                {
                    _conflictLayerIds.Add(this.ConflictLayerId3);
                }
                if (this.ConflictLayerId4 > 0)
                {
                    _conflictLayerIds.Add(this.ConflictLayerId4);
                }
            }
            return _conflictLayerIds;
        }

        public System.Collections.Generic.IEnumerable<int> GetConflictedLayerIds()
        {
            System.Collections.Generic.List<int> conflictedLayerIds = new System.Collections.Generic.List<int>();
            return conflictedLayerIds;
        }

        public System.Collections.Generic.List<int> _conflictLayerIds;
    }

    [Table("level_config")]
    public class LevelConfig : IDataAccessObject, IDataSetter
    {
        public LevelConfig()
        {
        }

        [PrimaryKey]
        [Column("user_level")]
        public Int32 UserLevel { get; set; }

        [Column("require_xp")]
        public Int32 RequireXp { get; set; }

        [Column("reward_coin")]
        public Int32 RewardCoin { get; set; }

        [Column("reward_gem")]
        public Int32 RewardGem { get; set; }

        [Column("customers_per_minute")]
        public Int32 CustomersPerMinute { get; set; }

        [Column("level_up_message")]
        public String LevelUpMessage { get; set; }

        [Column("max_views_per_session")]
        public Int32 MaxViewsPerSession { get; set; }

        [Column("video_cash_reward")]
        public Int32 VideoCashReward { get; set; }

        [Column("video_gem_reward")]
        public Int32 VideoGemReward { get; set; }

        [Column("max_assist_cap")]
        public Int32 MaxAssistCap { get; set; }

        [Column("challenge_cash_multiplier")]
        public float ChallengeCashMultiplier { get; set; }

        [Column("base_vote_cash")]
        public Int32 BaseVoteCash { get; set; }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "UserLevel":
                    UserLevel = value; break;
                case "RequireXp":
                    RequireXp = value; break;
                case "RewardCoin":
                    RewardCoin = value; break;
                case "RewardGem":
                    RewardGem = value; break;
                case "CustomersPerMinute":
                    CustomersPerMinute = value; break;
                case "MaxViewsPerSession":
                    MaxViewsPerSession = value; break;
                case "VideoCashReward":
                    VideoCashReward = value; break;
                case "VideoGemReward":
                    VideoGemReward = value; break;
                case "MaxAssistCap":
                    MaxAssistCap = value; break;
                case "BaseVoteCash":
                    BaseVoteCash = value; break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
            switch (columnName)
            {
                case "ChallengeCashMultiplier":
                    ChallengeCashMultiplier = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
        }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "LevelUpMessage":
                    LevelUpMessage = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }

        public virtual void SetSByte(string columnName, sbyte value)
        {
        }

        public virtual void SetInt16(string columnName, short value)
        {
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
        }

        public virtual void SetUInt32(string columnName, uint value)
        {
        }

        public virtual void SetLong(string columnName, long value)
        {
        }

        public virtual void SetDecimal(string columnName, decimal value)
        {
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

    }

    [Table("mannequin_setting")]
    public class MannequinSetting : IDataAccessObject, IDataSetter
    {
        public const string WhiteList = "white";
        public const string BlackList = "black";
        public const string Category = "category";
        public const string Template = "template";

        public MannequinSetting()
        {
        }

        [PrimaryKey]
        [AutoIncrement]
        [Column("mannequin_setting_id")]
        public Int32 MannequinSettingId { get; set; }

        [Indexed]
        [Column("furniture_id")]
        public Int32 FurnitureId { get; set; }

        [Indexed]
        [Column("list_type")]
        public String ListType { get; set; }

        [Indexed]
        [Column("definition_type")]
        public String DefinitionType { get; set; }

        [Column("definition_id")]
        public Int32 DefinitionId { get; set; }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "MannequinSettingId":
                    MannequinSettingId = value;
                    break;
                case "FurnitureId":
                    FurnitureId = value;
                    break;
                case "DefinitionId":
                    DefinitionId = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
        }

        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
        }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "ListType":
                    ListType = value;
                    break;
                case "DefinitionType":
                    DefinitionType = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }

        public virtual void SetSByte(string columnName, sbyte value)
        {
        }

        public virtual void SetInt16(string columnName, short value)
        {
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
        }

        public virtual void SetUInt32(string columnName, uint value)
        {
        }

        public virtual void SetLong(string columnName, long value)
        {
        }

        public virtual void SetDecimal(string columnName, decimal value)
        {
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

    }

    [Table("manufacturer")]
    public class Manufacturer : IDataAccessObject, IDataSetter
    {
        public const int FloorTileId = 5;
        public const int WallpaperId = 6;

        public Manufacturer()
        {
        }

        [PrimaryKey]
        [Column("manufacturer_id")]
        public Int32 ManufacturerId { get; set; }

        [Column("sprite_name")]
        public String SpriteName { get; set; }

        [Column("display_name")]
        public String DisplayName { get; set; }

        [Column("order")]
        public Int32 Order { get; set; }

        [Column("unlock_level")]
        public Int32 UnlockLevel { get; set; }

        public string ManufacturerImagePath
        {
            get { return string.Format("Images/2x/{0}", ImagePath); }
        }

        public string ManufacturerSmallImagePath
        {
            get { return string.Format("Images/2x/{0}", SmallImagePath); }
        }

        public string ImagePath
        {
            get { return string.Format("Brand/{0}.png", SpriteName); }
        }

        public string SmallImagePath
        {
            get { return string.Format("Brand/{0}_small.png", SpriteName); }
        }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "ManufacturerId":
                    ManufacturerId = value;
                    break;
                case "Order":
                    Order = value;
                    break;
                case "UnlockLevel":
                    UnlockLevel = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
        }

        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
        }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "SpriteName":
                    SpriteName = value;
                    break;
                case "DisplayName":
                    DisplayName = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }

        public virtual void SetSByte(string columnName, sbyte value)
        {
        }

        public virtual void SetInt16(string columnName, short value)
        {
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
        }

        public virtual void SetUInt32(string columnName, uint value)
        {
        }

        public virtual void SetLong(string columnName, long value)
        {
        }

        public virtual void SetDecimal(string columnName, decimal value)
        {
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

    }

    [Table("meta_category")]
    public class MetaCategory : IDataAccessObject, IDataSetter
    {
        public const int FashionId = 1;
        public const int BeautyId = 2;
        public const int FurnitureId = 3;
        public const int WallOrFloorId = 4;
        public const int DisplayId = 5;
        public const int AccessoriesId = 6;

        public MetaCategory()
        {
        }

        [PrimaryKey]
        [Column("meta_category_id")]
        public Int32 MetaCategoryId { get; set; }

        [Column("display_name")]
        public String DisplayName { get; set; }

        [Column("sprite_name")]
        public String SpriteName { get; set; }

        public string ImagePath
        {
            get { return string.Format("MetaCategory/{0}.png", SpriteName); }
        }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "MetaCategoryId":
                    MetaCategoryId = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value)
        {
        }

        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
        }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "DisplayName":
                    DisplayName = value;
                    break;
                case "SpriteName":
                    SpriteName = value;
                    break;
                default:
                    // Let default values from model definition pass through.
                    break;
            }
        }

        public virtual void SetDateTime(string columnName, System.DateTime value)
        {
        }

        public virtual void SetByte(string columnName, byte value)
        {
        }

        public virtual void SetSByte(string columnName, sbyte value)
        {
        }

        public virtual void SetInt16(string columnName, short value)
        {
        }

        public virtual void SetUInt16(string columnName, ushort value)
        {
        }

        public virtual void SetUInt32(string columnName, uint value)
        {
        }

        public virtual void SetLong(string columnName, long value)
        {
        }

        public virtual void SetDecimal(string columnName, decimal value)
        {
        }

        public virtual void SetByteArray(string columnName, byte[] value)
        {
        }

    }

}
