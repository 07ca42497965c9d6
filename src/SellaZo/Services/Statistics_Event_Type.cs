/*
 * Holds every statistics event name as a string constant whose value is spelled exactly like its
 * field, so callers pass a checked name instead of a literal. The fields are sorted
 * alphabetically. The class runs no code of its own and only keeps the names in one place.
 */
namespace SellaZo.Services
{
    /// <summary>
    /// The names of the statistics events that StatisticsService logs.
    /// </summary>
    public static class Statistics_Event_Type
    {
        /// <summary>
        /// These are const, so each value is copied into the calling assemblies at compile time.
        /// After a value changes, every assembly that uses it must be rebuilt, or it keeps sending
        /// the old name.
        /// </summary>
        public const string ad_button_tap = "ad_button_tap";
        public const string ad_completed = "ad_completed";
        public const string ad_request_popup = "ad_request_popup";
        public const string add_quest_already_exist = "add_quest_already_exist";
        public const string bundle_dl_finished = "bundle_dl_finished";
        public const string bundle_dl_start = "bundle_dl_start";
        public const string club_member_status = "club_member_status";
        public const string club_status = "club_status";
        public const string deal_button_tap = "deal_button_tap";
        public const string deal_popup = "deal_popup";
        public const string enter_game = "enter_game";
        public const string enter_show = "enter_show";
        public const string facebook_issue = "facebook_issue";
        public const string iap_event = "iap_event";
        public const string loading_finished = "loading_finished";
        public const string loading_start = "loading_start";
        public const string new_day_first_session = "new_day_first_session";
        public const string new_quest_available = "new_quest_available";
        public const string new_quest_opened = "new_quest_opened";
        public const string offline_time = "offline_time";
        public const string quest_completed = "quest_completed";
        public const string social_error = "social_error";
        public const string task_completed = "task_completed";
        public const string task_progress = "task_progress";
        public const string transaction = "transaction";
        public const string transfer_player_preferences = "transfer_player_preferences";
        public const string update_game_time = "update_game_time";
        public const string upgraded_user_enter_game = "upgraded_user_enter_game";
        public const string user_bundle_download_level = "user_bundle_download_level";
    }
}
