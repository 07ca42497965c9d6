/*
 * Maps one row of the color_tag table: an id, a display name and a colour held as three float
 * components. Values arrive through the IDataAccessObject setters by property name, with one
 * setter per value type. The id goes through SetInt, the components through SetFloat and the name
 * through SetString.
 */
namespace SellaZo.Models.DB
{
using System;

using EvdaFen.Data;
using SQLite;

[Table("color_tag")]
public class ColorTag : IDataAccessObject
{
	#region Properties

	[PrimaryKey]
	[Column("color_tag_id")]
	public int ColorTagId { get; set; }

	[Column("display_name")]
	public string DisplayName { get; set; }

	/// <summary>
	/// The components are stored exactly as loaded. Nothing here scales them or limits their range,
	/// so the data decides their scale.
	/// </summary>
	[Column("red")]
	public float Red { get; set; }

	[Column("green")]
	public float Green { get; set; }

	[Column("blue")]
	public float Blue { get; set; }
	#endregion

	#region IDataSetter Implementation

	public virtual void SetInt(string columnName, int value)
	{
		switch (columnName)
		{
			case "ColorTagId":
				this.ColorTagId = value;
				break;
		}
	}

	/// <summary>
	/// A component sent through SetDouble instead of SetFloat is dropped, since SetDouble ignores
	/// its input.
	/// </summary>
	public virtual void SetFloat(string columnName, float value)
	{
		switch (columnName)
		{
			case "Red":
				this.Red = value;
				break;
			case "Green":
				this.Green = value;
				break;
			case "Blue":
				this.Blue = value;
				break;
		}
	}

	public virtual void SetDouble(string columnName, double value)
	{
	}

	public virtual void SetBool(string columnName, bool value)
	{
	}

	public virtual void SetString(string columnName, string value)
	{
		switch (columnName)
		{
			case "DisplayName":
				this.DisplayName = value;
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
	
	#endregion
}

} // SellaZo.Models.DB
