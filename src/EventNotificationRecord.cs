using UnityEngine;
using LINQtoCSV;

/// <summary>
/// Event row. EventDate is kept as a string, so no date parsing or validation happens at load time.
/// </summary>
public class EventNotificationRecord  {

	public EventNotificationRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "EventDate")]
	public string EventDate {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "EventText")]
	public string EventText {
		get; set;
	}
}
