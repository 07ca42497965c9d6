/*
 * Holds one set of item filter choices for a dress-up, order or deco view, with a type tag saying
 * which view it belongs to. The constructor fills the shared static time-range table on first use.
 * It then gives each instance its own empty collections and turns every show flag on, so a fresh
 * filter excludes nothing.
 */
using System.Collections.Generic;


/// <summary>
/// A specific FILTER that can be referred among Order/Dresssup/Deco views
/// </summary>
public class FilterParm
{
    /// <summary>
    /// Shared by all instances, this maps a label to {lower, upper} in seconds; for example "1 - 2
    /// h" is {3600, 7200}, and the last range ends at int.MaxValue.
    /// </summary>
    public static Dictionary<string,int[]> TimeRange = new Dictionary<string,int[]>();
    
    public Dictionary<int,string> colorIdDict;
    public Dictionary<int,string> featureIdDict;
    /// <summary>
    /// Per-instance table with the same label-to-seconds shape as TimeRange; it starts empty.
    /// </summary>
    public Dictionary<string,int[]> timeDict;
    public List<string> tattooList;
    public List<int> brandIdList;
    public List<int> categoryIdList;
    public bool showNotOwn;
    public bool showOwned;
    public bool showUsed;
    public bool showNotUsed;
	public bool showQuestItem;
    public bool IsFilteringName;
    public string FilteringName;
    public string SelectedElement;
    public FilterTypeEnum FilterType;
    
    public FilterParm(FilterTypeEnum type)
    {
        FilterType = type;
        // The table is filled only while it is empty, because adding the same labels again with
        // Dictionary.Add would throw on duplicate keys.
        if (TimeRange.Count == 0)
        {
            string[] rangeName = {"0 - 15 m", "15 - 30 m","0.5 - 1 h", "1 - 2 h", "2 - 4 h", "4 - 8 h", "8 - 16 h", "16 - 24 h", "24+ h"};
            TimeRange.Add(rangeName[0], new int[] { 0, 900 } );
            TimeRange.Add(rangeName[1], new int[] { 900, 1800 } );
            TimeRange.Add(rangeName[2], new int[] { 1800, 3600 });
            TimeRange.Add(rangeName[3], new int[] { 3600, 7200 } );
            TimeRange.Add(rangeName[4], new int[] { 7200, 14400 } );
            TimeRange.Add(rangeName[5], new int[] { 14400, 28800 } );
            TimeRange.Add(rangeName[6], new int[] { 28800, 57600 } );
            TimeRange.Add(rangeName[7], new int[] { 57600, 86400 });
            TimeRange.Add(rangeName[8], new int[] { 86400, int.MaxValue } );
        }
        colorIdDict = new Dictionary<int, string>();
        featureIdDict = new Dictionary<int, string>();
        timeDict = new Dictionary<string, int[]>();
        tattooList = new List<string>();
        brandIdList = new List<int>();
        categoryIdList = new List<int>(); 
        showNotOwn = true;
        showOwned = true;
        showQuestItem = true;
        showUsed = true;
        showNotUsed = true;
        IsFilteringName = false;
        FilteringName = string.Empty;
        SelectedElement = string.Empty;
    }

    
	public enum FilterTypeEnum
	{
		NONE = 0,
		DRESS_UP = 1,
		ORDER = 2,
		DECO = 3,
	}

}
