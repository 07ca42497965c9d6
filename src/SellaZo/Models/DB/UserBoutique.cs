/*
 * Maps one row of the user_boutique table and reports edits to its properties through
 * INotifyPropertyChanged. Each property keeps a private backing field. Its public setter returns
 * early when the value is unchanged, and otherwise stores the value and calls
 * RaisePropertyChanged. The id is the exception and never raises. The IDataSetter methods write
 * the backing fields directly, so filling an object from data raises no change events.
 */
using System;
using System.ComponentModel;
using SQLite;
using EvdaFen.Data;

namespace SellaZo.Models.DB
{
	[Table("user_boutique")]
	public class UserBoutique : IDataAccessObject, IDataSetter, INotifyPropertyChanged
	{
		#region DB mapped properties

		private int _UserBoutiqueId;
		[PrimaryKey, AutoIncrement, Column("user_boutique_id")]
		public int UserBoutiqueId
		{ 
			get { 
				return _UserBoutiqueId; 
			} 
			set { 
				// The id setter skips notification, so only changes to the other columns reach
				// PropertyChanged listeners.
				if (_UserBoutiqueId == value) {
					return;
				}
				
				_UserBoutiqueId = value;
			} 
		}

		private int _BoutiqueId;
		[Indexed, Column("boutique_id")]
		public int BoutiqueId
		{ 
			get { 
				return _BoutiqueId; 
			} 
			set { 
				// Equal values return before the event: setting BoutiqueId from 3 to 3 raises
				// nothing, while 3 to 4 raises one event.
				if (_BoutiqueId == value) {
					return;
				}
				
				_BoutiqueId = value;
				// The event field is passed in at call time, so the extension method receives the
				// current handler list. That list is null when nobody has subscribed.
				this.RaisePropertyChanged("BoutiqueId", PropertyChanged);
			} 
		}

		private string _WallpaperIdGrid;
		[Column("wallpaper_id_grid")]
		public string WallpaperIdGrid
		{ 
			get { 
				return _WallpaperIdGrid; 
			} 
			set { 
				// String == compares content, so assigning a different string instance with the
				// same text raises no event.
				if (_WallpaperIdGrid == value) {
					return;
				}
				
				_WallpaperIdGrid = value;
				this.RaisePropertyChanged("WallpaperIdGrid", PropertyChanged);
			} 
		}

		private string _FloorTileIdGrid;
		[Column("floor_tile_id_grid")]
		public string FloorTileIdGrid
		{ 
			get { 
				return _FloorTileIdGrid; 
			} 
			set { 
				if (_FloorTileIdGrid == value) {
					return;
				}
				
				_FloorTileIdGrid = value;
				this.RaisePropertyChanged("FloorTileIdGrid", PropertyChanged);
			} 
		}

		private int _RackCapacity;
		[Column("rack_capacity")]
		public int RackCapacity
		{ 
			get { 
				return _RackCapacity; 
			} 
			set { 
				if (_RackCapacity == value) {
					return;
				}
				
				_RackCapacity = value;
				this.RaisePropertyChanged("RackCapacity", PropertyChanged);
			} 
		}

		private int _TableCapacity;
		[Column("table_capacity")]
		public int TableCapacity
		{ 
			get { 
				return _TableCapacity; 
			} 
			set { 
				if (_TableCapacity == value) {
					return;
				}
				
				_TableCapacity = value;
				this.RaisePropertyChanged("TableCapacity", PropertyChanged);
			} 
		}

		private int _BoutiqueLevel;
		[Column("boutique_level")]
		public int BoutiqueLevel
		{ 
			get { 
				return _BoutiqueLevel; 
			} 
			set { 
				if (_BoutiqueLevel == value) {
					return;
				}
				
				_BoutiqueLevel = value;
				this.RaisePropertyChanged("BoutiqueLevel", PropertyChanged);
			} 
		}

		#endregion

		#region IDataAccessObject

		virtual public void SetInt(string columnName, int value)
		{
			switch (columnName) {
				// Writes the backing fields to bypass the setters, so loading never raises
				// PropertyChanged and never runs the equality check.
				case "UserBoutiqueId" : _UserBoutiqueId = value; break;
				case "BoutiqueId" : _BoutiqueId = value; break;
				case "RackCapacity" : _RackCapacity = value; break;
				case "TableCapacity" : _TableCapacity = value; break;
				case "BoutiqueLevel" : _BoutiqueLevel = value; break;
			}
		}

		virtual public void SetFloat(string columnName, float value)
		{
		}

		virtual public void SetDouble(string columnName, double value)
		{
		}

		virtual public void SetBool(string columnName, bool value)
		{
		}

		virtual public void SetString(string columnName, string value)
		{
			switch(columnName) {
				// Only the two grid properties arrive as strings; unknown names are ignored.
				case "WallpaperIdGrid" : _WallpaperIdGrid = value; break;
				case "FloorTileIdGrid" : _FloorTileIdGrid = value; break;
			}		
		}

		virtual public void SetDateTime(string columnName, DateTime value)
		{
		}

		virtual public void SetByte(string columnName, byte value)
		{
		}

		virtual public void SetSByte(string columnName, sbyte value)
		{
		}

		virtual public void SetInt16(string columnName, Int16 value)
		{
		}

		virtual public void SetUInt16(string columnName, UInt16 value)
		{
		}

		virtual public void SetUInt32(string columnName, UInt32 value)
		{
		}

		virtual public void SetLong(string columnName, Int64 value)
		{
		}

		virtual public void SetDecimal(string columnName, Decimal value)
		{
		}

		virtual public void SetByteArray(string columnName, byte[] value)
		{
		}

		#endregion

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Handlers see only changes made through the public setters, never values written by the
		/// IDataSetter methods.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
