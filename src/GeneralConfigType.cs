/// <summary>
/// Keys of the general_config rows; GetGeneralConfigValue matches a row by the member name.
/// </summary>
public enum GeneralConfigType
{
	/// <summary>
	/// Members run in ordinal order, capitals before lower case, so app_db_version comes last; a
	/// renamed member no longer finds its row.
	/// </summary>
	LastRequestJoinClubTime,
	MysteryBoxExtraForWeekend,
	MysteryBoxFirstPickGems,
	MysteryBoxFirstPickItem,
	MysteryBoxGemToRefreshTimePeriod,
	MysteryBoxGemsPerTicket,
	MysteryBoxPickPerPeriodBase,
	MysteryBoxRefreshPeriod,
	MysteryBoxUnlockLevel,
	SocialCreateClubGemRequire,
	SocialCreateClubLevel,
	SocialJoinClubLevel,
	/// <summary>
	/// The VIP_MSG_ names keep their underscores and capitals, since each name must spell its row
	/// key exactly.
	/// </summary>
	VIP_MSG_CleanupBonus,
	VIP_MSG_DesignPrice,
	VIP_MSG_ExtraGacha,
	VIP_MSG_FasterAssist,
	VIP_MSG_FasterOrderTime,
	VIP_MSG_FurniturePrices,
	VIP_MSG_IAP_CurrencyBought,
	VIP_MSG_LookItemPrices,
	VIP_MSG_MoreAssist,
	VIP_MSG_QuestReward_XP,
	VIP_MSG_RackTableCapacityPrices,
	VIP_MSG_SoldBonus,
	VIP_MSG_TileWallPrices,
	VIP_MSG_UserExtraMaxKeys,
	app_db_version,
}
