/*
 * Maps one row of the bundle_download_info table, which describes a downloadable asset bundle, and
 * builds per-platform bundle file names from its base FileName. Values arrive through the
 * IDataAccessObject setters by property name and type. Names that match no case are dropped
 * without error.
 */
namespace SellaZo.Models.DB
{
using System;

using EvdaFen.Data;
using SQLite;

[Table("bundle_download_info")]
public class BundleDownloadInfo : IDataAccessObject
{
	#region Properties

	/// <summary>
	/// AutoIncrement makes SQLite assign this key when a row is inserted.
	/// </summary>
	[PrimaryKey]
	[AutoIncrement]
	[Column("bundle_download_info_id")]
	public int BundleDownloadInfoId { get; set; }

	[Column("asset_type")]
	public string AssetType { get; set; }

	[Column("unlock_level")]
	public int UnlockLevel { get; set; }

	[Column("file_name")]
	public string FileName { get; set; }

	[Column("bundle_id")]
	public int BundleId { get; set; }

	[Column("brand")]
	public string Brand { get; set; }

	/// <summary>
	/// Appends the platform suffix to the base name: a FileName of "hats" gives
	/// "hats.ios.assetbundle", and FileNameGgl gives "hats.ggl.assetbundle" for the same row.
	/// </summary>
	public string FileNameIos
	{
		get
		{
			return string.Format("{0}.ios.assetbundle", FileName);
		}
	}

	public string FileNameGgl
	{
		get
		{
			return string.Format("{0}.ggl.assetbundle", FileName);
		}
	}
	#endregion

	#region IDataSetter Implementation

	public virtual void SetInt(string columnName, int value)
	{
		switch (columnName)
		{
			case "BundleDownloadInfoId":
				this.BundleDownloadInfoId = value;
				break;
			case "UnlockLevel":
				this.UnlockLevel = value;
				break;
			case "BundleId":
				this.BundleId = value;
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

	/// <summary>
	/// Brand here holds text, unlike the integer BrandId of the brand table, so it is loaded
	/// through SetString and not SetInt.
	/// </summary>
	public virtual void SetString(string columnName, string value)
	{
		switch (columnName)
		{
			case "AssetType":
				this.AssetType = value;
				break;
			case "FileName":
				this.FileName = value;
				break;
			case "Brand":
				this.Brand = value;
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
