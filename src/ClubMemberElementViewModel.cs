/// <summary>
/// Adds nothing to BaseViewModel; its only member is an empty constructor.
/// </summary>
public class ClubMemberElementViewModel : BaseViewModel
{
	public ClubMemberElementViewModel ()
	{
	}
}
