using UnityEngine;
using LINQtoCSV;

public class FeatureTagRecord  {

	public FeatureTagRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	/// <summary>
	/// Unlike the other columns, FeatureID is an int, so LINQtoCSV parses it and the cell has to
	/// hold an integer such as 12.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "FeatureID")]
	public int FeatureID {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Icon")]
	public string Icon {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "DisplayName")]
	public string DisplayName {
		get; set;
	}
}
