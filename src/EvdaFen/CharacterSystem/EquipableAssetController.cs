/*
 * Tracks which equipable items sit on which layers and reports each batch of equips and removals
 * as an AssetChanges record. Every set, reset, add or remove call starts a fresh Changes record
 * and sends each item down the SOLVAVO or JSON path, which updates LayerAssets and the change
 * lists. FinalizeChanges then fills free layers with secondary and then primary defaults, and
 * rebuilds EquippedAssets from the unchanged and newly equipped items. Item equality everywhere
 * comes from Comparer. Save writes the current state to a cache file as JSON.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using EvdaFen;
using System.IO;
using EvdaFen.IO;

namespace EvdaFen.CharacterSystem {

	public class EquipableAssetController<TEquipableAsset> where TEquipableAsset : IEquipableAsset {

		/// <summary>
		/// Used by every Contains, Distinct, Except and Union on item lists, so two separate
		/// instances with the same type and both library ids count as one item.
		/// </summary>
		public readonly EquipableAssetComparer Comparer = new EquipableAssetComparer();

		/// <summary>
		/// Layer lists keyed by 3D asset id. Nothing here clears it, so an id's layers are computed
		/// once for the life of the controller.
		/// </summary>
		private Dictionary<int, IEnumerable<object>> CachedAssetLayers = new Dictionary<int, IEnumerable<object>>();
		/// <summary>
		/// True only while ResetEquippedAssets runs. When set, adding an item overwrites its layers
		/// without removing their occupants, and FinalizeChanges adds no defaults.
		/// </summary>
		private bool DisableConflictLayersCheck = false;

		/// <summary>
		/// Result of one batch. After FinalizeChanges, AssetsToRemove holds no duplicates,
		/// AssetsToEquip holds nothing that is also being removed, and AssetsNoChange is the
		/// previous EquippedAssets minus the removed items.
		/// </summary>
		public class AssetChanges {
			public List<TEquipableAsset> AssetsToEquip = new List<TEquipableAsset>();
			public List<TEquipableAsset> AssetsNoChange = new List<TEquipableAsset>();
			public List<TEquipableAsset> AssetsToRemove = new List<TEquipableAsset>();
		}

		public class EquipableAssetComparer : IEqualityComparer<TEquipableAsset> {
			public bool Equals(TEquipableAsset asset1, TEquipableAsset asset2) {
				return asset1.AssetType.Equals(asset2.AssetType) && asset1.AppLibrary3DAssetId.Equals(asset2.AppLibrary3DAssetId) && asset1.AppLibraryJsonAssetId.Equals(asset2.AppLibraryJsonAssetId);
			}
			public int GetHashCode(TEquipableAsset asset) {
				unchecked {
					// Unchecked, so the multiply wraps on overflow instead of throwing. Equals and
					// this method read the same three fields, so items that are equal get equal
					// hashes.
					return (asset.AssetType.GetHashCode() * 397 ^ asset.AppLibrary3DAssetId.GetHashCode()) * 397 ^ asset.AppLibraryJsonAssetId.GetHashCode();
				}
			}
		}

		public List<TEquipableAsset> EquippedAssets { get; private set; }

		public IEnumerable<TEquipableAsset> PrimaryDefaultAssets { get; private set; }
		public IEnumerable<TEquipableAsset> SecondaryDefaultAssets { get; private set; }

		public IEnumerable<TEquipableAsset> LastSetAssets { get; private set; }
		public IEnumerable<TEquipableAsset> LastAddAssets { get; private set; }
		public IEnumerable<TEquipableAsset> LastRemoveAssets { get; private set; }

		public AssetChanges Changes { get; private set; }

		public Dictionary<object, TEquipableAsset> LayerAssets { get; private set; }

		public EquipableAssetController(IEnumerable<TEquipableAsset> equippedAssets = null, IEnumerable<TEquipableAsset> primaryDefaultAssets = null, bool disableConflictLayersCheckAtCreate = false) {
			Init(equippedAssets, primaryDefaultAssets, disableConflictLayersCheckAtCreate);
		}

		protected virtual void Init(IEnumerable<TEquipableAsset> equippedAssets = null, IEnumerable<TEquipableAsset> primaryDefaultAssets = null, bool disableConflictLayersCheckAtCreate = false) {
			SetupEquipableAssets(equippedAssets, primaryDefaultAssets, disableConflictLayersCheckAtCreate);
		}

		/// <summary>
		/// Primary defaults are stored before equipping so the first FinalizeChanges can place them
		/// on free layers. The reset path equips the given items without conflict checks and adds
		/// no defaults.
		/// </summary>
		protected void SetupEquipableAssets(IEnumerable<TEquipableAsset> equippedAssets = null, IEnumerable<TEquipableAsset> primaryDefaultAssets = null, bool disableConflictLayersCheckAtCreate = false) {
			SetPrimaryDefaultAssets(primaryDefaultAssets);

			if (disableConflictLayersCheckAtCreate) {
				ResetEquippedAssets(equippedAssets);
			} else {
				SetEquippedAssets(equippedAssets);
			}
		}

		public void SetPrimaryDefaultAssets(IEnumerable<TEquipableAsset> primaryDefaultAssets) {
			PrimaryDefaultAssets = primaryDefaultAssets;
		}
		public void SetSecondaryDefaultAssets(IEnumerable<TEquipableAsset> secondaryDefaultAssets) {
			SecondaryDefaultAssets = secondaryDefaultAssets;
		}
		
		/// <summary>
		/// Writes the last batch of changes, the equipped items and the layer map to the cache as
		/// JSON. Each item is written as "type#id", for example an item of type "solvavo" with 3D id 42
		/// becomes "solvavo#42".
		/// </summary>
		public void Save() {
			// Needs Changes, EquippedAssets and LayerAssets to be set, which the constructor does
			// through SetupEquipableAssets.
			Hashtable table = new Hashtable();

			var to_equip = new ArrayList();
			foreach (var asset in Changes.AssetsToEquip)
			{
				to_equip.Add(string.Format("{0}#{1}", asset.AssetType, (!asset.IsSolvavoAsset) ? asset.AppLibraryJsonAssetId : asset.AppLibrary3DAssetId));
			}
			var no_change = new ArrayList();
			foreach (var asset2 in Changes.AssetsNoChange)
			{
				no_change.Add(string.Format("{0}#{1}", asset2.AssetType, (!asset2.IsSolvavoAsset) ? asset2.AppLibraryJsonAssetId : asset2.AppLibrary3DAssetId));
			}
			var to_remove = new ArrayList();
			foreach (var asset3 in Changes.AssetsToRemove)
			{
				to_remove.Add(string.Format("{0}#{1}", asset3.AssetType, (!asset3.IsSolvavoAsset) ? asset3.AppLibraryJsonAssetId : asset3.AppLibrary3DAssetId));
			}
			table["changes"] = new Hashtable()
			{
				{"to_equip", to_equip },
				{"no_change", no_change },
				{"to_remove", to_remove },
			};

			var equipped = new ArrayList();
			foreach (var asset4 in EquippedAssets)
			{
				equipped.Add(string.Format("{0}#{1}", asset4.AssetType, (!asset4.AssetType.Equals("solvavo")) ? asset4.AppLibraryJsonAssetId : asset4.AppLibrary3DAssetId));
			}

			var layerAsset = new Hashtable();
			foreach (var pair in LayerAssets)
			{
				var asset = pair.Value;
				// Keys are written unchanged: a JsonType for JSON items, a boxed int layer id for
				// SOLVAVO items.
				layerAsset.Add(pair.Key, string.Format("{0}#{1}", asset.AssetType, (!asset.AssetType.Equals("solvavo")) ? asset.AppLibraryJsonAssetId : asset.AppLibrary3DAssetId));
			}

			table["equipped"] = equipped;
			table["layerasset"] = layerAsset;

			var cachedlayer = new Hashtable();

			table["cachedlayer"] = cachedlayer;

			var text = MiniJSON.jsonEncode(table);
			// Overwrites equip.txt in the cache folder on every call.
			File.WriteAllText(StoragePath.Instance.GetCachePath("equip.txt"), text);
		}

		public AssetChanges SetEquippedAssets(IEnumerable<TEquipableAsset> assets) {
			return SetEquippedAssets(assets != null ? assets.ToArray() : new TEquipableAsset[]{ });
		}
		/// <summary>
		/// Clearing the list and the map first makes every given item new, so all of them land in
		/// AssetsToEquip and AssetsNoChange comes out empty.
		/// </summary>
		public AssetChanges SetEquippedAssets(params TEquipableAsset[] assets) {
			EquippedAssets = new List<TEquipableAsset>();
			LayerAssets = new Dictionary<object, TEquipableAsset>();

			AssetChanges changes = AddAssets(assets);

			// AddAssets has just set LastAddAssets. These lines overwrite it so that only
			// LastSetAssets stays non-null.
			LastSetAssets = assets;
			LastAddAssets = null;
			LastRemoveAssets = null;

			return changes;
		}

		public AssetChanges ResetEquippedAssets(IEnumerable<TEquipableAsset> assets) {
			return ResetEquippedAssets(assets != null ? assets.ToArray() : new TEquipableAsset[]{ });
		}
		public AssetChanges ResetEquippedAssets(params TEquipableAsset[] assets) {
			// The flag covers the whole Set call, including its FinalizeChanges, so the given
			// items are equipped as they are and no defaults are added.
			DisableConflictLayersCheck = true;

			AssetChanges changes = SetEquippedAssets(assets);

			DisableConflictLayersCheck = false;

			return changes;
		}

		public AssetChanges AddAssets(IEnumerable<TEquipableAsset> assets) {
			return AddAssets(assets != null ? assets.ToArray() : new TEquipableAsset[]{ });
		}
		/// <summary>
		/// A null array, as in AddAssets((T[])null), becomes empty. The batch then reports only the
		/// defaults that FinalizeChanges places.
		/// </summary>
		public AssetChanges AddAssets(params TEquipableAsset[] assets) {
			if (assets == null) {
				assets = new TEquipableAsset[]{};
			}

			// Must come before the loop, because AddAsset and RemoveAsset append to the current
			// Changes lists.
			ResetChanges();

			foreach (TEquipableAsset asset in assets) {
				AddAsset(asset);
			}

			FinalizeChanges();

			LastSetAssets = null;
			LastAddAssets = assets;
			LastRemoveAssets = null;

			return Changes;
		}

		public AssetChanges RemoveAssets(IEnumerable<TEquipableAsset> assets) {
			return RemoveAssets(assets != null ? assets.ToArray() : new TEquipableAsset[]{ });
		}
		/// <summary>
		/// Items that are on no layer are skipped. Defaults may then refill the freed layers, but
		/// not with a default that was removed in this same batch.
		/// </summary>
		public AssetChanges RemoveAssets(params TEquipableAsset[] assets) {
			if (assets == null) {
				assets = new TEquipableAsset[]{};
			}

			ResetChanges();

			foreach (TEquipableAsset asset in assets) {
				RemoveAsset(asset);
			}

			FinalizeChanges();

			LastSetAssets = null;
			LastAddAssets = null;
			LastRemoveAssets = assets;
		
			return Changes;
		}

		public TEquipableAsset GetAssetAtLayer(object layer) {
			TEquipableAsset asset;
			if (LayerAssets.TryGetValue(layer, out asset)) {
				return asset;
			}
			// An empty layer gives null for reference item types.
			return default(TEquipableAsset);
		}

		public bool IsLayerUsed(IEnumerable<object> layers) {
			return IsLayerUsed(layers.ToArray());
		}
		public bool IsLayerUsed(params object[] layers) {
			// True only when every given layer is occupied. Example: keys {1, 2} and layers {1, 3}
			// intersect to {1}; a count of 1 is not 2, so the result is false.
			return LayerAssets.Keys.Intersect(layers).Count() == layers.Length;
		}

		public bool IsLayerAvailable(IEnumerable<object> layers) {
			return IsLayerAvailable(layers.ToArray());
		}
		public bool IsLayerAvailable(params object[] layers) {
			// True when none of the given layers is occupied. An empty argument makes both this
			// method and IsLayerUsed return true.
			return LayerAssets.Keys.Intersect(layers).Count() == 0;
		}

		/// <summary>
		/// JSON items sit on one layer, their JsonType. For SOLVAVO items the layer list is computed
		/// once per AppLibrary3DAssetId and reused from CachedAssetLayers after that.
		/// </summary>
		protected IEnumerable<object> GetAssetLayers(TEquipableAsset asset) {
			if (asset.IsJsonAsset) {
				return new object[]{ asset.JsonType };
			}

			if (!CachedAssetLayers.ContainsKey(asset.AppLibrary3DAssetId) && asset.IsSolvavoAsset) {
				var layers = asset.GetConflictLayerIds().ToArray();
				var objs = new object[layers.Length];
				// Copies the int ids into an object array, boxing each one so they match
				// LayerAssets keys.
				layers.CopyTo(objs, 0);

				CachedAssetLayers[asset.AppLibrary3DAssetId] = objs;
			}

			return CachedAssetLayers[asset.AppLibrary3DAssetId];
		}

		protected void ResetChanges() {
			Changes = new AssetChanges();
		}
		protected void FinalizeChanges() {
			
			if (!DisableConflictLayersCheck) {
				// add secondary/primary assets

				if (SecondaryDefaultAssets != null) {
					foreach (TEquipableAsset asset in SecondaryDefaultAssets) {

						// A default is skipped if it was removed in this batch, so an explicit
						// removal is not undone. It is added only when all its conflicted layers
						// are free. Secondaries run first, so a secondary default that takes a
						// layer keeps a primary default for that layer out.
						if (!Changes.AssetsToRemove.Contains(asset, Comparer) && IsLayerAvailable(GetConflictedLayers(asset))) {
							AddAsset(asset);
						}

					}
				}

				if (PrimaryDefaultAssets != null) {
					foreach (TEquipableAsset asset in PrimaryDefaultAssets) {

						if (!Changes.AssetsToRemove.Contains(asset, Comparer) && IsLayerAvailable(GetConflictedLayers(asset))) {
							AddAsset(asset);
						}

					}
				}
			}
			

			// make sure no removed asset are also added in EquippedAssets

			Changes.AssetsToRemove = Changes.AssetsToRemove.Distinct(Comparer).ToList();
			// Except also drops duplicates, so each item appears at most once in both lists.
			Changes.AssetsToEquip = Changes.AssetsToEquip.Distinct(Comparer).Except(Changes.AssetsToRemove, Comparer).ToList();
			Changes.AssetsNoChange = EquippedAssets.Distinct(Comparer).Except(Changes.AssetsToRemove, Comparer).ToList();


			// update EquippedAssets

			EquippedAssets = (Changes.AssetsNoChange.Union(Changes.AssetsToEquip, Comparer)).ToList();
		}

		protected void AddAsset(TEquipableAsset asset) {
			if (asset == null)  return;
			// An item already on some layer is ignored, so adding it again reports nothing new.
			// Items that are neither SOLVAVO nor JSON are ignored too.
			if (LayerAssets.Values.Contains(asset, Comparer)) return;
			if (asset.IsSolvavoAsset) {
				AddSolvavoAsset(asset);
			} else if (asset.IsJsonAsset) {
				AddJsonAsset(asset);
			}
		}

		protected void RemoveAsset(TEquipableAsset asset) {
			if (asset == null) return;
			if (!LayerAssets.Values.Contains(asset, Comparer)) return;
			if (asset.IsSolvavoAsset) {
				RemoveSolvavoAsset(asset);
			} else if (asset.IsJsonAsset) {
				RemoveJsonAsset(asset);
			}
		}
		
		/// <summary>
		/// These are the layers whose occupants must make way for the item, which can differ from
		/// the layers it takes itself (GetAssetLayers). A null id list from the item gives no
		/// conflicts.
		/// </summary>
		protected virtual IEnumerable<object> GetConflictedLayers(TEquipableAsset asset) {
			if (asset.IsJsonAsset) {
				return GetAssetLayers(asset);
			}

			IEnumerable<int> layers = asset.GetConflictedLayerIds();

			if(layers == null) {
				return new object[]{ };
			}

			return (from i in asset.GetConflictedLayerIds() select (object)i).ToArray();
		}

		protected void AddSolvavoAsset(TEquipableAsset asset) {
			
			if (!DisableConflictLayersCheck) {

				var conflictAssets = new List<TEquipableAsset>();
				// An occupant spread over several layers is found once per layer. Collecting first
				// and taking Distinct lets it be removed once, and the item itself is never
				// treated as its own conflict.
				foreach (object layer in GetConflictedLayers(asset)) {
					if (LayerAssets.ContainsKey(layer)) {
						TEquipableAsset layerAsset = LayerAssets[layer];
						if (!Comparer.Equals(layerAsset, asset)) {
							conflictAssets.Add(layerAsset);
						}
					}
				}

				foreach (var conflictAsset in conflictAssets.Distinct()) {
					RemoveSolvavoAsset(conflictAsset);
				}
			}

			// With conflicts cleared, the item takes each of its own layers and overwrites
			// whatever still sits there, which is always the case when the check is disabled.
			foreach (object layer in GetAssetLayers(asset)) {
				LayerAssets[layer] = asset;
			}

			Changes.AssetsToEquip.Add(asset);
		}

		protected void RemoveSolvavoAsset(TEquipableAsset asset) {

			// Guards against the same item being removed twice in a batch, so its layers are freed
			// and it is listed only once.
			if (!Changes.AssetsToRemove.Contains(asset, Comparer)) {
				foreach (object layer in GetAssetLayers(asset)) {
					LayerAssets.Remove(layer);
				}
				Changes.AssetsToRemove.Add(asset);
			}

		}

		protected void AddJsonAsset(TEquipableAsset asset) {
			// Only one JSON item may hold a JsonType. The current holder is removed and recorded
			// before the new item takes the layer.
			if (!DisableConflictLayersCheck && LayerAssets.ContainsKey(asset.JsonType)) {
				RemoveJsonAsset(LayerAssets[asset.JsonType]);
			}

			LayerAssets[asset.JsonType] = asset;
			Changes.AssetsToEquip.Add(asset);
		}

		protected void RemoveJsonAsset(TEquipableAsset asset) {
			if (!Changes.AssetsToRemove.Contains(asset, Comparer)) {
				LayerAssets.Remove(asset.JsonType);
				Changes.AssetsToRemove.Add(asset);
			}
		}

	}

	/// <summary>
	/// A non-generic form over IEquipableAsset that starts with no equipped items and no defaults.
	/// </summary>
	public class EquipableAssetController : EquipableAssetController<IEquipableAsset> {
		public EquipableAssetController() : base() {

		}
	}
}
