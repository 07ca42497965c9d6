using UnityEngine;
using LINQtoCSV;

/// <summary>
/// One row per country code. The bundle level stays raw text and is parsed by the caller.
/// </summary>
public class CountryBundleLevelRecord  {

	public CountryBundleLevelRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CountryCode")]
	public string CountryCode {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BundleLevelAhead")]
	public string BundleLevelAhead {
		get; set;
	}
}
