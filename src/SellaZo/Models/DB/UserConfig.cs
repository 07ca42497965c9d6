/*
 * Maps the user_config table, a store of string key and value pairs identified by an autoincrement
 * integer id. Rows can be filled by a loader through SetInt and SetString, which write fields
 * directly and raise nothing, or through the properties, which raise PropertyChanged when Key or
 * Value actually changes.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("user_config")]
    public class UserConfig : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        public UserConfig()
        {
        }

        
        /// <summary>
        /// Only the id is an int column; any other name leaves the object unchanged.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case "UserConfigId":
                    _UserConfigId = value;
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
        /// Key and Value both arrive as strings. Names are compared case-sensitively, so the
        /// lowercase SQLite spellings "key" and "value" are ignored.
        /// </summary>
        public virtual void SetString(string columnName, string value)
        {
            switch (columnName)
            {
                case "Key":
                    _Key = value;
                    break;
                case "Value":
                    _Value = value;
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

        private int _UserConfigId;

        /// <summary>
        /// The integer id, not Key, is the primary key, and Key carries neither an index nor a
        /// unique attribute, so nothing in this class prevents two rows with the same Key.
        /// </summary>
        [global::SQLite.PrimaryKey, global::SQLite.AutoIncrement]
        [global::SQLite.Column("user_config_id")]
        public int UserConfigId
        {
            get
            {
                return this._UserConfigId;
            }
            set
            {
                if (this._UserConfigId != value)
                {
                    this._UserConfigId = value;
                }
            }
        }

        private string _Key;

        [global::SQLite.Column("key")]
        public string Key
        {
            get
            {
                return this._Key;
            }
            // Skipping equal values keeps repeated writes of the same setting from notifying
            // listeners.
            set
            {
                if (this._Key != value)
                {
                    this._Key = value;
                    this.RaisePropertyChanged("Key", PropertyChanged);
                }
            }
        }

        private string _Value;

        [global::SQLite.Column("value")]
        public string Value
        {
            get
            {
                return this._Value;
            }
            // A null Value and an empty string differ under this comparison, so switching between
            // them raises a notification.
            set
            {
                if (this._Value != value)
                {
                    this._Value = value;
                    this.RaisePropertyChanged("Value", PropertyChanged);
                }
            }
        }
    }
}
