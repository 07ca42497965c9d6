using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Unity.Views
{
    public static class MvxCanCreateUnityViewExtensionMethods
    {
        public static IMvxUnityView CreateViewControllerFor(this IMvxCanCreateUnityView view, MvxViewModelRequest request)
        {
            return Mvx.Resolve<IMvxUnityViewCreator>().CreateView(request);
        }

        /// <summary>
        /// The view gets this very view model instance rather than a newly loaded one.
        /// </summary>
        public static IMvxUnityView CreateViewControllerFor(this IMvxCanCreateUnityView view, IMvxViewModel viewModel)
        {
            return Mvx.Resolve<IMvxUnityViewCreator>().CreateView(viewModel);
        }
    }
}
