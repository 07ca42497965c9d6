using UnityEngine;
using LINQtoCSV;

public class ManufacturerRecord  {

	public ManufacturerRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ManufacturerId")]
	public string ManufacturerId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "DisplayName")]
	public string DisplayName {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "SpriteName")]
	public string SpriteName {
		get; set;
	}
	
	/// <summary>
	/// Order is a string, so compared as text, "10" sorts before "2".
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Order")]
	public string Order {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel {
		get; set;
	}
}
