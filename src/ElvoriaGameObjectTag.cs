/// <summary>
/// Tag of an ElvoriaGameObject; rug and wallstickers get a generated mesh.
/// </summary>
public enum ElvoriaGameObjectTag
{
	none,
	rug,
	wallstickers
}
