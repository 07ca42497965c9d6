using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using UIKit;

namespace Cirrious.MvvmCross.Binding.Unity.Views
{
    /// <summary>
    /// Collection view cell with a binding context; its data context is the item it shows.
    /// </summary>
    public class MvxCollectionViewCell
        : UICollectionViewCell
          , IMvxBindingContextOwner
          , IMvxDataConsumer
    {
        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        public IMvxViewModel ViewModel
        {
            get { return DataContext as IMvxViewModel; }
            set { DataContext = value; }
        }

        protected override void Awake()
        {
            BindingContext = new MvxBindingContext();
            base.Awake();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && BindingContext != null)
                this.ClearAllBindings();
            base.Dispose(disposing);
        }
    }
}
