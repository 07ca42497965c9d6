/*
 * Tracks which catalogue items a character wears and turns each one into a spawned body asset, a
 * cloned material customizer, colour or face-shape data, animation clips and shoe heights.
 * EquipAllItems and SyncItems feed items to EquipItem, which registers the item in _equipList and
 * uses GetCosmeticPart to send a "solvavo" item down the material path (EquipCosmetics) or the
 * spawn path (EquipAsset). The CosmeticPart flags from each item are OR-ed together and passed
 * once to RefreshMaterials, which reads the settings that SetQuality stored. The unequip methods
 * mirror this, and json items are only recorded until ReloadJsonItems applies them. Props, baked
 * products and props products sit in three separate dictionaries that allow one entry per name or
 * parent transform.
 */
namespace SellaZo.Services {
    using AdvancedInspector;
    using EvdaFen.Solvavo;
    using SellaZo.Models.DB;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using UnityEngine;
    using Debug = UnityEngine.Debug;
    using Animation = UnityEngine.Animation;
    using Character = EvdaFen.Solvavo.Character;

    /// <summary>
    /// Several paths check CharacterComponent for null before using it (EquipAsset,
    /// EquipCosmetics_Old, UnequipAsset, the json reloads), but RefreshMaterials, the heel methods,
    /// the animation methods and the prop methods dereference it directly. CharacterComponent and
    /// AssetSolvavoService must therefore be assigned before items are equipped or refreshed.
    /// </summary>
    public class EquipmentController : MonoBehaviour {
             /// <summary>
             /// Holds the last value given to SetQuality. Nothing else in this class reads it, and
             /// materials are refreshed from EquipmentQualityStruct.
             /// </summary>
             public EquipmentController.EquipmentQualityEnum EquipmentQuality;
             /// <summary>
             /// Passed field by field to CharacterComponent on every refresh. Until SetQuality
             /// runs, it holds whatever was serialized or the struct's zeroed defaults, and
             /// RefreshMaterials uses those as they are.
             /// </summary>
             public EquipmentController.QualityStruct EquipmentQualityStruct;
       /// <summary>
       /// Only EquipAllItems reads this field. When it is null, items are equipped directly with no
       /// download check. The download callbacks and props code go through GameController.Instance
       /// instead.
       /// </summary>
       public GameController GameController;
       /// <summary>
       /// Used to spawn and despawn equipped templates and to load texture and template bundles.
       /// Baked products use GameController.Instance.AssetSolvavoService rather than this
       /// reference.
       /// </summary>
       public AssetSolvavoService AssetSolvavoService;
       /// <summary>
       /// One Equipment per worn item. An item is added before anything is spawned, so it counts as
       /// equipped even when its asset fails to spawn or its type is json. UnequipItem is the one
       /// place that removes entries.
       /// </summary>
       protected Dictionary<Item, Equipment> _equipList = new Dictionary<Item, Equipment>();
       /// <summary>
       /// Keeps the exact cloned customizer applied for each cosmetic equipment, so
       /// UnequipCosmetics_Old can unapply that same instance and recompute which body parts it
       /// touched.
       /// </summary>
       protected Dictionary<Equipment, MaterialCustomizer> AppliedMaterialCustomizers = new Dictionary<Equipment, MaterialCustomizer>();
       /// <summary>
       /// GetEquippedCosmeticsItems and HaveFacialCosmeticsLoaded read this list. The _Old equip
       /// and unequip methods leave it untouched.
       /// </summary>
       public List<Equipment> AppliedCosmeticsList = new List<Equipment>();
       public CharacterComponent CharacterComponent;
       /// <summary>
       /// Lets ReloadJsonItems skip reapplying a face shape whose item id matches the last one
       /// applied. It starts at 0, so an item with id 0 is not applied on the first reload.
       /// ReloadJsonItem does not update it.
       /// </summary>
       private int _LastAppliedFaceShapeId;
       /// <summary>
       /// Keyed by prop name. A name already present is logged and refused, so each name maps to at
       /// most one spawned root.
       /// </summary>
       private Dictionary<string, SolvavoRootComponent> _props = new Dictionary<string, SolvavoRootComponent>();
       /// <summary>
       /// Keyed by parent transform, so each parent holds at most one baked product.
       /// </summary>
       private Dictionary<Transform, SolvavoRootComponent> _bakedProducts = new Dictionary<Transform, SolvavoRootComponent>();
       /// <summary>
       /// Keyed by parent transform. The value is the spawned props product itself.
       /// </summary>
       private Dictionary<Transform, Transform> _propsProducts = new Dictionary<Transform, Transform>();
       /// <summary>
       /// GetCosmeticPart checks each conflict layer id against this list before the lower list. An
       /// id present in both would therefore resolve to UpperLimbs.
       /// </summary>
       private int[] UpperLimbsTattooConflictIds = new int[] { 0x69, 110, 0x70, 0x72, 0x73, 0x74, 0x75, 0x7a, 0x7b, 0x7e, 0x7f, 0x80, 0x81, 130, 0x85, 0x3e, 0x3f };
       private int[] LowerLimbsTattooConflictIds = new int[] { 0x71, 120, 0x7c, 0x7d, 0x41, 0x40, 1 };
       /// <summary>
       /// Starting value for SkinColor until CombineJson reads a skin_color json item.
       /// </summary>
       private Color _SkinColor = new Color(1f, 0.7294118f, 0.5882353f, 1f);

             /// <summary>
             /// Raised in EquipItem for "solvavo" items with no cosmetic part, after EquipAsset
             /// returns, even when nothing was spawned and the equipment has no root component.
             /// </summary>
             public event Action<Equipment> EquippedAsset;

             /// <summary>
             /// Raised in UnequipItem after UnequipAsset has despawned the root. The handler's
             /// equipment still references that despawned component.
             /// </summary>
             public event Action<Equipment> UnequippedAsset;

             /// <summary>
             /// Chooses texture settings from the scene quality, the platform and, for DIALOG,
             /// system memory. Every branch sets Compressed to true, TextureFormat to RGB565 and
             /// MaxBatch to 1, so only Quality and Colorbits differ. For example, DIALOG on iPhone
             /// with SystemMemorySize 1024 gives R256 with ARGB, and 2048 gives R512 with ARGB.
             /// Nothing is refreshed here, so call RefreshAllMaterials afterwards for the new
             /// settings to take effect.
             /// </summary>
             public void SetQuality(EquipmentController.EquipmentQualityEnum equipmentQuality)
             {
                    bool useReducedQuality = false;

                    this.EquipmentQuality = equipmentQuality;
                    // A value outside the four listed cases changes EquipmentQuality but leaves
                    // EquipmentQualityStruct as it was.
                    switch(equipmentQuality)
                    {
                        case EquipmentController.EquipmentQualityEnum.BOUTIQUE:
                            if(Application.platform == RuntimePlatform.IPhonePlayer)
                            {
                                // The struct is copied, edited and assigned back as a whole. All
                                // five fields are set in every branch, so no earlier value
                                // survives.
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R128;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.ARGB;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            else
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R64;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.RGB565;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            break;

                        case EquipmentController.EquipmentQualityEnum.DRESSUP:
                            if(Application.platform == RuntimePlatform.IPhonePlayer)
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R512;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.ARGB;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            else
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R512;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.RGB565;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            break;

                        case EquipmentController.EquipmentQualityEnum.DIALOG:
                            if(Application.platform == RuntimePlatform.IPhonePlayer)
                            {
                                // Memory thresholds are compared against
                                // EvdaFen.SystemInfo.SystemMemorySize. At 1024 or below, iPhone
                                // dialogs drop from R512 to R256.
                                if(EvdaFen.SystemInfo.SystemMemorySize > 1024)
                                {
                                    EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                    qualityStruct.Compressed = true;
                                    qualityStruct.Quality = ShaderBinaryBlend.Quality.R512;
                                    qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.ARGB;
                                    qualityStruct.TextureFormat = TextureFormat.RGB565;
                                    qualityStruct.MaxBatch = 1;
                                    this.EquipmentQualityStruct = qualityStruct;
                                }
                                else
                                {
                                    EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                    qualityStruct.Compressed = true;
                                    qualityStruct.Quality = ShaderBinaryBlend.Quality.R256;
                                    qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.ARGB;
                                    qualityStruct.TextureFormat = TextureFormat.RGB565;
                                    qualityStruct.MaxBatch = 1;
                                    this.EquipmentQualityStruct = qualityStruct;
                                }
                            }
                            else if(useReducedQuality)
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R256;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.RGB565;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            else if(EvdaFen.SystemInfo.SystemMemorySize > 1536)
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R512;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.RGB565;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            else
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R512;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.RGB565;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            break;

                        case EquipmentController.EquipmentQualityEnum.NONE:
                            if(Application.platform == RuntimePlatform.IPhonePlayer)
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R128;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.ARGB;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            else
                            {
                                EquipmentController.QualityStruct qualityStruct = this.EquipmentQualityStruct;
                                qualityStruct.Compressed = true;
                                qualityStruct.Quality = ShaderBinaryBlend.Quality.R64;
                                qualityStruct.Colorbits = ShaderBinaryBlend.Colorbits.RGB565;
                                qualityStruct.TextureFormat = TextureFormat.RGB565;
                                qualityStruct.MaxBatch = 1;
                                this.EquipmentQualityStruct = qualityStruct;
                            }
                            break;
                    }
                }

             /// <summary>
             /// Plain accessor over _SkinColor. CombineJson writes it when it reads a skin_color
             /// item, and nothing here recolours materials from it directly.
             /// </summary>
             public Color SkinColor
             {
                   get
                   {
                         return this._SkinColor;
                   }
                   set
                   {
                         this._SkinColor = value;
                   }
             }

             public Item GetBaseSkinCosmetic()
             {
                   return null;
             }

             /// <summary>
             /// Builds a new array in AppliedCosmeticsList order each time it is called, so callers
             /// can keep the result without it changing later.
             /// </summary>
             public Item[] GetEquippedCosmeticsItems()
             {
                   List<Item> cosmeticItems = new List<Item>();
                   for(int i = 0; i < this.AppliedCosmeticsList.Count; i++)
                   {
                         cosmeticItems.Add(this.AppliedCosmeticsList[i].item);
                   }
                   return cosmeticItems.ToArray();
             }

             /// <summary>
             /// Looks only at AppliedCosmeticsList. Items in _equipList do not affect the result.
             /// </summary>
             public bool HaveFacialCosmeticsLoaded()
             {
                   return this.AppliedCosmeticsList.Count > 0;
             }

             /// <summary>
             /// Reflects registration in _equipList. That includes json items and items whose asset
             /// did not spawn, but never the items that EquipItem refuses before registering.
             /// </summary>
             public bool IsEquipped(Item item)
             {
                   return this._equipList.ContainsKey(item);
             }

             /// <summary>
             /// Returns a snapshot array. UnequipAllItems and ReloadJsonItems iterate it while
             /// _equipList changes, which enumerating the dictionary directly would not allow.
             /// </summary>
             public Item[] GetEquippedItems()
             {
                   return Enumerable.ToArray<Item>(this._equipList.Keys);
             }

             /// <summary>
             /// Equips a batch and returns the union of the affected cosmetic parts. With a
             /// GameController, items already downloaded are equipped at once and the rest are
             /// downloaded first. Each item is equipped with refresh turned off, and the combined
             /// parts are refreshed once at the end. For example, one Head item and one UpperLimbs
             /// item lead to RefreshMaterials(Head | UpperLimbs).
             /// </summary>
             public CosmeticPart EquipAllItems(IEnumerable<Item> items, bool refreshAllMaterials = true)
             {
                   CosmeticPart cosmeticItemPart = CosmeticPart.None;
                   try
                   {
                         if(this.GameController != null)
                         {
                               OmgBundleUpdateService bundleUpdateService = this.GameController.OmgBundleUpdateService;
                               List<Item> readyItems = new List<Item>();
                               // ItemsDownloaded fills readyItems and returns false when something
                               // is still missing. DownloadItems then receives the whole list, and
                               // items already equipped above are skipped by EquipItem's
                               // IsEquipped check.
                               bool allDownloaded = bundleUpdateService.ItemsDownloaded(items, readyItems);
                               foreach(Item readyItem in readyItems)
                               {
                                     CosmeticPart part = this.EquipItem(readyItem, false);
                                     if(part != CosmeticPart.None)
                                     {
                                           cosmeticItemPart |= part;
                                     }
                               }
                               if(!allDownloaded)
                               {
                                     // If DownloadItems runs this callback after the method has
                                     // returned, its parts reach only the captured local. They
                                     // then appear neither in the returned flags nor in the
                                     // refresh below.
                                     bundleUpdateService.DownloadItems(items, (List<Item> downloadedItems) =>
                                     {
                                           // Unity's overloaded equality makes this true once the
                                           // component has been destroyed, so a late callback does
                                           // not equip onto a destroyed controller.
                                           if(this == null)
                                           {
                                                 return;
                                           }
                                           foreach(Item downloadedItem in downloadedItems)
                                           {
                                                 CosmeticPart part = this.EquipItem(downloadedItem, false);
                                                 if(part != CosmeticPart.None)
                                                 {
                                                       cosmeticItemPart |= part;
                                                 }
                                           }
                                     });
                               }
                         }
                         else
                         {
                               foreach(Item item in items)
                               {
                                     CosmeticPart part = this.EquipItem(item, false);
                                     if(part != CosmeticPart.None)
                                     {
                                           cosmeticItemPart |= part;
                                     }
                               }
                         }
                         // Skipping the refresh when no part was touched means body assets and
                         // json items alone cause no material rebuild.
                         if(refreshAllMaterials && cosmeticItemPart != CosmeticPart.None)
                         {
                               this.RefreshMaterials(cosmeticItemPart);
                         }
                         return cosmeticItemPart;
                   }
                   catch(Exception ex)
                   {
                         // An exception partway through leaves the earlier items registered and
                         // spawned, skips the refresh, and the parts gathered so far are returned.
                         Debug.LogException(ex);
                   }
                   return cosmeticItemPart;
             }

             /// <summary>
             /// Registers the item, then spawns it either as a body asset or as a material
             /// cosmetic. Only "solvavo" asset types spawn anything. Other types, such as "json", are
             /// only recorded and are applied by ReloadJsonItems.
             /// </summary>
             public CosmeticPart EquipItem(Item item, bool refreshAllMaterials = true)
             {
                   CosmeticPart cosmeticItemPart = CosmeticPart.None;
                   // Equipping an item twice adds nothing and reports None, so it adds no parts to
                   // a batch refresh.
                   if(this.IsEquipped(item))
                   {
                         return cosmeticItemPart;
                   }
                   // Refused before registration, so IsEquipped stays false for this category and
                   // UnequipItem later has nothing to remove.
                   if(item.CategoryId == 13)
                   {
                         return cosmeticItemPart;
                   }
                   Equipment equipment = new Equipment();
                   equipment.item = item;
                   // Registered before spawning, so an item whose spawn fails is still listed and
                   // UnequipItem can still remove it cleanly.
                   this._equipList.Add(item, equipment);
                   cosmeticItemPart = this.GetCosmeticPart(item);
                   // Other asset types stay registered but spawn nothing. They still return the
                   // part derived from their category.
                   if(item.AssetType == "solvavo")
                   {
                         if(cosmeticItemPart != CosmeticPart.None)
                         {
                               // The flags come from the material names in the applied customizer.
                               // When none of those names match, the category-derived part is
                               // kept. For example, a category 16 item (All) whose customizer
                               // names only LowerLimbs reports LowerLimbs, and one with an empty
                               // customizer keeps All.
                               CosmeticPart cosmeticPart = this.EquipCosmetics(equipment, cosmeticItemPart, refreshAllMaterials);
                               if(cosmeticPart != CosmeticPart.None)
                               {
                                     cosmeticItemPart = cosmeticPart;
                               }
                         }
                         else
                         {
                               this.EquipAsset(equipment);
                               Action<Equipment> equippedAsset = this.EquippedAsset;
                               if(equippedAsset != null)
                               {
                                     equippedAsset(equipment);
                               }
                         }
                   }
                   return cosmeticItemPart;
             }

             /// <summary>
             /// Spawns the item's template and adds it to the character. Files missing from the
             /// local bundles are requested through DownloadMissingFile. When nothing spawns,
             /// solvavoRootComponent stays null, and heel and animation code must allow for that.
             /// </summary>
             protected virtual void EquipAsset(Equipment equipment)
             {
                   if(this.CharacterComponent != null)
                   {
                         string solvavoFileName = equipment.item.SolvavoFileName;
                         string templatePackageFileName = equipment.item.TemplatePackageFileName;
                         // Missing files are requested through GameController.Instance, not the
                         // GameController field, so this path needs the static instance even when
                         // the field is null.
                         SolvavoRootComponent solvavoRootComponent = this.AssetSolvavoService.SpawnAsset(templatePackageFileName, solvavoFileName, (Action<string>)delegate(string fileName)
                         {
                               GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(fileName);
                         });
                         if(solvavoRootComponent != null)
                         {
                               equipment.solvavoRootComponent = solvavoRootComponent;
                               // Each material's render queue offset is the item's RenderQueue
                               // added to the material's own RenderQueue. For example, an item
                               // value of 10 and a material value of 3000 give 3010.
                               for(int i = 0; i < solvavoRootComponent.MaterialComponents.Length; i++)
                               {
                                     solvavoRootComponent.MaterialComponents[i].SetRenderQueueOffset(equipment.item.RenderQueue + solvavoRootComponent.MaterialComponents[i].RenderQueue);
                               }
                               // The root is applied to the character before it is activated. It
                               // is stored on the equipment first, which heel, animation and
                               // unequip code read later.
                               this.CharacterComponent.Apply(solvavoRootComponent);
                               solvavoRootComponent.gameObject.SetActive(true);
                         }
                   }
             }

             /// <summary>
             /// Registers the clip under its own name, sets the given layer and makes it loop. A
             /// null clip adds nothing, and only animation, animationClip and layer are used.
             /// </summary>
             private void AddAnimation(Animation animation, string part, AnimationClip animationClip, Character.AnimLayers animLayers, int layer)
             {
                   Debug.Log("Add Animation clip");
                   if(animationClip != null)
                   {
                         string name = animationClip.name;
                         animation.AddClip(animationClip, name);
                         AnimationState animationState = animation[name];
                         if(animationState != null)
                         {
                               animationState.layer = layer;
                               animationState.wrapMode = WrapMode.Loop;
                         }
                   }
             }

             /// <summary>
             /// Walks every "solvavo" entry, including material-path items that have no spawned
             /// root.
             /// </summary>
             public void PlayAssetAnimations()
             {
                   foreach(KeyValuePair<Item, Equipment> current in this._equipList)
                   {
                         if(current.Key.AssetType == "solvavo")
                         {
                               this.PlayAssetAnimation(current.Value);
                         }
                   }
             }

             /// <summary>
             /// Items not registered in _equipList, or not of type "solvavo", are skipped silently.
             /// </summary>
             public void PlayAssetAnimations(List<Item> wornItems)
             {
                   foreach(Item current in wornItems)
                   {
                         if(this._equipList.ContainsKey(current) && current.AssetType == "solvavo")
                         {
                               this.PlayAssetAnimation(this._equipList[current]);
                         }
                   }
             }

             public void PlayAssetAnimations(Item item)
             {
                   if(this._equipList.ContainsKey(item) && item.AssetType == "solvavo")
                   {
                         this.PlayAssetAnimation(this._equipList[item]);
                   }
             }

             /// <summary>
             /// Removes from the character's Animation any clips that PlayAssetAnimation added for
             /// this item. It returns early when the template has no imported clips, and it always
             /// walks the ExceptHead layers.
             /// </summary>
             public void RemoveAssetAnimation(Equipment equipment)
             {
                   string solvavoFileName = equipment.item.SolvavoFileName;
                   SolvavoBundle templateSolvavo = this.AssetSolvavoService.GetTemplateSolvavo(solvavoFileName, (Action<string>) null);
                   if(!templateSolvavo.HasAnimations || templateSolvavo.AnimationClips.Count <= 0)
                   {
                         return;
                   }
                   Debug.Log("Doing some bundle!!:" + templateSolvavo.AnimationClips.Count);
                   string assetId = AssetSolvavoService.GetAnimationClipNameByPath(solvavoFileName, Character.AnimLayers.All);
                   // A missing Animation component is added even during removal, so the lookups
                   // below never run on a null component.
                   Animation characterAnimation = this.CharacterComponent.GetComponent<Animation>();
                   if(!characterAnimation)
                   {
                         characterAnimation = this.CharacterComponent.gameObject.AddComponent<Animation>();
                   }
                   Character.AnimLayers layer = Character.AnimLayers.ExceptHead;
                   if(templateSolvavo != null && templateSolvavo.AnimationClips.Count > 0)
                   {
                         // These file-name checks only add a log line and do not change which
                         // clips are removed.
                         if(solvavoFileName.Contains("766") || solvavoFileName.Contains("8706") || solvavoFileName.Contains("9731"))
                         {
                               Debug.Log("Loaded:" + templateSolvavo.AnimationClips.Count);
                         }
                         // Clip names are built from the asset id and one layer flag at a time,
                         // the same way PlayAssetAnimation names them, so removal finds the clips
                         // that playing added.
                         string assetIdFromPath = SolvavoBundle.GetAssetIdFromPath(solvavoFileName);
                         for(int i = 0; i < templateSolvavo.AnimationClips.Count; i++)
                         {
                               // Walks each set bit of the layer mask. remainingBits shifts right until it
                               // reaches zero, while bit tracks the matching bit. For example, a
                               // mask of 0b0101 checks bits 1 and 4 and stops after the third
                               // shift.
                               ushort remainingBits = (ushort) layer;
                               int bit = 1;
                               while(remainingBits > 0)
                               {
                                     Character.AnimLayers animLayers = layer & (Character.AnimLayers) bit;
                                     if(animLayers > 0)
                                     {
                                           string animationClipName = SolvavoAssetImporter.AnimationClipBuilder.GetAnimationClipName(assetIdFromPath, animLayers);
                                           // A clip is removed only when the template has it for
                                           // this layer and the character currently holds a clip
                                           // with that name.
                                           if(templateSolvavo.AnimationClips[i].ContainsKey(animLayers) && characterAnimation[animationClipName] != null)
                                           {
                                                 characterAnimation.RemoveClip(animationClipName);
                                           }
                                     }
                                     remainingBits >>= 1;
                                     bit <<= 1;
                               }
                         }
                   }
             }

             /// <summary>
             /// Adds this item's clips to the character's Animation and plays them on the layers in
             /// the mask. Templates that report animations but have none imported yet are imported
             /// first, against the equipment's root and the character transform.
             /// </summary>
             public void PlayAssetAnimation(Equipment equipment)
             {
                   string solvavoFileName = equipment.item.SolvavoFileName;
                   SolvavoBundle templateSolvavo = this.AssetSolvavoService.GetTemplateSolvavo(solvavoFileName, (Action<string>) null);
                   if(templateSolvavo.HasAnimations && templateSolvavo.AnimationClips.Count == 0)
                   {
                         this.AssetSolvavoService.ImportAnimation(templateSolvavo, equipment.solvavoRootComponent, this.CharacterComponent.transform);
                   }
                   bool playAtOnce = false;
                   Animation characterAnimation = this.CharacterComponent.GetComponent<Animation>();
                   if(!characterAnimation)
                   {
                         characterAnimation = this.CharacterComponent.gameObject.AddComponent<Animation>();
                   }
                   // With no clips on the character, the first clips start at once. Otherwise they
                   // cross-fade over 0.01 seconds, so clips already playing blend instead of
                   // cutting. StopSameLayer stops only other clips on the same layer.
                   if(characterAnimation.GetClipCount() == 0)
                   {
                         playAtOnce = true;
                   }
                   Character.AnimLayers layer = Character.AnimLayers.ExceptHead;
                   if(templateSolvavo != null && templateSolvavo.AnimationClips.Count > 0)
                   {
                         // For file names containing "5227" the mask becomes UpperBody, LeftArm
                         // and RightArm instead of ExceptHead.
                         if(solvavoFileName.Contains("5227"))
                         {
                               layer = (Character.AnimLayers.UpperBody | Character.AnimLayers.LeftArm | Character.AnimLayers.RightArm);
                         }
                         string assetIdFromPath = SolvavoBundle.GetAssetIdFromPath(solvavoFileName);
                         for(int i = 0; i < templateSolvavo.AnimationClips.Count; i++)
                         {
                               ushort remainingBits = (ushort) layer;
                               int bit = 1;
                               while(remainingBits > 0)
                               {
                                     Character.AnimLayers animLayers = layer & (Character.AnimLayers) bit;
                                     if(animLayers > 0)
                                     {
                                           string animationClipName = SolvavoAssetImporter.AnimationClipBuilder.GetAnimationClipName(assetIdFromPath, animLayers);
                                           if(templateSolvavo.AnimationClips[i].ContainsKey(animLayers))
                                           {
                                                 // A clip is added once and later calls only replay
                                                 // it. Changing a template's clip therefore needs
                                                 // RemoveAssetAnimation first.
                                                 if(characterAnimation[animationClipName] == null)
                                                 {
                                                       // The layer index is the numeric value of the single
                                                       // flag being walked, so each body-layer flag plays
                                                       // on its own animation layer. In Unity, a clip on a
                                                       // higher layer takes precedence when layers blend.
                                                       this.AddAnimation(characterAnimation, "body", templateSolvavo.AnimationClips[i][animLayers], animLayers, (int) animLayers);
                                                 }
                                                 if(playAtOnce)
                                                 {
                                                       characterAnimation.Play(animationClipName, PlayMode.StopSameLayer);
                                                 }
                                                 else
                                                 {
                                                       characterAnimation.CrossFade(animationClipName, 0.01f, PlayMode.StopSameLayer);
                                                 }
                                           }
                                     }
                                     remainingBits >>= 1;
                                     bit <<= 1;
                               }
                         }
                   }
             }

             [InspectAttribute]
             public void AdjustHeelHeight()
             {
                   // Heights are reset to zero and validated before the new maxima are set, so
                   // every call starts from a clean state. For example, an item ShoeHeight of 0.02
                   // and a root ShoeHeight of 0.03 give a shoe height of 0.03.
                   this.ResetHeelHeight();
                   float shoeHeight = 0f;
                   float heelHeight = 0f;
                   shoeHeight = this.GetMaxShoeHeight();
                   heelHeight = this.GetMaxHeelHeight();
                   this.CharacterComponent.SetShoesParameters(heelHeight, shoeHeight);
                   this.CharacterComponent.ValidateHeel();
             }

             [InspectAttribute]
             public void ResetHeelHeight()
             {
                   // Validation runs with both values at zero. AdjustHeelHeight calls it again
                   // once the real values are set.
                   this.CharacterComponent.SetShoesParameters(0f, 0f);
                   this.CharacterComponent.ValidateHeel();
             }

             /// <summary>
             /// Takes the largest HeelHeight among equipped items that have a spawned root. It
             /// returns 0 when nothing qualifies, and negative heights never win.
             /// </summary>
             public float GetMaxHeelHeight()
             {
                   float maxHeelHeight = 0f;
                   foreach(KeyValuePair<Item, Equipment> current in this._equipList)
                   {
                         if(current.Value.solvavoRootComponent != null && current.Value.solvavoRootComponent.HeelHeight > maxHeelHeight)
                         {
                               maxHeelHeight = current.Value.solvavoRootComponent.HeelHeight;
                         }
                   }
                   return maxHeelHeight;
             }

             /// <summary>
             /// Compares the item's own ShoeHeight with its spawned root's ShoeHeight and keeps the
             /// largest over all items. Material-path and json items still count through the item
             /// value.
             /// </summary>
             public float GetMaxShoeHeight()
             {
                   float maxShoeHeight = 0f;
                   foreach(KeyValuePair<Item, Equipment> current in this._equipList)
                   {
                         if(current.Key.ShoeHeight > maxShoeHeight)
                         {
                               maxShoeHeight = current.Key.ShoeHeight;
                         }
                         if(current.Value.solvavoRootComponent != null && current.Value.solvavoRootComponent.ShoeHeight > maxShoeHeight)
                         {
                               maxShoeHeight = current.Value.solvavoRootComponent.ShoeHeight;
                         }
                   }
                   return maxShoeHeight;
             }

             /// <summary>
             /// The part and refreshAllMaterial arguments are not used. The result is whatever
             /// EquipCosmetics_Old returns.
             /// </summary>
             private CosmeticPart EquipCosmetics(Equipment equipment, CosmeticPart part, bool refreshAllMaterial)
             {
                   return this.EquipCosmetics_Old(equipment);
             }

             /// <summary>
             /// Adds the equipment to AppliedCosmeticsList and copies the bundle's decompressed
             /// textures onto it. Nothing is applied to CharacterComponent here.
             /// </summary>
             private void EquipCosmetics_New(Equipment equipment)
             {
                   this.AppliedCosmeticsList.Add(equipment);
                   SolvavoBundle textureSolvavo = this.AssetSolvavoService.GetTextureSolvavo(equipment.item.SolvavoFileName, (Action<string>)delegate(string fileName)
                   {
                         GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(fileName);
                   });
                   MaterialCustomizer materialCustomizer = textureSolvavo.MaterialCustomizer;
                   if(materialCustomizer != null && !materialCustomizer.IsEmpty)
                   {
                         equipment.DecompressedTextures = textureSolvavo.DecompressedTextures;
                         if(textureSolvavo.DecompressedTextures != null && textureSolvavo.DecompressedTextures.Count == 0)
                         {
                               UnityEngine.Debug.Log("No texture!!!");
                         }
                   }
                   else
                   {
                         UnityEngine.Debug.Log("No material customizers?");
                   }
             }

             /// <summary>
             /// Loads the item's texture bundle, applies a clone of its customizer to the
             /// character, and records the clone against the equipment. Body-part flags are then
             /// derived from the names of the clone's material items.
             /// </summary>
             private CosmeticPart EquipCosmetics_Old(Equipment equipment)
             {
                   CosmeticPart cosmeticPart = CosmeticPart.None;
                   if(this.CharacterComponent != null)
                   {
                         string solvavoFileName = equipment.item.SolvavoFileName;
                         Stopwatch stopwatch = new Stopwatch();
                         stopwatch.Start();
                         SolvavoBundle textureSolvavo = this.AssetSolvavoService.GetTextureSolvavo(solvavoFileName, (Action<string>) delegate(string fileName)
                         {
                               GameController.Instance.OmgBundleUpdateService.DownloadMissingFile(fileName);
                         });
                         stopwatch.Stop();
                         MaterialCustomizer materialCustomizer = textureSolvavo.MaterialCustomizer;
                         if(materialCustomizer != null && !materialCustomizer.IsEmpty)
                         {
                               // The bundle's own customizer gets the textures, but the clone is
                               // what is applied and stored. UnequipCosmetics_Old therefore
                               // unapplies that exact instance and leaves the bundle's customizer
                               // with the character untouched.
                               materialCustomizer.DecompressedTextures = textureSolvavo.DecompressedTextures;
                               MaterialCustomizer clonedCustomizer = materialCustomizer.Clone();
                               this.CharacterComponent.ApplyMaterialCustomizer(clonedCustomizer);
                               this.AppliedMaterialCustomizers[equipment] = clonedCustomizer;
                               // Each material name is compared with the enum member names
                               // LowerLimbs, UpperLimbs and body, and any other name adds nothing.
                               // For example, items named "body" and "Head" give body alone.
                               foreach(MaterialCustomItem current in clonedCustomizer.Items)
                               {
                                     if(current.matName == CosmeticPart.LowerLimbs.ToString())
                                     {
                                           cosmeticPart |= CosmeticPart.LowerLimbs;
                                     }
                                     else
                                     {
                                           if(current.matName == CosmeticPart.UpperLimbs.ToString())
                                           {
                                                 cosmeticPart |= CosmeticPart.UpperLimbs;
                                           }
                                           else
                                           {
                                                 if(current.matName == CosmeticPart.body.ToString())
                                                 {
                                                       cosmeticPart |= CosmeticPart.body;
                                                 }
                                           }
                                     }
                               }
                         }
                   }
                   return cosmeticPart;
             }

             /// <summary>
             /// Returns true for categories 14 and 43. GetCosmeticPart also maps both to Head.
             /// </summary>
             private bool IsNonFacicalCosmetics(Item item)
             {
                   bool result;
                   if(item.CategoryId == 14 || item.CategoryId == 43)
                   {
                         result = true;
                   }
                   else
                   {
                         result = false;
                   }
                   return result;
             }

             /// <summary>
             /// Maps an item's category to the body parts it recolours, and None means a spawned
             /// asset. The checks run in order: category 16 gives All, the listed categories give
             /// Head, and 35, 46 and 47 give FullBody. A category 47 item is refined by its first
             /// conflict id found in either limb list. For example, conflict ids [5, 0x71] skip 5
             /// and match 0x71 in the lower list, giving LowerLimbs.
             /// </summary>
             public CosmeticPart GetCosmeticPart(Item item)
             {
                   if(item.CategoryId == 16)
                   {
                         return CosmeticPart.All;
                   }
                   if(item.CategoryId == 14 || item.CategoryId == 13 || item.CategoryId == 18 || item.CategoryId == 0x28 || item.CategoryId == 44 || item.CategoryId == 37 || item.CategoryId == 38 || item.CategoryId == 41 || item.CategoryId == 42 || item.CategoryId == 43 || item.CategoryId == 39)
                   {
                         return CosmeticPart.Head;
                   }
                   if(item.CategoryId == 35 || item.CategoryId == 46 || item.CategoryId == 47)
                   {
                         if(item.CategoryId == 47)
                         {
                               List<int> conflictLayerIds = Enumerable.ToList<int>(item.GetConflictLayerIds());
                               for(int i = 0; i < conflictLayerIds.Count; i++)
                               {
                                     if(Enumerable.Contains<int>(this.UpperLimbsTattooConflictIds, conflictLayerIds[i]))
                                     {
                                           return CosmeticPart.UpperLimbs;
                                     }
                                     if(Enumerable.Contains<int>(this.LowerLimbsTattooConflictIds, conflictLayerIds[i]))
                                     {
                                           return CosmeticPart.LowerLimbs;
                                     }
                               }
                         }
                         return CosmeticPart.FullBody;
                   }
                   return CosmeticPart.None;
             }

             /// <summary>
             /// Adds an opaque colour to the customizer for the five colour json types and ignores
             /// all other types. Components are read from keys r, g and b, and alpha is fixed at 1.
             /// A value that cannot be converted is logged with the item id, and no colour is added
             /// for that item.
             /// </summary>
             private void CombineJson(Item item, MaterialCustomizer materialCustomizer)
             {
                   string jsonType = item.JsonType;
                   if(jsonType != null)
                   {
                         if(jsonType == "eyebrow_color" || jsonType == "eye_color" || jsonType == "eyelash_color" || jsonType == "lip_color" || jsonType == "skin_color")
                         {
                               Hashtable colorHt = MiniJsonExtensions.hashtableFromJson(item.JsonData);
                               try
                               {
                                     // Convert.ToSingle turns a missing key's null into 0, so a
                                     // colour without "b" gets a blue of 0 instead of failing.
                                     Color color = new Color(Convert.ToSingle(colorHt["r"]), Convert.ToSingle(colorHt["g"]), Convert.ToSingle(colorHt["b"]), 1f);
                                     materialCustomizer.AddColor(item.JsonType, color);
                                     if(item.JsonType == "skin_color")
                                     {
                                           this.SkinColor = color;
                                     }
                               }
                               catch(Exception ex)
                               {
                                     Debug.LogWarning("itemId: " + item.ItemId);
                                     Debug.LogError(ex);
                               }
                         }
                   }
             }

             /// <summary>
             /// Applies one json item straight away. A face shape goes directly to the character,
             /// and a colour goes through a fresh customizer that is applied only if it is not
             /// empty. All materials are refreshed afterwards, not just the part the item touches.
             /// </summary>
             public void ReloadJsonItem(Item equippedItem)
             {
                   if(equippedItem.AssetType == "json")
                   {
                         if(this.CharacterComponent != null)
                         {
                               MaterialCustomizer materialCustomizer = new MaterialCustomizer();
                               materialCustomizer.AssetId = "MaterialCustomizer for " + this.CharacterComponent.name;
                               if(equippedItem.JsonType == "face_shape")
                               {
                                     Hashtable faceShapeHt = MiniJsonExtensions.hashtableFromJson(equippedItem.JsonData);
                                     this.CharacterComponent.ApplyFaceShape(faceShapeHt);
                               }
                               else
                               {
                                     this.CombineJson(equippedItem, materialCustomizer);
                               }
                               if(!materialCustomizer.IsEmpty)
                               {
                                     this.CharacterComponent.ApplyMaterialCustomizer(materialCustomizer);
                               }
                         }
                         this.RefreshAllMaterials();
                   }
             }

             /// <summary>
             /// Rebuilds json data for every equipped item. All colour items go into one customizer
             /// that is applied once, and face shapes are applied only when their id changes. The
             /// refresh covers the given part and can be turned off by passing refresh as false.
             /// </summary>
             public void ReloadJsonItems(CosmeticPart part = CosmeticPart.All, bool refresh = true)
             {
                   if(this.CharacterComponent != null)
                   {
                         MaterialCustomizer materialCustomizer = new MaterialCustomizer();
                         materialCustomizer.AssetId = "MaterialCustomizer for " + this.CharacterComponent.name;
                         Item[] equippedItems = this.GetEquippedItems();
                         for(int i = 0; i < equippedItems.Length; i++)
                         {
                               Item item = equippedItems[i];
                               // The double negation selects items whose AssetType is exactly
                               // "json".
                               if(!(item.AssetType != "json"))
                               {
                                     if(item.JsonType == "face_shape")
                                     {
                                           // With two face_shape items, both are applied in the
                                           // array's order and the id ends on the later one. The
                                           // next reload then applies both again.
                                           if(this._LastAppliedFaceShapeId != item.ItemId)
                                           {
                                                 Hashtable faceShapeHt = MiniJsonExtensions.hashtableFromJson(item.JsonData);
                                                 this.CharacterComponent.ApplyFaceShape(faceShapeHt);
                                                 this._LastAppliedFaceShapeId = item.ItemId;
                                           }
                                     }
                                     else
                                     {
                                           this.CombineJson(item, materialCustomizer);
                                     }
                               }
                         }
                         if(!materialCustomizer.IsEmpty)
                         {
                               this.CharacterComponent.ApplyMaterialCustomizer(materialCustomizer);
                         }
                   }
                   if(refresh)
                   {
                         this.RefreshMaterials(part);
                   }
             }

             /// <summary>
             /// Unequips a batch with per-item refresh turned off and refreshes the union of
             /// touched parts once. If no part was touched, no refresh happens.
             /// </summary>
             public CosmeticPart UnequipItems(IEnumerable<Item> items, bool refreshAllMaterials = true)
             {
                   CosmeticPart cosmeticPart = CosmeticPart.None;
                   foreach(Item current in items)
                   {
                         CosmeticPart cosmeticPart2 = this.UnequipItem(current, false);
                         if(cosmeticPart2 != CosmeticPart.None)
                         {
                               cosmeticPart |= cosmeticPart2;
                         }
                   }
                   if(refreshAllMaterials && cosmeticPart != CosmeticPart.None)
                   {
                         this.RefreshMaterials(cosmeticPart);
                   }
                   return cosmeticPart;
             }

             public CosmeticPart UnequipAllItems(bool refreshAllMaterials = true)
             {
                   // The snapshot is taken first because UnequipItem removes entries from
                   // _equipList as it goes.
                   Item[] equippedItems = this.GetEquippedItems();
                   return this.UnequipItems(equippedItems, refreshAllMaterials);
             }

             /// <summary>
             /// Removes an item and undoes its material or asset effects, following the same
             /// routing as EquipItem. Unknown items return None. The entry is removed before any
             /// clean-up, so a failure during despawn still leaves the item unregistered.
             /// </summary>
             public CosmeticPart UnequipItem(Item item, bool refreshAllMaterials = true)
             {
                   CosmeticPart cosmeticItemPart = CosmeticPart.None;
                   Equipment equipment;
                   if(!this._equipList.TryGetValue(item, out equipment))
                   {
                         return cosmeticItemPart;
                   }
                   this._equipList.Remove(item);
                   cosmeticItemPart = this.GetCosmeticPart(item);
                   if(item.AssetType == "solvavo")
                   {
                         if(cosmeticItemPart != CosmeticPart.None)
                         {
                               // Reports the parts recomputed from the stored customizer clone, so
                               // the refresh covers the same materials that equipping reported.
                               CosmeticPart cosmeticPart = this.UnequipCosmetics(equipment, cosmeticItemPart, refreshAllMaterials);
                               if(cosmeticPart != CosmeticPart.None)
                               {
                                     cosmeticItemPart = cosmeticPart;
                               }
                         }
                         else
                         {
                               this.UnequipAsset(equipment);
                               Action<Equipment> unequippedAsset = this.UnequippedAsset;
                               if(unequippedAsset != null)
                               {
                                     unequippedAsset(equipment);
                               }
                         }
                   }
                   return cosmeticItemPart;
             }

             /// <summary>
             /// Clips are removed before the root is unapplied and despawned, because
             /// RemoveAssetAnimation reads the equipment's template and the character's Animation.
             /// Equipment with no spawned root is skipped.
             /// </summary>
             protected virtual void UnequipAsset(Equipment equipment)
             {
                   if(this.CharacterComponent != null)
                   {
                         SolvavoRootComponent solvavoRootComponent = equipment.solvavoRootComponent;
                         if(solvavoRootComponent != null)
                         {
                               this.RemoveAssetAnimation(equipment);
                               this.CharacterComponent.Unapply(solvavoRootComponent);
                               this.AssetSolvavoService.DespawnAsset(solvavoRootComponent);
                         }
                   }
             }

             private CosmeticPart UnequipCosmetics(Equipment equipment, CosmeticPart cosmeticItemPart, bool refreshAllMaterials)
             {
                   // cosmeticItemPart and refreshAllMaterials are not used. The result comes from
                   // UnequipCosmetics_Old.
                   return this.UnequipCosmetics_Old(equipment);
             }

             private void UnequipCosmetics_New(Equipment equipment)
             {
                   this.AppliedCosmeticsList.Remove(equipment);
             }

             private CosmeticPart UnequipCosmetics_Old(Equipment equipment)
             {
                   CosmeticPart cosmeticPart = CosmeticPart.None;
                   if(this.CharacterComponent != null)
                   {
                         // Equipment with no recorded clone, for example because its texture
                         // bundle had an empty customizer, is skipped and reports None.
                         if(this.AppliedMaterialCustomizers.ContainsKey(equipment))
                         {
                               MaterialCustomizer materialCustomizer = this.AppliedMaterialCustomizers[equipment];
                               this.CharacterComponent.UnapplyMaterialCustomizer(materialCustomizer);
                               this.AppliedMaterialCustomizers.Remove(equipment);
                               foreach(MaterialCustomItem current in materialCustomizer.Items)
                               {
                                     if(current.matName == CosmeticPart.LowerLimbs.ToString())
                                     {
                                           cosmeticPart |= CosmeticPart.LowerLimbs;
                                     }
                                     else
                                     {
                                           if(current.matName == CosmeticPart.UpperLimbs.ToString())
                                           {
                                                 cosmeticPart |= CosmeticPart.UpperLimbs;
                                           }
                                           else
                                           {
                                                 if(current.matName == CosmeticPart.body.ToString())
                                                 {
                                                       cosmeticPart |= CosmeticPart.body;
                                                 }
                                           }
                                     }
                               }
                         }
                   }
                   return cosmeticPart;
             }

             /// <summary>
             /// Makes the worn set match items by unequipping the extras before equipping the new
             /// ones, with a refresh after each step. For example, worn {A, B} and target {B, C}
             /// unequip A and then equip C. Contains relies on Item equality, and items is
             /// enumerated once per currently equipped item.
             /// </summary>
             public void SyncItems(IEnumerable<Item> items)
             {
                   Item[] currentlyEquipped = this.GetEquippedItems();
                   Item[] itemsToUnequip = Enumerable.ToArray<Item>(Enumerable.Where<Item>(currentlyEquipped, (Item x) => !Enumerable.Contains<Item>(items, x)));
                   Item[] itemsToEquip = Enumerable.ToArray<Item>(Enumerable.Where<Item>(items, (Item x) => !Enumerable.Contains<Item>(currentlyEquipped, x)));
                   this.UnequipItems(itemsToUnequip, true);
                   this.EquipAllItems(itemsToEquip, true);
             }

             /// <summary>
             /// Spawns a prop by name and attaches it to the character. A prop without an
             /// SolvavoRootComponent is logged and not recorded. A null spawn is ignored silently.
             /// </summary>
             public void EquipAnimationProps(string propsName)
             {
               // A name already in _props is refused with a warning, so repeated requests never
               // stack props under one name.
               if(this._props.ContainsKey(propsName))
               {
                 Debug.LogWarningFormat("{0} cannot equip prop {1} that is already equipped. Ignoring.", this.CharacterComponent.name, propsName);
                 return;
               }
               Transform spawnAnimationProps = GameController.Instance.SpawnAnimationProps(propsName);
               if(spawnAnimationProps != null)
               {
                 SolvavoRootComponent solvavoRootComponent = spawnAnimationProps.GetComponent<SolvavoRootComponent>();
                 if(solvavoRootComponent == null)
                 {
                   Debug.LogWarningFormat("{0} cannot equip prop {1} that has no SolvavoRootComponent. Ignoring.", this.CharacterComponent.name, propsName);
                   return;
                 }
                 // The prop is applied to the character before it is recorded.
                 // UnequipAnimationProps and UnequipAllAnimationProps later unapply and despawn
                 // exactly this root.
                 this.CharacterComponent.Apply(solvavoRootComponent);
                 this._props.Add(propsName, solvavoRootComponent);
               }
             }

             public void UnequipAnimationProps(string propsName)
             {
               SolvavoRootComponent solvavoRootComponent;
               if(!this._props.TryGetValue(propsName, out solvavoRootComponent))
               {
                 Debug.LogWarningFormat("{0} cannot unequip prop {1} that is not equipped. Ignoring.", this.CharacterComponent.name, propsName);
                 return;
               }
               // The prop is unapplied from the character before its transform is handed back for
               // despawning.
               this.CharacterComponent.Unapply(solvavoRootComponent);
               GameController.Instance.DespawnAnimationProps(solvavoRootComponent.transform);
               this._props.Remove(propsName);
             }

             public void UnequipAllAnimationProps()
             {
               // Clear runs after the loop, because the dictionary cannot be changed while it is
               // being enumerated.
               foreach(SolvavoRootComponent current in this._props.Values)
               {
                 this.CharacterComponent.Unapply(current);
                 GameController.Instance.DespawnAnimationProps(current.transform);
               }
               this._props.Clear();
             }

             /// <summary>
             /// Spawns a baked asset from a template and a texture bundle and attaches it under
             /// parent with the given local offset, rotation and scale. A parent that already holds
             /// a product is refused with a warning.
             /// </summary>
             public void SpawnBakedProduct(string templateSolvavoFileName, string textureSolvavoFileName, Transform parent, Vector3 offset, Vector3 rotation, Vector3 scale)
             {
               if(this._bakedProducts.ContainsKey(parent))
               {
                 Debug.LogWarningFormat("Cannot spawn baked product on {0} that already has attached product. Ignoring.", parent.name);
                 return;
               }
               SolvavoRootComponent solvavoRootComponent = GameController.Instance.AssetSolvavoService.SpawnBakedAsset(templateSolvavoFileName, textureSolvavoFileName, null, null);
               solvavoRootComponent.gameObject.SetActive(true);
               Transform transform = solvavoRootComponent.transform;
               // Reparenting keeps the world position, so the local values set next are what place
               // the product relative to parent. They must come after this line.
               transform.parent = parent;
               transform.localPosition = offset;
               transform.localEulerAngles = rotation;
               transform.localScale = scale;
               this._bakedProducts.Add(parent, solvavoRootComponent);
             }

             /// <summary>
             /// Looks the product up by the same parent transform used to spawn it. An unknown
             /// parent only logs a warning.
             /// </summary>
             public void DespawnBakedProduct(Transform parent)
             {
               SolvavoRootComponent solvavoRootComponent;
               if(!this._bakedProducts.TryGetValue(parent, out solvavoRootComponent))
               {
                 Debug.LogWarningFormat("Cannot despawn baked product on {0} that is empty.", parent.name);
                 return;
               }
               GameController.Instance.AssetSolvavoService.DespawnBakedAsset(solvavoRootComponent);
               this._bakedProducts.Remove(parent);
             }

             public void DespawnAllBakedProducts()
             {
               // Every stored product is despawned before the dictionary is cleared in one step.
               foreach(SolvavoRootComponent current in this._bakedProducts.Values)
               {
                 GameController.Instance.AssetSolvavoService.DespawnBakedAsset(current);
               }
               this._bakedProducts.Clear();
             }

             /// <summary>
             /// Spawns a props product through GameController.Instance, then attaches and records
             /// it per parent in the same way as baked products.
             /// </summary>
             public void SpawnPropsProduct(string propsBundleName, string propsResourcePath, Transform parent, Vector3 offset, Vector3 rotation, Vector3 scale)
             {
               if(this._propsProducts.ContainsKey(parent))
               {
                 Debug.LogWarningFormat("Cannot spawn props product on {0} that already has attached product. Ignoring.", parent.name);
                 return;
               }
               Transform transform = GameController.Instance.SpawnPropsProduct(propsBundleName, propsResourcePath);
               transform.gameObject.SetActive(true);
               transform.parent = parent;
               transform.localPosition = offset;
               transform.localEulerAngles = rotation;
               transform.localScale = scale;
               this._propsProducts.Add(parent, transform);
             }

             /// <summary>
             /// The stored Transform is handed back to GameController.Instance and the entry for
             /// parent is removed. An empty parent only logs a warning.
             /// </summary>
             public void DespawnPropsProduct(Transform parent)
             {
               Transform transform;
               if(!this._propsProducts.TryGetValue(parent, out transform))
               {
                 Debug.LogWarningFormat("Cannot despawn props product on {0} that is empty.", parent.name);
                 return;
               }
               GameController.Instance.DespawnPropsProduct(transform);
               this._propsProducts.Remove(parent);
             }

             public void DespawnAllPropsProducts()
             {
               // Clear follows the loop, for the same enumeration reason as with the other prop
               // dictionaries.
               foreach(Transform current in this._propsProducts.Values)
               {
                 GameController.Instance.DespawnPropsProduct(current);
               }
               this._propsProducts.Clear();
             }

             public void RefreshMaterials(CosmeticPart cosmeticPart)
             {
               // Passes four of the quality fields. MaxBatch is not passed here or in
               // RefreshAllMaterials.
               this.CharacterComponent.RefreshMaterial(cosmeticPart, this.EquipmentQualityStruct.Compressed, this.EquipmentQualityStruct.Quality, this.EquipmentQualityStruct.Colorbits, this.EquipmentQualityStruct.TextureFormat);
             }

             public void RefreshAllMaterials()
             {
               // Refreshes every part of the character with the current quality settings.
               // ReloadJsonItem and code that calls SetQuality rely on it.
               this.CharacterComponent.RefreshAllMaterials(this.EquipmentQualityStruct.Compressed, this.EquipmentQualityStruct.Quality, this.EquipmentQualityStruct.Colorbits, this.EquipmentQualityStruct.TextureFormat);
             }

  /// <summary>
  /// Serializable so Unity can store EquipmentQualityStruct on the component. SetQuality overwrites
  /// all five fields whenever it runs.
  /// </summary>
  [Serializable]
  public struct QualityStruct
  {
    public bool Compressed;
    public ShaderBinaryBlend.Quality Quality;
    public ShaderBinaryBlend.Colorbits Colorbits;
    public TextureFormat TextureFormat;
    /// <summary>
    /// SetQuality always sets this to 1, and no method in this class reads it.
    /// </summary>
    public int MaxBatch;
  }

  /// <summary>
  /// Scene types that SetQuality maps to texture settings. BOUTIQUE and NONE get the same values.
  /// </summary>
  /// <summary>
  /// Item categories that belong to the body rather than the outfit (the game's own code skips
  /// category 13 among worn items and 20 among customisations).
  /// </summary>
  public enum EquipmentCategory
  {
    BASE = 13,
    SKIN = 20
  }

  /// <summary>
  /// The declaration order gives DRESSUP the value 0, so an EquipmentQuality field that was never
  /// set reads as DRESSUP. SetQuality handles each of the four values.
  /// </summary>
  public enum EquipmentQualityEnum
  {
    DRESSUP,
    BOUTIQUE,
    DIALOG,
    NONE,
  }
    }
}
