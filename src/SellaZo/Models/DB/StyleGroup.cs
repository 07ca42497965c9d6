/*
 * Maps one row of the style_group table, keyed by StyleGroupId and holding a title, a url, a
 * boolean flag and four country strings. Besides the SQLite attribute mapping, the typed setters
 * let a loader fill each property by name, through the setter that matches its type.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("style_group")]
	public class StyleGroup : IDataAccessObject, IDataSetter
	{
		#region DB mapped propeties

		/// <summary>
		/// There is no AutoIncrement here, unlike the user tables, so the id must come with the
		/// source data.
		/// </summary>
		[PrimaryKey, Column("style_group_id")]
		public int StyleGroupId { get; set; }

		[Column("game_browser")]
		public bool GameBrowser { get; set; }

		[Column("title")]
		public string Title { get; set; }

		[Column("url")]
		public string Url { get; set; }

		[Column("country1")]
		public string Country1 { get; set; }

		[Column("country2")]
		public string Country2 { get; set; }

		[Column("country3")]
		public string Country3 { get; set; }

		[Column("country4")]
		public string Country4 { get; set; }

		#endregion

		#region IDataAccessObject

		virtual public void SetInt(string columnName, int value)
		{
			// StyleGroupId is the only int property, so any other name, including null, is
			// ignored.
			switch (columnName) {
				case "StyleGroupId" : StyleGroupId = value; break;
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
			// GameBrowser is accepted only through SetBool. A loader that passes it through any
			// other typed setter loses the value.
			switch (columnName) {
				case "GameBrowser" : GameBrowser = value; break;
			}
		}

		virtual public void SetString(string columnName, string value)
		{
			// Country1 to Country4 are separate columns, each set independently. A country that is
			// never passed in stays null.
			switch (columnName) {
				case "Title" : Title = value; break;
				case "Url" : Url = value; break;
				case "Country1" : Country1 = value; break;
				case "Country2" : Country2 = value; break;
				case "Country3" : Country3 = value; break;
				case "Country4" : Country4 = value; break;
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
	}
}
