/*
 * Maps one row of an achievement CSV sheet for LINQtoCSV to read; every column is a string marked
 * CanBeNull, so empty cells load without error and any numeric parsing is left to the caller.
 */
using LINQtoCSV;

public class AchievementRecord
{
	public AchievementRecord()
	{}

	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Id { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Name { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Description { get; set; }
	
	[CsvColumn (CanBeNull = true)]
	public string ListOrder { get; set; }
	
	[CsvColumn (CanBeNull = true)]
	public string GoogleAchievementId { get; set; }
	
	[CsvColumn (CanBeNull = true)]
	public string TriggerType { get; set; }
	
	[CsvColumn (CanBeNull = true)]
	public string VariableN { get; set; }
	
	
}
