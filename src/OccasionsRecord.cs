/*
 * Maps one occasion row from a CSV sheet through LINQtoCSV, keeping every cell as nullable text.
 * Two headers differ from their property names and are bound with Name.
 */
using LINQtoCSV;

public class OccasionsRecord
{
    public OccasionsRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string OccasionID { get; set; }
    [CsvColumn(CanBeNull = true)] public string OccasionName { get; set; }
    [CsvColumn(CanBeNull = true)] public string Level { get; set; }
    /// <summary>
    /// The header text contains a space and a question mark, which no C# identifier can hold, so
    /// Name supplies it verbatim.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Starts Deactivated?")] public string StartsDeactivated { get; set; }
    /// <summary>
    /// The sheet's Boutique header fills BoutiqueId.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Boutique")] public string BoutiqueId { get; set; }
    [CsvColumn(CanBeNull = true)] public string Weight { get; set; }
    [CsvColumn(CanBeNull = true)] public string OccasionRewardFactor { get; set; }
    [CsvColumn(CanBeNull = true)] public string IconRGB { get; set; }
    #endregion Extract Fields
}
