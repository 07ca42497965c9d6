/*
 * View controller base that joins MvvmCross binding: Awake first adapts the controller for binding
 * and then runs the base Awake, while DataContext and ViewModel both go through the BindingContext
 * property.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Cirrious.CrossCore.Unity.Views;

namespace Cirrious.MvvmCross.Unity.Views
{
    public class MvxViewController
        : MvxEventSourceViewController
        , IMvxUnityView
    {
        public MvxViewController()
        {

        }

        protected override void Awake()
        {
            this.AdaptForBinding();
            base.Awake();
        }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        public IMvxViewModel ViewModel
        {
            // Gives null when the data context is not a view model.
            get { return DataContext as IMvxViewModel; }
            set { DataContext = value; }
        }

        public MvxViewModelRequest Request { get; set; }

        public IMvxBindingContext BindingContext { get; set; }
    }
}
