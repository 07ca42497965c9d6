/*
 * Holds one quest event row for LINQtoCSV, with two headers renamed onto clearer property names.
 */
using LINQtoCSV;

public class QuestEventRecord
{
    public QuestEventRecord()
    {

    }
    #region Extract Fields
    [CsvColumn(CanBeNull = true)] public string Import { get; set; }
    /// <summary>
    /// The sheet headers QuestEventID and QuestEvent fill QuestEventId and QuestEventName.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "QuestEventID")] public string QuestEventId { get; set; }
    [CsvColumn(CanBeNull = true, Name = "QuestEvent")] public string QuestEventName { get; set; }
    [CsvColumn(CanBeNull = true)] public string Duration { get; set; }
    #endregion Extract Fields
}
