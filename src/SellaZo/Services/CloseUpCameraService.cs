/*
 * Spawns product models for a close-up camera view and caches one model per product ID, so showing
 * the same product again reuses it. ShowAsset chooses the spawn path from the product: a nonzero
 * ItemId gives a baked asset from the asset service, otherwise a nonzero PropsId gives a props
 * prefab from the game controller. Either model goes onto the CloseUp layer and is handed to the
 * controller with the product's offset and rotation. HideAsset undoes this for one product ID
 * through the matching despawn call, and HideAll does it for every cached ID.
 */
using System.Collections.Generic;
using UnityEngine;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityExtensions;

namespace SellaZo.Services
{
    public class CloseUpCameraService
    {
        private UserDataService _userDataService;
        private AssetSolvavoService _assetSolvavoService;
        private CloseUpCameraController _closeUpCameraController;
        /// <summary>
        /// Keyed by ProductId, not ItemId, so two products that share an item each get their own
        /// instance.
        /// </summary>
        private Dictionary<int, SolvavoRootComponent> _itemDictionary;
        /// <summary>
        /// Props-based products are cached here; ShowAsset only reaches this map when ItemId is
        /// zero.
        /// </summary>
        private Dictionary<int, SolvavoRootComponent> _propsDictionary;

        public CloseUpCameraService(UserDataService userDataService, AssetSolvavoService assetSolvavoService)
        {
            _userDataService = userDataService;
            _assetSolvavoService = assetSolvavoService;
            // Looked up once at construction, so a controller added to the scene later is not
            // picked up.
            _closeUpCameraController = GameObject.FindObjectOfType<CloseUpCameraController>();
            _itemDictionary = new Dictionary<int, SolvavoRootComponent>();
            _propsDictionary = new Dictionary<int, SolvavoRootComponent>();
        }

        /// <summary>
        /// A product with both IDs nonzero takes the item path. If both are zero, nothing is
        /// spawned or shown. A cached model is only reactivated and positioned again, not rebuilt.
        /// </summary>
        public void ShowAsset(Product product)
        {
            SolvavoRootComponent solvavoRootComponent = null;
            var itemId = product.ItemId;
            var propsId = product.PropsId;

            if (itemId != 0)
            {
                if (_itemDictionary.TryGetValue(product.ProductId, out solvavoRootComponent) == false)
                {
                    var item = _userDataService.GetItem(itemId);
                    var productBehaviour = _userDataService.GetProductBehaviour(product);

                    // Stays null unless either sold furniture type matches the glove type, in
                    // which case the hand-pose animation path goes to the spawn call.
                    string assetName = null;
                    if (productBehaviour.SoldFurnitureTypeId1 == 30 || productBehaviour.SoldFurnitureTypeId2 == 30) // ArtGloves
                    {
                        assetName = "Animations/Gloves_Handpose/Animations/Gloves_Handpose_All"; // Closeup is MALE gloves ONLY
                    }

                    solvavoRootComponent = _assetSolvavoService.SpawnBakedAsset(item.TemplatePackageFileName, item.SolvavoFileName, assetName);
                    // Every child is moved onto the CloseUp layer; HideAsset sets item models back
                    // to Default before returning them to the asset service.
                    solvavoRootComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer("CloseUp"));
                    _itemDictionary.Add(product.ProductId, solvavoRootComponent);
                }
            }
            else if (propsId != 0)
            {
                if (_propsDictionary.TryGetValue(product.ProductId, out solvavoRootComponent) == false)
                {
                    var props = _userDataService.GetProps(propsId);

                    string prefabName = null;
                    string assetName = null;
                    // Both names start null and are passed by ref; the spawn below runs only if
                    // the call left both of them set.
                    props.GetPropsOfType("product", ref prefabName, ref assetName);

                    if (prefabName != null && assetName != null)
                    {
                        solvavoRootComponent = GameController.Instance.SpawnPropsProduct(prefabName, assetName).GetComponent<SolvavoRootComponent>();
                        solvavoRootComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer("CloseUp"));

                        // White is used when the props define no colours; otherwise the first
                        // colour wins.
                        Color color = Color.white;

                        var colors = props.GetPropsColors();

                        if (colors != null && colors.Length > 0)
                        {
                            color = colors[0];
                        }


                        // A property block tints these renderers without editing the shared
                        // material, and only renderers named with "Colour" or "Color" get it.
                        MaterialPropertyBlock block = new MaterialPropertyBlock();
                        block.SetColor("_Color", color);

                        var renderers = solvavoRootComponent.GetComponentsInChildren<Renderer>();
                        foreach (var renderer in renderers)
                        {
                            if (renderer.name.Contains("Colour") || renderer.name.Contains("Color"))
                                renderer.SetPropertyBlock(block);
                        }



                        // Caching happens only after a spawn, so a props product without both
                        // names is looked up again on every call.
                        _propsDictionary.Add(product.ProductId, solvavoRootComponent);
                    }
                }
            }

            // Unity's bool check is false for a destroyed object, so a cached entry whose object
            // was destroyed elsewhere is not shown.
            if (solvavoRootComponent)
            {
                var offset = product.CloseUpOffset;
                var rotation = Quaternion.Euler(product.CloseUpRotation);
                // Scale is always one; only offset and rotation come from the product.
                var scale = Vector3.one;

                solvavoRootComponent.gameObject.SetActive(true);
                _closeUpCameraController.ShowProduct(solvavoRootComponent, offset, rotation, scale);
            }
        }

        /// <summary>
        /// Unknown IDs are ignored. The entry is removed even when its object was already
        /// destroyed, so the next ShowAsset spawns a fresh model.
        /// </summary>
        public void HideAsset(int productId)
        {
            SolvavoRootComponent solvavoRootComponent;
            if (_itemDictionary.TryGetValue(productId, out solvavoRootComponent))
            {
                if (solvavoRootComponent)
                {
                    _closeUpCameraController.HideProduct(solvavoRootComponent);
                    solvavoRootComponent.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
                    _assetSolvavoService.DespawnBakedAsset(solvavoRootComponent);
                }
                _itemDictionary.Remove(productId);
            }
            else if (_propsDictionary.TryGetValue(productId, out solvavoRootComponent))
            {
                if (solvavoRootComponent)
                {
                    _closeUpCameraController.HideProduct(solvavoRootComponent);
                    GameController.Instance.DespawnPropsProduct(solvavoRootComponent.transform);
                }
                _propsDictionary.Remove(productId);
            }
        }

        public void HideAll()
        {
            // Keys are copied first because HideAsset removes entries, and changing a dictionary
            // while enumerating its Keys throws.
            var keys = new HashSet<int>(_itemDictionary.Keys);
            keys.UnionWith(_propsDictionary.Keys);

            foreach (var key in keys)
            {
                HideAsset(key);
            }
        }

        public void SetEnabled(bool value)
        {
            _closeUpCameraController.Enabled = value;
        }
    }
}
