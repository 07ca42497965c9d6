/*
 * Maps one row of an animation CSV sheet for LINQtoCSV; all four columns are optional strings
 * whose column names match the property names.
 */
using LINQtoCSV;

public class AnimationRecord
{
	public AnimationRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string AnimationId { get; set; }

	
	[CsvColumn (CanBeNull = true, Name = "AssetLibraryAnimationId")]
	public string AssetLibraryAnimationId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string AnimationName { get; set; }
	
}
