/// <summary>
/// An AI animator whose holding animations can be cleared.
/// </summary>
public interface ICharacterAnimator {
    void ClearHoldingAnimations();
}
