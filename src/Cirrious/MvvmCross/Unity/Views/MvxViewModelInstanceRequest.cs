/*
 * Request wrapping an existing view model; the type comes from the instance, the other fields are
 * null, and the instance is kept so it can be used without a loader.
 */
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Unity.Views
{
    public class MvxViewModelInstanceRequest : MvxViewModelRequest
    {
        private readonly IMvxViewModel _viewModelInstance;

        public MvxViewModelInstanceRequest(IMvxViewModel viewModelInstance)
            : base(viewModelInstance.GetType(), null, null, MvxRequestedBy.Unknown)
        {
            _viewModelInstance = viewModelInstance;
        }

        public IMvxViewModel ViewModelInstance
        {
            get { return _viewModelInstance; }
        }
    }
}
