/*
 * Maps one row of the boutique_default_furniture table: a piece of furniture, its colour and its
 * placement in a boutique (X and Z position, Y rotation). Most properties raise PropertyChanged
 * from their setters. Rows can be filled in two ways. The SQLite attributes let the sqlite-net
 * mapper read and write the columns, and the IDataAccessObject setters let a loader push values by
 * property name and type. The typed setters write the backing fields directly, so loading a row
 * raises no change events; only later assignments through the properties notify listeners.
 */
namespace SellaZo.Models.DB
{
using System;

using EvdaFen.Data;
using SQLite;

[Table("boutique_default_furniture")]
public class BoutiqueDefaultFurniture : IDataAccessObject, System.ComponentModel.INotifyPropertyChanged
{
	#region Properties

	private int _BoutiqueDefaultFurnitureId;
	/// <summary>
	/// AutoIncrement makes SQLite assign this key on insert, and assigning it in code raises no
	/// PropertyChanged event, unlike the other properties here.
	/// </summary>
	[PrimaryKey]
	[AutoIncrement]
	[Column("boutique_default_furniture_id")]
	public int BoutiqueDefaultFurnitureId
	{
		get
		{
			return _BoutiqueDefaultFurnitureId;
		}
		set
		{
			if (_BoutiqueDefaultFurnitureId != value)
			{
				_BoutiqueDefaultFurnitureId = value;
			}
		}
	}

	private int _FurnitureId;
	[Indexed]
	[Column("furniture_id")]
	public int FurnitureId
	{
		get
		{
			return _FurnitureId;
		}
		set
		{
			// The inequality check means re-assigning the same value raises no event, so listeners
			// only hear real changes; each notifying property below repeats this pattern.
			if (_FurnitureId != value)
			{
				_FurnitureId = value;
				this.RaisePropertyChanged("FurnitureId", PropertyChanged);
			}
		}
	}

	private int _FurnitureColorId;
	[Indexed]
	[Column("furniture_color_id")]
	public int FurnitureColorId
	{
		get
		{
			return _FurnitureColorId;
		}
		set
		{
			if (_FurnitureColorId != value)
			{
				_FurnitureColorId = value;
				this.RaisePropertyChanged("FurnitureColorId", PropertyChanged);
			}
		}
	}

	private float _PositionX;
	[Column("position_x")]
	public float PositionX
	{
		get
		{
			return _PositionX;
		}
		set
		{
			if (_PositionX != value)
			{
				_PositionX = value;
				this.RaisePropertyChanged("PositionX", PropertyChanged);
			}
		}
	}

	private float _PositionZ;
	[Column("position_z")]
	public float PositionZ
	{
		get
		{
			return _PositionZ;
		}
		set
		{
			if (_PositionZ != value)
			{
				_PositionZ = value;
				this.RaisePropertyChanged("PositionZ", PropertyChanged);
			}
		}
	}

	private int _RotationY;
	[Column("rotation_y")]
	public int RotationY
	{
		get
		{
			return _RotationY;
		}
		set
		{
			if (_RotationY != value)
			{
				_RotationY = value;
				this.RaisePropertyChanged("RotationY", PropertyChanged);
			}
		}
	}

	private int _BoutiqueId;
	[Indexed]
	[Column("boutique_id")]
	public int BoutiqueId
	{
		get
		{
			return _BoutiqueId;
		}
		set
		{
			if (_BoutiqueId != value)
			{
				_BoutiqueId = value;
				this.RaisePropertyChanged("BoutiqueId", PropertyChanged);
			}
		}
	}
	#endregion

	#region IDataAccessObject implementation

	/// <summary>
	/// Keys are property names such as "FurnitureId", not column names such as "furniture_id", and
	/// an unmatched name is ignored. Values go straight into the backing fields, skipping both the
	/// equality check and PropertyChanged.
	/// </summary>
	public virtual void SetInt(string columnName, int value)
	{
		switch (columnName)
		{
			case "BoutiqueDefaultFurnitureId":
				this._BoutiqueDefaultFurnitureId = value;
				break;
			case "FurnitureId":
				this._FurnitureId = value;
				break;
			case "FurnitureColorId":
				this._FurnitureColorId = value;
				break;
			case "RotationY":
				this._RotationY = value;
				break;
			case "BoutiqueId":
				this._BoutiqueId = value;
				break;
		}
	}

	/// <summary>
	/// PositionX and PositionZ are the only float columns, so they can only arrive here; sending
	/// them through SetDouble drops them silently.
	/// </summary>
	public virtual void SetFloat(string columnName, float value)
	{
		switch (columnName)
		{
			case "PositionX":
				this._PositionX = value;
				break;
			case "PositionZ":
				this._PositionZ = value;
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

	#region INotifyPropertyChanged support

	public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

	#endregion
}

} // namespace
