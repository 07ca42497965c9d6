/*
 * Maps a row of the slot table, tying a slot to a boutique and giving the coin cost, gem cost and
 * level needed to unlock it. All five columns are ints, so SetInt is the only IDataSetter method
 * that stores anything. Names are matched by property name, and unknown names are ignored.
 */
using System;

namespace SellaZo.Models.DB
{

    [SQLite.Table("slot")]
    public class Slot : EvdaFen.Data.IDataAccessObject, SQLite.IDataSetter
    {
        public Slot() { }

        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "SlotId":
                    this.SlotId = value;
                    break;
                case "BoutiqueId":
                    this.BoutiqueId = value;
                    break;
                case "UnlockCoinCost":
                    this.UnlockCoinCost = value;
                    break;
                case "UnlockGemCost":
                    this.UnlockGemCost = value;
                    break;
                case "UnlockLevel":
                    this.UnlockLevel = value;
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
        /// SlotId has no AutoIncrement, so every row must bring its own id.
        /// </summary>
        [SQLite.PrimaryKey]
        [SQLite.Column("slot_id")]
        public int SlotId { get; set; }

        /// <summary>
        /// BoutiqueId is indexed so all slots for one boutique can be found without a full table
        /// scan.
        /// </summary>
        [SQLite.Indexed]
        [SQLite.Column("boutique_id")]
        public int BoutiqueId { get; set; }

        /// <summary>
        /// This class applies no rule linking the coin, gem and level requirements; each is stored
        /// exactly as given.
        /// </summary>
        [SQLite.Column("unlock_coin_cost")]
        public int UnlockCoinCost { get; set; }

        [SQLite.Column("unlock_gem_cost")]
        public int UnlockGemCost { get; set; }


        [SQLite.Column("unlock_level")]
        public int UnlockLevel { get; set; }


        #endregion
    }
}
