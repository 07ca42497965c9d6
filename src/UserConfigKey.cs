/// <summary>
/// Collects the string keys under which user and device values are stored and read, one public
/// static field per key. Most fields hold a string equal to the field's own name. The later groups
/// pair a PascalCase field with a snake_case string, so only the string value decides which stored
/// entry is used. The fields are static and not readonly, so every reader shares one value that any
/// code can reassign at run time.
/// </summary>
public static class UserConfigKey
{
    //Settings key
    public static string MusicOn = "MusicOn";
    /// <summary>
    /// The stored key is the string literal, not the field name; renaming the field changes nothing
    /// stored, but editing the literal points reads and writes at a different entry and leaves
    /// earlier data under the old key.
    /// </summary>
    public static string SfxOn = "SfxOn";

    //User internal identity
    public static string Device_ID = "Device_ID";
    public static string LastPlayDate = "LastPlayDate";

    /// <summary>
    /// The trailing number pairs in these four keys are part of the key text itself, so they must
    /// be kept exactly as written for existing entries to be found.
    /// </summary>
    public static string unlock_owned_floortile_2_32 = "unlock_owned_floortile_2_32";
    public static string makeup_upgrade_2_46 = "makeup_upgrade_2_46";
    public static string bag_remove_2_58 = "bag_remove_2_58";
    public static string iap_usd_amount_2_73 = "iap_usd_amount_2_73";

    //User store in club level
    public static string CLUB_ID = "CLUB_ID";
    public static string first_version = "first_version";
    public static string userId = "userId";

    public static string DaysPlayed = "DaysPlayed";

    public static string first_install_date = "first_install_date";
    /// <summary>
    /// Keys such as this one, and the Notication and Perference keys below, are matched by their
    /// exact characters, so any change in spelling yields a different key.
    /// </summary>
    public static string GlobalVideoLimitTody = "GlobalVideoLimitTody";
    public static string unlock_owned_wallpaper_2_32 = "unlock_owned_wallpaper_2_32";
    public static string unlock_owned_furniture_1_19 = "unlock_owned_furniture_1_19";
    public static string CurrentBundleLevel = "CurrentBundleLevel";
    public static string IsScheduleAllStockNotication = "IsScheduleAllStockNotication";
    public static string confirm_gem_look_purchases = "confirm_gem_look_purchases";
    public static string confirm_order_unlock = "confirm_order_unlock";
    public static string confirm_expand = "confirm_expand";
    public static string IsScheduleChallengeResultNotication = "IsScheduleChallengeResultNotication";
    public static string confirm_gem_slot_purchase = "confirm_gem_slot_purchase";
    public static string confirm_quick_sell = "confirm_quick_sell";

    /// <summary>
    /// The user_sell_earn keys come in a history set and a monthly set, each with a max key and a
    /// date key, plus user_sell_earn_monthly_day; each is an independent string.
    /// </summary>
    public static string user_sell_earn_history_max = "user_sell_earn_history_max";
    public static string user_sell_earn_monthly_max = "user_sell_earn_monthly_max";
    public static string user_sell_earn_monthly_day = "user_sell_earn_monthly_day";
    public static string TotalSessionTime = "TotalSessionTime";
    public static string TotalYouDressup = "TotalYouDressup";
    public static string DidCamZoomOut = "DidCamZoomOut";
    public static string UnuseSoldOutBoosterTime = "UnuseSoldOutBoosterTime";
    public static string TotalShowGreat = "TotalShowGreat";
    public static string TotalBoughtSlot = "TotalBoughtSlot";
    public static string RackTablesBought = "RackTablesBought";
    public static string FashionChallengesWins = "FashionChallengesWins";
    public static string CoinIapBalance = "CoinIapBalance";
    public static string FurniMoved = "FurniMoved";
    public static string BoutiqueChallengesWins = "BoutiqueChallengesWins";
    public static string IsAskedNotication = "IsAskedNotication";
    public static string TotalShowsEntered = "TotalShowsEntered";
    public static string RecoveryMode = "RecoveryMode";
    public static string PerferenceMigrated = "PerferenceMigrated";
    public static string GemIapBalance = "GemIapBalance";
    public static string TotalProfitGem = "TotalProfitGem";
    public static string TotalVotingSessions = "TotalVotingSessions";
    public static string RecoloredTotal = "RecoloredTotal";
    public static string user_boutique_offline = "user_boutique_offline";
    public static string ABTestGroup = "ABTestGroup";
    public static string DidCamZoomIn = "DidCamZoomIn";
    public static string TotalMannequinDressup = "TotalMannequinDressup";
    public static string user_sell_earn_history_date = "user_sell_earn_history_date";
    public static string user_sell_earn_monthly_date = "user_sell_earn_monthly_date";
    public static string CoinActionSequence = "CoinActionSequence";
    public static string TotalOrderCount = "TotalOrderCount";
    public static string TotalOtherStaffDressup = "TotalOtherStaffDressup";
    public static string OtherFurniBought = "OtherFurniBought";
    public static string TotalRackTablesCapacity = "TotalRackTablesCapacity";
    public static string TipsBoosterTime = "TipsBoosterTime";
    public static string IsAllowNotification = "IsAllowNotification";
    public static string TotalDiskFullPopups = "TotalDiskFullPopups";
    public static string WallpaperPainted = "WallpaperPainted";
    public static string SoldOutBoosterTime = "SoldOutBoosterTime";
    public static string packetzoom_enabled = "packetzoom_enabled";
    public static string TotalDressupPreviewed = "TotalDressupPreviewed";
    public static string GemActionSequence = "GemActionSequence";
    public static string AIBuyTipsRevenue = "AIBuyTipsRevenue";
    public static string TotalShowGood = "TotalShowGood";
    public static string TilePainted = "TilePainted";
    public static string CoinPurchaseSequence = "CoinPurchaseSequence";
    public static string contest_requirement_active_boutique_contest_id = "contest_requirement_active_boutique_contest_id";
    public static string TotalProfitCoins = "TotalProfitCoins";
    public static string TotalUserFinishedQuests = "TotalUserFinishedQuests";
    public static string user_last_login_date = "user_last_login_date";
    public static string TotalShowsCollected = "TotalShowsCollected";
    public static string DidCamRotate = "DidCamRotate";
    public static string TotalItemsDesigned = "TotalItemsDesigned";
    public static string RotateFurniTotal = "RotateFurniTotal";
    public static string AISalesRevenue = "AISalesRevenue";
    public static string GemPurchaseSequence = "GemPurchaseSequence";
    public static string TransactionSequence = "TransactionSequence";
    public static string PutbackTotal = "PutbackTotal";
    public static string IsScheduleFirstStockNotication = "IsScheduleFirstStockNotication";
    public static string IsScheduleMysteryBoxNotication = "IsScheduleMysteryBoxNotication";
    public static string IsScheduleChallengeStartNotication = "IsScheduleChallengeStartNotication";
    public static string local_notification = "local_notification";
    public static string CoinsTobeAddedToRegister = "CoinsTobeAddedToRegister";

    //Local cache for login check.
    public static string GooglePlayGameExplicitlySignOut = "GooglePlayGameExplicitlySignOut";

    /// <summary>
    /// Field names here keep mixed casing, such as Received_IAP_OrderId and facebookId, and callers
    /// must use them exactly, since C# names are case-sensitive.
    /// </summary>
    public static string Received_IAP_OrderId = "Received_IAP_OrderId";
    public static string facebookId = "facebookId";

    //Install Info & Last version 
    public static string first_install_version = "first_install_version";

    /// <summary>
    /// From here on the field name and its string differ; for example, LastRecieveDailyRewardDate
    /// stores under last_recieve_daily_reward_date, so searching stored data by field name will not
    /// find these entries.
    /// </summary>
    public static string LastRecieveDailyRewardDate = "last_recieve_daily_reward_date";
    public static string DailyRewardDayCount = "daily_reward_day_count";
    public static string VIPContentLevel = "vip_content_level";
    public static string GemSpentAfterIAPCount = "gem_spent_after_iap_count";
    public static string CashSpentAfterIAPCount = "cash_spent_after_iap_count";

    public static string RemapWallpaperIndex = "remap_wallpaper_index";
    public static string ConfirmCoinSpend = "confirm_coin_spend";
    public static string ConfirmGemSpend = "confirm_gem_spend";
    /// <summary>
    /// The capital C in confirm_Currency_ab_test is part of the key, so any case-sensitive lookup
    /// must match it exactly.
    /// </summary>
    public static string ConfirmCurrencyABTest = "confirm_Currency_ab_test";

    public static string CountryCode = "CountryCode";

    public static string FirstGachaGem = "FirstGachaGem";
    /// <summary>
    /// FirstGachaGem and CheatGemSessionCount follow the earlier pattern, where the string equals
    /// the field name, even though they sit after the snake_case group.
    /// </summary>
    public static string CheatGemSessionCount = "CheatGemSessionCount";

    //ClientAsset
    public static string ClientDefaultCountryCode = "Unknowns";
    public static string NoFurnitureToSellNotify = "no_furniture_to_sell_notify";

    public static string RemoveFurnitureWithStock = "remove_furniture_with_stock";
    public static string LastSaleItemDate = "last_sale_item_date";
    public static string LastSaleItemAutoPopupDate = "last_sale_item_auto_popup_date";
    public static string LastSaleItemList = "last_sale_item_list";

    /// <summary>
    /// These two keys differ only by the word dressup, so using one in place of the other makes
    /// both flags read and write a single entry.
    /// </summary>
    public static string IsWaitingToShowDailyPanelForToday = "is_waiting_to_show_daily_panel_for_today";
    public static string IsWaitingToShowDailyDressupPanelForToday = "is_waiting_to_show_daily_dressup_panel_for_today";

    public static string AssetIconLabel = "asset_icon_label";

    public static string DailyQuestGroup = "daily_quest_group";
    public static string DailyQuestIds = "daily_quest_ids";

    /// <summary>
    /// Any new key must use a string not already taken by another field, since two fields with the
    /// same text would address one stored entry.
    /// </summary>
    public static string FurnitureDownloadPath = "furniture_download_path";
}
