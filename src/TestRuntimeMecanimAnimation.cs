/*
 * Test component that imports animation from a named bundle and installs the first imported clip
 * on this object's Animator as the "Action" override. It makes sure the file request manager
 * exists, preloads the bundle, runs the importer with animation-only options, then reuses or
 * creates an override controller around the current controller.
 */
using UnityEngine;
using EvdaFen.Solvavo;
using AdvancedInspector;


public class TestRuntimeMecanimAnimation : MonoBehaviour {
	
	public string SolvavoFileName;
	public string ImportedName;

	
	/// <summary>
	/// The inspector attribute refers to the IsPlaying method below, which has no other caller
	/// here.
	/// </summary>
	[Inspect("IsPlaying")]
	public void LoadAsAction() {
		var characterComponent = GetComponent<CharacterComponent>();

		// The file request manager has to exist before the bundle is created and preloaded; it is
		// set up on the first call and reused after that.
		if (!EvdaFen.IO.FileRequestManager.IsInstantiated) {
			EvdaFen.IO.FileRequestManager.Instantiate(EvdaFen.IO.StoragePath.Instantiate(null), EvdaFen.IO.PlatformFileUtilities.Instantiate());
		}
	
		var bundle = new SolvavoBundle(SolvavoFileName);
		bundle.Preload(null);
		
		var importer = new SolvavoAssetImporter();
		
		// Assets are skipped and only animation is imported. The animation is driven from this
		// transform with the character's body and head, produces Mecanim clips, and keeps its
		// layers separate.
		var option = new SolvavoAssetImporter.ImportOptions()
		{
			IgnoreAsset = true
			, IgnoreAnimation = false
			, AnimationRoot = transform
			, BodyComponent = characterComponent.Body
			, HeadComponent = characterComponent.Head
			, SolvavoComponent = null
			, AnimationLayers = Character.AnimLayers.All
			, CombineLayers = false
			, MecanimAnimation = true
		};
		
		importer.Import(bundle, option);
		
		if (importer.AnimationClips != null && importer.AnimationClips.Count > 0) {
			// Only the first imported entry is used, and from it only the clip for the All layer.
			var clip = importer.AnimationClips[0][Character.AnimLayers.All];
			clip.name = ImportedName;
			// wrapMode 하나 해줌.
			clip.wrapMode = UnityEngine.WrapMode.Once;
			
			var animator = GetComponent<Animator>();
			var ctrl = animator.runtimeAnimatorController;
			var overrideCtrl = ctrl as AnimatorOverrideController;
			
			// If the current controller is not already an override controller, it is wrapped in a
			// new one so the base controller's states stay and only clips are swapped. An existing
			// override controller is reused rather than wrapped again.
			if (!overrideCtrl) {
				overrideCtrl = new AnimatorOverrideController();
				overrideCtrl.runtimeAnimatorController = ctrl;
				animator.runtimeAnimatorController = overrideCtrl;
			}
			
			
			// This replaces whichever clip the base controller uses under the name Action.
			overrideCtrl["Action"] = clip;
			
		}
	}
	
	bool IsPlaying(){
		return Application.isPlaying ;
	}
}
