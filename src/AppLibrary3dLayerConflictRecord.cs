/*
 * Maps one CSV row that pairs two 3D layer ids under one conflict id; the three id columns are
 * typed int, so LINQtoCSV parses them on read.
 */
using LINQtoCSV;

public class AppLibrary3dLayerConflictRecord
{
	public AppLibrary3dLayerConflictRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dLayerConflictId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dLayer1Id { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public int AppLibrary3dLayer2Id { get; set; }
	
	
}
