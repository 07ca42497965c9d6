using UnityEngine;
using LINQtoCSV;

/// <summary>
/// Maps a customer name id to its name. Both are text, so ids are compared as strings.
/// </summary>
public class CustomerNameRecord  {

	public CustomerNameRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CustomerNameId")]
	public string CustomerNameId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CustomerName")]
	public string CustomerName {
		get; set;
	}
}
