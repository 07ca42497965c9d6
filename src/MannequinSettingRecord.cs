using UnityEngine;
using LINQtoCSV;

public class MannequinSettingRecord  {

	public MannequinSettingRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "FurnitureId")]
	public string FurnitureId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ListType")]
	public string ListType {
		get; set;
	}
	
	/// <summary>
	/// DefinitionType and DefinitionId are independent columns. Nothing here checks that they
	/// agree.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "DefinitionType")]
	public string DefinitionType {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "DefinitionId")]
	public string DefinitionId {
		get; set;
	}
}
