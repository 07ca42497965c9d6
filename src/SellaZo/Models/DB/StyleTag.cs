/*
 * Maps one row of the style_tag table, linking an object to a tag name with an integer score. The
 * object is named by a type string and an id. Rows are filled by the attribute mapping or by the
 * name-keyed typed setters.
 */
using System;
using EvdaFen.Data;
using SQLite;

namespace SellaZo.Models.DB
{
	[Table("style_tag")]
	public class StyleTag : IDataAccessObject, IDataSetter
	{
		/// <summary>
		/// Nothing in this class converts the ObjectType string into this enum. Its values run from
		/// None = 0 to Furniture = 3.
		/// </summary>
		public enum ObjectTypeEnum : int {
			None = 0,			
			Character = 1,
			Product = 2,
			Furniture = 3,
		}

		#region DB mapped propeties

		[PrimaryKey, Column("style_tag_id")]
		public int StyleTagId { get; set; }

		/// <summary>
		/// ObjectType and TagName are both indexed, so lookups by either column can use an index.
		/// </summary>
		[Indexed,  Column("object_type")]
		public string ObjectType { get; set; }

		[Column("object_id")]
		public int ObjectId { get; set; }

		[Indexed,  Column("tag_name")]
		public string TagName { get; set; }

		[Column("score")]
		public int Score { get; set; }

		#endregion

		#region IDataAccessObject

		virtual public void SetInt(string columnName, int value)
		{
			// Names not listed here, such as ObjectType, are dropped. String columns must go
			// through SetString instead.
			switch (columnName) {
				case "StyleTagId" : StyleTagId = value; break;
				case "ObjectId" : ObjectId = value; break;
				case "Score" : Score = value; break;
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
			switch (columnName) {
				case "ObjectType" : ObjectType = value; break;
				case "TagName" : TagName = value; break;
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
