/*
 * Serializable view that holds its owning collection view and offers a virtual, empty
 * PrepareForReuse for subclasses to override.
 */
using System;

namespace UIKit
{
    [Serializable]
    public class UICollectionReusableView : UIView
    {
        /// <summary>
        /// Kept out of serialization, so this identifier is not saved with the view.
        /// </summary>
        [NonSerialized]
        public string ReuseIdentifier;

        private UICollectionView _collectionView;

        public UICollectionView CollectionView
        {
            get { return _collectionView; }
            set { _collectionView = value; }
        }

        public virtual void PrepareForReuse()
        {
            return;
        }
    }
}
