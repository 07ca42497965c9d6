/// <summary>
/// What a tap on a character in the boutique does: the normal actions, moving, assisting or asking for advice.
/// </summary>
public enum CharacterCollectionViewMode
{
	Normal,
	Move,
	Assist,
	Advice,
}
