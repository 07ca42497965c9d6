/*
 * Stores one row that links a UserFurnitureId to an ItemId in the user_mannequin_worn_item table,
 * keyed by an auto-incremented id. Both link columns are indexed but not unique, so one
 * UserFurnitureId can have many rows and the same pair can appear twice unless callers prevent it.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("user_mannequin_worn_item")]
    public class UserMannequinWornItem : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        private int _UserMannequinWornItemId;
        private int _UserFurnitureId;
        private int _ItemId;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Names are matched against the three property names; an unknown name is ignored silently,
        /// and loaded values raise no change events.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case nameof(UserMannequinWornItemId):
                    _UserMannequinWornItemId = value;
                    break;
                case nameof(UserFurnitureId):
                    _UserFurnitureId = value;
                    break;
                case nameof(ItemId):
                    _ItemId = value;
                    break;
            }
        }

        /// <summary>
        /// No columns of this or the later types exist, so each of these typed setters drops its
        /// value.
        /// </summary>
        public virtual void SetFloat(string columnName, float value)
        {
        }

        public virtual void SetDouble(string columnName, double value)
        {
        }

        public virtual void SetBool(string columnName, bool value)
        {
        }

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

        /// <summary>
        /// SQLite assigns this key on insert; unlike the two link columns, its setter raises no
        /// PropertyChanged.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("user_mannequin_worn_item_id")]
        public int UserMannequinWornItemId
        {
            get => _UserMannequinWornItemId;
            set
            {
                if (_UserMannequinWornItemId == value)
                    return;
                _UserMannequinWornItemId = value;
            }
        }


        /// <summary>
        /// Holds the id of a UserFurniture row; no foreign key is declared here, so removing that
        /// furniture row leaves these rows in place unless other code deletes them.
        /// </summary>
        [Indexed, Column("user_furniture_id")]
        public int UserFurnitureId
        {
            get => _UserFurnitureId;
            set
            {
                if (_UserFurnitureId == value)
                    return;
                _UserFurnitureId = value;
                this.RaisePropertyChanged(nameof(this.UserFurnitureId), this.PropertyChanged);
            }
        }


        /// <summary>
        /// Indexed so lookups by ItemId can use the index; the column only stores the id and
        /// nothing here checks that the item exists.
        /// </summary>
        [Indexed, Column("item_id")]
        public int ItemId
        {
            get => _ItemId;
            set
            {
                if (_ItemId == value)
                    return;
                _ItemId = value;
                this.RaisePropertyChanged(nameof(this.ItemId), this.PropertyChanged);
            }
        }
    }
}
