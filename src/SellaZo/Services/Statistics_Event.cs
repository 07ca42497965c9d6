namespace SellaZo.Services
{
    /// <summary>
    /// The names of the statistics events about clubs, social features, dialogs and the mystery box.
    /// </summary>
    public static class Statistics_Event
    {
        public const string dialog_animation_error = "dialog_animation_error";
        public const string join_club = "join_club";
        public const string leave_club = "leave_club";
        public const string mystery_update_time = "mystery_update_time";
        public const string social_feature_enable = "social_feature_enable";
    }
}
