/*
 * Sets up a piece of store furniture from its child art hierarchy and then drives its display
 * features. Init must run first: it takes the first child as the art root, finds the model and its
 * renderers, and matches renderers and textures for the material changer against FurnitureName or
 * its "_L01" form. It also gathers name-sorted "Loc_" locators and "Spot_" spots, finds the
 * display-graphic renderer and records animation state names. Spawn and despawn pairs for hangers,
 * baked assets and props walk Locators and keep what they create in lists that the despawn methods
 * release and clear. A locator whose name has a props part gets a mapped prop instead of a baked
 * asset, while other methods tween the model, swap the display texture, hide locators for a stock
 * level and play animations by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using AdvancedInspector;
using EvdaFen.Diagnostics;
using SellaZo.Models.DB;
using Animation = UnityEngine.Animation;

///<summary>
/// Notice: 
/// Please prepare Locators and Spots in the furniture,the count must be match.
/// If not, model will fail to display
///</summary>
[SelectionBase]
public class FurnitureController : MonoBehaviour
{
	/// <summary>
	/// In play mode Init keeps a value that is already set; in edit mode Init replaces it with the
	/// art model's name. It is also the key for material names and texture prefixes.
	/// </summary>
	public string FurnitureName;
	/// <summary>
	/// Filled by SpawnBakedAssets and released and cleared by DespawnBakedAssets; Hangers and Props
	/// below follow the same pattern with their own spawn and despawn methods.
	/// </summary>
	public List<SolvavoRootComponent> Assets = new List<SolvavoRootComponent>();
	public List<Transform> Hangers = new List<Transform>();
	public List<Transform> Props = new List<Transform>();
	public FurnitureType.TypeIds FurnitureTypeId;
	public GameController GameController;
	public Transform ArtRoot;
	public Transform ArtModel;
	/// <summary>
	/// Every Renderer under ArtModel, set by Init, or an empty array when there is no model.
	/// </summary>
	public Renderer[] Renderers;
	public MaterialChanger MaterialChanger;
	/// <summary>
	/// Transforms under ArtRoot whose names start with "Loc_", sorted by name, so Loc_02, Loc_10,
	/// Loc_01 become Loc_01, Loc_02, Loc_10.
	/// </summary>
	public Transform[] Locators;
	public Transform[] Spots;
	public string BakedAssetTemplateSolvavoFileName;
	public string BakedAssetTextureSolvavoFileName;
	/// <summary>
	/// Only used for table furniture, where it is added on top of the asset's own heel and shoe
	/// heights.
	/// </summary>
	public float BakedAssetShoeHeight;

	public Vector3 BakedAssetOffset;
	public Vector3 BakedAssetRotation;
	public Vector3 BakedAssetScale;

	public string HangerName;
	/// <summary>
	/// Looked up case-insensitively by the middle name part of a locator.
	/// </summary>
	public PropsMapping[] PropsMappings;
	/// <summary>
	/// Cycled by prop index; white is used when this is null or empty.
	/// </summary>
	public Color[] PropsColors;

	public string DisplayGraphicsBundleName;
	public string DisplayGraphicsResourcePath;
	public Renderer DisplayGraphicsRenderer;
	public Texture DisplayGraphics;
	/// <summary>
	/// Kept so that the previous texture can be unloaded when it is replaced or reset.
	/// </summary>
	private AssetBundleTextureLoader DisplayGraphicsTextureLoader;

	/// <summary>
	/// Fraction of locators left active by DisplayStock, rounded up to a whole locator.
	/// </summary>
	[Range(0, 1)]
	public float DisplayStockPercentage = 1f;

	/// <summary>
	/// One entry per state in the Animation's enumeration order, with an empty string for a null
	/// state, so AnimationIndex lines up with the layer Init gives each state.
	/// </summary>
	public List<string> AnimationStateNames = new List<string>();
	public int AnimationIndex;

	private ParticleSystem _FireParticleSystem;

	/// <summary>
	/// Created the first time it is read as an inactive child of ArtRoot, one unit above it;
	/// callers must activate it themselves.
	/// </summary>
	public ParticleSystem FireParticleSystem
	{
		get
		{
			if (_FireParticleSystem == null)
			{
				_FireParticleSystem = (ParticleSystem)GameObject.Instantiate(
										global::GameController.Instance.FireEffect,
										Vector3.up,
										Quaternion.identity,
										ArtRoot
								);
				// The local position is set again because Instantiate with a parent places the
				// object at the given world position.
				_FireParticleSystem.transform.localPosition = Vector3.up;
				_FireParticleSystem.gameObject.SetActive(false);
			}
			return _FireParticleSystem;
		}
	}

	public MaterialColorTween ColorTween;

	[Inspect]
	[ContextMenu("Init")]
	public void Init()
	{
		// Falls back to the singleton when nothing was assigned in the inspector.
		if (!GameController)
		{
			GameController = global::GameController.Instance;
		}

		ArtRoot = (transform.childCount > 0) ? transform.GetChild(0) : null;
		// First throws if ArtRoot has no child other than ones named "Collider" or "Touch".
		ArtModel = (ArtRoot) ? ArtRoot.Cast<Transform>().First(x => x.name != "Collider" && x.name != "Touch") : null;

		if (!Application.isPlaying || string.IsNullOrEmpty(FurnitureName))
		{
			FurnitureName = (ArtModel) ? ArtModel.name : string.Empty;
		}

		// For example "Chair" gives "Chair_L01", which is accepted as an alternative name for both
		// the model and the material.
		string oldFurnitureName = FurnitureName + "_L01";

		// Only warns on a mismatch; Init carries on.
		if (ArtModel && FurnitureName != ArtModel.name && oldFurnitureName != ArtModel.name)
		{
			Debug.LogWarningFormat(ArtModel, "Please check furniture name {0} != art model name {1}", FurnitureName, ArtModel.name);
		}

		Renderers = (ArtModel) ? ArtModel.GetComponentsInChildren<Renderer>() : new Renderer[] { };

		SolvavoRootComponent solvavoComponent = (ArtRoot) ? ArtRoot.GetComponent<SolvavoRootComponent>() : null;

		MaterialChanger.Renderers.Clear();
		// Renderers whose shared material is named exactly FurnitureName are used; if none match,
		// the "_L01" name is tried instead.
		var renderers = Renderers.Where(x => x.sharedMaterial.name.Equals(FurnitureName));
		if (renderers.Count() == 0) renderers = Renderers.Where(x => x.sharedMaterial.name.Equals(oldFurnitureName));
		MaterialChanger.Renderers.AddRange(renderers);
		MaterialChanger.Textures.Clear();
		if (solvavoComponent)
		{
			try
			{
				MaterialChanger.Textures.AddRange(solvavoComponent.Textures.Where(x => x.name.StartsWith(FurnitureName)).Cast<Texture>());

				//allow solvavoComponent has no Textures, because they use in shared material
				if (solvavoComponent.Textures.Count == 0)
				{
					// With no textures on the component, the main texture of each of its materials
					// is used.
					foreach (var mat in solvavoComponent.Materials)
					{
						MaterialChanger.Textures.Add(mat.mainTexture);
					}
				}
			}
			catch (Exception ex)
			{
				EvdaFenCrashReporter.StaticLogBreadCrumbs(string.Format("FurnitureController has problem , solvavoComponent:{0}", solvavoComponent.name));
				Debug.LogException(ex);
			}
		}

		// Without includeInactive this skips inactive objects, so locators hidden by DisplayStock
		// are not found by a later Init.
		Transform[] transforms = (ArtRoot) ? ArtRoot.GetComponentsInChildren<Transform>() : new Transform[] { };
		Locators = GetSortedTransformsWithPrefix(transforms, "Loc_");
		Spots = GetSortedTransformsWithPrefix(transforms, "Spot_");

		// Both spellings of the material name are accepted, checking the capitalised one first.
		DisplayGraphicsRenderer = Renderers.FirstOrDefault(x => x.sharedMaterial.name == "Display_Graphic");
		if (DisplayGraphicsRenderer == null) DisplayGraphicsRenderer = Renderers.FirstOrDefault(x => x.sharedMaterial.name == "display_graphic");

		AnimationStateNames.Clear();
		Animation animation = (ArtRoot) ? ArtRoot.GetComponent<Animation>() : null;
		if (animation)
		{
			int i = 0;
			foreach (AnimationState animationState in animation)
			{
				if (animationState)
				{
					animationState.layer = i;
					AnimationStateNames.Add(animationState.name);
				}
				else
				{
					AnimationStateNames.Add(string.Empty);
				}

				++i;
			}

			// For example, with 3 spots and 4 states, the state at index 3 is played.
			if (AnimationStateNames.Count > Spots.Length)
			{
				//a pair of speaker_004 currently will ended at message box
				//so make it initial as the last frame
				animation.Play(AnimationStateNames[Spots.Length]);
			}
		}
	}

	private bool IsRotating = false;
	public void ToggleRotateAnimation()
	{
		if (IsRotating)
		{
			// Rewinds the model back to its starting rotation before killing the tween.
			ArtModel.DORewind();
			ArtModel.DOKill(false);
		}
		else
		{
			// Spins around Y by a random increment between -360 and 360 degrees over 10 to 60
			// seconds, adding that increment on every loop forever.
			ArtModel.DOLocalRotate(new Vector3(0, NGUITools.RandomRange(-360, 360), 0), NGUITools.RandomRange(10, 60), RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear).SetId(ArtModel);
		}
		IsRotating = !IsRotating;
	}

	private static Transform[] GetSortedTransformsWithPrefix(Transform[] transforms, string prefix)
	{
		// The prefix match is case-sensitive.
		Transform[] sorted = transforms.Where(x => x.name.StartsWith(prefix)).ToArray();

		Array.Sort(sorted, (x, y) => x.name.CompareTo(y.name));

		return sorted;
	}

	[Inspect]
	[ContextMenu("Spawn hangers")]
	public void SpawnHangers()
	{
		// Falls back to a default prefab name when HangerName is empty.
		string hangerName = (!string.IsNullOrEmpty(HangerName)) ? HangerName : "Hanger2_L01";

		foreach (Transform locator in Locators)
		{
			Transform hanger = GameController.SpawnAnimationProps(hangerName);
			// Each hanger is parented to ArtModel, not to the locator, but copies the locator's
			// world position and rotation.
			hanger.parent = ArtModel;
			hanger.position = locator.position;
			hanger.rotation = locator.rotation;
			hanger.localScale = Vector3.one;
			Hangers.Add(hanger);
		}
	}

	[Inspect]
	[ContextMenu("Despawn hangers")]
	public void DespawnHangers()
	{
		// Entries that were already destroyed are skipped, and the list is cleared either way.
		foreach (Transform hanger in Hangers)
		{
			if (hanger)
			{
				GameController.DespawnAnimationProps(hanger);
			}
		}
		Hangers.Clear();
	}

	[Inspect]
	[ContextMenu("Spawn baked assets")]
	public void SpawnBakedAssets()
	{
		foreach (Transform locator in Locators)
		{
			string propsType = GetLocatorPropsType(locator);

			//if contains props info (eg: Loc_Mannequin_Small), means the down part of the asset is the props
			if (propsType != null) continue;

			string leftHandTemplate = null;
			// Glove displays pass a left-hand pose template; every other type passes null.
			if (FurnitureTypeId == FurnitureType.TypeIds.display_gloves) leftHandTemplate = "Animations/Gloves_Handpose/Animations/Gloves_Handpose_All";

			SolvavoRootComponent asset = GameController.AssetSolvavoService.SpawnBakedAsset(
												   BakedAssetTemplateSolvavoFileName,
												   BakedAssetTextureSolvavoFileName,
												   leftHandTemplate,
												   null
										   );

			if (!asset)
			{
				Debug.LogException(new System.InvalidOperationException(BakedAssetTemplateSolvavoFileName + " " + BakedAssetTextureSolvavoFileName + " cannot get SolvavoRootComponent"));
			}
			else
			{
				asset.gameObject.SetActive(true);
				asset.transform.parent = locator;
				if (FurnitureTypeId == FurnitureType.TypeIds.table)
				{
					// For tables with offset y 0.1, heel 0.05, shoe 0.02 and BakedAssetShoeHeight
					// 0.01, the local y becomes 0.18.
					Vector3 fixLocalPos = BakedAssetOffset;
					fixLocalPos.y += asset.HeelHeight;
					fixLocalPos.y += asset.ShoeHeight;
					fixLocalPos.y += BakedAssetShoeHeight;
					asset.transform.localPosition = fixLocalPos;
				}
				else
				{
					asset.transform.localPosition = BakedAssetOffset;
				}
				asset.transform.localEulerAngles = BakedAssetRotation;
				asset.transform.localScale = BakedAssetScale;
				Assets.Add(asset);
			}
		}
	}

	[Inspect]
	[ContextMenu("Despawn baked assets")]
	public void DespawnBakedAssets()
	{
		foreach (SolvavoRootComponent asset in Assets)
		{
			if (asset)
			{
				GameController.AssetSolvavoService.DespawnBakedAsset(asset);
			}
		}
		Assets.Clear();
	}

	[Inspect]
	[ContextMenu("Spawn props")]
	public void SpawnProps()
	{
		foreach (Transform locator in Locators)
		{
			//check if Loc_Mannequin_Small contains "Small" to determine its props type
			string propsType = GetLocatorPropsType(locator);
			// Locators without a props part get baked assets instead, so the two spawn methods
			// split the locators between them.
			if (propsType == null) continue;

			//check Loc_Mannequin_Small has proper PropsMapping component
			PropsMapping map = GetPropsMappingFromType(propsType);
			// A props type with no mapping is skipped silently.
			if (map == null) continue;

			//Fetch right props from PropsMapping component and spawn
			string propResourcePath = map.PropsBundleName;
			string propName = map.PropsResourcePath;
			// The prop sits at the locator's origin with identity rotation and unit scale.
			Transform prop = GameController.SpawnPropsProduct(propResourcePath, propName);

			prop.parent = locator;
			prop.localPosition = Vector3.zero;
			prop.localRotation = Quaternion.identity;
			prop.localScale = Vector3.one;
			Props.Add(prop);
		}
	}

	[Inspect]
	[ContextMenu("Change props color")]
	public void ChangePropsColor()
	{
		// With 3 props and 2 colors, the props get colors 0, 1 and 0.
		for (int i = 0; i < Props.Count; i++)
		{
			Transform prop = Props[i];

			Color color = Color.white;
			if (PropsColors != null && PropsColors.Length > 0)
			{
				color = PropsColors[i % PropsColors.Length];
			}

			// A new block is made for each prop, and it replaces any earlier block only on child
			// renderers whose names contain "Colour" or "Color".
			MaterialPropertyBlock materialProperty = new MaterialPropertyBlock();
			materialProperty.SetColor("_Color", color);

			Renderer[] subRenderers = prop.GetComponentsInChildren<Renderer>();
			foreach (Renderer subRenderer in subRenderers)
			{
				//white material is just place holder 
				//use self def part-name mapping as the criteria
				if (subRenderer.name.Contains("Colour") ||
					subRenderer.name.Contains("Color"))
				{
					subRenderer.SetPropertyBlock(materialProperty);
				}
			}
		}
	}

	[Inspect]
	[ContextMenu("Despawn props")]
	public void DespawnProps()
	{
		foreach (Transform prop in Props)
		{
			if (prop)
			{
				GameController.DespawnPropsProduct(prop);
			}
		}
		Props.Clear();
	}

	private string GetLocatorPropsType(Transform locator)
	{
		string locatorName = locator.name;

		string[] splited = locatorName.Split('_');
		// "Loc_Mannequin_Small" splits into three parts and returns "Mannequin", while "Loc_01"
		// splits into two and returns null.
		bool hasPropsMapping = splited.Length > 2;

		if (!hasPropsMapping) return null;

		return splited[1];
	}

	private PropsMapping GetPropsMappingFromType(string propsType)
	{
		foreach (var map in PropsMappings)
		{
			// The first matching entry wins.
			if (propsType.Equals(map.PropsType, StringComparison.OrdinalIgnoreCase))
			{
				return map;
			}
		}

		return null;
	}

	[Serializable]
	public class PropsMapping
	{
		public string PropsType;
		public string PropsBundleName;
		public string PropsResourcePath;
	}

	[Inspect]
	[ContextMenu("Change display graphics")]
	public void ChangeDisplayGraphics()
	{
		if (!DisplayGraphicsRenderer) return;

		AssetBundleTextureLoader loader = AssetBundleTextureLoader.GetOrCreate(
											  DisplayGraphicsBundleName,
											  DisplayGraphicsResourcePath
									  );

		IEnumerator download = loader.Load(true);

		// Runs the loader's enumerator to completion right away on this thread instead of
		// spreading it over frames.
		while (download.MoveNext()) { }

		MaterialPropertyBlock materialProperty = new MaterialPropertyBlock();
		// If nothing loaded, the empty block clears any earlier texture override.
		if (loader.Texture)
		{
			materialProperty.SetTexture("_MainTex", loader.Texture);
		}
		DisplayGraphicsRenderer.SetPropertyBlock(materialProperty);

		// The previous loader is unloaded only after the new texture has been applied.
		if (DisplayGraphicsTextureLoader != null)
		{
			DisplayGraphicsTextureLoader.Unload();
		}

		DisplayGraphics = loader.Texture;
		DisplayGraphicsTextureLoader = loader;
	}

	[Inspect]
	[ContextMenu("Reset display graphics")]
	public void ResetDisplayGraphics()
	{
		if (!DisplayGraphicsRenderer) return;

		// Applying an empty block removes the overrides, so the material's own texture shows
		// again.
		MaterialPropertyBlock materialProperty = new MaterialPropertyBlock();

		DisplayGraphicsRenderer.SetPropertyBlock(materialProperty);

		DisplayGraphics = null;

		if (DisplayGraphicsTextureLoader != null)
		{
			DisplayGraphicsTextureLoader.Unload();
		}
		DisplayGraphicsTextureLoader = null;
	}

	[Inspect]
	[ContextMenu("Raise furniture")]
	public void RaiseFurniture()
	{
		Vector3 raiseLocalPos = new Vector3(0, 0.5f, 0);

		if (Application.isPlaying)
		{
			// Squashes X and Z to 0.8 and stretches Y to 1.3, and the two-loop yoyo brings the
			// scale back to where it started.
			Vector3 raiseScale = Vector3.Scale(ArtModel.transform.localScale, new Vector3(0.8f, 1.3f, 0.8f));

			ArtModel.DOLocalMove(raiseLocalPos, 0.2f).SetEase(Ease.OutQuad);
			ArtModel.DOScale(raiseScale, 0.15f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutQuad);
		}
		else
		{
			// In edit mode the model moves at once, with no tween or scale effect.
			ArtModel.localPosition = raiseLocalPos;
		}
	}

	[Inspect]
	[ContextMenu("Lower furniture")]
	public void LowerFurniture()
	{
		Vector3 lowerLocalPos = Vector3.zero;

		if (Application.isPlaying)
		{
			ArtModel.DOLocalMove(lowerLocalPos, 0.2f).SetEase(Ease.InQuad);
		}
		else
		{
			ArtModel.localPosition = lowerLocalPos;
		}
	}

	[Inspect]
	[ContextMenu("Display stock")]
	public void DisplayStock()
	{
		// For example, 0.5 with 5 locators gives 3 active locators (indices 0 to 2); 0 hides them
		// all and 1 shows them all.
		int locatorCount = Mathf.CeilToInt(DisplayStockPercentage * Locators.Length);
		for (int i = 0; i < Locators.Length; i++)
		{
			Locators[i].gameObject.SetActive(i < locatorCount);
		}
	}

	[Inspect]
	[ContextMenu("Play animation")]
	public void PlayAnimation()
	{
		if (!ArtRoot) return;

		Animation animation = ArtRoot.GetComponent<Animation>();
		if (!animation) return;

		AnimationState animationState = GetAnimationState(animation, AnimationIndex);
		if (!animationState) return;

		// Plays forward from the start; PlayAnimationBackwards starts at the end and plays at
		// speed -1.
		animationState.normalizedTime = 0;
		animationState.speed = 1;
		animation.Play(animationState.name);
	}

	[Inspect]
	[ContextMenu("Play animation backwards")]
	public void PlayAnimationBackwards()
	{
		if (!ArtRoot) return;

		Animation animation = ArtRoot.GetComponent<Animation>();
		if (!animation) return;

		AnimationState animationState = GetAnimationState(animation, AnimationIndex);
		if (!animationState) return;

		animationState.normalizedTime = 1;
		animationState.speed = -1;

		animation.Play(animationState.name);
	}

	private AnimationState GetAnimationState(Animation animation, int animationIndex)
	{
		AnimationState animationState = null;
		try
		{
			// An index outside the list throws here, and the catch logs it, so the callers receive
			// null and return.
			string animationName = AnimationStateNames[animationIndex];
			animationState = animation[animationName];
			if (!animationState)
			{
				Debug.LogError("Cannot play animation for this furniture because there are none.");
			}
		}
		catch (Exception e)
		{
			Debug.LogError(FurnitureName + ": try get animation error: " + animationIndex);
			Debug.LogError(e);
		}

		return animationState;
	}
}
