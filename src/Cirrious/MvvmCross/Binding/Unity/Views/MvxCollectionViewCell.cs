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
        // Made with the cell, as a cell is given its data before it wakes.
        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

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
