using UnityEngine;
using LINQtoCSV;

public class ExpandBoutiqueRecord  {

	public ExpandBoutiqueRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "ExpandBoutiqueId")]
	public string ExpandBoutiqueId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BoutiqueId")]
	public string BoutiqueId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BoutiqueName")]
	public string BoutiqueName {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BoutiqueLevel")]
	public string BoutiqueLevel {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "BoutiquePrefab")]
	public string BoutiquePrefab {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CoinCost")]
	public string CoinCost {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "GemCost")]
	public string GemCost {
		get; set;
	}
	
	/// <summary>
	/// SizeX and SizeY are independent text columns. Nothing in this class ties them to
	/// TilesAtThisLevel or WallsAtThisLevel.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "SizeX")]
	public string SizeX {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "SizeY")]
	public string SizeY {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "UnlockLevel")]
	public string UnlockLevel {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "TilesAtThisLevel")]
	public string TilesAtThisLevel {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "WallsAtThisLevel")]
	public string WallsAtThisLevel {
		get; set;
	}
}
