/*
 * Maps a row of the rush_slot table that holds a remaining time in seconds and a gem price for
 * each slot id. Rows are filled through the IDataSetter methods, keyed by property name. Only
 * SetInt does anything, and every other typed setter discards its value.
 */
using System;

namespace SellaZo.Models.DB
{
    [SQLite.Table("rush_slot")]
    public class RushSlot : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        public RushSlot() { }

        public virtual void SetInt(string columnName, int value)
        {
            // Names not matched here are ignored, including the snake_case column names such as
            // "rush_slot_id".
            switch (columnName)
            {
                case "RushSlotId":
                    this.RushSlotId = value;
                    break;
                case "SecondsLeft":
                    this.SecondsLeft = value;
                    break;
                case "RequiredGem":
                    this.RequiredGem = value;
                    break;
            }
        }

        public virtual void SetFloat(string columnName, float value) { }
        public virtual void SetDouble(string columnName, double value) { }
        public virtual void SetBool(string columnName, bool value) { }
        public virtual void SetString(string columnName, string value) { }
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
        /// There is no AutoIncrement, so sqlite-net does not assign the id on insert. Each row must
        /// carry its own id, and a duplicate id is rejected by the primary key.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.Column("rush_slot_id")]
        public int RushSlotId { get; set; }

        [SQLite.Column("seconds_left")]
        public int SecondsLeft { get; set; }

        [SQLite.Column("required_gem")]
        public int RequiredGem { get; set; }

        #endregion
    }
}
