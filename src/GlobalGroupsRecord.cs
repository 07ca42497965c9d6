using UnityEngine;
using LINQtoCSV;

public class GlobalGroupsRecord  {

	public GlobalGroupsRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	/// <summary>
	/// The header is matched as the literal "ID" given in Name.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ID")]
	public string ID {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Title")]
	public string Title {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "URL")]
	public string URL {
		get; set;
	}
	
	/// <summary>
	/// Country1 to Country4 are four fixed columns. A fifth country needs a new property with a
	/// matching Name.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Country1")]
	public string Country1 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Country2")]
	public string Country2 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Country3")]
	public string Country3 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Country4")]
	public string Country4 {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "GameBrowser")]
	public string GameBrowser {
		get; set;
	}
}
