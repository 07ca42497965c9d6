/*
 * Declares a flat row type for LINQtoCSV: each public string property is bound to one spreadsheet
 * column by the Name in its CsvColumn attribute, so a CsvContext read produces one instance per
 * data line with each cell's text copied into the matching property. The columns fall into three
 * runs: contest-wide settings (type, title, timing, voting limits, rewards, unlock costs, display
 * options), then four requirement blocks numbered 1 to 4 that repeat the same columns with only
 * the digit changed, then five Feature and three Color columns. Every property is typed String and
 * every column is marked CanBeNull, so a read never fails on a blank cell or on a value that is
 * not a number or a date. Turning these strings into numbers, flags or times is left to whatever
 * consumes the records.
 */
using System;

using LINQtoCSV;

/// <summary>
/// Binding is by the attribute's Name string, not by the C# property name, so a property can be
/// renamed without changing what it reads, while editing a Name string moves the property onto a
/// different header. None of the attributes sets FieldIndex, so reading relies on the file's header
/// line naming the columns.
/// </summary>
public class ContestReqirementRecord
{
	/// <summary>
	/// LINQtoCSV's Read&lt;T&gt; requires a public parameterless constructor because it creates
	/// each row object itself before assigning the properties; removing this constructor, or adding
	/// only constructors that take parameters, stops the class from compiling as a type argument
	/// there.
	/// </summary>
	public ContestReqirementRecord ()
	{
	}

	/// <summary>
	/// CanBeNull = true, used on every column in this class, tells LINQtoCSV to accept an empty
	/// field instead of throwing; with it set to false a row with a blank cell in that column would
	/// make the read fail.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "Import")]
	public String Import { get; set; }

	/// <summary>
	/// The header read here is ShowType while the property is ContestType; renaming the property is
	/// safe for reading, but changing the Name to "ContestType" would make this property read a
	/// different column.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ShowType")]
	public String ContestType { get; set; }

	/// <summary>
	/// The three reward type columns (participant, good, great) pair with the three value columns
	/// further down and the three score columns after those; all nine are read independently, and
	/// nothing in this class checks that a type has a matching value.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ParticipantCurrency")]
	public String RewardParticipantType { get; set; }

	[CsvColumn(CanBeNull = true, Name = "GoodCurrency")]
	public String RewardGoodType { get; set; }

	/// <summary>
	/// Unlike its neighbours, this property's name and its header are the same text, so the Name
	/// argument could be dropped without changing the binding; keeping it explicit guards against
	/// the property being renamed later.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "RewardGreatType")]
	public String RewardGreatType { get; set; }

	/// <summary>
	/// Title and Detail are filled from the ShowTitle and ShowDescription headers, keeping any
	/// commas or line breaks the CSV quoting preserved, since no trimming or splitting is done on
	/// assignment.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ShowTitle")]
	public String Title { get; set; }

	[CsvColumn(CanBeNull = true, Name = "ShowDescription")]
	public String Detail { get; set; }

	/// <summary>
	/// Start and end times are kept as the raw cell text; no DateTime parsing happens while
	/// reading, so a cell such as an unrecognisable date string is stored unchanged and only fails
	/// once something converts it.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "SubmitStartHKT")]
	public String StartTime { get; set; }

	[CsvColumn(CanBeNull = true, Name = "SubmitEndHKT")]
	public String EndTime { get; set; }

	/// <summary>
	/// The timestamp columns are separate from the two time columns above; reading one pair does
	/// not fill or check the other, so a sheet can hold values in both that disagree.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "StartTimestamp")]
	public String StartTimestamp { get; set; }

	[CsvColumn(CanBeNull = true, Name = "EndTimestamp")]
	public String EndTimestamp { get; set; }

	/// <summary>
	/// The voting limit columns are strings, so a value such as "10" in the sheet stays "10" here
	/// and has to be parsed before any comparison; a non-numeric entry is read without complaint.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "MinVotesNeeded")]
	public String MaxVoting { get; set; }

	[CsvColumn(CanBeNull = true, Name = "MaxVotesPerPlayer")]
	public String MaxVotingPerPlayer { get; set; }

	/// <summary>
	/// AlreadyVoted arrives as text too, so any true/false meaning depends on how its consumer
	/// interprets strings such as "1", "TRUE" or an empty cell.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "AlreadyVoted")]
	public String AlreadyVoted { get; set; }

	/// <summary>
	/// The prize value columns come from headers named ParticipantPrize, GoodPrize and RewardItem,
	/// so they do not follow the property names; a sheet must use those header texts for these
	/// properties to be filled.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ParticipantPrize")]
	public String RewardParticipantValue { get; set; }

	[CsvColumn(CanBeNull = true, Name = "GoodPrize")]
	public String RewardGoodValue { get; set; }

	[CsvColumn(CanBeNull = true, Name = "RewardItem")]
	public String RewardGreatValue { get; set; }

	[CsvColumn(CanBeNull = true, Name = "RewardExtra")]
	public String RewardExtra { get; set; }

	/// <summary>
	/// The three score columns are read from headers ending in Score even though the properties end
	/// in ResultPercent; whether a cell holds "50" or "0.5" is not constrained here.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ParticipantPrizeScore")]
	public String ParticipantResultPercent { get; set; }

	[CsvColumn(CanBeNull = true, Name = "GoodPrizeScore")]
	public String GoodResultPercent { get; set; }

	[CsvColumn(CanBeNull = true, Name = "RewardItemScore")]
	public String GreatResultPercent { get; set; }

	/// <summary>
	/// Low, mid and high top values and the matching gem columns form three pairs read side by
	/// side; no ordering between low, mid and high is checked, so a sheet with a high below a low
	/// still loads.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "TopLowValue")]
	public String TopLowValue { get; set; }

	[CsvColumn(CanBeNull = true, Name = "TopMidValue")]
	public String TopMidValue { get; set; }

	[CsvColumn(CanBeNull = true, Name = "TopHighValue")]
	public String TopHighValue { get; set; }

	[CsvColumn(CanBeNull = true, Name = "TopLowGems")]
	public String TopLowGems { get; set; }

	[CsvColumn(CanBeNull = true, Name = "TopMidGems")]
	public String TopMidGems { get; set; }

	[CsvColumn(CanBeNull = true, Name = "TopHighGems")]
	public String TopHighGems { get; set; }

	/// <summary>
	/// TableName, BasePercent and LastUpdate are plain text columns; LastUpdate in particular is
	/// not parsed, so any date format present in the sheet is accepted.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "TableName")]
	public String TableName { get; set; }

	[CsvColumn(CanBeNull = true, Name = "BasePercent")]
	public String BasePercent { get; set; }

	[CsvColumn(CanBeNull = true, Name = "LastUpdate")]
	public String LastUpdate { get; set; }

	/// <summary>
	/// ReqKey and RewardKey are kept as text keys; no uniqueness is checked across rows, so two
	/// rows sharing a key both load as separate records.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ReqKey")]
	public String ReqKey { get; set; }

	[CsvColumn(CanBeNull = true, Name = "RewardKey")]
	public String RewardKey { get; set; }

	[CsvColumn(CanBeNull = true, Name = "RewardCoins")]
	public String RewardCoins { get; set; }


    /// <summary>
    /// The unlock cost properties bind to the CoinCost and GemCost headers, and UnlockLevel further
    /// down binds to the Level header, so the sheet headers do not carry the Unlock prefix.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "CoinCost")]
    public String UnlockCoins { get; set; }

    [CsvColumn(CanBeNull = true, Name = "GemCost")]
    public String UnlockGems { get; set; }

    [CsvColumn(CanBeNull = true, Name = "RewardItemName")]
	public String RewardItemName { get; set; }

	[CsvColumn(CanBeNull = true, Name = "Level")]
	public String UnlockLevel { get; set; }

	/// <summary>
	/// The background id columns are read verbatim as strings, so an id written as "007" keeps its
	/// leading zeros here rather than becoming 7.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "MoodboardBgId")]
	public String  MoodBoardBgId { get; set; }

	[CsvColumn(CanBeNull = true, Name = "FashionBgId")]
	public String  FashionBgId { get; set; }

	[CsvColumn(CanBeNull = true, Name = "Brand")]
	public String Brand { get; set; }

	[CsvColumn(CanBeNull = true, Name = "VoteDescription")]
	public String VoteDescription { get; set; }

	[CsvColumn(CanBeNull = true, Name = "ImageKeywords")]
	public String ImageKeywords { get; set; }

	/// <summary>
	/// ContestId is a string, so ids compare as text: "10" and "010" are different values unless a
	/// consumer normalises them.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "ContestId")]
	public String ContestId { get; set; }

	/// <summary>
	/// This header Name is written in lower case, unlike the other columns; whatever header text
	/// the sheet uses must line up with this spelling for the property to be filled.
	/// </summary>
	[CsvColumn(CanBeNull = true, Name = "classification")]
	public String Classification { get; set; }

    [CsvColumn(CanBeNull = true, Name = "RewardItemBg")]
    public String RewardItemBg { get; set; }

    /// <summary>
    /// Zoom level and rotate angle are optional display values; a blank cell is allowed by
    /// CanBeNull, and no numeric range is checked at read time.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "OptionalZoomLevel")]
    public String OptionalZoomLevel { get; set; }

    [CsvColumn(CanBeNull = true, Name = "OptionalRotateAngle")]
    public String OptionalRotateAngle { get; set; }

    /// <summary>
    /// MaxVoteLevel and MaxLevel close the contest-wide columns; everything from Req1Description
    /// onward belongs to the numbered requirement blocks.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "MaxVoteLevel")]
    public String MaxVoteLevel { get; set; }

    [CsvColumn(CanBeNull = true, Name = "MaxLevel")]
    public String MaxLevel { get; set; }

    /// <summary>
    /// First of four requirement blocks. Each block holds 54 columns in the same sequence: a ReqN
    /// description and NeedUnique flag, 15 FN columns, 19 BNSSM columns and 18 BN columns, with N
    /// being 1, 2, 3 or 4. Adding a column to one block without the others breaks that symmetry for
    /// any code that walks the blocks by number.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Req1Description")]
    public String Req1Description { get; set; }

    /// <summary>
    /// NeedUnique and the AllowReuse column below are both plain strings, so a value such as
    /// "TRUE", "1" or blank is stored as written and only gains a yes/no meaning when something
    /// interprets it.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Req1NeedUnique")]
    public String Req1NeedUnique { get; set; }

    /// <summary>
    /// F1Qty is text; a sheet value of "3" is stored as "3", and an empty cell is accepted, so a
    /// consumer has to decide what a missing quantity means.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "F1Qty")]
    public String F1Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1AllowReuse")]
    public String F1AllowReuse { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1Brand")]
    public String F1Brand { get; set; }

    /// <summary>
    /// Most criteria in the blocks come as a pair, a base column and one with the same name plus
    /// OR, such as F1Brand and F1BrandOR; this class only stores both strings and does not combine,
    /// split or validate them.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "F1BrandOR")]
    public String F1BrandOR { get; set; }

    /// <summary>
    /// The isaward column keeps its lower-case spelling from the header name in both the attribute
    /// and the property; it appears in the F and BNSSM groups of every block but not in the plain
    /// BN group.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "F1isaward")]
    public String F1isaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1Meta")]
    public String F1Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1MetaOR")]
    public String F1MetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1CatSub")]
    public String F1CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1CatSubOR")]
    public String F1CatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1Item")]
    public String F1Item { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1ItemOR")]
    public String F1ItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1Color")]
    public String F1Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1ColorOR")]
    public String F1ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1Feature")]
    public String F1Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F1FeatureOR")]
    public String F1FeatureOR { get; set; }

    /// <summary>
    /// The BNSSM group begins here. Compared with the F group it adds a type column, staff, stock
    /// and mannequin quantities and a mannequin id ahead of the same brand, meta, category, item,
    /// colour and feature pairs.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B1SSMType")]
    public String B1SSMType { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMStaffQty")]
    public String B1SSMStaffQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMStockQty")]
    public String B1SSMStockQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMMannequinQty")]
    public String B1SSMMannequinQty { get; set; }

    /// <summary>
    /// The mannequin id is kept as text alongside the quantity columns; nothing links the two while
    /// reading, so an id can be present with a zero or blank quantity.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B1SSMMannequinID")]
    public String B1SSMMannequinID { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMQty")]
    public String B1SSMQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMBrand")]
    public String B1SSMBrand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMBrandOR")]
    public String B1SSMBrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMisaward")]
    public String B1SSMisaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMMeta")]
    public String B1SSMMeta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMMetaOR")]
    public String B1SSMMetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMCatSub")]
    public String B1SSMCatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMCatSubOR")]
    public String B1SSMCatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMItem")]
    public String B1SSMItem { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMItemOR")]
    public String B1SSMItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMColor")]
    public String B1SSMColor { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMColorOR")]
    public String B1SSMColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMFeature")]
    public String B1SSMFeature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1SSMFeatureOR")]
    public String B1SSMFeatureOR { get; set; }

    /// <summary>
    /// The plain BN group starts with Meta and Qty and then lists boutique, brand, category, furni,
    /// tile, wall, colour and feature, each paired with its OR column; it has no isaward or item
    /// column.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B1Meta")]
    public String B1Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1Qty")]
    public String B1Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1Boutique")]
    public String B1Boutique { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1BoutiqueOR")]
    public String B1BoutiqueOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1Brand")]
    public String B1Brand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1BrandOR")]
    public String B1BrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1CatSub")]
    public String B1CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1CatSubOR")]
    public String B1CatSubOR { get; set; }

    /// <summary>
    /// Furni, Tile and Wall, each with its OR partner, appear only in the BN groups, not in the F
    /// or BNSSM groups.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B1Furni")]
    public String B1Furni { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1FurniOR")]
    public String B1FurniOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1Tile")]
    public String B1Tile { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1TileOR")]
    public String B1TileOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1Wall")]
    public String B1Wall { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1WallOR")]
    public String B1WallOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1Color")]
    public String B1Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1ColorOR")]
    public String B1ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1Feature")]
    public String B1Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B1FeatureOR")]
    public String B1FeatureOR { get; set; }

    /// <summary>
    /// Second requirement block; same 54 columns as block 1 in the same sequence, read from headers
    /// with the digit 2.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Req2Description")]
    public String Req2Description { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Req2NeedUnique")]
    public String Req2NeedUnique { get; set; }

    /// <summary>
    /// As in block 1, the quantity is text, and an empty F2Qty cell is accepted rather than
    /// rejected.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "F2Qty")]
    public String F2Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2AllowReuse")]
    public String F2AllowReuse { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2Brand")]
    public String F2Brand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2BrandOR")]
    public String F2BrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2isaward")]
    public String F2isaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2Meta")]
    public String F2Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2MetaOR")]
    public String F2MetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2CatSub")]
    public String F2CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2CatSubOR")]
    public String F2CatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2Item")]
    public String F2Item { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2ItemOR")]
    public String F2ItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2Color")]
    public String F2Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2ColorOR")]
    public String F2ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2Feature")]
    public String F2Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F2FeatureOR")]
    public String F2FeatureOR { get; set; }

    /// <summary>
    /// Block 2's BNSSM group repeats block 1's 19 columns with the digit changed.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B2SSMType")]
    public String B2SSMType { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMStaffQty")]
    public String B2SSMStaffQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMStockQty")]
    public String B2SSMStockQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMMannequinQty")]
    public String B2SSMMannequinQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMMannequinID")]
    public String B2SSMMannequinID { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMQty")]
    public String B2SSMQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMBrand")]
    public String B2SSMBrand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMBrandOR")]
    public String B2SSMBrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMisaward")]
    public String B2SSMisaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMMeta")]
    public String B2SSMMeta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMMetaOR")]
    public String B2SSMMetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMCatSub")]
    public String B2SSMCatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMCatSubOR")]
    public String B2SSMCatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMItem")]
    public String B2SSMItem { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMItemOR")]
    public String B2SSMItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMColor")]
    public String B2SSMColor { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMColorOR")]
    public String B2SSMColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMFeature")]
    public String B2SSMFeature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2SSMFeatureOR")]
    public String B2SSMFeatureOR { get; set; }

    /// <summary>
    /// Block 2's BN group repeats block 1's 18 columns with the digit changed.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B2Meta")]
    public String B2Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Qty")]
    public String B2Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Boutique")]
    public String B2Boutique { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2BoutiqueOR")]
    public String B2BoutiqueOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Brand")]
    public String B2Brand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2BrandOR")]
    public String B2BrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2CatSub")]
    public String B2CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2CatSubOR")]
    public String B2CatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Furni")]
    public String B2Furni { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2FurniOR")]
    public String B2FurniOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Tile")]
    public String B2Tile { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2TileOR")]
    public String B2TileOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Wall")]
    public String B2Wall { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2WallOR")]
    public String B2WallOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Color")]
    public String B2Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2ColorOR")]
    public String B2ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2Feature")]
    public String B2Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B2FeatureOR")]
    public String B2FeatureOR { get; set; }

    /// <summary>
    /// Third requirement block, again the same 54 columns, bound to headers carrying the digit 3.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Req3Description")]
    public String Req3Description { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Req3NeedUnique")]
    public String Req3NeedUnique { get; set; }

    /// <summary>
    /// F3 columns mirror F1 and F2; a block left entirely blank in the sheet still yields a record,
    /// because every column accepts an empty cell.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "F3Qty")]
    public String F3Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3AllowReuse")]
    public String F3AllowReuse { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3Brand")]
    public String F3Brand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3BrandOR")]
    public String F3BrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3isaward")]
    public String F3isaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3Meta")]
    public String F3Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3MetaOR")]
    public String F3MetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3CatSub")]
    public String F3CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3CatSubOR")]
    public String F3CatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3Item")]
    public String F3Item { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3ItemOR")]
    public String F3ItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3Color")]
    public String F3Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3ColorOR")]
    public String F3ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3Feature")]
    public String F3Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F3FeatureOR")]
    public String F3FeatureOR { get; set; }

    /// <summary>
    /// Block 3's BNSSM group, identical in shape to those of blocks 1 and 2.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B3SSMType")]
    public String B3SSMType { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMStaffQty")]
    public String B3SSMStaffQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMStockQty")]
    public String B3SSMStockQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMMannequinQty")]
    public String B3SSMMannequinQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMMannequinID")]
    public String B3SSMMannequinID { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMQty")]
    public String B3SSMQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMBrand")]
    public String B3SSMBrand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMBrandOR")]
    public String B3SSMBrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMisaward")]
    public String B3SSMisaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMMeta")]
    public String B3SSMMeta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMMetaOR")]
    public String B3SSMMetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMCatSub")]
    public String B3SSMCatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMCatSubOR")]
    public String B3SSMCatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMItem")]
    public String B3SSMItem { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMItemOR")]
    public String B3SSMItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMColor")]
    public String B3SSMColor { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMColorOR")]
    public String B3SSMColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMFeature")]
    public String B3SSMFeature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3SSMFeatureOR")]
    public String B3SSMFeatureOR { get; set; }

    /// <summary>
    /// Block 3's BN group, identical in shape to those of blocks 1 and 2.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B3Meta")]
    public String B3Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Qty")]
    public String B3Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Boutique")]
    public String B3Boutique { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3BoutiqueOR")]
    public String B3BoutiqueOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Brand")]
    public String B3Brand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3BrandOR")]
    public String B3BrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3CatSub")]
    public String B3CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3CatSubOR")]
    public String B3CatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Furni")]
    public String B3Furni { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3FurniOR")]
    public String B3FurniOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Tile")]
    public String B3Tile { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3TileOR")]
    public String B3TileOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Wall")]
    public String B3Wall { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3WallOR")]
    public String B3WallOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Color")]
    public String B3Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3ColorOR")]
    public String B3ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3Feature")]
    public String B3Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B3FeatureOR")]
    public String B3FeatureOR { get; set; }

    /// <summary>
    /// Fourth and last requirement block, bound to headers with the digit 4; no fifth block exists,
    /// so a sheet column such as Req5Description has no property to fill.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Req4Description")]
    public String Req4Description { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Req4NeedUnique")]
    public String Req4NeedUnique { get; set; }

    /// <summary>
    /// F4 columns mirror the earlier F groups and close with F4FeatureOR.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "F4Qty")]
    public String F4Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4AllowReuse")]
    public String F4AllowReuse { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4Brand")]
    public String F4Brand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4BrandOR")]
    public String F4BrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4isaward")]
    public String F4isaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4Meta")]
    public String F4Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4MetaOR")]
    public String F4MetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4CatSub")]
    public String F4CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4CatSubOR")]
    public String F4CatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4Item")]
    public String F4Item { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4ItemOR")]
    public String F4ItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4Color")]
    public String F4Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4ColorOR")]
    public String F4ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4Feature")]
    public String F4Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "F4FeatureOR")]
    public String F4FeatureOR { get; set; }

    /// <summary>
    /// Block 4's BNSSM group, same 19 columns as the other blocks.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B4SSMType")]
    public String B4SSMType { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMStaffQty")]
    public String B4SSMStaffQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMStockQty")]
    public String B4SSMStockQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMMannequinQty")]
    public String B4SSMMannequinQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMMannequinID")]
    public String B4SSMMannequinID { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMQty")]
    public String B4SSMQty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMBrand")]
    public String B4SSMBrand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMBrandOR")]
    public String B4SSMBrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMisaward")]
    public String B4SSMisaward { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMMeta")]
    public String B4SSMMeta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMMetaOR")]
    public String B4SSMMetaOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMCatSub")]
    public String B4SSMCatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMCatSubOR")]
    public String B4SSMCatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMItem")]
    public String B4SSMItem { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMItemOR")]
    public String B4SSMItemOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMColor")]
    public String B4SSMColor { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMColorOR")]
    public String B4SSMColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMFeature")]
    public String B4SSMFeature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4SSMFeatureOR")]
    public String B4SSMFeatureOR { get; set; }

    /// <summary>
    /// Block 4's BN group, same 18 columns as the other blocks, ending at B4FeatureOR.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "B4Meta")]
    public String B4Meta { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Qty")]
    public String B4Qty { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Boutique")]
    public String B4Boutique { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4BoutiqueOR")]
    public String B4BoutiqueOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Brand")]
    public String B4Brand { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4BrandOR")]
    public String B4BrandOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4CatSub")]
    public String B4CatSub { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4CatSubOR")]
    public String B4CatSubOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Furni")]
    public String B4Furni { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4FurniOR")]
    public String B4FurniOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Tile")]
    public String B4Tile { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4TileOR")]
    public String B4TileOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Wall")]
    public String B4Wall { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4WallOR")]
    public String B4WallOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Color")]
    public String B4Color { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4ColorOR")]
    public String B4ColorOR { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4Feature")]
    public String B4Feature { get; set; }

    [CsvColumn(CanBeNull = true, Name = "B4FeatureOR")]
    public String B4FeatureOR { get; set; }

    /// <summary>
    /// Five numbered Feature columns follow the blocks; they sit outside the four requirement
    /// blocks and carry no OR partners.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Feature1")]
    public String Feature1 { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Feature2")]
    public String Feature2 { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Feature3")]
    public String Feature3 { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Feature4")]
    public String Feature4 { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Feature5")]
    public String Feature5 { get; set; }

    /// <summary>
    /// Three numbered Color columns end the row type; like every other property they are strings
    /// bound by Name and accept an empty cell.
    /// </summary>
    [CsvColumn(CanBeNull = true, Name = "Color1")]
    public String Color1 { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Color2")]
    public String Color2 { get; set; }

    [CsvColumn(CanBeNull = true, Name = "Color3")]
    public String Color3 { get; set; }
}
