/*
 * Maps a row of the boutique table for SQLite and can be filled by property name through SetInt
 * and SetString; the other typed setters do nothing. Read-only properties then derive asset paths.
 * Bundle names add a platform suffix to the stored file names. Loading and dress-up screen paths
 * are built from BoutiqueId alone, so they exist even when no screen columns are stored.
 */
using EvdaFen.Data;
using SQLite;
using System;

namespace SellaZo.Models.DB
{
    [Table("boutique")]
    public class Boutique : IDataAccessObject, IDataSetter
    {
        #region Public Methods
        /// <summary>
        /// Keys are property names, not SQL column names; unmatched keys are skipped, leaving the
        /// field at its default.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "BoutiqueId": this.BoutiqueId = value; break;
                case "SizeX": this.SizeX = value; break;
                case "SizeZ": this.SizeZ = value; break;
                case "CustomerCapacity": this.CustomerCapacity = value; break;
                case "UnlockLevel": this.UnlockLevel = value; break;
                case "DefaultWallpaperId": this.DefaultWallpaperId = value; break;
                case "DefaultTileId": this.DefaultTileId = value; break;
                case "StartingCapacity": this.StartingCapacity = value; break;
                case "CapacityCostFactor1": this.CapacityCostFactor1 = value; break;
                case "CapacityCostFactor2": this.CapacityCostFactor2 = value; break;
                case "UnlockCoin": this.UnlockCoin = value; break;
                case "UnlockGem": this.UnlockGem = value; break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }

        /// <summary>
        /// Same keying as SetInt; the two grid fields arrive here as raw strings and are not parsed
        /// by this class.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "BoutiqueName": this.BoutiqueName = value; break;
                case "BoutiqueNameShort": this.BoutiqueNameShort = value; break;
                case "FloorTilePrefab": this.FloorTilePrefab = value; break;
                case "FloorTileBundlePath": this.FloorTileBundlePath = value; break;
                case "DefaultWallpaperIdGrid": this.DefaultWallpaperIdGrid = value; break;
                case "DefaultFloorTileIdGrid": this.DefaultFloorTileIdGrid = value; break;
                case "SceneName": this.SceneName = value; break;
                case "StreamingBundleFilename": this.StreamingBundleFilename = value; break;
                case "ShopStreamingBundleFilename": this.ShopStreamingBundleFilename = value; break;
                case "ShopPrefab": this.ShopPrefab = value; break;
            }
        }

        public virtual void SetDateTime(string columnName, DateTime value) { }
        public virtual void SetByte(string columnName, Byte value) { }
        public virtual void SetSByte(string columnName, SByte value) { }
        public virtual void SetInt16(string columnName, Int16 value) { }
        public virtual void SetUInt16(string columnName, UInt16 value) { }
        public virtual void SetUInt32(string columnName, UInt32 value) { }
        public virtual void SetLong(string columnName, Int64 value) { }
        public virtual void SetDecimal(string columnName, decimal value) { }
        public virtual void SetByteArray(string columnName, Byte[] value) { }
        #endregion
        #region Predefined Fields

        /// <summary>
        /// AutoIncrement primary key; every derived screen path below is built from it.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("boutique_id")]
        public int BoutiqueId { get; set; }

        [Column("boutique_name")]
        public string BoutiqueName { get; set; }

        [Column("boutique_name_short")]
        public string BoutiqueNameShort { get; set; }

        [Column("size_x")]
        public int SizeX { get; set; }

        [Column("size_z")]
        public int SizeZ { get; set; }

        [Column("customer_capacity")]
        public int CustomerCapacity { get; set; }

        [Column("floor_tile_prefab")]
        public string FloorTilePrefab { get; set; }

        [Column("floor_tile_bundle_path")]
        public string FloorTileBundlePath { get; set; }

        [Column("unlock_level")]
        public int UnlockLevel { get; set; }

        [Column("default_wallpaper_id")]
        public int DefaultWallpaperId { get; set; }

        [Column("default_tile_id")]
        public int DefaultTileId { get; set; }

        /// <summary>
        /// Kept as a raw string; this class does not read or validate its contents.
        /// </summary>
        [Column("default_wallpaper_id_grid")]
        public string DefaultWallpaperIdGrid { get; set; }

        [Column("default_floor_tile_id_grid")]
        public string DefaultFloorTileIdGrid { get; set; }

        [Column("scene_name")]
        public string SceneName { get; set; }

        [Column("streaming_bundle_filename")]
        public string StreamingBundleFilename { get; set; }

        [Column("shop_streaming_bundle_filename")]
        public string ShopStreamingBundleFilename { get; set; }

        [Column("shop_prefab")]
        public string ShopPrefab { get; set; }

        /// <summary>
        /// Appends a suffix to the stored name, so "x" gives "x.ios.assetbundle". A null
        /// StreamingBundleFilename yields ".ios.assetbundle" because string.Format writes null as
        /// empty.
        /// </summary>
        public string StreamingBundleIos
        {
            get { return string.Format("{0}.ios.assetbundle", StreamingBundleFilename); }
        }

        /// <summary>
        /// Same base name as StreamingBundleIos with ".ggl" in place of ".ios", so "x" gives
        /// "x.ggl.assetbundle".
        /// </summary>
        public string StreamingBundleGgl
        {
            get { return string.Format("{0}.ggl.assetbundle", StreamingBundleFilename); }
        }

        /// <summary>
        /// Built like StreamingBundleIos but from ShopStreamingBundleFilename, so the shop and the
        /// boutique can use different bundles.
        /// </summary>
        public string ShopStreamingBundleIos
        {
            get { return string.Format("{0}.ios.assetbundle", ShopStreamingBundleFilename); }
        }

        public string ShopStreamingBundleGgl
        {
            get { return string.Format("{0}.ggl.assetbundle", ShopStreamingBundleFilename); }
        }

        /// <summary>
        /// Built on LoadingScreenFileName: for BoutiqueId 3 it gives "Shop/icon/3.etc1.pvr".
        /// </summary>
        public string LoadingScreen
        {
            get { return string.Format("{0}.etc1.pvr", LoadingScreenFileName); }
        }

        /// <summary>
        /// Adds a folder prefix as well as the suffix: for BoutiqueId 3 it gives
        /// "Images/2x/Shop/dressup/3.etc1.pvr".
        /// </summary>
        public string DressupScreen
        {
            get { return string.Format("Images/2x/{0}.etc1.pvr", DressupScreenFileName); }
        }

        /// <summary>
        /// Has no extension; LoadingScreen adds ".etc1.pvr" on top of this.
        /// </summary>
        public string LoadingScreenFileName
        {
            get { return string.Format("Shop/icon/{0}", BoutiqueId); }
        }

        /// <summary>
        /// Has no extension; DressupScreen adds the "Images/2x/" prefix and ".etc1.pvr" suffix on
        /// top of this.
        /// </summary>
        public string DressupScreenFileName
        {
            get { return string.Format("Shop/dressup/{0}", BoutiqueId); }
        }

        [Column("starting_capacity")]
        public int StartingCapacity { get; set; }

        /// <summary>
        /// Stored only; this class does not combine the two cost factors with StartingCapacity.
        /// </summary>
        [Column("capacity_cost_factor_1")]
        public int CapacityCostFactor1 { get; set; }

        [Column("capacity_cost_factor_2")]
        public int CapacityCostFactor2 { get; set; }

        /// <summary>
        /// UnlockCoin and UnlockGem are separate columns set independently through SetInt; nothing
        /// here links them to UnlockLevel.
        /// </summary>
        [Column("unlock_coin")]
        public int UnlockCoin { get; set; }

        [Column("unlock_gem")]
        public int UnlockGem { get; set; }
        #endregion
    }
}
