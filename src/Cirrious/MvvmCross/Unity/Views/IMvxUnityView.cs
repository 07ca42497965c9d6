using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Unity.Views
{
    /// <summary>
    /// A view the presenter can show: it carries the request that created it and binds to the
    /// view model loaded from that request.
    /// </summary>
    public interface IMvxUnityView
        : IMvxView
          , IMvxBindingContextOwner
          , IMvxCanCreateUnityView
    {
        MvxViewModelRequest Request { get; set; }
    }
}
