/// <summary>
/// Where the player stands with clubs, as the club service last learned it.
/// </summary>
public enum ClubStatus
{
    DISCONNECTED,
    NOCLUB,
    YESCLUB,
    /// <summary>The club service sets JOINNED when it finds the player's club; the views ask for YESCLUB.</summary>
    JOINNED = YESCLUB
}
