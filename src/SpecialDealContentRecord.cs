/*
 * Maps one special-deal content row via LINQtoCSV. Two of its headers are long literal texts bound
 * with Name.
 */
using System;
using LINQtoCSV;

public class SpecialDealContentRecord
{
    public SpecialDealContentRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    /// <summary>
    /// The header text includes the embedded double quotes and the slash, so the sheet's header
    /// must match it exactly.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "ContentType(\"SpecialDeal\"/\"VIP\")")] public string ContentType { get; set; }
    /// <summary>
    /// The one column headed DealId/VIPLevel fills DealId.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "DealId/VIPLevel")] public string DealId { get; set; }
    [CsvColumn(CanBeNull = true)] public string Type { get; set; }
    [CsvColumn(CanBeNull = true)] public string UnlockId { get; set; }
    [CsvColumn(CanBeNull = true)] public string Qty { get; set; }
    #endregion Extract Fields
}
