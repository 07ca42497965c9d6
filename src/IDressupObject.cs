using System;

/// <summary>
/// An element listed in the dressup view: a product, pose, expression, customisation or reward.
/// </summary>
public interface IDressupObject : IUnlockableElement
{
	int GetQuestEventId();
	int GetMinVipLevel();
	int GetUnlockLevel();
	int GetUnlockQuestId();
	bool IsProduct();
	int GetProductId();
	string GetName();
	int GetItemId();
	string GetThumbnail();
	DateTime GetDailyLimitedDate();

	int SortId { get; }
	bool IsShowingInfo { get; set; }

	int ColorTagId1 { get; }
	int ColorTagId2 { get; }
	int ColorTagId3 { get; }
	int FeatureTagId1 { get; }
	int FeatureTagId2 { get; }
	int FeatureTagId3 { get; }
	int FeatureTagId4 { get; }
	int FeatureTagId5 { get; }
	int FeatureTagId6 { get; }
}
