/*
 * Maps one row of user_floor_tile_inventory: how many of one floor tile the user holds, keyed by
 * the tile id. Quantity raises PropertyChanged only when its value changes, while SetInt writes
 * either field directly by property name with no notification, for filling the object from stored
 * data; both paths share the same backing fields.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
    [Table("user_floor_tile_inventory")]
    public class UserFloorTileInventory : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        #region DataContracts

        /// <summary>
        /// This key has no AutoIncrement, so the caller supplies the tile id and each id can have
        /// at most one row; the setter raises no PropertyChanged.
        /// </summary>
        [PrimaryKey]
        [Column("floor_tile_id")]
        public int FloorTileId
        {
            get { return _FloorTileId; }
            set
            {
                if (_FloorTileId == value)
                    return;
                _FloorTileId = value;
            }
        }

        [Column("quantity")]
        public int Quantity
        {
            get { return _Quantity; }
            set
            {
                if (_Quantity == value)
                    return;
                _Quantity = value;
                this.RaisePropertyChanged("Quantity", PropertyChanged);
            }
        }

        #endregion DataContracts
        #region DataSetter

        /// <summary>
        /// Both properties are ints, so this is the only setter with cases; SetInt("Quantity", 3)
        /// stores 3 with no event, while a null name or an unmatched one such as "quantity" changes
        /// nothing.
        /// </summary>
        public virtual void SetInt(String columnName, int value)
        {
            if (columnName == null)
                return;

            switch (columnName)
            {
                case "FloorTileId":
                    _FloorTileId = value;
                    break;
                case "Quantity":
                    _Quantity = value;
                    break;
            }
        }

        /// <summary>
        /// No property has any other type, so this setter and every one below ignore their
        /// arguments.
        /// </summary>
        public virtual void SetFloat(String columnName, float value)
        {
        }

        public virtual void SetDouble(String columnName, double value)
        {
        }

        public virtual void SetBool(String columnName, bool value)
        {
        }

        public virtual void SetString(String columnName, String value)
        {
        }

        public virtual void SetDateTime(String columnName, DateTime value)
        {
        }

        public virtual void SetByte(String columnName, byte value)
        {
        }

        public virtual void SetSByte(String columnName, sbyte value)
        {
        }

        public virtual void SetInt16(String columnName, short value)
        {
        }

        public virtual void SetUInt16(String columnName, ushort value)
        {
        }

        public virtual void SetUInt32(String columnName, uint value)
        {
        }

        public virtual void SetLong(String columnName, long value)
        {
        }

        public virtual void SetDecimal(String columnName, decimal value)
        {
        }

        public virtual void SetByteArray(String columnName, Byte[] value)
        {
        }
        #endregion DataSetter

        #region Backingstore
        private int _FloorTileId;
        private int _Quantity;
        #endregion Backingstore
    }
}
