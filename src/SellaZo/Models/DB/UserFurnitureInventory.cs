/*
 * Stores a quantity per furniture id in the user_furniture_inventory table, one row per
 * FurnitureId. FurnitureId is the primary key without AutoIncrement, so the caller supplies it,
 * and a second row with the same id breaks the key constraint. SetInt fills fields by property
 * name during loads without notifications, and only the Quantity setter raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("user_furniture_inventory")]
    public class UserFurnitureInventory : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        private int _FurnitureId;
        private int _Quantity;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Matching is case-sensitive against property names, so "Quantity" is set while the column
        /// name "quantity" falls through and is ignored; no PropertyChanged is raised either way.
        /// </summary>
        public virtual void SetInt(string columnName, int value)
        {
            switch (columnName)
            {
                case nameof(FurnitureId):
                    _FurnitureId = value;
                    break;
                case nameof(Quantity):
                    _Quantity = value;
                    break;
            }
        }

        /// <summary>
        /// No columns of this or the other remaining types exist here, so each of these typed
        /// setters discards its value.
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

        [PrimaryKey, Column("furniture_id")]
        public int FurnitureId
        {
            get => _FurnitureId;
            set
            {
                // Changing the key raises no PropertyChanged; only Quantity notifies listeners.
                if (_FurnitureId == value)
                    return;
                _FurnitureId = value;
            }
        }


        [Column("quantity")]
        public int Quantity
        {
            get => _Quantity;
            set
            {
                if (_Quantity == value)
                    return;
                _Quantity = value;
                this.RaisePropertyChanged(nameof(this.Quantity), this.PropertyChanged);
            }
        }
        
    }
}
