/*
 * Maps one row of an asset-set CSV sheet for LINQtoCSV, holding the set's id, name, brand name,
 * sprite and unlock level as optional strings.
 */
using LINQtoCSV;

public class AssetSetRecord
{
	public AssetSetRecord()
	{}


	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string AssetSetId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Name { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "BrandName")]
	public string BrandName { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "SpriteName")]
	public string SpriteName { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string UnlockLevel { get; set; }
	
	
}
