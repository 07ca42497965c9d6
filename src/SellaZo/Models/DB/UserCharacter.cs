/*
 * Maps one row of the user_character table, tying a row id to a CharacterId, and reports
 * CharacterId changes through INotifyPropertyChanged. Loading through SetInt writes the backing
 * fields directly, so it raises no events. Nothing here sets the ignored Character property.
 */
using System;
using System.ComponentModel;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("user_character")]
	public class UserCharacter : IDataAccessObject, IDataSetter, INotifyPropertyChanged
	{
		#region DB mapped properties

		private int _UserCharacterId;
		[PrimaryKey, AutoIncrement, Column("user_character_id")]
		public int UserCharacterId
		{ 
			get { 
				return _UserCharacterId; 
			} 
			set { 
				// An unchanged id returns early. Like the boutique id, this id never raises
				// PropertyChanged.
				if (_UserCharacterId == value) {
					return;
				}
				
				_UserCharacterId = value;
			} 
		}

		private int _CharacterId;
		[Indexed, Column("character_id")]
		public int CharacterId
		{ 
			get { 
				return _CharacterId; 
			} 
			set { 
				// Only a real change, such as 7 to 8, stores the value and raises one event named
				// CharacterId.
				if (_CharacterId == value) {
					return;
				}
				
				_CharacterId = value;
				this.RaisePropertyChanged("CharacterId", PropertyChanged);
			} 
		}

		#endregion

		#region Other properties

		// Not saved in database (see [Ignore] attribute)
		[Ignore]
		public Character Character { get; set; }
		#endregion

		#region IDataAccessObject

		virtual public void SetInt(string columnName, int value)
		{
			// Sets the backing fields directly, so a freshly loaded object has fired no change
			// events.
			switch (columnName) {
				case "UserCharacterId" : _UserCharacterId = value; break;
				case "CharacterId" : _CharacterId = value; break;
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

		/// <summary>
		/// There are no string columns, so every name is ignored.
		/// </summary>
		virtual public void SetString(string columnName, string value)
		{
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

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
