/*
 * Describes one product behaviour row loaded through LINQtoCSV. Each cell maps by its property
 * name to an optional string, so animation names, flags and spawn transform values all come in
 * unparsed.
 */
using LINQtoCSV;

public class ProductBehaviourRecord
{
    public ProductBehaviourRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    [CsvColumn(CanBeNull = true)] public string ProductBehaviourId { get; set; }
    [CsvColumn(CanBeNull = true)] public string BehaviourName { get; set; }
    /// <summary>
    /// The two sold-furniture columns are fixed numbered slots, so a third type would need a new
    /// property and a matching header.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string SoldFurnitureType1 { get; set; }
    [CsvColumn(CanBeNull = true)] public string SoldFurnitureType2 { get; set; }
    [CsvColumn(CanBeNull = true)] public string PickUpAnimation { get; set; }
    [CsvColumn(CanBeNull = true)] public string PickUpEquipProps { get; set; }
    [CsvColumn(CanBeNull = true)] public string HoldAnimation { get; set; }
    [CsvColumn(CanBeNull = true)] public string IsSpawnProduct { get; set; }
    [CsvColumn(CanBeNull = true)] public string SpawnPropsType { get; set; }
    [CsvColumn(CanBeNull = true)] public string SpawnLocator { get; set; }
    /// <summary>
    /// The offset, rotation and scale cells each land in a single string, so any value made of
    /// several parts stays unsplit in this record.
    /// </summary>
    [CsvColumn(CanBeNull = true)] public string SpawnOffset { get; set; }
    [CsvColumn(CanBeNull = true)] public string SpawnRotationOffset { get; set; }
    [CsvColumn(CanBeNull = true)] public string SpawnScale { get; set; }
    [CsvColumn(CanBeNull = true)] public string OnFurnitureScale { get; set; }
    [CsvColumn(CanBeNull = true)] public string TryFurnitureType { get; set; }
    [CsvColumn(CanBeNull = true)] public string TryBehaviour { get; set; }
    #endregion Extract Fields
}
