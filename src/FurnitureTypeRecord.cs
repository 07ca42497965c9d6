using UnityEngine;
using LINQtoCSV;

public class FurnitureTypeRecord  {

	public FurnitureTypeRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	/// <summary>
	/// The sheet header is "Id" but the property is FurnitureTypeId. The Name string controls
	/// binding, so it must match the header text, not the property.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Id")]
	public string FurnitureTypeId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Name")]
	public string Name {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "DisplayName")]
	public string DisplayName {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "Order")]
	public string Order {
		get; set;
	}
	
	/// <summary>
	/// ParentFurnitureTypeId is plain text. Nothing in this class checks that it matches any row's
	/// Id.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ParentFurnitureTypeId")]
	public string ParentFurnitureTypeId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "MetaCategory")]
	public string MetaCategory {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "UITabGroup")]
	public string UITabGroup {
		get; set;
	}
	
	/// <summary>
	/// IsStockable is a string, so a flag value is kept exactly as written.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "IsStockable")]
	public string IsStockable {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "StockSound")]
	public string StockSound {
		get; set;
	}
}
