/// <summary>
/// The mode of the character list: plain, moving a character, or choosing one to assist or
/// advise.
/// </summary>
public enum CharacterCollectionViewMode
{
    Normal,
    Move,
    Assist,
    Advice
}
