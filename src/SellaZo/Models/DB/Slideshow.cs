/*
 * Maps a row of the slideshow table, pairing a slideshow id with a Code string. Only SetInt for
 * SlideshowId and SetString for Code store anything, and every other IDataSetter method drops its
 * value. Names are matched against property names, not column names.
 */
using System;

namespace SellaZo.Models.DB
{
    [SQLite.Table("slideshow")]
    public class Slideshow : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        public Slideshow() { }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "SlideshowId":
                    this.SlideshowId = value;
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        /// <summary>
        /// The case label is the property name "Code", matched case-sensitively, so the column name
        /// "code" would not reach it.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Code":
                    this.Code = value;
                    break;
            }
        }

        public virtual void SetDateTime(string columnName, DateTime value) { }
        public virtual void SetByte(string columnName, byte value) { }
        public virtual void SetSByte(string columnName, sbyte value) { }
        public virtual void SetInt16(string columnName, short value) { }
        public virtual void SetUInt16(string columnName, ushort value) { }
        public virtual void SetUInt32(string columnName, uint value) { }
        public virtual void SetLong(string columnName, long value) { }
        public virtual void SetDecimal(string columnName, decimal value) { }
        public virtual void SetByteArray(string columnName, byte[] value) { }

        #region Database Access Unit original data

        /// <summary>
        /// The id is supplied by the data rather than assigned on insert, since there is no
        /// AutoIncrement.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.Column("slideshow_id")]
        public int SlideshowId { get; set; }

        [SQLite.Column("code")]
        public string Code { get; set; }

        #endregion

    }
}
