/*
 * Wraps a GameObject as a view. Create builds one on the "UI" layer. Adding or inserting a child
 * reparents its transform, resets its local position, rotation and scale to identity, and copies
 * this view's layer. Disposal runs at most once, whether called directly or from OnDestroy, and
 * subclasses hook it through Dispose(bool).
 */
using System;
using UnityEngine;

namespace UIKit {
	/// <summary>
	/// Engine component standing for a view: its GameObject carries the NGUI widgets; child views
	/// are child transforms. Hidden switches the GameObject off.
	/// </summary>
	public class UIView : MonoBehaviour, IDisposable {
		[NonSerialized]
		public UIViewController ViewController;

		protected Transform cachedTransform;

		bool _disposed;

		public bool Hidden {
			// Reads activeSelf, so a view whose parent is inactive still reports itself as not
			// hidden.
			get { return !gameObject.activeSelf; }
			set { gameObject.SetActive(!value); }
		}

		public static UIView Create() {
			var obj = new GameObject(typeof(UIView).Name);
			obj.layer = LayerMask.NameToLayer("UI");
			return obj.AddComponent<UIView>();
		}

		protected virtual void Awake() {
			cachedTransform = transform;
		}

		protected virtual void Start() {
		}

		protected virtual void OnEnable() {
		}

		protected virtual void OnDestroy() {
			Dispose();
		}

		public void AddChildView(UIView view) {
			AttachChild(view.transform);
		}

		/// <summary>
		/// AttachChild leaves the view as the last child. Taking the sibling's index pushes the
		/// sibling up by one. For example, with the sibling at 2, the view goes to 2 and the
		/// sibling moves to 3.
		/// </summary>
		public void InsertChildViewBelow(UIView view, UIView sibling) {
			AttachChild(view.transform);
			view.transform.SetSiblingIndex(sibling.transform.GetSiblingIndex());
		}

		public void InsertChildViewAbove(UIView view, UIView sibling) {
			AttachChild(view.transform);
			view.transform.SetSiblingIndex(sibling.transform.GetSiblingIndex() + 1);
		}

		public void RemoveFromParentView() {
			// Detaches to the scene root without destroying the GameObject, and the view keeps its
			// current layer.
			transform.parent = null;
		}

		void AttachChild(Transform child) {
			child.parent = transform;
			child.localPosition = Vector3.zero;
			child.localRotation = Quaternion.identity;
			child.localScale = Vector3.one;
			child.gameObject.layer = gameObject.layer;
		}

		public void Dispose() {
			// OnDestroy also calls Dispose, so without this flag an explicit Dispose followed by
			// destruction would run Dispose(bool) twice.
			if (_disposed)
				return;
			_disposed = true;
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
		}
	}
}
