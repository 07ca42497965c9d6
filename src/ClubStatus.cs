/// <summary>
/// Where the player stands with clubs, as the club service last learned it.
/// </summary>
public enum ClubStatus
{
    DISCONNECTED,
    NOCLUB,
    YESCLUB,
    JOINNED
}
