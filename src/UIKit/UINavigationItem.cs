/*
 * Holds what a navigation bar shows for one screen: a title, an optional title view, a back-button
 * flag, and left and right bar buttons. It is paired with the view the bar attaches.
 * UINavigationBar adds and removes ItemView, and UINavigationItemView keeps its item and finds the
 * bar above it.
 */
using System;
using UnityEngine;

namespace UIKit {
    [Serializable]
    public class UINavigationItem {
        public string Title;

        public UIView TitleView;

        private UINavigationItemView _itemView;
        /// <summary>
        /// The view UINavigationBar attaches while this item is on top; set it before pushing,
        /// since the bar reads its members directly.
        /// </summary>
        public UINavigationItemView ItemView {
            get {
                return _itemView;
            }
            set {
                _itemView = value;
            }
        }

        private bool _HidesBackButton;
        public bool HidesBackButton {
            get {
                return _HidesBackButton;
            }
            set {
                _HidesBackButton = value;
            }
        }

        private UIBarButtonItem _LeftBarButtonItem;
        public UIBarButtonItem LeftBarButtonItem {
            get {
                return _LeftBarButtonItem;
            }
            // Routes through the setter method with animated false.
            set {
                SetLeftBarButtonItem(value, false);
            }
        }

        private UIBarButtonItem[] _LeftBarButtonItems;
        public UIBarButtonItem[] LeftBarButtonItems {
            get {
                return _LeftBarButtonItems;
            }
            set {
                SetLeftBarButtonItems(value, false);
            }
        }

        private UIBarButtonItem _RightBarButtonItem;
        public UIBarButtonItem RightBarButtonItem {
            get {
                return _RightBarButtonItem;
            }
            set {
                SetRightBarButtonItem(value, false);
            }
        }

        private UIBarButtonItem[] _RightBarButtonItems;
        public UIBarButtonItem[] RightBarButtonItems {
            get {
                return _RightBarButtonItems;
            }
            set {
                SetRightBarButtonItems(value, false);
            }
        }

        /// <summary>
        /// The animated flag is not used; each of these setters only stores the value.
        /// </summary>
        public void SetHidesBackButton(bool hides, bool animated) {
            _HidesBackButton = hides;
        }
        public void SetLeftBarButtonItem(UIBarButtonItem item, bool animated) {
            _LeftBarButtonItem = item;
        }
        public void SetLeftBarButtonItems(UIBarButtonItem[] items, bool animated) {
            _LeftBarButtonItems = items;
        }
        public void SetRightBarButtonItem(UIBarButtonItem item, bool animated) {
            _RightBarButtonItem = item;
        }
        public void SetRightBarButtonItems(UIBarButtonItem[] items, bool animated) {
            _RightBarButtonItems = items;
        }
    }

    public class UINavigationItemView : UIView {
        public UILabel TitleLabel;

        /// <summary>
        /// Starts with an empty item, so NavigationItem is not null unless it is set to null.
        /// </summary>
        private UINavigationItem _navigationItem = new UINavigationItem();

        public UINavigationBar NavigationBar {
            get {
                // Searches this object and its parents on every read; returns null when the view
                // is not under a bar.
                return GetComponentInParent<UINavigationBar>();
            }
        }

        public UINavigationItem NavigationItem {
            get {
                return _navigationItem;
            }
            set {
                _navigationItem = value;
            }
        }
    }
}
