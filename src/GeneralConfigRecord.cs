using UnityEngine;
using LINQtoCSV;

/// <summary>
/// Key and value row for general settings. Values are untyped text that each consumer parses.
/// </summary>
public class GeneralConfigRecord  {

	public GeneralConfigRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Key")]
	public string Key {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Value")]
	public string Value {
		get; set;
	}
}
