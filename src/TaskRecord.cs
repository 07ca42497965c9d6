/*
 * Describes one row of a task table read with LINQtoCSV. Each property is bound to the column
 * whose header equals its Name, and CanBeNull lets any cell be empty.
 */
using LINQtoCSV;

public class TaskRecord
{
	/// <summary>
	/// The header is Task1Description, not the property name. Renaming the property is harmless,
	/// but changing Name breaks the binding.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="Task1Description")] public string TaskDescription {get;set;}
	[CsvColumn(CanBeNull=true, Name="Import")] public string Import {get;set;}
	[CsvColumn(CanBeNull=true, Name="TaskId")] public string TaskId {get;set;}
	[CsvColumn(CanBeNull=true, Name="TaskCode")] public string TaskCode {get;set;}
	[CsvColumn(CanBeNull=true, Name="PrerequisiteTask")] public string PrerequisiteTask {get;set;}
	[CsvColumn(CanBeNull=true, Name="Type")] public string Type {get;set;}
	[CsvColumn(CanBeNull=true, Name="VariableC")] public string VariableC {get;set;}
	[CsvColumn(CanBeNull=true, Name="VariableD")] public string VariableD {get;set;}
	[CsvColumn(CanBeNull=true, Name="VariableX")] public string VariableX {get;set;}
	[CsvColumn(CanBeNull=true, Name="VariableY")] public string VariableY {get;set;}
	[CsvColumn(CanBeNull=true, Name="VariableS")] public string VariableS {get;set;}
	[CsvColumn(CanBeNull=true, Name="VariableN")] public string VariableN {get;set;}
	[CsvColumn(CanBeNull=true, Name="VariableZ")] public string VariableZ {get;set;}
	/// <summary>
	/// This column is kept as text like every other one, so the gem cost is not parsed here.
	/// </summary>
	[CsvColumn(CanBeNull=true, Name="SkipCostGem")] public string SkipCostGem {get;set;}
}
