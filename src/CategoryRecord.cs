/*
 * Maps one row of the category CSV sheet for LINQtoCSV, covering display data, order, unlock
 * levels, dress-up and UI grouping, all held as optional strings.
 */
using LINQtoCSV;

public class CategoryRecord
{
	public CategoryRecord()
	{}


	[CsvColumn (CanBeNull = true, Name = "Import")]
	public string Import { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string CategoryId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string DisplayName { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string SpriteName { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string Order { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string OnlyForYou { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string CanDressup { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string UnlockLevel { get; set; }

	
	/// <summary>
	/// ParentCategoryId can name another category row's id; the reference is plain text and is not
	/// checked when the row is read.
	/// </summary>
	[CsvColumn (CanBeNull = true)]
	public string ParentCategoryId { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string MetaCategory { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string DressupUnlockLevel { get; set; }

	
	[CsvColumn (CanBeNull = true)]
	public string UITabGroup { get; set; }
}
