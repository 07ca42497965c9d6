/*
 * Maps one row of the brand table and derives image paths from its sprite name. A loader fills it
 * through the IDataAccessObject setters, which match property names per value type and ignore
 * anything else. The path properties are computed on each read and not stored.
 */
namespace SellaZo.Models.DB
{
using System;

using EvdaFen.Data;
using SQLite;

[Table("brand")]
public class Brand : IDataAccessObject
{
	#region Properties

	/// <summary>
	/// Without AutoIncrement, brand ids come from the data rather than from SQLite on insert.
	/// </summary>
	[PrimaryKey]
	[Column("brand_id")]
	public int BrandId { get; set; }

	[Column("sprite_name")]
	public string SpriteName { get; set; }

	[Column("display_name")]
	public string DisplayName { get; set; }

	[Column("order")]
	public int Order { get; set; }

	[Column("unlock_level")]
	public int UnlockLevel { get; set; }

	[Indexed]
	[Column("boutique_id")]
	public int BoutiqueId { get; set; }

	[Column("can_dressup")]
	public bool CanDressup { get; set; }

	/// <summary>
	/// Wraps ImagePath in the 2x image folder: a SpriteName of "summer" gives
	/// "Images/2x/Brand/summer.png".
	/// </summary>
	public string BrandImagePath
	{
		get
		{
			return string.Format("Images/2x/{0}", ImagePath);
		}
	}
	
	public string BrandSmallImagePath
	{
		get
		{
			return string.Format("Images/2x/{0}", SmallImagePath);
		}
	}

	public string ImagePath
	{
		get
		{
			return string.Format("Brand/{0}.png", SpriteName);
		}
	}
	
	/// <summary>
	/// Same sprite with a "_small" suffix, e.g. "Brand/summer_small.png"; BrandSmallImagePath adds
	/// the "Images/2x/" prefix to it.
	/// </summary>
	public string SmallImagePath
	{
		get
		{
			return string.Format("Brand/{0}_small.png", SpriteName);
		}
	}
	#endregion

	#region IDataSetter Implementation

	public virtual void SetInt(string columnName, int value)
	{
		switch (columnName)
		{
			case "BrandId":
				this.BrandId = value;
				break;
			case "Order":
				this.Order = value;
				break;
			case "UnlockLevel":
				this.UnlockLevel = value;
				break;
			case "BoutiqueId":
				this.BoutiqueId = value;
				break;
		}
	}

	public virtual void SetFloat(string columnName, float value)
	{
	}

	public virtual void SetDouble(string columnName, double value)
	{
	}

	/// <summary>
	/// CanDressup is the only boolean column and reaches the object only through this setter; a
	/// boolean sent through SetInt is ignored.
	/// </summary>
	public virtual void SetBool(string columnName, bool value)
	{
		switch (columnName)
		{
			case "CanDressup":
				this.CanDressup = value;
				break;
		}
	}

	public virtual void SetString(string columnName, string value)
	{
		switch (columnName)
		{
			case "SpriteName":
				this.SpriteName = value;
				break;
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
