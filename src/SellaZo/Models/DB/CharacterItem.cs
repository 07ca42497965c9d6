/*
 * Maps one row of the character_item table, which links a character id to an item id. Both ids are
 * indexed, so lookups from either side can use an index. Only integer values are accepted: SetInt
 * fills the three ids by property name, and every other typed setter ignores its input.
 */
namespace SellaZo.Models.DB
{
using System;

using EvdaFen.Data;
using SQLite;

[Table("character_item")]
public class CharacterItem : IDataAccessObject
{
	#region Properties

	/// <summary>
	/// Without AutoIncrement, each link row's key must come with the data.
	/// </summary>
	[PrimaryKey]
	[Column("character_item_id")]
	public int CharacterItemId { get; set; }

	[Indexed]
	[Column("character_id")]
	public int CharacterId { get; set; }

	[Indexed]
	[Column("item_id")]
	public int ItemId { get; set; }

	#endregion

	#region IDataSetter Implementation

	/// <summary>
	/// An unknown or null name matches no case and leaves the row unchanged.
	/// </summary>
	public virtual void SetInt(string columnName, int value)
	{
		switch (columnName)
		{
			case "CharacterItemId":
				this.CharacterItemId = value;
				break;
			case "CharacterId":
				this.CharacterId = value;
				break;
			case "ItemId":
				this.ItemId = value;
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

	#endregion
}

} // SellaZo.Models.DB
