/*
 * Gives a Unity view a view model when it is created, handing a loading callback to the view's
 * creation step. Loading first fills in a missing request from the current request in the
 * container.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Unity.Views
{
    public static class MvxViewControllerExtensionMethods
    {
        public static void OnViewCreate(this IMvxUnityView unityView)
        {
            // passing null, since we don't have any SavedState
            unityView.OnViewCreate(() => unityView.LoadViewModel());
        }

        private static IMvxViewModel LoadViewModel(this IMvxUnityView unityView, IMvxBundle savedState = null)
        {
            if (unityView.Request == null)
            {
                unityView.Request = Mvx.Resolve<IMvxCurrentRequest>().CurrentRequest;
            }


            // An instance request already carries its view model, so the loader is skipped and
            // that same object is returned.
            var viewModelInstanceRequest = unityView.Request as MvxViewModelInstanceRequest;
            if (viewModelInstanceRequest != null)
            {
                return viewModelInstanceRequest.ViewModelInstance;
            }

            var loader = Mvx.Resolve<IMvxViewModelLoader>();
            var toReturn = loader.LoadViewModel(unityView.Request, savedState);
            // A null from the loader becomes an exception naming the requested view model type.
            if (toReturn == null)
            {
                throw new MvxException("ViewModel not loaded for " + unityView.Request.ViewModelType);
            }

            return toReturn;
        }
    }
}
