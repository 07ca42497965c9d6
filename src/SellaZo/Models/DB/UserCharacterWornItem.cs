/*
 * Maps one row of user_character_worn_item, pairing a user character with an item, in the same
 * pattern as the equipped table. SQLite attributes define the schema, the Set methods fill backing
 * fields by property name without notifications, and the property setters raise PropertyChanged on
 * real changes except for the key. Only int columns exist, so every non-int setter, string
 * included, does nothing.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("user_character_worn_item")]
    public class UserCharacterWornItem : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        public UserCharacterWornItem()
        {
        }

        
        /// <summary>
        /// Example: SetInt("ItemId", 7) writes 7 to _ItemId with no event, while SetInt("item_id",
        /// 7) matches nothing, because the cases use property names rather than column names.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "UserCharacterWornItemId":
                    _UserCharacterWornItemId = value;
                    break;
                case "UserCharacterId":
                    _UserCharacterId = value;
                    break;
                case "ItemId":
                    _ItemId = value;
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
        /// <summary>
        /// No string column exists here, so every call is ignored.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
        }
        public virtual void SetDateTime(string columnName, DateTime value)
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stays 0 on a new object until SQLite generates it on insert because of AutoIncrement;
        /// changing it raises no notification.
        /// </summary>
        private int _UserCharacterWornItemId;

        [global::SQLite.PrimaryKey, global::SQLite.AutoIncrement]
        [global::SQLite.Column("user_character_worn_item_id")]
        public int UserCharacterWornItemId
        {
            get
            {
                return this._UserCharacterWornItemId;
            }
            set
            {
                if (this._UserCharacterWornItemId != value)
                {
                    this._UserCharacterWornItemId = value;
                }
            }
        }

        private int _UserCharacterId;

        /// <summary>
        /// Indexed so queries filtering on the character can use an index; ItemId is indexed too,
        /// but neither carries a unique attribute, so nothing here stops the same character and
        /// item pair from appearing in two rows.
        /// </summary>
        [global::SQLite.Indexed]
        [global::SQLite.Column("user_character_id")]
        public int UserCharacterId
        {
            get
            {
                return this._UserCharacterId;
            }
            set
            {
                if (this._UserCharacterId != value)
                {
                    this._UserCharacterId = value;
                    this.RaisePropertyChanged("UserCharacterId", PropertyChanged);
                }
            }
        }

        private int _ItemId;

        [global::SQLite.Indexed]
        [global::SQLite.Column("item_id")]
        public int ItemId
        {
            get
            {
                return this._ItemId;
            }
            // Equal values return without assigning or notifying.
            set
            {
                if (this._ItemId != value)
                {
                    this._ItemId = value;
                    this.RaisePropertyChanged("ItemId", PropertyChanged);
                }
            }
        }
    }
}
