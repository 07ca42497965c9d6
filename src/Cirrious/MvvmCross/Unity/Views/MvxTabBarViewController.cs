/*
 * Tab bar controller view that joins MvvmCross binding: Awake adapts it for binding before the
 * base Awake runs, and DataContext and ViewModel are read and written through its BindingContext.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using UnityEngine;
using Cirrious.CrossCore.Unity.Views;

namespace Cirrious.MvvmCross.Unity.Views
{
    public class MvxTabBarViewController
        : MvxEventSourceTabBarController
          , IMvxUnityView
    {
        public MvxTabBarViewController()
        {
        }

        protected override void Awake()
        {
            this.AdaptForBinding();
            base.Awake();
        }

        public object DataContext
        {
            // Reads give null while no binding context is set, but writes still need one.
            get { return BindingContext == null ? null : BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        public IMvxViewModel ViewModel
        {
            get { return DataContext as IMvxViewModel; }
            set { DataContext = value; }
        }

        public MvxViewModelRequest Request { get; set; }

        public IMvxBindingContext BindingContext { get; set; }
    }
}
