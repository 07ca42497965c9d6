/*
 * Holds one row of a CSV table read through LINQtoCSV, with one string property per named column.
 * Every value, including levels, weights, chances and factors, arrives as raw text and must be
 * parsed by whoever uses it. The attribute's Name, not the property name, picks the column, which
 * matters where the two differ. The five Occasion and Weight columns are flattened into numbered
 * property pairs rather than a collection.
 */
using LINQtoCSV;

public class CharacterRecord
{
    /// <summary>
    /// LINQtoCSV builds each row through this parameterless constructor, so removing it or leaving
    /// only parameterised constructors would stop rows from being read.
    /// </summary>
    public CharacterRecord() { }
    
	[CsvColumn(CanBeNull = true, Name = "Import")]
    public string Import { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CharacterId")]
    public string CharacterId { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CharacterSex")]
    public string CharacterSex { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CharacterName")]
    public string CharacterName { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CharacterDisplayName")]
    public string CharacterDisplayName { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CharacterType")]
    public string CharacterType { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "UnlockLevel")]
    public string UnlockLevel { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "BoutiqueId")]
    public string BoutiqueId { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "ThinkAnimationIndex")]
    public string ThinkAnimationIndex { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "WaitAnimationIndex")]
    public string WaitAnimationIndex { get; set; }
    
	/// <summary>
	/// Reads the CustomerSpawnLevel column, so renaming the property keeps the mapping intact, but
	/// changing Name breaks it.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "CustomerSpawnLevel")]
    public string SpawnLevel { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "SpawnWeight")]
    public string SpawnWeight { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "AssistWeight")]
    public string AssistWeight { get; set; }
    
	/// <summary>
	/// The header text contains a space and a question mark, and the Name string must carry them
	/// for this column to be found.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Starts Deactivated?")]
    public string StartDeactivated { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CashChance")]
    public string CashChance { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "GemChance")]
    public string GemChance { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "TicketChance")]
    public string TicketChance { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "XPChance")]
    public string XPChance { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "RewardFactor")]
    public string RewardFactor { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "PreferredOccasionChance")]
    public string PreferredOccasionChance { get; set; }
    
	/// <summary>
	/// Occasion and Weight are read as five separate numbered pairs, so supporting a sixth needs
	/// two new properties with matching column names.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Occasion1")]
    public string Occasion1 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Weight1")]
    public string Weight1 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Occasion2")]
    public string Occasion2 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Weight2")]
    public string Weight2 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Occasion3")]
    public string Occasion3 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Weight3")]
    public string Weight3 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Occasion4")]
    public string Occasion4 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Weight4")]
    public string Weight4 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Occasion5")]
    public string Occasion5 { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "Weight5")]
    public string Weight5 { get; set; }
}
