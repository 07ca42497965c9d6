/*
 * Loads the "solvavo" bundles (asset, template, texture and animation), imports them into
 * GameObjects for two spawn pools, and reference-counts the textures and animation clips they
 * share. PreloadSolvavo queues the body, the head and the listed bundles on a suspended,
 * lowest-priority SmartThreadPool group, then starts it; when the group goes idle,
 * LoadSolvavoCallback reports back once. SpawnAsset imports an object through an importer delegate
 * the first time an asset id has no prefab pool, and spawns from the pool after that. When the
 * template and texture names differ, it attaches textures from GetTexture through a
 * MaterialPropertyBlockSetter, and DespawnAsset releases them. A hidden FemaleBone rig, built
 * lazily from the body and head skeletons, serves as the pose and animation root for baking and
 * clip import.
 */
using Amib.Threading;
using WorkItemPriority = Amib.Threading.WorkItemPriority;
using EvdaFen;
using EvdaFen.Solvavo;
using EvdaFen.IO;
using EvdaFen.Imaging;
using EvdaFen.Threading;
using PathologicalGames;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityExtensions;
using Debug = UnityEngine.Debug;

namespace SellaZo.Services
{
    public class AssetSolvavoService : MonoBehaviour
    {
		/// <summary>
		/// The body name has no "{0}", so string.Format in BodySolvavo returns it unchanged; the
		/// head name gets the platform enum's name in place of "{0}".
		/// </summary>
		private const string BodySolvavoFileNameFormat = "Female_body_new.solvavo";
		private const string HeadSolvavoFileNameFormat = "UniversalHead_new.{0}.solvavo";
		/// <summary>
		/// Public so callers can reach the same PoolManager pool; the body, head and plain assets
		/// spawn here, while SpawnBakedAsset uses the pool named below.
		/// </summary>
		public const string AssetSpawnPoolName = "SpawnPool (Asset)";
		private const string AssetBakedSpawnPoolName = "SpawnPool (Baked)";

		/// <summary>
		/// Non-null only from PreloadSolvavo until the group goes idle or the component is
		/// destroyed.
		/// </summary>
		private IWorkItemsGroup _preloadGroup = null;

		/// <summary>
		/// Each object built by an Import* method is recorded here so OnDestroy can destroy it.
		/// </summary>
		private List<SolvavoRootComponent> _assetPrefabs = new List<SolvavoRootComponent>();

		/// <summary>
		/// Both texture maps are keyed by the asset id taken from the texture file path; one
		/// counter covers the whole array stored under that id.
		/// </summary>
		private Dictionary<string, ReferenceCounter> _texturesReferenceCounter = new Dictionary<string, ReferenceCounter>();
		private Dictionary<string, Texture2D[]> _textures = new Dictionary<string, Texture2D[]>();
		
		/// <summary>
		/// Both clip maps are keyed by the clip name built from the animation asset id and the
		/// layer set, the same string ReleaseAnimationClip reads back from a clip's name.
		/// </summary>
		private Dictionary<string, ReferenceCounter> _animationClipsReferenceCounter = new Dictionary<string, ReferenceCounter>();
		public Dictionary<string, AnimationClip> _animationClips = new Dictionary<string, AnimationClip>();
		
		/// <summary>
		/// Shared by the asset, template and animation cache properties; texture bundles are kept
		/// apart in the map below.
		/// </summary>
		private Dictionary<string, SolvavoBundle> _EfasCache = new Dictionary<string, SolvavoBundle>();
		private Dictionary<string, SolvavoBundle> _TextureEfasCache = new Dictionary<string, SolvavoBundle>();

		/// <summary>
		/// Written only by GetHackTemplateFromTexture.
		/// </summary>
		private Dictionary<string, string> _templateToTextureMap = new Dictionary<string, string>();
		
		public SolvavoBundle BodySolvavo
		{
			get
			{
				// Built and preloaded synchronously on first access, on whichever thread reads it
				// first; PreloadSolvavo reads it from a pool work item, CreateFemaleBone from the
				// caller's thread.
				if (_bodySolvavo == null)
				{
					BuildPlatform.Platform platform = BuildPlatform.GetCurrentPlatform(false);
					string bodySolvavoFileName = string.Format(BodySolvavoFileNameFormat, platform);
					_bodySolvavo = CreateAssetSolvavo(bodySolvavoFileName);

					_bodySolvavo.Preload(null);
				}

				return _bodySolvavo;
			}
		}
		private SolvavoBundle _bodySolvavo = null;

		public SolvavoBundle HeadSolvavo
		{
			get
			{
				// Same lazy build-and-preload as BodySolvavo, with the platform filled into the
				// file name.
				if (_headSolvavo == null)
				{
					BuildPlatform.Platform platform = BuildPlatform.GetCurrentPlatform(false);
					string headSolvavoFileName = string.Format(HeadSolvavoFileNameFormat, platform);
					_headSolvavo = CreateAssetSolvavo(headSolvavoFileName);

					_headSolvavo.Preload(null);
				}

				return _headSolvavo;
			}
		}
		private SolvavoBundle _headSolvavo = null;

		public CharacterComponent FemaleBone;

		
		/// <summary>
		/// AssetEfasCache, TemplateEfasCache and AnimationEfasCache all return _EfasCache, so a
		/// file name cached through one of them is returned by the others too, with the flags of
		/// whichever creator built it first.
		/// </summary>
		Dictionary<string, SolvavoBundle> AssetEfasCache
		{
			get { return _EfasCache; }
			set {}
		}

		Dictionary<string, SolvavoBundle> TemplateEfasCache
		{
			get { return _EfasCache; }
			set {}
		}
		
		Dictionary<string, SolvavoBundle> TextureEfasCache
		{
			get { return _TextureEfasCache; }
			set {}
		}

		Dictionary<string, SolvavoBundle> AnimationEfasCache
		{
			get { return _EfasCache; }
			set {}
		}

		private Action<bool> _preloadCB = null;
		/// <summary>
		/// Reading cb and exceptionCallback: cb receives true once the whole group has gone idle,
		/// and exceptionCallback is handed to each listed bundle's Preload.
		/// </summary>
		public void PreloadSolvavo(IEnumerable<string> assetSolvavoFileNames, IEnumerable<string> animationSolvavoFileNames, Action<bool> cb, Action<string> exceptionCallback)
		{
			// A second call before the group goes idle replaces this callback and the group field,
			// so only the newest callback is reported.
			this._preloadCB = cb;
			
			// The group starts suspended so that nothing runs before every item is queued and the
			// OnIdle handler is attached at the end.
			WIGStartInfo wigStartInfo = new WIGStartInfo()
			{
				StartSuspended = true,
				WorkItemPriority = WorkItemPriority.Lowest
			};

			// Preload body and head.
			_preloadGroup = ThreadService.SmartThreadPool.CreateWorkItemsGroup(Int32.MaxValue, wigStartInfo);
			// These work items only evaluate the lazy getters, which create and preload the two
			// bundles on a pool thread.
			_preloadGroup.QueueWorkItem<SolvavoBundle>( () => { return BodySolvavo; } );
			_preloadGroup.QueueWorkItem<SolvavoBundle>( () => { return HeadSolvavo; } );

			// Preload asset solvavo files.
			foreach (string assetSolvavoFileName in assetSolvavoFileNames)
			{
				// Duplicate names are skipped. Entries go into the cache on the calling thread
				// before their preload finishes, so GetSolvavo may return a bundle that is still
				// loading.
				if (AssetEfasCache.ContainsKey(assetSolvavoFileName))
					continue;
                
				SolvavoBundle assetSolvavo = CreateAssetSolvavo(assetSolvavoFileName);
				AssetEfasCache.Add(assetSolvavoFileName, assetSolvavo);
				_preloadGroup.QueueWorkItem( () => { assetSolvavo.Preload(exceptionCallback); } );
			}
            
			// Preload animation solvavo files.
			foreach (string animationSolvavoFileName in animationSolvavoFileNames)
			{
				// Animation names share one cache with asset names, so a name already added by the
				// asset loop above is skipped here as well.
				if (AnimationEfasCache.ContainsKey(animationSolvavoFileName))
					continue;

				SolvavoBundle animationSolvavo = CreateAnimationSolvavo(animationSolvavoFileName);
				AnimationEfasCache.Add(animationSolvavoFileName, animationSolvavo);
				_preloadGroup.QueueWorkItem( () => { animationSolvavo.Preload(exceptionCallback); } );
			}

			// Attached while the group is still suspended, so the group cannot go idle before the
			// handler is listening.
			_preloadGroup.OnIdle += new WorkItemsGroupIdleHandler(LoadSolvavoCallback);
			_preloadGroup.Start();		// Resume preload.
		}
        
		/// <summary>
		/// Each Create* method calls InitForSolvavo first, so the file request manager and default
		/// shaders exist before a bundle is constructed. They differ only in the DefaultTextures
		/// and CanLoadFobs flags they set.
		/// </summary>
		static SolvavoBundle CreateAssetSolvavo(string assetFileName)
		{
			InitForSolvavo();

			SolvavoBundle assetSolvavo = new SolvavoBundle(assetFileName);
			assetSolvavo.DefaultTextures = true;
			assetSolvavo.CanLoadFobs = true;

			return assetSolvavo;
		}

		static SolvavoBundle CreateTemplateSolvavo(string assetFileName)
		{
			InitForSolvavo();
			
			SolvavoBundle templateSolvavo = new SolvavoBundle(assetFileName);
			// Templates are built without default textures; their textures come from a separate
			// texture bundle at spawn time.
			templateSolvavo.DefaultTextures = false;
			templateSolvavo.CanLoadFobs = true;
			return templateSolvavo;
		}
		
		static SolvavoBundle CreateTextureSolvavo(string assetFileName)
		{
			InitForSolvavo();

			SolvavoBundle textureSolvavo = new SolvavoBundle(assetFileName);
			textureSolvavo.DefaultTextures = true;
			textureSolvavo.CanLoadFobs = false;
			textureSolvavo.CanLoadFobs = true;

			return textureSolvavo;
		}

		static SolvavoBundle CreateAnimationSolvavo(string animationFileName)
		{
			InitForSolvavo();
			
			// DefaultTextures is left at the bundle's own default here.
			SolvavoBundle animationSolvavo = new SolvavoBundle(animationFileName);
			animationSolvavo.CanLoadFobs = true;
			return animationSolvavo;
		}
		
		
		
		/// <summary>
		/// Runs its body only once, when the file request manager is first instantiated, so the
		/// shader defaults below are set together with it and never changed afterwards.
		/// </summary>
		static void InitForSolvavo()
		{
			if (!FileRequestManager.IsInstantiated)
			{
				FileRequestManager.Instantiate(StoragePath.Instantiate(null), PlatformFileUtilities.Instantiate());
                
                // The ggl platform gets the "Masked" variants of the eye-lash, hair, general and
                // eye shaders; other shader choices are the same on both branches.
                if(BuildPlatform.GetCurrentPlatform(false) == BuildPlatform.Platform.ggl)
                {
                    SolvavoLoader.DefaultEyeShader = "Elvoria/Surface/Eye Masked";
                    SolvavoLoader.DefaultEyeLashShader = "Transparent/Diffuse TwoSided Masked";
                    SolvavoLoader.DefaultFaceShader = "Diffuse";
                    SolvavoLoader.DefaultHairShader = "Transparent/Cutout/Diffuse TwoSided Masked";
                    SolvavoLoader.DefaultLowerLimbsShader = "Diffuse";
                    SolvavoLoader.DefaultShader = "Transparent/Cutout/Diffuse TwoSided Masked";
                    SolvavoLoader.DefaultSkinShader = "Diffuse";
                    SolvavoLoader.DefaultUpperLimbsShader = "Diffuse";
                }
                else
                {
				
					SolvavoLoader.DefaultEyeShader = "Elvoria/Surface/Eye";
					SolvavoLoader.DefaultEyeLashShader = "Transparent/Diffuse TwoSided";
					SolvavoLoader.DefaultFaceShader = "Diffuse";
					SolvavoLoader.DefaultHairShader = "Transparent/Cutout/Diffuse TwoSided";
					SolvavoLoader.DefaultLowerLimbsShader = "Diffuse";
					SolvavoLoader.DefaultShader = "Transparent/Cutout/Diffuse TwoSided";
					SolvavoLoader.DefaultSkinShader = "Diffuse";
					SolvavoLoader.DefaultUpperLimbsShader = "Diffuse";
                }
			}
		}
		
		/// <summary>
		/// Unhooks itself and clears the group so a later PreloadSolvavo starts fresh, then fires
		/// the stored callback once with true and drops it.
		/// </summary>
		private void LoadSolvavoCallback(IWorkItemsGroup workgroup)
		{
			_preloadGroup.OnIdle -= LoadSolvavoCallback;
			_preloadGroup = null;
			
            
			if (this._preloadCB != null)
			{
				this._preloadCB(true);
				this._preloadCB = null;
			}
		}
		
		public SolvavoBundle GetAssetSolvavo(string assetFileName, Action<string> exceptionCallback)
		{
			return GetSolvavo(assetFileName, AssetEfasCache, CreateAssetSolvavo, exceptionCallback);
		}

		public SolvavoBundle GetTemplateSolvavo(string assetFileName, Action<string> exceptionCallback)
		{
			return GetSolvavo(assetFileName, TemplateEfasCache, CreateTemplateSolvavo, exceptionCallback);
		}

		public SolvavoBundle GetTextureSolvavo(string assetFileName, Action<string> exceptionCallback)
		{
			return GetSolvavo(assetFileName, TextureEfasCache, CreateTextureSolvavo, exceptionCallback);
		}
        
		public SolvavoBundle GetAnimationSolvavo(string animationFileName, Action<string> exceptionCallback)
		{
			return GetSolvavo(animationFileName, AnimationEfasCache, CreateAnimationSolvavo, exceptionCallback);
		}
        
		/// <summary>
		/// A cache hit returns the bundle without calling Preload again. On a miss, the creator
		/// delegate chosen by the public wrapper builds the bundle, which is then preloaded
		/// synchronously with exceptionCallback before it is returned.
		/// </summary>
		static SolvavoBundle GetSolvavo(string assetFileName, Dictionary<string, SolvavoBundle> solvavoBundleCache, Func<string, SolvavoBundle> solvavoBundleCreator, Action<string> exceptionCallback)
		{
			SolvavoBundle solvavoBundle;
			if (!solvavoBundleCache.TryGetValue(assetFileName, out solvavoBundle))
			{
				solvavoBundle = solvavoBundleCreator(assetFileName);

				// Bundles are cached only while playing with PreserveSolvavo set. Otherwise each call
				// creates and preloads a new bundle.
				if (Application.isPlaying && GameController.Instance && GameController.Instance.PreserveSolvavo)
				{
					solvavoBundleCache.Add(assetFileName, solvavoBundle);
				}

				solvavoBundle.Preload(exceptionCallback);
			}

			return solvavoBundle;
		}

		/// <summary>
		/// Passing the body path as both template and texture name keeps SpawnAsset on the
		/// non-baked path and imports with ImportAsset.
		/// </summary>
		public SolvavoRootComponent SpawnBody(Action<string> exceptionCallback)
		{
			SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
			SolvavoRootComponent solvavoComponent = SpawnAsset(spawnPool, BodySolvavo.FilePath, BodySolvavo.FilePath, ImportAsset, null, exceptionCallback);
			// The body needs the hand and forearm locators; the head spawned below does not get
			// them.
			AddLocators(solvavoComponent);

			CreateMaterialInstances(solvavoComponent);

			return solvavoComponent;
		}

		/// <summary>
		/// Renderer.material hands back a per-renderer material instance, so each spawned body or
		/// head can change its materials without touching the shared ones; the instance is stored
		/// on the MaterialComponent for later use.
		/// </summary>
		static void CreateMaterialInstances(SolvavoRootComponent solvavoComponent)
		{
			MaterialComponent[] materialComponents = solvavoComponent.MaterialComponents;
			for (int materialIndex = 0; materialIndex < materialComponents.Length; materialIndex++)
			{
				MaterialComponent materialComponent = materialComponents[materialIndex];
				Renderer materialRenderer = materialComponent.GetComponent<Renderer>();
				Material materialInstance = materialRenderer.material;
				materialComponent.Material = materialInstance;
			}
		}

		public SolvavoRootComponent SpawnHead(Action<string> exceptionCallback)
		{
			SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
			// The head is imported through ImportModifiableSolvavoAsset, which leaves
			// MakeNonReadable off, unlike the body.
			SolvavoRootComponent solvavoComponent = SpawnAsset(spawnPool, HeadSolvavo.FilePath, HeadSolvavo.FilePath, ImportModifiableSolvavoAsset, null, exceptionCallback);
			CreateMaterialInstances(solvavoComponent);
			GameObject tougue = solvavoComponent.gameObject.FindChild("tougue");
			if (tougue != null) tougue.SetActive(false);// 舌头产生奇怪黑点
			return solvavoComponent;
		}

		/// <summary>
		/// Plain assets take the same non-baked path when both names match; when they differ,
		/// SpawnAsset treats the asset as baked.
		/// </summary>
		public SolvavoRootComponent SpawnAsset(string templateSolvavoFileName, string textureSolvavoFileName, Action<string> exceptionCallback)
		{
			SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
			return SpawnAsset(spawnPool, templateSolvavoFileName, textureSolvavoFileName, ImportAsset, null, exceptionCallback);
		}

		public SolvavoRootComponent GetAssetSOLVAVOComponent(string templateSolvavoFileName)
		{

			SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
            return null;
		}

		
		
		/// <summary>
		/// The unused string parameter matches the Func&lt;SolvavoBundle, string,
		/// SolvavoRootComponent&gt; shape that SpawnAsset expects, so these importers can be passed
		/// as AssetCreator.
		/// </summary>
		SolvavoRootComponent ImportAsset(SolvavoBundle assetSolvavo, string dummy = null) {
			return ImportAsset_Old(assetSolvavo, dummy);
		}

		/// <summary>
		/// Imports with MakeNonReadable, renames the root, sets alpha cutoff 0.95, marks it for
		/// cleanup on destroy and records it for OnDestroy.
		/// </summary>
		SolvavoRootComponent ImportAsset_Old(SolvavoBundle assetSolvavo, string dummy = null)
		{
			SolvavoAssetImporter importer = new SolvavoAssetImporter();

			SolvavoAssetImporter.ImportOptions importOption = new SolvavoAssetImporter.ImportOptions();
			importOption.MakeNonReadable = true;

			importer.Import(assetSolvavo, importOption);
			importer.SolvavoGameObject.name = assetSolvavo.AssetId; // Hack: Remove "(Clone)" suffix.
            
			SolvavoRootComponent asset = importer.SolvavoComponent;
            
			SetCutoff(asset, 0.95f);
            
			asset.CleanUpOnDestroy = true;
            
			_assetPrefabs.Add(asset);

			return asset;
		}

		/// <summary>
		/// Same steps as ImportAsset_Old, but animation is imported against the FemaleBone rig,
		/// built if missing, and the importer's first clip set is appended to the bundle.
		/// </summary>
		SolvavoRootComponent ImportAsset_New(SolvavoBundle assetSolvavo, string dummy = null) 
		{
			SolvavoAssetImporter importer = new SolvavoAssetImporter();

			CharacterComponent character = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();
			
			SolvavoAssetImporter.ImportOptions importOption = new SolvavoAssetImporter.ImportOptions();
			importOption.MakeNonReadable = true;
			importOption.AnimationRoot = character.transform;
			importOption.BodyComponent = character.Body;
			importOption.HeadComponent = character.Head;
			importOption.CombineLayers = false;
			importOption.AnimationLayers = Character.AnimLayers.All;
			importOption.MecanimAnimation = false;
			importOption.WithUnknownLayer = true;
			
								
			importer.Import(assetSolvavo, importOption);
			importer.SolvavoGameObject.name = assetSolvavo.AssetId; // Hack: Remove "(Clone)" suffix.
			
			if (importer.AnimationClips != null)
			{
				Debug.LogError("NumClips:" + importer.AnimationClips.Count);
			}
			assetSolvavo.AnimationClips.Add (importer.AnimationClips[0]);

			SolvavoRootComponent asset = importer.SolvavoComponent;

			SetCutoff(asset, 0.95f);

			asset.CleanUpOnDestroy = true;

			_assetPrefabs.Add(asset);

			return asset;
		}

		/// <summary>
		/// Identical to ImportAsset_Old except MakeNonReadable is false.
		/// </summary>
		SolvavoRootComponent ImportModifiableSolvavoAsset(SolvavoBundle assetSolvavo, string dummy = null)
		{
			SolvavoAssetImporter importer = new SolvavoAssetImporter();

			SolvavoAssetImporter.ImportOptions importOption = new SolvavoAssetImporter.ImportOptions();
			importOption.MakeNonReadable = false;
			
			importer.Import(assetSolvavo, importOption);
			importer.SolvavoGameObject.name = assetSolvavo.AssetId; // Hack: Remove "(Clone)" suffix.

			SolvavoRootComponent asset = importer.SolvavoComponent;

			SetCutoff(asset, 0.95f);
            
			asset.CleanUpOnDestroy = true;
            
			_assetPrefabs.Add(asset);

			return asset;
		}

		/// <summary>
		/// Only materials that expose _AlphaTestRef are changed; others keep their own cutoff.
		/// </summary>
		void SetCutoff(SolvavoRootComponent assetComponent, float cutoff)
		{
			foreach (Material m in assetComponent.Materials)
			{
				if (m.HasProperty("_AlphaTestRef"))
					m.SetFloat("_AlphaTestRef", cutoff);
			}
		}
        
		/// <summary>
		/// The object is destroyed, not returned to the pool.
		/// </summary>
		public void DespawnAsset(SolvavoRootComponent assetComponent)
        {
        	SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
            DespawnAsset(spawnPool, assetComponent);
        }
        
        public void ClearSpawnPool()
        {
			SpawnPool spawnPool = PoolManager.Pools[AssetSpawnPoolName];
            spawnPool.Clear();
        }

		/// <summary>
		/// Unlike SpawnAsset, this variant uses the baked pool and ImportBakedAsset, which poses
		/// the mesh with the given animation before baking.
		/// </summary>
		public SolvavoRootComponent SpawnBakedAsset(string templateSolvavoFileName, string textureSolvavoFileName, string animation = null, Action<string> exceptionCallback = null)
		{
			SpawnPool spawnPool = PoolManager.Pools[AssetBakedSpawnPoolName];
			return SpawnAsset(spawnPool, templateSolvavoFileName, textureSolvavoFileName, ImportBakedAsset, animation, exceptionCallback);
		}
        
		public void DespawnBakedAsset(SolvavoRootComponent assetComponent)
		{
			SpawnPool spawnPool = PoolManager.Pools[AssetBakedSpawnPoolName];
			DespawnAsset(spawnPool, assetComponent);
		}
		
        /// <summary>
        /// Imports with default options, then bakes the mesh in the FemaleBone pose before applying
        /// the cutoff and registering the object like the other importers.
        /// </summary>
        SolvavoRootComponent ImportBakedAsset(SolvavoBundle assetSolvavo, string animation)
        {
			SolvavoAssetImporter importer = new SolvavoAssetImporter();
			importer.Import(assetSolvavo);
			importer.SolvavoGameObject.name = assetSolvavo.AssetId; // Hack: Remove "(Clone)" suffix.

			SolvavoRootComponent asset = BakeMesh(importer.SolvavoComponent, animation);

			SetCutoff(asset, 0.95f);

			asset.CleanUpOnDestroy = true;
            
			_assetPrefabs.Add(asset);
			return asset;
        }
        
        /// <summary>
        /// The animation string is both the Resources path and the clip name on the rig's
        /// Animation. If the clip is neither on the rig nor loadable, no pose is sampled and the
        /// mesh bakes in whatever pose the rig already holds.
        /// </summary>
        SolvavoRootComponent BakeMesh(SolvavoRootComponent assetComponent, string animation)
        {
			CharacterComponent character = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();

			if (string.IsNullOrEmpty(animation))
			{
				animation = "Animations/Female_Standpose/Animations/Female_Standpose_All";	// the default animation for SOLVAVO bake
			}

			Animation fabAnimation = character.GetComponent<Animation>();
			AnimationState state = fabAnimation[animation];
			if (!state)
			{
				AnimationClip clip = Resources.Load<AnimationClip>(animation);
				if (clip)
				{
					fabAnimation.AddClip(clip, animation);
					state = fabAnimation[animation];
				}
			}
			if (state)
			{
				// Enabling the state at time 0 with full weight, sampling once and disabling it
				// again leaves the bones in the clip's first frame without the clip playing on
				// later frames.
				state.enabled = true;
				state.time = 0;
				state.weight = 1;
				fabAnimation.Sample();
				state.enabled = false;
			}

			// Apply and the heel parameters must come before BakeMesh so the baked mesh includes
			// the asset on the rig and its heel offset.
			character.Apply(assetComponent);

			character.SetShoesParameters(assetComponent.HeelHeight, assetComponent.ShoeHeight);
			character.ValidateHeel();

			assetComponent.BakeMesh();

			// Unapply and the zero shoe parameters return the shared rig to a neutral state for
			// the next bake or import.
			character.Unapply(assetComponent);

			character.SetShoesParameters(0, 0);
			character.ValidateHeel();

			return assetComponent;
        }
        
		/// <summary>
		/// The rig is a disabled CharacterComponent with an Animation, parented at identity under
		/// this service. Its body and head are imported with mesh, morph, texture and animation
		/// ignored, so only the skeleton and component data are built.
		/// </summary>
		CharacterComponent CreateFemaleBone()
		{
			GameObject characterFab = new GameObject("FemaleBone", typeof(CharacterComponent), typeof(Animation));
			characterFab.transform.parent = transform;
			characterFab.transform.localPosition = Vector3.zero;
			characterFab.transform.localRotation = Quaternion.identity;
			characterFab.transform.localScale = Vector3.one;

			CharacterComponent characterComponent = characterFab.GetComponent<CharacterComponent>();
			Animation femaleBoneAnimation = characterFab.GetComponent<Animation>();
			characterComponent.Animation = femaleBoneAnimation;
			characterComponent.LoggerInterface = Logger;
			characterComponent.enabled = false;

			SolvavoAssetImporter.ImportOptions importOption = new SolvavoAssetImporter.ImportOptions
			{
				IgnoreMesh = true,
				IgnoreMorph = true,
				IgnoreTexture = true,
				IgnoreAnimation = true
			};

			SolvavoAssetImporter bodyImporter = new SolvavoAssetImporter();
			// Reading BodySolvavo and HeadSolvavo here may load and preload those bundles
			// synchronously if PreloadSolvavo has not done so.
			bodyImporter.Import(BodySolvavo, importOption);
			SolvavoRootComponent bodyComponent = characterComponent.Body = bodyImporter.SolvavoComponent;
            AddLocators(bodyComponent);

            SolvavoAssetImporter headImporter = new SolvavoAssetImporter();
			headImporter.Import(HeadSolvavo, importOption);            
			SolvavoRootComponent headComponent = characterComponent.Head = headImporter.SolvavoComponent;

			// The body is turned 180 degrees about Y under the rig.
			bodyComponent.transform.localEulerAngles = new Vector3(0, 180, 0);
			bodyComponent.gameObject.SetActive(true);
			headComponent.gameObject.SetActive(true);
			
			return characterComponent;
		}

		/// <summary>
		/// The bones dictionary indexer throws KeyNotFoundException if a body lacks any of the
		/// named Bip01 bones.
		/// </summary>
		void AddLocators(SolvavoRootComponent bodyComponent)
		{
			Dictionary<string, Transform> bones = bodyComponent.Bones;
			AddLocator(bodyComponent, "Money", bones["Bip01 R Hand"]);
			AddLocator(bodyComponent, "CleanStick", bones["Bip01 R Hand"]);
			AddLocator(bodyComponent, "Hanger", bones["Bip01 R Hand"]);
			AddLocator(bodyComponent, "Box", bones["Bip01 R Hand"]);
			AddLocator(bodyComponent, "ShoesBox", bones["Bip01 R Hand"]);
			AddLocator(bodyComponent, "Magazine", bones["Bip01 L Hand"]);
			AddLocator(bodyComponent, "Bag", bones["Bip01 L Forearm"]);
			AddLocator(bodyComponent, "Basket", bones["Bip01 L Forearm"]);
			AddLocator(bodyComponent, "CosmeticBox", bones["Bip01 L Hand"]);
		}

		/// <summary>
		/// The locator sits at identity under its parent bone and is registered in Bones by name;
		/// Dictionary.Add throws if that name is already present.
		/// </summary>
		void AddLocator(SolvavoRootComponent bodyComponent, string locatorName, Transform locatorParent)
		{
			GameObject locatorFab = new GameObject(locatorName);
			Transform locator = locatorFab.transform;
			locator.parent = locatorParent;
			
			locator.localPosition = Vector3.zero;
			locator.localRotation = Quaternion.identity;
			locator.localScale = Vector3.one;

			bodyComponent.Bones.Add(locatorName, locator);
		}
		
		/// <summary>
		/// Handed to the rig as its LoggerInterface; it writes a fixed line to the Unity console.
		/// </summary>
		void Logger(string message)
		{
			Debug.Log("component logging");
		}

		/// <summary>
		/// A name seen for the first time is stored as its own mapping and returned; later calls
		/// return the stored value.
		/// </summary>
		string GetHackTemplateFromTexture(string templateSolvavoFileName, string textureSolvavoFileName)
		{
			//assets and templates are the same file.
			string hackTemplateName;
			
			if (!_templateToTextureMap.TryGetValue(templateSolvavoFileName, out hackTemplateName))
			{
				string hackFile = textureSolvavoFileName;
				
				_templateToTextureMap[templateSolvavoFileName] = hackFile;
				hackTemplateName = hackFile;
			}

			return hackTemplateName;
		}

		SolvavoRootComponent SpawnAsset(SpawnPool spawnPool, string templateSolvavoFileName, string textureSolvavoFileName, Func<SolvavoBundle, string, SolvavoRootComponent> AssetCreator, string animation = null, Action<string> exceptionCallback = null)
		{
			// Differing names mark the asset as baked; this flag also picks the template cache
			// over the asset cache and enables the texture step below.
			bool isBakedAsset = templateSolvavoFileName != textureSolvavoFileName;
			Transform solvavoTransform = null;

			SolvavoRootComponent solvavo = null;

			if (isBakedAsset)
			{
				// Both arguments are the texture name, so the map sends each name to itself and
				// the template name becomes the texture name on both branches; the caller's
				// template name only decides isBakedAsset.
				templateSolvavoFileName = GetHackTemplateFromTexture(textureSolvavoFileName, textureSolvavoFileName);
			}
			else templateSolvavoFileName = textureSolvavoFileName;


			// The asset id taken from the file path is the key checked against the pool's prefab
			// pools.
			string assetId = SolvavoBundle.GetAssetIdFromPath(templateSolvavoFileName);
            
			if (!spawnPool.prefabPools.ContainsKey(assetId))
			{
				// Baked assets load through the template cache and others through the asset cache;
				// both map to the same dictionary.
				SolvavoBundle templateSolvavo = isBakedAsset ? GetTemplateSolvavo(templateSolvavoFileName, exceptionCallback) : GetAssetSolvavo(templateSolvavoFileName, exceptionCallback);
				// A bundle with no fob loaders yields null before anything is imported.
				if (templateSolvavo == null || templateSolvavo.FobLoaders.Count == 0)
					return null;

				// AssetCreator receives the animation name; only ImportBakedAsset uses it.
				Transform templateTransform = AssetCreator(templateSolvavo, animation).transform;

			    templateTransform.name = templateSolvavo.AssetId;
				// Requires GameController.Instance to exist; the imported object is placed at
				// identity under it.
				templateTransform.parent = GameController.Instance.transform;
				templateTransform.localPosition = Vector3.zero;
				templateTransform.localRotation = Quaternion.identity;
				templateTransform.localScale = Vector3.one;
				
				solvavoTransform = templateTransform;
			}
			else
			{
				solvavoTransform = spawnPool.Spawn(assetId);
			}
			
			solvavo = solvavoTransform.GetComponent<SolvavoRootComponent>();
            
			// Bake texture to mesh for FASTMODE.
			if (isBakedAsset)
			{
				// GetTexture retains the texture id once per call; DespawnAsset releases it once.
				// If no textures are found, the object is returned without overrides.
				Texture2D[] textures = GetTexture(textureSolvavoFileName, exceptionCallback);
				if (textures == null)
					return solvavo;
                
				MaterialPropertyBlockSetter materialPropertyBlockSetter = solvavoTransform.GetComponent<MaterialPropertyBlockSetter>();
				// The setter is added once per object, with every mesh and skinned mesh renderer
				// of the asset; on later spawns the existing setter and its renderer list are
				// reused.
				if (!materialPropertyBlockSetter)
				{
                    
                    materialPropertyBlockSetter = solvavoTransform.gameObject.AddComponent<MaterialPropertyBlockSetter>();
					materialPropertyBlockSetter.Renderers.Clear();
					materialPropertyBlockSetter.Renderers.AddRange(solvavo.MeshRenderers);
					materialPropertyBlockSetter.Renderers.AddRange(solvavo.SkinnedMeshRenderers);
				}

				// Overrides are replaced on each spawn: textures[0] always goes to _MainTex, and a
				// second texture, if present, to _Alpha.
				materialPropertyBlockSetter.TextureOverrides.Clear();
				materialPropertyBlockSetter.TextureOverrides.Add(new MaterialPropertyBlockSetter.TextureProperty { Name = "_MainTex", Value = textures[0] });
				if (textures.Length > 1)
					materialPropertyBlockSetter.TextureOverrides.Add(new MaterialPropertyBlockSetter.TextureProperty { Name = "_Alpha", Value = textures[1] });
				materialPropertyBlockSetter.UpdateMaterialPropertyBlock();
				materialPropertyBlockSetter.Apply();
			}

			return solvavo;
		}

		/// <summary>
		/// Reset and clearing the overrides drop the property block before the texture is released;
		/// only the first override's texture is released, matching the single retain GetTexture
		/// made for the whole array.
		/// </summary>
		void DespawnAsset(SpawnPool spawnPool, SolvavoRootComponent assetComponent)
		{
			MaterialPropertyBlockSetter materialPropertyBlockSetter = assetComponent.GetComponent<MaterialPropertyBlockSetter>();
			if (materialPropertyBlockSetter)
			{
				materialPropertyBlockSetter.Reset();
				Texture texture = materialPropertyBlockSetter.TextureOverrides[0].Value;
				materialPropertyBlockSetter.TextureOverrides.Clear();
				materialPropertyBlockSetter.UpdateMaterialPropertyBlock();
				ReleaseTexture(texture);
			}

			Destroy(assetComponent.gameObject);
		}

		/// <summary>
		/// A hit retains the existing array. On a miss, only the first decompressed decoder of the
		/// texture bundle is used: it yields TextureCount textures of one size and format, without
		/// mipmaps, so a decoder with TextureCount 2 gives the _MainTex and _Alpha pair used by
		/// SpawnAsset.
		/// </summary>
		public Texture2D[] GetTexture(string textureSolvavoFileName, Action<string> exceptionCallback)
        {
            string textureSolvavoId = SolvavoBundle.GetAssetIdFromPath(textureSolvavoFileName);

			Texture2D[] textures;
			if (_textures.TryGetValue(textureSolvavoId, out textures))
			{
				_texturesReferenceCounter[textureSolvavoId].Retain();
				return textures;
			}

			SolvavoBundle textureSolvavo = GetTextureSolvavo(textureSolvavoFileName, exceptionCallback);
			// A missing bundle or one with no decompressed textures returns null and creates no
			// counter.
			if (textureSolvavo == null || textureSolvavo.DecompressedTextures.Count == 0)
				return null;

			TextureDecoder td = textureSolvavo.DecompressedTextures.First().Value;

            textures = new Texture2D[td.TextureCount];
            for (int i = 0; i < textures.Length; i++)
            {
                textures[i] = new Texture2D(td.Width, td.Height, td.TextureFormat, false);
                // Naming each texture with the id lets ReleaseTexture and IsReferenceCounted find
                // the counter from the texture alone.
                textures[i].name = textureSolvavoId;
                textures[i].LoadImageRaw(td, i, false);
            }
            _textures.Add(textureSolvavoId, textures);

			// The new counter starts with one retain for this call.
			ReferenceCounter referenceCounter = new ReferenceCounter(textureSolvavoId);
			referenceCounter.Retain();
			referenceCounter.OnAllReleased += OnTextureAllReleased;
			_texturesReferenceCounter.Add(textureSolvavoId, referenceCounter);
			
			return textures;
        }

		/// <summary>
		/// When the count drops to zero, every texture in the array is destroyed immediately and
		/// both map entries are removed, so the next GetTexture rebuilds them.
		/// </summary>
		void OnTextureAllReleased(ReferenceCounter referenceCounter)
		{
			string assetId = referenceCounter.Identifier;
			_texturesReferenceCounter.Remove(assetId);
			foreach (Texture2D loadedTexture in _textures[assetId])
			{
				DestroyImmediate(loadedTexture);
			}
			_textures.Remove(assetId);
		}

		/// <summary>
		/// Textures whose name is not a counted id, or that are already destroyed, are ignored.
		/// </summary>
		public void ReleaseTexture(Texture texture)
		{
			if (!texture)
				return;

			string assetId = texture.name;
			ReferenceCounter referenceCounter;
			if (_texturesReferenceCounter.TryGetValue(assetId, out referenceCounter))
			{
				referenceCounter.Release();
			}
		}

		public bool IsReferenceCounted(Texture texture)
		{
			return texture && _texturesReferenceCounter.ContainsKey(texture.name);
		}
        
        /// <summary>
        /// The asset is imported first with IgnoreAnimation, then clips are imported against the
        /// FemaleBone rig and the first set is appended to the bundle. When efacomp is given,
        /// AnimationRoot must also be given, since its transform becomes the root for a second clip
        /// import that is appended as well.
        /// </summary>
        public void ImportAnimation(SolvavoBundle assetSolvavo, SolvavoRootComponent efacomp = null, Transform AnimationRoot = null)
        {
			SolvavoAssetImporter importer = new SolvavoAssetImporter();
			CharacterComponent character = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();

            

            SolvavoAssetImporter.ImportOptions importOption = new SolvavoAssetImporter.ImportOptions();
            importOption.MakeNonReadable = true;

            if (efacomp != null)
            {
                importOption.AnimationRoot = AnimationRoot.transform;
            }
            else
            {
                importOption.AnimationRoot = character.transform;
            }

            importOption.BodyComponent = character.Body;
            importOption.HeadComponent = character.Head;
            importOption.SolvavoComponent = efacomp;

            importOption.CombineLayers = false;
            importOption.AnimationLayers = Character.AnimLayers.All;
            importOption.MecanimAnimation = false;
            importOption.WithUnknownLayer = true;
            importOption.IgnoreAnimation = true;
            importer.Import(assetSolvavo, importOption);
            importOption.IgnoreAnimation = false;

            importOption.AnimationRoot = character.transform;
            importer.AnimationClips.Clear();
            importer.ImportAnimationClips(importOption);

            if (importer.AnimationClips != null && importer.AnimationClips.Count > 0)
                assetSolvavo.AnimationClips.Add(importer.AnimationClips[0]);

            if (efacomp != null)
            {
                importOption.AnimationRoot = AnimationRoot.transform;
                importer.AnimationClips.Clear();
                importer.ImportAnimationClips(importOption);
                if (importer.AnimationClips != null && importer.AnimationClips.Count > 0)
                    assetSolvavo.AnimationClips.Add(importer.AnimationClips[0]);
            }

        }

        /// <summary>
        /// A cache hit retains the clip. On a miss, the animation bundle is imported with assets
        /// and textures ignored, against the FemaleBone rig, and the clip for exactly the requested
        /// layer set is taken from the first imported set.
        /// </summary>
        public AnimationClip GetAnimationClip(string animationFileName, Character.AnimLayers animationLayers, bool mecanimAnimation = false, Action<string> exceptionCallback = null)
        {

            string animationSolvavoId = GetAnimationClipNameByPath(animationFileName, animationLayers);

			AnimationClip animationClip;
			if (_animationClips.TryGetValue(animationSolvavoId, out animationClip))
			{
				_animationClipsReferenceCounter[animationSolvavoId].Retain();
				return animationClip;
			}

			SolvavoBundle animationSolvavo = GetAnimationSolvavo(animationFileName, exceptionCallback);
			// A missing bundle or one without animations returns null and adds nothing to the
			// cache.
			if (animationSolvavo == null || !animationSolvavo.HasAnimations)
				return null;
			
			SolvavoAssetImporter importer = new SolvavoAssetImporter();

			CharacterComponent character = FemaleBone ? FemaleBone : FemaleBone = CreateFemaleBone();

			SolvavoAssetImporter.ImportOptions importOption = new SolvavoAssetImporter.ImportOptions
			{
				IgnoreAsset = true,
				IgnoreTexture = true,
				AnimationRoot = character.transform,
				BodyComponent = character.Body,
				HeadComponent = character.Head,
				CombineLayers = false,
				AnimationLayers = animationLayers,
				MecanimAnimation = mecanimAnimation
			};

			Stopwatch _timer = new Stopwatch();
			_timer.Reset();
			_timer.Start();
			importer.Import(animationSolvavo, importOption);
			_timer.Stop();

			try
			{
				// An empty import returns null without caching; the finally-less try means this
				// return skips the cache insert below.
				if (importer.AnimationClips == null || importer.AnimationClips.Count == 0)
				{
					return null;
				}
				var clips = importer.AnimationClips[0];
				// TryGetValue leaves animationClip null when that layer set is absent; the null is
				// still cached and counted below.
				clips.TryGetValue(animationLayers, out animationClip);
			}
			catch (InvalidOperationException e)
			{
				// On InvalidOperationException, every imported clip is destroyed after logging.
				Debug.LogException(e);

				if (importer.AnimationClips != null)
				{
					foreach (var clipData in importer.AnimationClips)
					{
						foreach (var clip in clipData.Values)
						{
							if (clip == null)
							{
								continue;
							}
							UnityEngine.Object.Destroy(clip);
						}
					}
				}
			}

			// Dictionary.Add throws if this id is already present; the hit check at the top keeps
			// a single entry per id.
			_animationClips.Add(animationSolvavoId, animationClip);

			ReferenceCounter referenceCounter = new ReferenceCounter(animationSolvavoId);
			referenceCounter.Retain();
			referenceCounter.OnAllReleased += OnAnimationClipAllReleased;
			_animationClipsReferenceCounter.Add(animationSolvavoId, referenceCounter);
			
			return animationClip;
        }
		
		/// <summary>
		/// At zero references the clip is destroyed immediately and both entries are removed.
		/// </summary>
		void OnAnimationClipAllReleased(ReferenceCounter referenceCounter)
		{
			string animationSolvavoId = referenceCounter.Identifier;
			_animationClipsReferenceCounter.Remove(animationSolvavoId);
			DestroyImmediate(_animationClips[animationSolvavoId]);
			_animationClips.Remove(animationSolvavoId);
		}

		/// <summary>
		/// Only clips whose name equals a counted cache key are released; others are ignored.
		/// </summary>
		public void ReleaseAnimationClip(AnimationClip animationClip)
		{
			if (!animationClip)
				return;

			string animationSolvavoId = animationClip.name;
			ReferenceCounter referenceCounter;
			if (_animationClipsReferenceCounter.TryGetValue(animationSolvavoId, out referenceCounter))
			{
				referenceCounter.Release();
			}
		}

		public bool IsReferenceCounted(AnimationClip animationClip)
		{
			return animationClip && _animationClipsReferenceCounter.ContainsKey(animationClip.name);
		}
		
        public static string GetAnimationPath(int animationAssetId)
        {
            // For id 12 this gives "3DPackages/Animation/animation.12.solvavo".
            return string.Format("3DPackages/Animation/animation.{0}.solvavo", animationAssetId);
        }

        public static string GetAnimationClipNameByPath(string animationPath, Character.AnimLayers animLayers)
        {
            string animationSolvavoId = SolvavoBundle.GetAssetIdFromPath(animationPath);
			return SolvavoAssetImporter.AnimationClipBuilder.GetAnimationClipName(animationSolvavoId, animLayers);
		}

        /// <summary>
        /// Each set bit of animLayers, up to the highest set bit, yields one clip name. For
        /// animLayers 5 (binary 101): layerIndex 1 gives layer 1, layerIndex 2 gives 0 and is
        /// skipped, layerIndex 4 gives layer 4; rAnimLayers goes 5, 2, 1, 0, so two names are
        /// returned.
        /// </summary>
        public static string[] GetAnimationClipNamesByPath(string animationPath, Character.AnimLayers animLayers)
        {
            string animationSolvavoId = SolvavoBundle.GetAssetIdFromPath(animationPath);
            List<string> animationClipNames = new List<string>();

            // Only the low 16 bits of the layer mask are counted.
            ushort rAnimLayers = (ushort)animLayers;

            int layerIndex = 1;

            while (rAnimLayers > 0)
            {
                Character.AnimLayers layer = (Character.AnimLayers)((int)animLayers & layerIndex);
                
                if ((int)layer > 0)
                {
                    Debug.Log("Layer name:" + layer);
                    string aniName = SolvavoAssetImporter.AnimationClipBuilder.GetAnimationClipName(animationSolvavoId, layer);
                    if (!string.IsNullOrEmpty(aniName))
                    {
                        animationClipNames.Add(aniName);
                    }
                }

                
                rAnimLayers >>= 1;
                layerIndex <<= 1;
            }
            return animationClipNames.ToArray();


        }

		
		// Cleanup methods

		void OnDestroy()
		{
			// A preload still running is unhooked before cancelling, so its callback never fires.
			if (_preloadGroup != null)
			{
				_preloadGroup.OnIdle -= LoadSolvavoCallback;
				_preloadGroup.Cancel();
				_preloadGroup = null;
			}

			if (_bodySolvavo != null)
			{
				_bodySolvavo = null;
			}

			if (_headSolvavo != null)
			{
				_headSolvavo = null;
			}

			// Unload efas.
			AssetEfasCache = null;
			TemplateEfasCache = null;
			TextureEfasCache = null;
			AnimationEfasCache = null;
            
			// Destroy asset prefabs.
			foreach (SolvavoRootComponent assetPrefab in _assetPrefabs)
			{
				if (assetPrefab != null)
					Destroy(assetPrefab.gameObject);
			}
			_assetPrefabs = null;

			// Clean up textures.
			_texturesReferenceCounter = null;
			// Loaded textures and clips are destroyed directly here rather than through their
			// reference counters.
			foreach (Texture2D[] loadedTextures in _textures.Values)
			{
				foreach (Texture2D loadedTexture in loadedTextures)
				{
					Destroy(loadedTexture);
				}
			}
			_textures = null;
			
			// Clean up animations.
			_animationClipsReferenceCounter = null;
			foreach (AnimationClip loadedAnimationClip in _animationClips.Values)
			{
				Destroy(loadedAnimationClip);
			}
			_animationClips = null;

			// Destroy female bone if it is instantiated.
			if (FemaleBone != null)
			{
				Destroy(FemaleBone.gameObject);
			}
			FemaleBone = null;
		}
    }
}
