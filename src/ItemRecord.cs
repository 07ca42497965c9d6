using UnityEngine;
using LINQtoCSV;

public class ItemRecord  {

	public ItemRecord () {}
	
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public string Import {
		get; set;
	}
	
	/// <summary>
	/// ItemId and CategoryId are ints, so their cells must hold integers.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ItemId")]
	public int ItemId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "CategoryId")]
	public int CategoryId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "AssetType")]
	public string AssetType {
		get; set;
	}
	
	/// <summary>
	/// The headers spell "3d" in lower case while the properties spell "3D". Binding uses the Name
	/// text, so the header spelling is the one that has to match.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "AppLibrary3dAssetId")]
	public int AppLibrary3DAssetId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "AppLibrary3dTextureId")]
	public int AppLibrary3DTextureId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "AppLibrary3dTemplateId")]
	public int AppLibrary3DTemplateId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "AppLibraryAnimationId")]
	public int AppLibraryAnimationId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "AppLibraryJsonAssetId")]
	public int AppLibraryJsonAssetId {
		get; set;
	}
	
	[CsvColumn(CanBeNull = true, Name = "JsonType")]
	public string JsonType {
		get; set;
	}
	
	/// <summary>
	/// JsonData is stored unparsed. A JSON value containing commas, such as {"a":1,"b":2}, has to
	/// sit inside a quoted CSV field, or its commas split it into extra columns.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "JsonData")]
	public string JsonData {
		get; set;
	}
}
