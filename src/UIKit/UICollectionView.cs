using System.Collections.Generic;
using UnityEngine;

namespace UIKit {
	/// <summary>
	/// Lays out one cell per item of its data source: each cell is a copy of CellPrefab placed
	/// under Grid (or under the collection view itself), in item order. ReloadData throws the
	/// cells away and asks the data source again; ChildList holds the cells' objects in order.
	/// </summary>
	public class UICollectionView : UIView {
		public UIGrid Grid;
		public UICollectionViewCell CellPrefab;
		public bool AllowsSelection = true;
		public bool AllowsMultipleSelection;

		readonly List<GameObject> _childList = new List<GameObject>();
		readonly List<IndexPath> _selectedItems = new List<IndexPath>();

		IUICollectionViewSource _source;

		public List<GameObject> ChildList {
			get { return _childList; }
		}

		public IUICollectionViewDataSource DataSource { get; set; }

		public IUICollectionViewDelegate Delegate { get; set; }

		/// <summary>
		/// Setting the source makes it both data source and delegate and reloads the cells.
		/// </summary>
		public IUICollectionViewSource Source {
			get { return _source; }
			set {
				_source = value;
				DataSource = value;
				Delegate = value;
				ReloadData();
			}
		}

		public IndexPath[] IndexPathsForSelectedItems {
			get { return _selectedItems.ToArray(); }
		}

		protected override void Awake() {
			base.Awake();
			// A template kept among the children stays switched off; only its copies show.
			if (CellPrefab != null && (CellPrefab.transform.parent == transform || CellPrefab.transform.parent == CellParent))
				CellPrefab.gameObject.SetActive(false);
		}

		Transform CellParent {
			get { return Grid != null ? Grid.transform : transform; }
		}

		/// <summary>
		/// A new cell made from CellPrefab, placed under the grid, switched off; the data source fills it
		/// and the reload switches it on.
		/// </summary>
		public UICollectionViewCell DequeueReusableCell(IndexPath indexPath) {
			GameObject cellObject;
			if (CellPrefab != null) {
				// The copy stays switched off (not awake) until the data source has given it its data.
				bool prefabActive = CellPrefab.gameObject.activeSelf;
				CellPrefab.gameObject.SetActive(false);
				cellObject = (GameObject)Object.Instantiate(CellPrefab.gameObject);
				CellPrefab.gameObject.SetActive(prefabActive);
			} else {
				cellObject = new GameObject(typeof(UICollectionViewCell).Name);
				cellObject.AddComponent<UICollectionViewCell>();
			}
			cellObject.name = (CellPrefab != null ? CellPrefab.name : cellObject.name) + " " + indexPath.Index;
			var parent = CellParent;
			cellObject.transform.parent = parent;
			cellObject.transform.localPosition = Vector3.zero;
			cellObject.transform.localRotation = Quaternion.identity;
			cellObject.transform.localScale = Vector3.one;
			cellObject.layer = gameObject.layer;
			var cell = cellObject.GetComponent<UICollectionViewCell>();
			cell.CollectionView = this;
			return cell;
		}

		public void ReloadData() {
			RemoveCells();
			if (DataSource == null)
				return;

			var count = DataSource.GetItemsCount(this, 0);
			for (var i = 0; i < count; i++) {
				var indexPath = new IndexPath { Index = i, Row = i };
				var cell = DataSource.GetCell(this, indexPath);
				if (cell == null)
					continue;
				cell.CollectionView = this;
				cell.gameObject.SetActive(true);
				_childList.Add(cell.gameObject);
				UIEventListener.Get(cell.gameObject).onClick += OnCellClick;
				if (Delegate != null)
					Delegate.WillDisplayCell(this, cell, indexPath);
			}

			if (Grid != null)
				Grid.Reposition();
		}

		void RemoveCells() {
			var cells = new List<GameObject>(_childList);
			for (var i = 0; i < cells.Count; i++) {
				var cell = cells[i] != null ? cells[i].GetComponent<UICollectionViewCell>() : null;
				if (cell != null && Delegate != null)
					Delegate.CellDisplayingEnded(this, cell, new IndexPath { Index = i, Row = i });
			}
			_selectedItems.Clear();
			_childList.Clear();
			foreach (var cellObject in cells) {
				if (cellObject == null)
					continue;
				cellObject.transform.parent = null;
				Object.Destroy(cellObject);
			}
		}

		/// <summary>
		/// A tap on a cell selects it; a tap on a selected cell of a multiple selection deselects it.
		/// </summary>
		void OnCellClick(GameObject cellObject) {
			var index = _childList.IndexOf(cellObject);
			if (index < 0)
				return;
			var indexPath = new IndexPath { Index = index, Row = index };
			if (AllowsMultipleSelection && _selectedItems.Contains(indexPath))
				DeselectItem(indexPath, true, true);
			else
				SelectItem(indexPath, true, Vector2.zero, true);
		}

		public UICollectionViewCell CellForItem(IndexPath indexPath) {
			if (indexPath == null || indexPath.Index < 0 || indexPath.Index >= _childList.Count)
				return null;
			return _childList[indexPath.Index].GetComponent<UICollectionViewCell>();
		}

		public IndexPath IndexPathForCell(UICollectionViewCell cell) {
			if (cell == null)
				return null;
			var index = _childList.IndexOf(cell.gameObject);
			if (index < 0)
				return null;
			return new IndexPath { Index = index, Row = index };
		}

		public void SelectItem(IndexPath indexPath, bool animated, Vector2 scrollPosition, bool notifyDelegate) {
			var cell = CellForItem(indexPath);
			if (cell == null || !AllowsSelection)
				return;
			if (notifyDelegate && Delegate != null && !Delegate.ShouldSelectItem(this, indexPath))
				return;
			if (!AllowsMultipleSelection) {
				foreach (var selected in IndexPathsForSelectedItems) {
					if (selected != indexPath)
						DeselectItem(selected, animated, notifyDelegate);
				}
			}
			if (!_selectedItems.Contains(indexPath))
				_selectedItems.Add(indexPath);
			cell.Selected = true;
			if (notifyDelegate && Delegate != null)
				Delegate.ItemSelected(this, indexPath);
		}

		public void DeselectItem(IndexPath indexPath, bool animated, bool notifyDelegate) {
			if (!_selectedItems.Contains(indexPath))
				return;
			if (notifyDelegate && Delegate != null && !Delegate.ShouldDeselectItem(this, indexPath))
				return;
			_selectedItems.Remove(indexPath);
			var cell = CellForItem(indexPath);
			if (cell != null)
				cell.Selected = false;
			if (notifyDelegate && Delegate != null)
				Delegate.ItemDeselected(this, indexPath);
		}

		public void HighlightItem(IndexPath indexPath, bool animated, Vector2 scrollPosition, bool notifyDelegate) {
			var cell = CellForItem(indexPath);
			if (cell == null)
				return;
			if (notifyDelegate && Delegate != null && !Delegate.ShouldHighlightItem(this, indexPath))
				return;
			cell.Highlighted = true;
			if (notifyDelegate && Delegate != null)
				Delegate.ItemHighlighted(this, indexPath);
		}

		/// <summary>
		/// Ends a highlight; with select set, the item is then selected, as at the end of a tap.
		/// </summary>
		public void UnhighlightItem(IndexPath indexPath, bool animated, bool notifyDelegate, bool select) {
			var cell = CellForItem(indexPath);
			if (cell == null || !cell.Highlighted)
				return;
			cell.Highlighted = false;
			if (notifyDelegate && Delegate != null)
				Delegate.ItemUnhighlighted(this, indexPath);
			if (select)
				SelectItem(indexPath, animated, Vector2.zero, notifyDelegate);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				_childList.Clear();
				_selectedItems.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
