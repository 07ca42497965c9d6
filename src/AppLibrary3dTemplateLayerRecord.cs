/*
 * Maps one CSV row linking a 3D template id to a 3D layer id; the ids are int columns, so
 * LINQtoCSV parses them while reading.
 */
using LINQtoCSV;

public class AppLibrary3dTemplateLayerRecord
{
	public AppLibrary3dTemplateLayerRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dTemplateLayerId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dTemplateId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dLayerId { get; set; }
	
	
}
