/*
 * Maps one row of the contest_requirement table to an object through sqlite-net attributes, and
 * also lets a row be filled field by field through the IDataSetter methods. Each setter switches
 * on a property name and assigns the matching property. Two nested classes hold string constants
 * for requirement kinds and label kinds. Four [Ignore] properties carry in-memory progress and a
 * list of ContestRequirementContent conditions, and none of them is read from or written to the
 * table.
 */
using SQLite;
using System;
using System.Collections.Generic;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
    [Table("contest_requirement")]
    public class ContestRequirement : IDataAccessObject, IDataSetter
    {
        /// <summary>
        /// The database assigns this key on insert. Rows built through SetInt keep whatever id the
        /// caller passes.
        /// </summary>
        [Column("contest_requirement_id")]
        [PrimaryKey][AutoIncrement]
        public int ContestRequirementId { get; set; }
        /// <summary>
        /// Indexed so that lookups by contest_id avoid a full scan. Many requirement rows can share
        /// one contest.
        /// </summary>
        [Column("contest_id")]
        [Indexed]
        public int ContestId { get; set; }
        [Column("requirement_type")]
        public string RequirementType { get; set; }
        [Column("quantity")]
        public int Quantity { get; set; }
        [Column("need_unique")]
        public bool NeedUnique { get; set; }
        [Column("allow_reuse")]
        public bool AllowReuse { get; set; }
        [Column("dressup_quantity")]
        public int DressupQuantity { get; set; }
        [Column("boutique_id")]
        public int BoutiqueId { get; set; }
        [Column("boutique_id_or")]
        public int BoutiqueIdOr { get; set; }
        [Column("message")]
        public string Message { get; set; }
        [Column("mannequin_id")]
        public int MannequinId { get; set; }
        [Column("meta_category_id")]
        public int MetaCategoryId { get; set; }
        [Column("meta_category_id_or")]
        public int MetaCategoryIdOr { get; set; }
        
        /// <summary>
        /// These are plain string constants rather than an enum, so nothing in this class rejects
        /// other values. Comparison is case-sensitive, and Feature's value is all lowercase, so a
        /// match must use exactly that spelling.
        /// </summary>
        public class LabelType
        {
            public const string Brand = "Brand";
            public const string Deal = "Deal";
            public const string Collection = "Collection";
            public const string AwardItem = "AwardItem";
            public const string Type = "Type";
            public const string SpecificItem = "SpecificItem";
            public const string Color = "Color";
            public const string Feature = "feature";
            public const string Furniture = "Furniture";
            public const string FloorTile = "FloorTile";
            public const string Wallpaper = "Wallpaper";
        }

        /// <summary>
        /// The keys are C# property names such as "BoutiqueIdOr", not snake_case column names. An
        /// unknown name falls through the switch and its value is dropped without error.
        /// RequirementType and Message arrive through SetString, and NeedUnique and AllowReuse
        /// through SetBool.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "ContestRequirementId":
                    ContestRequirementId = value;
                    break;
                case "ContestId":
                    ContestId = value;
                    break;
                case "Quantity":
                    Quantity = value;
                    break;
                case "DressupQuantity":
                    DressupQuantity = value;
                    break;
                case "BoutiqueId":
                    BoutiqueId = value;
                    break;
                case "BoutiqueIdOr":
                    BoutiqueIdOr = value;
                    break;
                case "MannequinId":
                    MannequinId = value;
                    break;
                case "MetaCategoryId":
                    MetaCategoryId = value;
                    break;
                case "MetaCategoryIdOr":
                    MetaCategoryIdOr = value;
                    break;
            }
        }
        
        /// <summary>
        /// No float column exists, so this setter and the other empty ones below discard every
        /// call. A new column of one of these types needs a matching case in its setter.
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
                case "NeedUnique":
                    NeedUnique = value;
                    break;
                case "AllowReuse":
                    AllowReuse = value;
                    break;
            }
        }
        
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "RequirementType":
                    RequirementType = value;
                    break;
                case "Message":
                    Message = value;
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
        /// [Ignore] keeps the four properties below out of the table. They start at 0, false and
        /// null, and no code in this class sets them.
        /// </summary>
        [Ignore]
        public int FullfillCount { get; set; }
        [Ignore]
        public int DressupFullfillCount { get; set; }
        [Ignore]
        public bool IsMetRequirement { get; set; }
        /// <summary>
        /// Stays null until assigned, so code that iterates it must allow for null. Content rows
        /// point back to their requirement through their own ContestRequirementId.
        /// </summary>
        [Ignore]
        public List<ContestRequirementContent> Conditions { get; set; }
        
        /// <summary>
        /// RequirementType is a free string column, so a stored value outside this list is kept as
        /// it is.
        /// </summary>
        public class ContestRequirementType
        {
            public const string None = "None";
            public const string FashionDressStaff = "FashionDressStaff";
            public const string BoutiqueStockItem = "BoutiqueStockItem";
            public const string BoutiqueDressStaff = "BoutiqueDressStaff";
            public const string BoutiqueFurniture = "BoutiqueFurniture";
            public const string BoutiqueMannequin = "BoutiqueMannequin";
        }
    }
}
