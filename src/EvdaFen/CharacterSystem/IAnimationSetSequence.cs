/*
 * Pairs a settable animation-set id with a settable JSON string payload.
 */
namespace EvdaFen.CharacterSystem
{
    public interface IAnimationSetSequence
    {
        int AppLibraryAnimationSetId { get; set; }

        string JsonData { get; set; }
    }
}
