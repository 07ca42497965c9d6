/// <summary>
/// Where a contest indicator sits: on the boutique's status bar or in dress-up.
/// </summary>
public enum ContestIndicatorPosition
{
	Boutique,
	Dressup,
}
