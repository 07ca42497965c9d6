/*
 * Represents one row of user_wallpaper_inventory: how many of a given wallpaper the user holds,
 * keyed by wallpaper id. Changing Quantity through its property raises PropertyChanged so
 * observers can update, while a WallpaperId change raises nothing. The IDataSetter path used for
 * loading writes the backing fields directly, so populating an object never fires change events.
 */
using EvdaFen.Data;
using SQLite;
using System;
using System.ComponentModel;

namespace SellaZo.Models.DB
{
	[Table("user_wallpaper_inventory")]
	public class UserWallpaperInventory : IDataAccessObject, IDataSetter, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        int _WallpaperId;
        int _Quantity;

		[PrimaryKey, Column("wallpaper_id")]
        public int WallpaperId
        {
            get { return _WallpaperId; }
            set
            {
                if (_WallpaperId == value)
                    return;

                _WallpaperId = value;
            }
        }

		[Column("quantity")]
		public int Quantity {
        	get { return _Quantity; }
        	set {
        		// Setting the same quantity returns early, so no event fires for an unchanged
        		// value.
        		if (_Quantity == value)
                    return;

                _Quantity = value;
                (this as IDataAccessObject).RaisePropertyChanged("Quantity", this.PropertyChanged);
        	}
        }
		
		public virtual void SetInt(string columnName, int value)
		{
			// Both cases bypass the property setters. Only the two property names are applied, and
			// every other setter below ignores its input.
			switch (columnName)
			{
				case "WallpaperId":
					this._WallpaperId = value;
					break;
				case "Quantity":
					this._Quantity = value;
					break;
				default:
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
	}
}
