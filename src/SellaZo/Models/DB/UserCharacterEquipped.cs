/*
 * Maps one row of the user_character_equipped table, linking a user character to one equipment
 * entry of a given type, both for the SQLite attribute mapping and for a loader that fills it
 * column by column. The loader path goes through the Set methods, which write the backing fields
 * directly by property name, so an object filled that way raises no PropertyChanged. Assigning
 * through the properties raises it for every column except the primary key. Only int and string
 * columns exist, so every other typed setter ignores its input.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("user_character_equipped")]
    public class UserCharacterEquipped : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        public UserCharacterEquipped()
        {
        }

        
        /// <summary>
        /// Matches columnName against property names, not the snake_case SQLite column names:
        /// "UserCharacterId" sets the field, while "user_character_id" or any unknown name falls
        /// through and leaves the object unchanged.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "UserCharacterEquippedId":
                    _UserCharacterEquippedId = value;
                    break;
                case "UserCharacterId":
                    _UserCharacterId = value;
                    break;
                case "EquipId":
                    _EquipId = value;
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
        /// EquipType is the only string column; any other name, including null, matches no case and
        /// is ignored.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "EquipType":
                    _EquipType = value;
                    break;
            }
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
        /// Generated by SQLite on insert because of AutoIncrement; its setter, unlike the others,
        /// raises no change notification.
        /// </summary>
        private int _UserCharacterEquippedId;

        [global::SQLite.PrimaryKey, global::SQLite.AutoIncrement]
        [global::SQLite.Column("user_character_equipped_id")]
        public int UserCharacterEquippedId
        {
            get
            {
                return this._UserCharacterEquippedId;
            }
            set
            {
                if (this._UserCharacterEquippedId != value)
                {
                    this._UserCharacterEquippedId = value;
                }
            }
        }

        private int _UserCharacterId;

        [global::SQLite.Indexed]
        [global::SQLite.Column("user_character_id")]
        public int UserCharacterId
        {
            get
            {
                return this._UserCharacterId;
            }
            // Assigning an equal value does nothing, so listeners hear only real changes. The
            // handler is passed the event's current delegate and the literal property name, which
            // must match the property for bound listeners to react.
            set
            {
                if (this._UserCharacterId != value)
                {
                    this._UserCharacterId = value;
                    this.RaisePropertyChanged("UserCharacterId", PropertyChanged);
                }
            }
        }

        private string _EquipType;

        [global::SQLite.Indexed]
        [global::SQLite.Column("equip_type")]
        public string EquipType
        {
            get
            {
                return this._EquipType;
            }
            set
            {
                // String comparison here is by value, so assigning an equal but separate string
                // instance raises nothing.
                if (this._EquipType != value)
                {
                    this._EquipType = value;
                    this.RaisePropertyChanged("EquipType", PropertyChanged);
                }
            }
        }

        private int _EquipId;

        [global::SQLite.Column("equip_id")]
        public int EquipId
        {
            get
            {
                return this._EquipId;
            }
            set
            {
                if (this._EquipId != value)
                {
                    this._EquipId = value;
                    this.RaisePropertyChanged("EquipId", PropertyChanged);
                }
            }
        }
    }
}
