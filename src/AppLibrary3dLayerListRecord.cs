/*
 * Maps one CSV row describing a 3D layer for LINQtoCSV: its id, name and render queue, all kept as
 * optional strings.
 */
using LINQtoCSV;

public class AppLibrary3dLayerListRecord
{
	public AppLibrary3dLayerListRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string AppLibrary3dLayerId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string LayerName { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string RenderQueue { get; set; }
	
	
}
