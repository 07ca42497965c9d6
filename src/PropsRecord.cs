/*
 * Maps one props row from a CSV sheet via LINQtoCSV. Up to four type and resource-path pairs are
 * carried as separate numbered columns, and every value is optional text matched by its property
 * name.
 */
using LINQtoCSV;

public class PropsRecord
{
    public PropsRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsId { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsName { get; set; }
    [CsvColumn(CanBeNull = true)] public string MetaCategory { get; set; }
    [CsvColumn(CanBeNull = true)] public string CategoryId { get; set; }
    [CsvColumn(CanBeNull = true)] public string Brand { get; set; }
    [CsvColumn(CanBeNull = true)] public string DisplayGraphicsResourcePath { get; set; }
    /// <summary>
    /// Type and resource path go together by suffix number: PropsType1 belongs with
    /// PropsResourcePath1, and so on through 4. An empty pair simply stays null.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string PropsType1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsResourcePath1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsType2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsResourcePath2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsType3 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsResourcePath3 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsType4 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PropsResourcePath4 { get; set; }
    /// <summary>
    /// The color cell is one string however many colors it lists, so this record does no splitting.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string PropsColors { get; set; }
    
    #endregion Extract Fields
}
