/*
 * Feeds a collection view from any IEnumerable. The item count and the item at an index come
 * straight from the list when it is an ICollection or IList, and otherwise from walking the
 * enumeration. GetCell hands each dequeued cell that takes a data context its item. A list that
 * raises CollectionChanged reloads the whole view; that subscription follows ItemsSource and ends
 * at Dispose. Selection runs both ways: a tapped cell runs the command and sets SelectedItem, and
 * setting SelectedItem selects the matching cell.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Cirrious.MvvmCross.Binding.BindingContext;
using UIKit;

namespace Cirrious.MvvmCross.Binding.Unity.Views
{
    /// <summary>
    /// Collection view source over a bound list: one cell per item, each cell getting its item as
    /// data context. A list that reports changes refills the collection view on every change.
    /// Selecting a cell sets SelectedItem and runs SelectionChangedCommand.
    /// </summary>
    public class MvxCollectionViewSource : UICollectionViewSource
    {
        /// <summary>
        /// May be null. SelectCellOf and ReloadData check for it; GetCell uses its parameter
        /// instead.
        /// </summary>
        private readonly UICollectionView _collectionView;
        private IEnumerable _itemsSource;
        private INotifyCollectionChanged _observedList;
        private object _selectedItem;

        public MvxCollectionViewSource(UICollectionView collectionView)
        {
            _collectionView = collectionView;
        }

        protected UICollectionView CollectionView
        {
            get { return _collectionView; }
        }

        public ICommand SelectionChangedCommand { get; set; }

        public event EventHandler SelectedItemChanged;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // An equal value returns before SelectCellOf and the event, so setting the current
                // item again raises nothing.
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                SelectCellOf(value);
                var handler = SelectedItemChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// An item selected from the bound side selects its cell, as a tap would, unless the cell is
        /// selected already (the tap or the delegate's own selection that set the item): the
        /// delegate hears of each selection once. Null clears the selection.
        /// </summary>
        private void SelectCellOf(object item)
        {
            if (_collectionView == null)
                return;
            if (item == null)
            {
                foreach (var selected in _collectionView.IndexPathsForSelectedItems)
                    _collectionView.DeselectItem(selected, true, true);
                return;
            }
            // Only an IList source can locate an item; any other source leaves the index at -1 and
            // selects no cell. Example: an item at list index 2 gives an IndexPath with Index and
            // Row both 2.
            var list = _itemsSource as IList;
            var index = list != null ? list.IndexOf(item) : -1;
            var indexPath = new IndexPath { Index = index, Row = index };
            if (index >= 0 && Array.IndexOf(_collectionView.IndexPathsForSelectedItems, indexPath) < 0)
                _collectionView.SelectItem(indexPath, true, UnityEngine.Vector2.zero, true);
        }

        public virtual IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                // Passing the same list instance again does nothing, not even a reload. A
                // different list is swapped in even if its contents are equal.
                if (ReferenceEquals(_itemsSource, value))
                    return;
                // The old list's handler comes off first; otherwise changes to that list would
                // keep reloading this view.
                if (_observedList != null)
                    _observedList.CollectionChanged -= OnItemsSourceCollectionChanged;
                _itemsSource = value;
                _observedList = value as INotifyCollectionChanged;
                if (_observedList != null)
                    _observedList.CollectionChanged += OnItemsSourceCollectionChanged;
                // The view reloads after every swap, including a swap to null, which makes the
                // count 0.
                ReloadData();
            }
        }

        protected virtual void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReloadData();
        }

        public virtual void ReloadData()
        {
            if (_collectionView != null)
                _collectionView.ReloadData();
        }

        /// <summary>
        /// Example: for a three-item list, an Index of 3 or more yields null, as does an enumerable
        /// that ends before the index.
        /// </summary>
        protected virtual object GetItemAt(IndexPath indexPath)
        {
            if (_itemsSource == null || indexPath == null)
                return null;
            var list = _itemsSource as IList;
            if (list != null)
                return indexPath.Index < list.Count ? list[indexPath.Index] : null;
            var i = 0;
            foreach (var item in _itemsSource)
            {
                if (i++ == indexPath.Index)
                    return item;
            }
            return null;
        }

        public override int GetItemsCount(UICollectionView collectionView, int section)
        {
            if (_itemsSource == null)
                return 0;
            // An ICollection gives its Count directly; any other enumerable is walked in full on
            // every call.
            var collection = _itemsSource as ICollection;
            if (collection != null)
                return collection.Count;
            var count = 0;
            foreach (var item in _itemsSource)
                count++;
            return count;
        }

        public override UICollectionViewCell GetCell(UICollectionView collectionView, IndexPath indexPath)
        {
            var cell = collectionView.DequeueReusableCell(indexPath);
            var bindable = cell as IMvxDataConsumer;
            if (bindable != null)
                bindable.DataContext = GetItemAt(indexPath);
            return cell;
        }

        /// <summary>
        /// The command runs before SelectedItem is set, so while it runs SelectedItem still holds
        /// the previous item. A null item, from an index past the end, still goes to CanExecute.
        /// </summary>
        public override void ItemSelected(UICollectionView collectionView, IndexPath indexPath)
        {
            var item = GetItemAt(indexPath);
            var command = SelectionChangedCommand;
            if (command != null && command.CanExecute(item))
                command.Execute(item);
            SelectedItem = item;
        }

        protected override void Dispose(bool isDisposing)
        {
            // Unhooks the list so it can no longer reload a disposed source; the items source
            // itself is left assigned.
            if (isDisposing && _observedList != null)
            {
                _observedList.CollectionChanged -= OnItemsSourceCollectionChanged;
                _observedList = null;
            }
            base.Dispose(isDisposing);
        }
    }
}
