/*
 * Maps one row of the category table, where each row carries a ParentCategoryId, and gives named
 * constants for category ids. SetInt resolves property names through a static dictionary, built on
 * its first call and shared by every instance, and then dispatches on the resulting index. The
 * other typed setters switch on the name directly. While loading, SetInt also forces Bikinis into
 * UI tab group 1, and UITabGroupEnum turns the stored tab number into an enum value.
 */
namespace SellaZo.Models.DB
{
using System;
using System.Collections.Generic;

using EvdaFen.Data;
using SQLite;

[Table("category")]
public class Category : IDataAccessObject
{
	#region Constants

	/// <summary>
	/// These are fixed ids compared against CategoryId, and they are not in ascending order.
	/// Eyeshadow (38) and EyeShadow (58) are two distinct ids that differ only in letter case, so
	/// take care to pick the intended one.
	/// </summary>
	public const int None = 0;
	public const int DressesId = 1;
	public const int TopsId = 2;
	public const int SkirtsId = 3;
	public const int ShortsId = 4;
	public const int ShoesId = 5;
	public const int BagsId = 6;
	public const int CoatsId = 7;
	public const int PantsId = 8;
	public const int PursesId = 9;
	public const int MakeUpId = 13;
	public const int FaceSkinMakeup = 18;
	public const int LensColorId = 14;
	public const int PoseId = 19;
	public const int SkinTone = 16;
	public const int FaceShape = 15;
	public const int Accessory = 20;
	public const int Earrings = 21;
	public const int Glasses = 22;
	public const int HandAccessories = 23;
	public const int Hats = 24;
	public const int Necklaces = 25;
	public const int Jumpsuits = 27;
	public const int Rings = 26;
	public const int Sleepwear = 28;
	public const int Hosiery = 29;
	public const int Gloves = 30;
	public const int Bras = 31;
	public const int Panties = 32;
	public const int Scarves = 33;
	public const int Anklets = 34;
	public const int SkinType = 35;
	public const int Blush = 37;
	public const int Eyeshadow = 38;
	public const int Eyebrows = 39;
	public const int Lips = 40;
	public const int FacialFeatures = 41;
	public const int FacialDeco = 42;
	public const int Eyelashes = 43;
	public const int HeadSkin = 44;
	public const int Bikinis = 45;
	public const int BodyTexture = 46;
	public const int Tattoo = 47;
	public const int Belts = 50;
	public const int Toners = 51;
	public const int Cleansers = 52;
	public const int Serums = 53;
	public const int Moisturizers = 54;
	public const int EyeCreams = 55;
	public const int MakeupRemovers = 56;
	public const int MakeupPacks = 57;
	public const int EyeShadow = 58;
	public const int Foundation = 59;
	public const int BlushAndPowders = 60;
	public const int LipLiners = 61;
	public const int EyeLiners = 62;
	public const int EyebrowPencils = 63;
	public const int Concealers = 64;
	public const int Lipstick = 65;
	public const int LipBalm = 66;
	public const int LipGloss = 67;
	public const int Mascara = 68;
	public const int NailPolish = 69;
	public const int Magazines = 70;
	public const int Models = 71;
	public const int Bracelets = 72;
	public const int Watches = 73;
	public const int Expression = 74;
	public const int Nails = 75;

	/// <summary>
	/// Maps property names to switch indices for SetInt. It stays null until the first SetInt call
	/// on any Category creates it.
	/// </summary>
	private static Dictionary<string, int> _nameToColumnIndexMap;

	#endregion

	#region Properties

	[PrimaryKey]
	[Column("category_id")]
	public int CategoryId { get; set; }

	[Indexed]
	[Column("parent_category_id")]
	public int ParentCategoryId { get; set; }

	[Column("sprite_name")]
	public string SpriteName { get; set; }

	[Column("display_name")]
	public string DisplayName { get; set; }

	[Column("order")]
	public int Order { get; set; }

	[Column("unlock_level")]
	public int UnlockLevel { get; set; }

	[Column("only_for_you")]
	public bool OnlyForYou { get; set; }

	[Column("can_dressup")]
	public bool CanDressup { get; set; }

	[Column("meta_category_id")]
	public int MetaCategoryId { get; set; }

	[Column("dressup_unlock_level")]
	public int DressupUnlockLevel { get; set; }

	[Column("ui_tab_group")]
	public int UITabGroup { get; set; }

	public string CategoryImagePath
	{
		get
		{
			return string.Format("Images/2x/{0}", ImagePath);
		}
	}
	
	public string ImagePath
	{
		get
		{
			return string.Format("Category/{0}.png", SpriteName);
		}
	}

	/// <summary>
	/// Stored numbers 1 to 4 map to FASHION, ACCESSORY, SPECIAL and BEAUTY; any other value, such
	/// as 0 or 5, yields NONE.
	/// </summary>
	public CategoryUITabGroupEnum UITabGroupEnum{
		get{
			switch (UITabGroup){
				case 1:
					return CategoryUITabGroupEnum.FASHION;
				case 2:
					return CategoryUITabGroupEnum.ACCESSORY;
				case 3:
					return CategoryUITabGroupEnum.SPECIAL;
				case 4:
					return CategoryUITabGroupEnum.BEAUTY;
				default:
					return CategoryUITabGroupEnum.NONE;
			}
		}
	}
	#endregion

	#region IDataSetter Implementation

	public virtual void SetInt(string columnName, int value)
	{
		// The map is created once, lazily, and reused by every later call. Its capacity of 7
		// matches the seven int properties it names.
		if (Category._nameToColumnIndexMap == null) {
			Category._nameToColumnIndexMap = new Dictionary<string, int>(7) {
				{ "CategoryId", 0 }, { "ParentCategoryId", 1 }, { "Order", 2 }, { "UnlockLevel", 3 }, { "MetaCategoryId", 4 }, { "DressupUnlockLevel", 5 }, { "UITabGroup", 6 }
			};
		}
		int columnIndex;
		// The null check is needed because Dictionary.TryGetValue throws on a null key. A null or
		// unknown name leaves the object unchanged.
		if (columnName != null && Category._nameToColumnIndexMap.TryGetValue(columnName, out columnIndex))
		{
			switch (columnIndex)
			{
				case 0:
					this.CategoryId = value;
					break;
				case 1:
					this.ParentCategoryId = value;
					break;
				case 2:
					this.Order = value;
					break;
				case 3:
					this.UnlockLevel = value;
					break;
				case 4:
					this.MetaCategoryId = value;
					break;
				case 5:
					this.DressupUnlockLevel = value;
					break;
				case 6:
					// The override only takes effect if CategoryId is already 45 when UITabGroup
					// arrives. If the id is loaded later, or UITabGroup is assigned through the
					// property directly, the stored value stays. Example: a Bikinis row with
					// ui_tab_group 3 ends up with UITabGroup 1, so UITabGroupEnum returns FASHION.
					this.UITabGroup = value;
					// Manual override of Bikinis into tab group 1
					if(CategoryId == Bikinis) {
						UITabGroup = 1;
					}
					break;
			}
		}
	}

	public virtual void SetFloat(string columnName, float value)
	{
	}

	public virtual void SetDouble(string columnName, double value)
	{
	}

	/// <summary>
	/// OnlyForYou and CanDressup are the only booleans. Switching on a null name matches no case,
	/// so it is ignored.
	/// </summary>
	public virtual void SetBool(string columnName, bool value)
	{
		switch (columnName)
		{
			case "OnlyForYou":
				this.OnlyForYou = value;
				break;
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
