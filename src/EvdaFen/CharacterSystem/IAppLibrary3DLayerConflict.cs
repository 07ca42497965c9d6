/*
 * Holds two read-only layer ids that together form one conflict pair.
 */
namespace EvdaFen.CharacterSystem
{
    public interface IAppLibrary3DLayerConflict
    {
        int AppLibrary3DLayer1Id { get; }
        int AppLibrary3DLayer2Id { get; }
    }
}
