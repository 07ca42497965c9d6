/*
 * Holds the parameter names for statistics events as string constants, each equal to its own field
 * name and sorted alphabetically. Coin and gem keys form matching sets. Keys and XP have only flow
 * counts here. A long run of total_ counters sits near the end. Like the event names, they are
 * compile-time constants with no behaviour of their own.
 */
namespace SellaZo.Services
{
    /// <summary>
    /// The parameter names of the statistics events, as the statistics server receives them.
    /// </summary>
    public static class Statistics_Param_Key
    {
        /// <summary>
        /// Field and value are spelled identically, odd spellings included, and the value is what
        /// goes out. Renaming only the field leaves the reported data unchanged, while editing the
        /// string changes it.
        /// </summary>
        public const string animation_name = "animation_name";
        public const string asset_id = "asset_id";
        public const string asset_name = "asset_name";
        public const string available_quest_qty = "available_quest_qty";
        public const string avaliable_quest_ids = "avaliable_quest_ids";
        public const string bundle_download_level = "bundle_download_level";
        /// <summary>
        /// The coin and gem keys mirror each other one for one: the plain amount, action sequence,
        /// purchase sequence, before, after, in, out, current value and outstanding bought balance.
        /// A key added for one currency has no partner until the other is added too.
        /// </summary>
        public const string coin = "coin";
        public const string coin_action_sequence = "coin_action_sequence";
        public const string coin_purchase_sequence = "coin_purchase_sequence";
        public const string coins_after = "coins_after";
        public const string coins_before = "coins_before";
        public const string coins_in = "coins_in";
        public const string coins_out = "coins_out";
        public const string country_code = "country_code";
        public const string current_coins = "current_coins";
        public const string current_gem = "current_gem";
        public const string current_level = "current_level";
        public const string current_n_value = "current_n_value";
        public const string current_version = "current_version";
        public const string current_xp = "current_xp";
        /// <summary>
        /// Being const strings, these can serve as case labels in a switch over a received key
        /// name.
        /// </summary>
        public const string days_since_install = "days_since_install";
        public const string did_cam_rotate = "did_cam_rotate";
        public const string did_zoom_in = "did_zoom_in";
        public const string did_zoom_out = "did_zoom_out";
        public const string elapsed_sec = "elapsed_sec";
        public const string facebook_id = "facebook_id";
        public const string finished_quests_qty = "finished_quests_qty";
        public const string furni_moved = "furni_moved";
        public const string gem = "gem";
        public const string gem_action_sequence = "gem_action_sequence";
        public const string gem_purchase_sequence = "gem_purchase_sequence";
        public const string gems_after = "gems_after";
        public const string gems_before = "gems_before";
        public const string gems_in = "gems_in";
        public const string gems_out = "gems_out";
        /// <summary>
        /// Keys have only in and out counts, with no before, after, current or balance key in this
        /// class.
        /// </summary>
        public const string keys_in = "keys_in";
        public const string keys_out = "keys_out";
        public const string level_bundle_downloaded = "level_bundle_downloaded";
        public const string loading_time = "loading_time";
        public const string location = "location";
        public const string name = "name";
        public const string need_n_value = "need_n_value";
        public const string next_refresh_time = "next_refresh_time";
        public const string original_submission_period = "original_submission_period";
        public const string other_furni_bought = "other_furni_bought";
        public const string outstanding_bought_coins_balance = "outstanding_bought_coins_balance";
        public const string outstanding_bought_gems_balance = "outstanding_bought_gems_balance";
        public const string part = "part";
        public const string putback_total = "putback_total";
        public const string qty = "qty";
        public const string quest_id = "quest_id";
        public const string rack_tables_bought = "rack_tables_bought";
        public const string recolored_total = "recolored_total";
        public const string rotate_furni_total = "rotate_furni_total";
        public const string sequence = "sequence";
        public const string server_time = "server_time";
        public const string show_time_left = "show_time_left";
        public const string subsubtype = "subsubtype";
        public const string subtype = "subtype";
        public const string task_description = "task_description";
        public const string tile_painted = "tile_painted";
        public const string tiles_occuped_percent = "tiles_occuped_percent";
        public const string time_since_view = "time_since_view";
        /// <summary>
        /// The total_ counters sit together under their shared prefix in the sorted order, from
        /// total_dressup_previewed to total_you_dressup.
        /// </summary>
        public const string total_dressup_previewed = "total_dressup_previewed";
        public const string total_iap_amount = "total_iap_amount";
        public const string total_items_designed = "total_items_designed";
        public const string total_mannequin_dressup = "total_mannequin_dressup";
        public const string total_order_count = "total_order_count";
        public const string total_otherstaff_dressup = "total_otherstaff_dressup";
        public const string total_show_good = "total_show_good";
        public const string total_show_great = "total_show_great";
        public const string total_shows_collected = "total_shows_collected";
        public const string total_shows_entered = "total_shows_entered";
        public const string total_shows_viewed = "total_shows_viewed";
        public const string total_shows_voted = "total_shows_voted";
        public const string total_staff_dressup = "total_staff_dressup";
        public const string total_voting_sessions = "total_voting_sessions";
        public const string total_you_dressup = "total_you_dressup";
        public const string transfer_point = "transfer_point";
        public const string type = "type";
        public const string update_type = "update_type";
        public const string user_id = "user_id";
        public const string wallpaper_painted = "wallpaper_painted";
        /// <summary>
        /// XP has only an inbound count here, beside current_xp above; there is no xp_out key.
        /// </summary>
        public const string xp_in = "xp_in";
    }
}
