// Stand-in for MvvmCross's view model loader (Cirrious.MvvmCross.ViewModels): builds the requested view
// model through IoC, then Init with the request's parameters, ReloadState with saved state, and Start.
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.MvvmCross.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            if (request == null || request.ViewModelType == null)
                throw new MvxException("No view model type in the request");
            var viewModel = Mvx.IocConstruct(request.ViewModelType) as IMvxViewModel;
            if (viewModel == null)
                throw new MvxException("{0} is not an IMvxViewModel", request.ViewModelType.FullName);
            viewModel.RequestedBy = request.RequestedBy;
            viewModel.Init(new MvxBundle(request.ParameterValues));
            if (savedState != null)
                viewModel.ReloadState(savedState);
            viewModel.Start();
            return viewModel;
        }
    }
}
