/*
 * Maps one CSV row linking a 3D texture id to a 3D layer id, with all three ids read as int
 * columns.
 */
using LINQtoCSV;

public class AppLibrary3dTextureLayerRecord
{
	public AppLibrary3dTextureLayerRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dTextureLayerId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dTextureId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dLayerId { get; set; }
	
	
}
