/*
 * Receives a callback carrying a visible or hidden flag.
 */
namespace EvdaFen.MvvmCross.ViewModels
{
    public interface IVisible
    {
        void OnVisible(bool isVisible);
    }
}
