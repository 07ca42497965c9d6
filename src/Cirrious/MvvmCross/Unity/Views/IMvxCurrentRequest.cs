using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// The request whose view is being created right now.
    /// </summary>
    public interface IMvxCurrentRequest
    {
        MvxViewModelRequest CurrentRequest { get; }
    }
}
