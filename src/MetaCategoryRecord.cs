using UnityEngine;
using LINQtoCSV;

public class MetaCategoryRecord  {

	public MetaCategoryRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	/// <summary>
	/// MetaCategoryId is an int, so LINQtoCSV parses the cell as it reads the row.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "MetaCategoryId")]
	public int MetaCategoryId {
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
}
