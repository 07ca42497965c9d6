/// <summary>
/// The quest service's names for a user quest's states; a user quest stores the name in lower case.
/// </summary>
public class OmgQuestService
{
	public enum QuestStatus
	{
		New,
		Started,
		Finished,
		Rewarded,
	}
}
