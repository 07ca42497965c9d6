/*
 * Creates a view either from a request or from an existing view model instance.
 */
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Unity.Views
{
    public interface IMvxUnityViewCreator
    {
        IMvxUnityView CreateView(MvxViewModelRequest request);
        IMvxUnityView CreateView(IMvxViewModel viewModel);
    }
}
