/*
 * Holds one row of the product_behaviour table, keyed by the same ProductBehaviourId that Product
 * stores, with animation names, spawn settings and furniture types for a behaviour. Values are
 * mapped with SQLite attributes or filled one at a time through the IDataSetter methods, keyed by
 * property name. Unlike Product, these setters ignore names they do not recognise instead of
 * throwing, so a misspelled name silently leaves the field at its default. Four Vector3 properties
 * combine the spawn offset, spawn rotation offset, spawn scale and on-furniture scale from their
 * per-axis columns on every read.
 */
using System;
using UnityEngine;
using SQLite;
using EvdaFen.Data;


namespace SellaZo.Models.DB
{
	/// <summary>
	/// The setters below match property names such as "SpawnOffsetX", not column names like
	/// "spawn_offset_x".
	/// </summary>
	[Table("product_behaviour")]
	public class ProductBehaviour : IDataAccessObject, IDataSetter {
        
        [PrimaryKey]
        [Column("product_behaviour_id")]
        public int ProductBehaviourId { get; set; }
        
        [Column("behaviour_name")]
        public string BehaviourName { get; set; }
        
        /// <summary>
        /// Each of the two sold-furniture slots is stored as both a numeric id and a string. SetInt
        /// fills the ids and SetString fills the names, and nothing in this class keeps a pair
        /// consistent.
        /// </summary>
        [Indexed]
        [Column("sold_furniture_type_id_1")]
        public int SoldFurnitureTypeId1 { get; set; }
        
        [Indexed]
        [Column("sold_furniture_type_1")]
        public string SoldFurnitureType1 { get; set; }
        
        [Indexed]
        [Column("sold_furniture_type_id_2")]
        public int SoldFurnitureTypeId2 { get; set; }
        
        [Indexed]
        [Column("sold_furniture_type_2")]
        public string SoldFurnitureType2 { get; set; }
        
        [Column("pick_up_animation")]
        public string PickUpAnimation { get; set; }
        
        [Column("pick_up_equip_props")]
        public string PickUpEquipProps { get; set; }
        
        [Column("hold_animation")]
        public string HoldAnimation { get; set; }

        /// <summary>
        /// IsSpawnProduct and IsSpawnProps are independent columns, and this class does not stop
        /// both, or neither, from being set.
        /// </summary>
        [Column("is_spawn_product")]
        public bool IsSpawnProduct { get; set; }
        
        [Column("is_spawn_props")]
        public bool IsSpawnProps { get; set; }
        
        [Column("spawn_props_type")]
        public string SpawnPropsType { get; set; }
        
        [Column("spawn_locator")]
        public string SpawnLocator { get; set; }
        
        [Column("spawn_offset_x")]
        public float SpawnOffsetX { get; set; }
        
        [Column("spawn_offset_y")]
        public float SpawnOffsetY { get; set; }
        
        [Column("spawn_offset_z")]
        public float SpawnOffsetZ { get; set; }
        
        [Column("spawn_rotation_offset_x")]
        public float SpawnRotationOffsetX { get; set; }
        
        [Column("spawn_rotation_offset_y")]
        public float SpawnRotationOffsetY { get; set; }
        
        [Column("spawn_rotation_offset_z")]
        public float SpawnRotationOffsetZ { get; set; }
        
        [Column("spawn_scale_x")]
        public float SpawnScaleX { get; set; }
        
        [Column("spawn_scale_y")]
        public float SpawnScaleY { get; set; }
        
        [Column("spawn_scale_z")]
        public float SpawnScaleZ { get; set; }

        [Column("on_furniture_scale_x")]
        public float OnFurnitureScaleX { get; set; }

        [Column("on_furniture_scale_y")]
        public float OnFurnitureScaleY { get; set; }

        [Column("on_furniture_scale_z")]
        public float OnFurnitureScaleZ { get; set; }
        
        /// <summary>
        /// The try furniture type is also stored as an id and a string, set through SetInt and
        /// SetString.
        /// </summary>
        [Indexed]
        [Column("try_furniture_type_id")]
        public int TryFurnitureTypeId { get; set; }
        
        [Indexed]
        [Column("try_furniture_type")]
        public string TryFurnitureType { get; set; }
        
        [Column("try_behaviour")]
        public string TryBehaviour { get; set; }

        /// <summary>
        /// Rebuilt from the three axis columns on each read, with no setter. Adjust the individual
        /// columns; for example, SpawnScaleX, Y and Z of 1, 2 and 1 make SpawnScale (1, 2, 1).
        /// </summary>
        public Vector3 SpawnOffset
        {
            get
            {
                return new Vector3(SpawnOffsetX, SpawnOffsetY, SpawnOffsetZ);
            }
        }

        public Vector3 SpawnRotationOffset
        {
            get
            {
                return new Vector3(SpawnRotationOffsetX, SpawnRotationOffsetY, SpawnRotationOffsetZ);
            }
        }
        
        public Vector3 SpawnScale
        {
            get
            {
                return new Vector3(SpawnScaleX, SpawnScaleY, SpawnScaleZ);
            }
        }

        public Vector3 OnFurnitureScale
        {
            get
            {
                return new Vector3(OnFurnitureScaleX, OnFurnitureScaleY, OnFurnitureScaleZ);
            }
        }

        #region IDataSetter implementation
        /// <summary>
        /// Matching is case-sensitive. Any name not listed, including a column-style name such as
        /// "product_behaviour_id", falls through the switch and leaves every field unchanged.
        /// </summary>
        public virtual void SetInt (string columnName, int value)
        {
            switch(columnName) {
                case "ProductBehaviourId":
                    ProductBehaviourId = value;
                    break;
                case "SoldFurnitureTypeId1":
                    SoldFurnitureTypeId1 = value;
                    break;
                case "SoldFurnitureTypeId2":
                    SoldFurnitureTypeId2 = value;
                    break;
                case "TryFurnitureTypeId":
                    TryFurnitureTypeId = value;
                    break;
            }
        }
        /// <summary>
        /// Covers the twelve float columns behind the four Vector3 properties, and ignores unknown
        /// names in the same way as SetInt.
        /// </summary>
        public virtual void SetFloat (string columnName, float value)
        {
            switch(columnName) {
                case "SpawnOffsetX":
                    SpawnOffsetX = value;
                    break;
                case "SpawnOffsetY":
                    SpawnOffsetY = value;
                    break;
                case "SpawnOffsetZ":
                    SpawnOffsetZ = value;
                    break;
                case "SpawnRotationOffsetX":
                    SpawnRotationOffsetX = value;
                    break;
                case "SpawnRotationOffsetY":
                    SpawnRotationOffsetY = value;
                    break;
                case "SpawnRotationOffsetZ":
                    SpawnRotationOffsetZ = value;
                    break;
                case "SpawnScaleX":
                    SpawnScaleX = value;
                    break;
                case "SpawnScaleY":
                    SpawnScaleY = value;
                    break;
                case "SpawnScaleZ":
                    SpawnScaleZ = value;
                    break;
                case "OnFurnitureScaleX":
                    OnFurnitureScaleX = value;
                    break;
                case "OnFurnitureScaleY":
                    OnFurnitureScaleY = value;
                    break;
                case "OnFurnitureScaleZ":
                    OnFurnitureScaleZ = value;
                    break;
            }
        }
        public virtual void SetDouble (string columnName, double value)
        {
            switch(columnName) {
            }
        }
        /// <summary>
        /// Only the two spawn flags are recognised, and any other name is ignored.
        /// </summary>
        public virtual void SetBool (string columnName, bool value)
        {
            switch(columnName) {
                case "IsSpawnProduct":
                    this.IsSpawnProduct = value;
                    break;
                case "IsSpawnProps":
                    this.IsSpawnProps = value;
                    break;
            }
        }
        /// <summary>
        /// Receives the behaviour name, the animation names, the spawn strings and the
        /// furniture-type names. The matching furniture type ids must still be sent through SetInt.
        /// </summary>
        public virtual void SetString (string columnName, string value)
        {
            switch(columnName) {
                case "BehaviourName":
                    BehaviourName = value;
                    break;
                case "SoldFurnitureType1":
                    this.SoldFurnitureType1 = value;
                    break;
                case "SoldFurnitureType2":
                    this.SoldFurnitureType2 = value;
                    break;
                case "PickUpAnimation":
                    PickUpAnimation = value;
                    break;
                case "PickUpEquipProps":
                    PickUpEquipProps = value;
                    break;
                case "HoldAnimation":
                    HoldAnimation = value;
                    break;
                case "SpawnPropsType":
                    SpawnPropsType = value;
                    break;
                case "SpawnLocator":
                    SpawnLocator = value;
                    break;
                case "TryFurnitureType":
                    TryFurnitureType = value;
                    break;
                case "TryBehaviour":
                    TryBehaviour = value;
                    break;
            }
        }
        public virtual void SetDateTime (string columnName, System.DateTime value)
        {
            switch(columnName) {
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
