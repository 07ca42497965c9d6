/*
 * Carries a request over the MvvmCross messenger to switch a character collection view to Normal,
 * Move, Assist or Advice mode. Each static factory builds the message through the private
 * constructor and sets ChangeTo. Move, Assist and Advice also attach the character involved.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using SellaZo.Services;

public class CharacterCollectionViewChangeModeMessage : MvxMessage
{
    /// <summary>
    /// Left null by ChangeToNormalMode; only the Move, Assist and Advice factories set it.
    /// </summary>
    public OmgCharacter Character;

    /// <summary>
    /// Private, so a message can only come from a factory, and every factory sets ChangeTo.
    /// </summary>
    private CharacterCollectionViewChangeModeMessage(object sender) : base(sender) { }

    public CharacterCollectionViewMode ChangeTo { get; private set; }

    public static CharacterCollectionViewChangeModeMessage ChangeToNormalMode(object sender)
    {
        CharacterCollectionViewChangeModeMessage m = new CharacterCollectionViewChangeModeMessage(sender);
        m.ChangeTo = CharacterCollectionViewMode.Normal;
        return m;
    }

    public static CharacterCollectionViewChangeModeMessage ChangeToMoveMode(object sender, OmgCharacter moveCharacter)
    {
        CharacterCollectionViewChangeModeMessage m = new CharacterCollectionViewChangeModeMessage(sender);
        m.ChangeTo = CharacterCollectionViewMode.Move;
        m.Character = moveCharacter;
        return m;
    }

    public static CharacterCollectionViewChangeModeMessage ChangeToAssistMode(object sender, OmgCharacter assistCharacter)
    {
        CharacterCollectionViewChangeModeMessage m = new CharacterCollectionViewChangeModeMessage(sender);
        m.ChangeTo = CharacterCollectionViewMode.Assist;
        m.Character = assistCharacter;
        return m;
    }

    public static CharacterCollectionViewChangeModeMessage ChangeToAdviceMode(object sender, OmgCharacter adviceCharacter)
    {
        CharacterCollectionViewChangeModeMessage m = new CharacterCollectionViewChangeModeMessage(sender);
        m.ChangeTo = CharacterCollectionViewMode.Advice;
        m.Character = adviceCharacter;
        return m;
    }
}
