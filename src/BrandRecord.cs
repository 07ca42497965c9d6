/*
 * Maps one row of the brand CSV sheet for LINQtoCSV: id, display name, sprite, classification,
 * order, unlock level and a dress-up flag, all as optional strings.
 */
using LINQtoCSV;

public class BrandRecord
{
	public BrandRecord()
	{}


	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string BrandId { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "DisplayName")]
	public string DisplayName { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "SpriteName")]
	public string SpriteName { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "Classification")]
	public string Classification { get; set; }

	
	/// <summary>
	/// Order is text, so sorting brands by it numerically needs parsing first.
	/// </summary>
	[CsvColumn (CanBeNull = true)]
	public string Order { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string CanDressup { get; set; }
	
	
}
