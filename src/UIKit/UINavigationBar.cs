/*
 * Keeps a stack of navigation items and shows only the top item's ItemView as a child of this bar.
 * Push, pop and SetItems first change the list, then pass the new top item to one of three Replace
 * helpers. Each helper detaches the previous top item's view and attaches the new one. The
 * animated helpers differ from the plain one only in attaching the new view before removing the
 * old. TopItem records whose view is attached, so assigning it directly skips that swap.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using DG.Tweening;

namespace UIKit {
	public class UINavigationBar : UIView {
		private List<UINavigationItem> _items = new List<UINavigationItem>();
		public List<UINavigationItem> Items {
			get {
				return _items;
			}
			set {
				// Copies the values into an array, so the bar ends up with a new list rather than
				// the caller's instance.
				SetItems(value.ToArray());
			}
		}

		private UINavigationItem _backItem;
		public UINavigationItem BackItem {
			get {
				return _backItem;
			}
			set {
				_backItem = value;
			}
		}

		private UINavigationItem _topItem;
		public UINavigationItem TopItem {
			get {
				return _topItem;
			}
			set {
				_topItem = value;
			}
		}

		public void SetItems(UINavigationItem[] items) {
			SetItems(items, false);
		}

		public void SetItems(UINavigationItem[] items, bool animate) {
			lock(_items) {
				_items = new List<UINavigationItem>(items);
			}
			// An empty array clears the stack but leaves the previously visible view attached.
			if (items.Length > 0) {
				if (animate) {
					ReplaceVisibleNavigationItemPushingFromRight(items[items.Length-1]);
				} else {
					ReplaceVisibleNavigationItemWith(items[items.Length-1]);
				}
			}
		}

		private object _weakDelegate;
		public object WeakDelegate {
			get {
				return _weakDelegate;
			}
			set {
				_weakDelegate = value;
			}
		}

		public virtual void PushNavigationItem(UINavigationItem item, bool animated) {
			if (_items.Contains(item)) {
				Debug.LogError(string.Format("Cannot push navigation item {0} more than once", item));
			}
			_items.Add(item);
			if (animated) {
				ReplaceVisibleNavigationItemPushingFromRight(item);
			} else {
				ReplaceVisibleNavigationItemWith(item);
			}
		}

		public virtual void PopNavigationItem(bool animated) {
			// The root item is never popped: with one item left the call returns without change.
			if (_items.Count == 1) {
				return;
			}
			
			// Example: items [A,B,C] drop C, so B becomes newTop and B's view replaces C's.
			_items.RemoveAt(_items.Count - 1);
			var newTop = _items[_items.Count - 1];

			if (animated) {
				ReplaceVisibleNavigationItemPushingFromLeft(newTop);
			} else {
				ReplaceVisibleNavigationItemWith(newTop);
			}
		}

		public virtual void PopToNavigationItem(UINavigationItem item, bool animated) {
			var index = _items.IndexOf(item);
			if (index < 0) {
				Debug.LogError(string.Format("Cannot pop from navigation item {0} that isn't in stack", item));
			}

			// Keeps the items up to and including index. Example: [A,B,C,D] with item B gives
			// index 1, so two items from position 2 are removed, leaving [A,B].
			_items.RemoveRange(index+1, _items.Count-(index+1));
			if (animated) {
				ReplaceVisibleNavigationItemPushingFromLeft(item);
			} else {
				ReplaceVisibleNavigationItemWith(item);
			}
		}

		public virtual void PopToRootNavigationItem(bool animated) {
			if (_items.Count == 1) {
				return;
			}

			var root = _items[0];
			_items.RemoveRange(1, _items.Count - 1);
			if (animated) {
				ReplaceVisibleNavigationItemPushingFromLeft(root);
			} else {
				ReplaceVisibleNavigationItemWith(root);
			}
		}

		void ReplaceVisibleNavigationItemWith(UINavigationItem item) {
			// The old view is detached first, so passing null leaves the bar showing no item.
			if (_topItem != null) {
				_topItem.ItemView.RemoveFromParentView();
				_topItem = null;
			}
			_topItem = item;
			if (_topItem != null) {
				AddChildView(_topItem.ItemView);
			}
		}

		void ReplaceVisibleNavigationItemPushingFromLeft(UINavigationItem newItem) {
			// Showing the same item again takes the plain path. Otherwise the new view is added
			// before the old one is removed, so both are children for a moment.
			if (_topItem == null || _topItem == newItem) {
				ReplaceVisibleNavigationItemWith(newItem);
				return;
			}

			AddChildView(newItem.ItemView);

			var oldItemView = _topItem.ItemView;
			_topItem = newItem;
			oldItemView.RemoveFromParentView();
		}

		void ReplaceVisibleNavigationItemPushingFromRight(UINavigationItem newItem) {
			if (_topItem == null) {
				ReplaceVisibleNavigationItemWith(newItem);
				return;
			}

			var newItemView = newItem.ItemView;
			AddChildView(newItemView);

			var oldItemView = _topItem.ItemView;
			_topItem = newItem;
			oldItemView.RemoveFromParentView();
		}
	}
}
