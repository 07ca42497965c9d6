/// <summary>
/// Exposes one static string equal to its own field name; it is assignable, so any change reaches
/// every reader.
/// </summary>
public static class ABTestGroup {
    public static string DailyQuestABTest = "DailyQuestABTest";
}
