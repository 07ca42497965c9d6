/*
 * Describes one row of a CSV read through LINQtoCSV, mapping its four named columns onto string
 * properties with no conversion or checking.
 */
using LINQtoCSV;

public class CharacterOutfitRecord
{
    public CharacterOutfitRecord() { }
    
	[CsvColumn(CanBeNull = true, Name = "Import")]
    public string Import { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CharacterItemId")]
    public string CharacterItemId { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "CharacterName")]
    public string CharacterName { get; set; }
    
	[CsvColumn(CanBeNull = true, Name = "ItemId")]
    public string ItemId { get; set; }

}
