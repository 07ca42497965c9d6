// Stand-in for MvvmCross's view contracts (Cirrious.MvvmCross.Views): IMvxView, IMvxViewDispatcher,
// IMvxViewPresenter and the view-creation helpers OnViewCreate / ReflectionGetViewModel.
using System;
using System.Reflection;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Views
{
    public interface IMvxView
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }

    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
        bool ChangePresentation(MvxPresentationHint hint);
    }

    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }

    public static class MvxViewExtensionMethods
    {
        /// <summary>A view without a view model gets the loader's result.</summary>
        public static void OnViewCreate(this IMvxView view, Func<IMvxViewModel> viewModelLoader)
        {
            if (view.ViewModel != null)
                return;
            view.ViewModel = viewModelLoader();
        }

        /// <summary>The value of the most derived public "ViewModel" property, typed or not.</summary>
        public static IMvxViewModel ReflectionGetViewModel(this IMvxView view)
        {
            if (view == null)
                return null;
            for (var type = view.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.CanRead && property.GetIndexParameters().Length == 0)
                    return property.GetValue(view, null) as IMvxViewModel;
            }
            return view.ViewModel;
        }
    }
}
