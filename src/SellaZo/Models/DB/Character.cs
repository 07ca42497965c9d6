/*
 * Maps one row of the character table: identity and display data, unlock and spawn settings,
 * reward chances, and five occasion/weight pairs. A loader fills it through the IDataAccessObject
 * setters by property name. SetInt looks the name up in a static 22-entry dictionary, built on its
 * first call and shared by all instances, and then switches on the index. The float, bool and
 * string setters switch on the name itself. Thumbnail and CharacterThumbnail build icon paths from
 * CharacterId on every read.
 */
namespace SellaZo.Models.DB
{
using System;
using System.Collections.Generic;

using EvdaFen.Data;
using SQLite;

[Table("character")]
public class Character : IDataAccessObject
{
	#region Constants

	/// <summary>
	/// Named id 1 for comparisons against CharacterId.
	/// </summary>
	public const int YouCharacterId = 1;

	/// <summary>
	/// Property-name-to-index map for SetInt. It stays null until the first SetInt call on any
	/// Character and is then reused.
	/// </summary>
	private static Dictionary<string, int> _nameToColumnIndexMap;
	#endregion

	#region Properties

	[PrimaryKey]
	[Column("character_id")]
	public int CharacterId { get; set; }

	[Indexed]
	[Column("character_type")]
	public string CharacterType { get; set; }

	[Column("name")]
	public string Name { get; set; }

	[Column("display_name")]
	public string DisplayName { get; set; }

	[Indexed]
	[Column("gender")]
	public string Gender { get; set; }

	[Column("unlock_level")]
	public int UnlockLevel { get; set; }

	[Column("examine_bonus")]
	public int ExamineBonus { get; set; }

	[Column("try_bonus")]
	public int TryBonus { get; set; }

	[Column("rank")]
	public int Rank { get; set; }

	/// <summary>
	/// The path is built from the numeric id, not the name: CharacterId 7 gives
	/// "Character/icon/7.png", and CharacterThumbnail prefixes it to make
	/// "Images/2x/Character/icon/7.png".
	/// </summary>
	public string Thumbnail
	{
		get
		{
			return string.Format("Character/icon/{0}.png", CharacterId);
		}
	}

	[Indexed]
	[Column("boutique_id")]
	public int BoutiqueId { get; set; }

	[Column("wait_animation_index")]
	public int WaitAnimationIndex { get; set; }

	[Column("think_animation_index")]
	public int ThinkAnimationIndex { get; set; }

	[Column("spawn_level")]
	public int SpawnLevel { get; set; }

	[Column("spawn_weight")]
	public int SpawnWeight { get; set; }

	[Column("assist_weight")]
	public int AssistWeight { get; set; }

	[Column("start_deactivated")]
	public bool StartDeactivated { get; set; }

	/// <summary>
	/// The chance values and RewardFactor are floats loaded only through SetFloat. No range is
	/// enforced here, so they are stored exactly as the loader supplies them.
	/// </summary>
	[Column("cash_chance")]
	public float CashChance { get; set; }

	[Column("gem_chance")]
	public float GemChance { get; set; }

	[Column("ticket_chance")]
	public float TicketChance { get; set; }

	[Column("xp_chance")]
	public float XPChance { get; set; }

	[Column("reward_factor")]
	public float RewardFactor { get; set; }

	[Column("preferred_occasion_chance")]
	public float PreferredOccasionChance { get; set; }

	/// <summary>
	/// Occasion1 to Occasion5 and Weight1 to Weight5 are separate columns paired by number, and
	/// each is loaded through SetInt under its own name. A sixth pair would need new columns,
	/// properties, dictionary entries and switch cases.
	/// </summary>
	[Column("occasion_1")]
	public int Occasion1 { get; set; }

	[Column("weight_1")]
	public int Weight1 { get; set; }

	[Column("occasion_2")]
	public int Occasion2 { get; set; }

	[Column("weight_2")]
	public int Weight2 { get; set; }

	[Column("occasion_3")]
	public int Occasion3 { get; set; }

	[Column("weight_3")]
	public int Weight3 { get; set; }

	[Column("occasion_4")]
	public int Occasion4 { get; set; }

	[Column("weight_4")]
	public int Weight4 { get; set; }

	[Column("occasion_5")]
	public int Occasion5 { get; set; }

	[Column("weight_5")]
	public int Weight5 { get; set; }

	[Column("unlock_quest_id")]
	public int UnlockQuestId { get; set; }

	public string CharacterThumbnail
	{
		get
		{
			return string.Format("Images/2x/{0}", Thumbnail);
		}
	}

	#endregion

	#region IDataSetter Implementation

	public virtual void SetInt(string columnName, int value)
	{
		if (Character._nameToColumnIndexMap == null) {
			// Indices 0 to 21 must match the case labels below one to one, and the capacity of 22
			// matches the entry count. A new int property needs both a new entry here and a new
			// case.
			Character._nameToColumnIndexMap = new Dictionary<string, int>(22) {
				{ "CharacterId", 0 }, { "UnlockLevel", 1 }, { "ExamineBonus", 2 }, { "TryBonus", 3 }, { "Rank", 4 }, { "BoutiqueId", 5 }, { "WaitAnimationIndex", 6 }, 
				{ "ThinkAnimationIndex", 7 }, { "SpawnLevel", 8 }, { "SpawnWeight", 9 }, { "AssistWeight", 10 }, { "Occasion1", 11 }, { "Weight1", 12 }, { "Occasion2", 13 }, 
				{ "Weight2", 14 }, { "Occasion3", 15 }, { "Weight3", 16 }, { "Occasion4", 17 }, { "Weight4", 18 }, { "Occasion5", 19 }, { "Weight5", 20 }, { "UnlockQuestId", 21 }
			};
		}
		int columnIndex;
		// TryGetValue would throw on a null key, hence the null check. An unknown name, or a name
		// sent to the wrong typed setter, changes nothing.
		if (columnName != null && Character._nameToColumnIndexMap.TryGetValue(columnName, out columnIndex))
		{
			switch (columnIndex)
			{
				case 0:
					this.CharacterId = value;
					break;
				case 1:
					this.UnlockLevel = value;
					break;
				case 2:
					this.ExamineBonus = value;
					break;
				case 3:
					this.TryBonus = value;
					break;
				case 4:
					this.Rank = value;
					break;
				case 5:
					this.BoutiqueId = value;
					break;
				case 6:
					this.WaitAnimationIndex = value;
					break;
				case 7:
					this.ThinkAnimationIndex = value;
					break;
				case 8:
					this.SpawnLevel = value;
					break;
				case 9:
					this.SpawnWeight = value;
					break;
				case 10:
					this.AssistWeight = value;
					break;
				case 11:
					this.Occasion1 = value;
					break;
				case 12:
					this.Weight1 = value;
					break;
				case 13:
					this.Occasion2 = value;
					break;
				case 14:
					this.Weight2 = value;
					break;
				case 15:
					this.Occasion3 = value;
					break;
				case 16:
					this.Weight3 = value;
					break;
				case 17:
					this.Occasion4 = value;
					break;
				case 18:
					this.Weight4 = value;
					break;
				case 19:
					this.Occasion5 = value;
					break;
				case 20:
					this.Weight5 = value;
					break;
				case 21:
					this.UnlockQuestId = value;
					break;
			}
		}
	}

	/// <summary>
	/// Six float columns arrive here. A float value sent to SetDouble instead is dropped, because
	/// that setter does nothing.
	/// </summary>
	public virtual void SetFloat(string columnName, float value)
	{
		switch (columnName)
		{
			case "CashChance":
				this.CashChance = value;
				break;
			case "GemChance":
				this.GemChance = value;
				break;
			case "TicketChance":
				this.TicketChance = value;
				break;
			case "XPChance":
				this.XPChance = value;
				break;
			case "RewardFactor":
				this.RewardFactor = value;
				break;
			case "PreferredOccasionChance":
				this.PreferredOccasionChance = value;
				break;
		}
	}

	public virtual void SetDouble(string columnName, double value)
	{
	}

	public virtual void SetBool(string columnName, bool value)
	{
		switch (columnName)
		{
			case "StartDeactivated":
				this.StartDeactivated = value;
				break;
		}
	}

	/// <summary>
	/// CharacterType and Gender are indexed text columns. The string switch compares ordinally, so
	/// the name must match the property name's letter case exactly.
	/// </summary>
	public virtual void SetString(string columnName, string value)
	{
		switch (columnName)
		{
			case "CharacterType":
				this.CharacterType = value;
				break;
			case "Name":
				this.Name = value;
				break;
			case "DisplayName":
				this.DisplayName = value;
				break;
			case "Gender":
				this.Gender = value;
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
