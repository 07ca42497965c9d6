/*
 * Maps expand_boutique. Each row holds one level entry for a boutique: its prefab name, unlock
 * level, coin and gem cost, floor size, and tile and wall counts. Rows are filled either by
 * sqlite-net or through the IDataSetter methods keyed by property name. The unmapped Size property
 * turns the two integer dimensions into a Unity Vector3.
 */
using SQLite;
using System;
using EvdaFen.Data;
using UnityEngine;

namespace SellaZo.Models.DB
{
    [Table("expand_boutique")]
    public class ExpandBoutique : IDataAccessObject, IDataSetter
    {
        /// <summary>
        /// The key is supplied, not AutoIncrement. BoutiqueId is neither indexed nor unique, so
        /// several rows can name the same boutique.
        /// </summary>
        [Column("expand_boutique_id")]
        [PrimaryKey]
        public int ExpandBoutiqueId { get; set; }
        [Column("boutique_id")]
        public int BoutiqueId { get; set; }
        [Column("boutique_level")]
        public int BoutiqueLevel { get; set; }
        /// <summary>
        /// Stored as a plain string. This class does not load or check the prefab it names.
        /// </summary>
        [Column("boutique_prefab")]
        public string BoutiquePrefab { get; set; }
        [Column("unlock_level")]
        public int UnlockLevel { get; set; }
        [Column("coin_cost")]
        public int CoinCost { get; set; }
        [Column("gem_cost")]
        public int GemCost { get; set; }
        /// <summary>
        /// SizeX and SizeY are whole numbers, and Size below places them on the x and z axes.
        /// </summary>
        [Column("size_x")]
        public int SizeX { get; set; }
        [Column("size_y")]
        public int SizeY { get; set; }
        [Column("tiles_at_this_level")]
        public int TilesAtThisLevel { get; set; }
        [Column("walls_at_this_level")]
        public int WallsAtThisLevel { get; set; }

        /// <summary>
        /// Ten integer properties are set here by property name. BoutiquePrefab is the only string
        /// and comes through SetString. Unknown names are skipped without error.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "ExpandBoutiqueId":
                    ExpandBoutiqueId = value;
                    break;
                case "BoutiqueId":
                    BoutiqueId = value;
                    break;
                case "BoutiqueLevel":
                    BoutiqueLevel = value;
                    break;
                case "CoinCost":
                    CoinCost = value;
                    break;
                case "GemCost":
                    GemCost = value;
                    break;
                case "SizeX":
                    SizeX = value;
                    break;
                case "SizeY":
                    SizeY = value;
                    break;
                case "UnlockLevel":
                    UnlockLevel = value;
                    break;
                case "TilesAtThisLevel":
                    TilesAtThisLevel = value;
                    break;
                case "WallsAtThisLevel":
                    WallsAtThisLevel = value;
                    break;
            }
        }
        
        /// <summary>
        /// The remaining typed setters are empty switches, so values of these types are discarded.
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
            }
        }
        
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "BoutiquePrefab":
                    BoutiquePrefab = value;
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
        /// [Ignore] keeps this out of the table. A new Vector3 is built on every read, with y fixed
        /// at 0, so the footprint lies on the XZ plane: SizeX 6 and SizeY 8 give (6, 0, 8). A
        /// change to SizeX or SizeY shows on the next read.
        /// </summary>
        [Ignore]
        public Vector3 Size { get { return new Vector3((float)SizeX, 0f, (float)SizeY); } }
    }
}
