/// <summary>
/// The tags of an asset that contest requirements and filters match against.
/// </summary>
public interface IAssetTag
{
	int BrandId { get; }
	int CollectionId { get; }
	int DealId { get; }
	int TypeId { get; }
	int ParentTypeId { get; }
	int SpecificId { get; }
	int MetaCategoryId { get; }
	int ColorTagId1 { get; }
	int ColorTagId2 { get; }
	int ColorTagId3 { get; }
	int FeatureTagId1 { get; }
	int FeatureTagId2 { get; }
	int FeatureTagId3 { get; }
	int FeatureTagId4 { get; }
	int FeatureTagId5 { get; }
	int FeatureTagId6 { get; }
	bool IsAwardItem { get; }
	bool IsUsedItem { get; }
	int LastSubmitedContestId { get; }
}
