/*
 * Represents one conflicting pair of 3D layers. It is stored in the app_library_3d_layer_conflict
 * table and exposed through IAppLibrary3DLayerConflict. It can be filled via SetInt by property
 * name. Only the three int ids are settable this way; every other typed setter does nothing.
 */
using EvdaFen.CharacterSystem;
using EvdaFen.Data;
using SQLite;
using System;

namespace SellaZo.Models.DB
{
    [Table("app_library_3d_layer_conflict")]
    public class AppLibrary3DLayerConflict : IDataAccessObject, IDataSetter, IAppLibrary3DLayerConflict
    {
        #region Public Methods
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                // Keys are property names; an unknown key leaves all fields unchanged.
                case "AppLibrary3DLayerConflictId": AppLibrary3DLayerConflictId = value; break;
                case "AppLibrary3DLayer1Id": AppLibrary3DLayer1Id = value; break;
                case "AppLibrary3DLayer2Id": AppLibrary3DLayer2Id = value; break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        public virtual void SetString(string columnName, string value) { }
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

        #region IAppLibrary3DLayerConflict implementation
        /// <summary>
        /// Primary key without AutoIncrement, so the id must be supplied with the row.
        /// </summary>
        [PrimaryKey]
        [Column("app_library_3d_layer_conflict_id")]
        public int AppLibrary3DLayerConflictId { get; set; }

        /// <summary>
        /// Both layer columns are indexed so a lookup can start from either side of the pair.
        /// Nothing here orders the two ids, so a conflict between layers a and b may be stored as
        /// (a, b) or (b, a).
        /// </summary>
        [Indexed]
        [Column("app_library_3d_layer_1_id")]
        public int AppLibrary3DLayer1Id { get; set; }

        [Indexed]
        [Column("app_library_3d_layer_2_id")]
        public int AppLibrary3DLayer2Id { get; set; }
        #endregion
    }
}
