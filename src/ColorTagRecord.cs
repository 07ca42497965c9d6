/*
 * Maps a CSV row to a colour tag through LINQtoCSV, converting ColorID to int and keeping the name
 * and RGB code as text.
 */
using LINQtoCSV;

public class ColorTagRecord
{
    public ColorTagRecord() { }

    [CsvColumn(CanBeNull = true, Name = "Import")]
    public string Import { get; set; }

    [CsvColumn(CanBeNull = true, Name = "ColorID")]
    public int ColorID { get; set; }

    [CsvColumn(CanBeNull = true, Name = "DisplayName")]
    public string DisplayName { get; set; }

    [CsvColumn(CanBeNull = true, Name = "RGBCode")]
    public string RGBCode { get; set; }
}
