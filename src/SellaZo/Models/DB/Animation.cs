/*
 * Maps a row of the animation table for SQLite and can be filled by property name through the
 * IDataSetter methods, of which only SetInt and SetString assign anything. FileName turns the
 * asset-library id into a package path.
 */
using EvdaFen.Data;
using SQLite;
using System;

namespace SellaZo.Models.DB
{
    [Table("animation")]
    public class Animation : IDataAccessObject, IDataSetter
    {
        #region Public Methods
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                // Keys are property names; any other name, including SQL column names, is ignored.
                case "AnimationId": this.AnimationId = value; break;
                case "AssetLibraryAnimationId": this.AssetLibraryAnimationId = value; break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }

        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                // AnimationName is the only string field; every other key falls through
                // unassigned.
                case "AnimationName": AnimationName = value; break;
            }
        }

        /// <summary>
        /// Empty because the class has no fields of this or the remaining types.
        /// </summary>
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
        /// No AutoIncrement, so the key is whatever value is set, either directly or through
        /// SetInt.
        /// </summary>
        [PrimaryKey]
        [Column("animation_id")]
        public int AnimationId { get; set; }

        [Column("animation_name")]
        public string AnimationName { get; set; }

        /// <summary>
        /// Indexed so SQLite can look rows up by this id without scanning the table; FileName
        /// depends on it.
        /// </summary>
        [Indexed]
        [Column("asset_library_animation_id")]
        public int AssetLibraryAnimationId { get; set; }

        /// <summary>
        /// Built from the library id, not AnimationId, so id 12 gives
        /// "3DPackages/Animation/animation.12.solvavo".
        /// </summary>
        public string FileName
        {
            get
            {
                return String.Format("3DPackages/Animation/animation.{0}.solvavo", AssetLibraryAnimationId);
            }
        }
        #endregion
    }
}
