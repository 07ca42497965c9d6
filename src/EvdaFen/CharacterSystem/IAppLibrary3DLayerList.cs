/*
 * Describes one layer entry with its id, name and integer render queue, all settable.
 */
namespace EvdaFen.CharacterSystem
{
    public interface IAppLibrary3DLayerList
    {
        int AppLibrary3DLayerId { get; set; }
        string LayerName { get; set; }
        int RenderQueue { get; set; }
    }
}
