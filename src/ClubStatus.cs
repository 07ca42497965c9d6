/// <summary>
/// Where the player stands with clubs, as ClubService last learnt it from the server.
/// </summary>
public enum ClubStatus
{
	DISCONNECTED,
	NOCLUB,
	YESCLUB,
	JOINNED,
}
