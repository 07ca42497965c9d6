using UnityEngine;
using LINQtoCSV;

public class MysteryBoxRewardTypeRecord  {

	public MysteryBoxRewardTypeRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Id")]
	public string Id {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Name")]
	public string Name {
		get; set;
	}
	
	/// <summary>
	/// Weight is text, so a value such as 0.25 is not parsed when the row is read.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Weight")]
	public string Weight {
		get; set;
	}
}
