/*
 * Holds one row of a mystery-set content sheet as LINQtoCSV reads it. Each cell is kept as
 * unparsed text, and an empty cell is accepted. Since no column sets Name, each header must equal
 * its property name.
 */
using LINQtoCSV;

public class MysterySetContentRecord
{
    /// <summary>
    /// LINQtoCSV creates each row object through a public parameterless constructor, so this one
    /// has to stay.
    /// </summary>
    public MysterySetContentRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string MysterySetContentId { get; set; }
    [CsvColumn(CanBeNull = true)] public string MysterySetId { get; set; }
    [CsvColumn(CanBeNull = true)] public string ContentTypeName { get; set; }
    [CsvColumn(CanBeNull = true)] public string ContentId { get; set; }
    [CsvColumn(CanBeNull = true)] public string TicketCost { get; set; }
    [CsvColumn(CanBeNull = true)] public string Quantity { get; set; }
    #endregion Extract Fields
}
