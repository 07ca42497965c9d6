using UnityEngine;

namespace UIKit {
	/// <summary>
	/// Cell with selection and highlight state; ContentView falls back to the cell's own transform
	/// when no child named "ContentView" exists.
	/// </summary>
	public class UICollectionViewCell : UICollectionReusableView {
		public Transform ContentView;
		public Transform BackgroundView;
		public Transform SelectedBackgroundView;

		bool _selected;
		bool _highlighted;

		public virtual bool Selected {
			get { return _selected; } 
			set { _selected = value; }
		}


		public virtual bool Highlighted {
			get { return _highlighted; }
			set { _highlighted = value; }
		}

		protected override void Awake() {
			base.Awake();

			// search for and populate default views
			if (ContentView == null) {
				var contentView = cachedTransform.Find("ContentView");
				if (contentView != null)
					ContentView = contentView;
				else
					ContentView = cachedTransform; // if no contentView is found then the cell itself is used
			}
		}

		/// <summary>
		/// Goes through the virtual setters so subclass overrides also reset when a recycled cell
		/// is handed to a new item.
		/// </summary>
		public override void PrepareForReuse() {
			Selected = false;
			Highlighted = false;
		}
	}
}
