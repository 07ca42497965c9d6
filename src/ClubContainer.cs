/// <summary>
/// Pairs a club-present flag with text that starts as an empty string rather than null.
/// </summary>
public class ClubContainer
{
    public bool HasClub;
    public string Text = string.Empty;
}
