/*
 * Declares one settable integer id, AppLibraryAnimationId, for an animation.
 */
namespace EvdaFen.CharacterSystem
{
    public interface IAnimation
    {
        int AppLibraryAnimationId { get; set; }
    }
}
