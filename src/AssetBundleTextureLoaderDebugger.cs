/*
 * Copies inspector values into AssetBundleTextureLoader's static settings on Awake, in the editor
 * as well. In a non-debug player build it removes itself first and changes nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AssetBundleTextureLoaderDebugger : MonoBehaviour 
{
	public LoadAssetBundleTextureFrom LoadAssetBundleTextureFrom;

	public string EditorOnlyFolder = "Assets";

	void Awake()
	{
		if(Application.isPlaying && !Debug.isDebugBuild)
		{
			Destroy(this);
			return;
		}
		UpdateSettings();
	}

	void UpdateSettings()
	{
		// Each static is written only when it differs from the inspector value.
		if(AssetBundleTextureLoader.LoadFrom != LoadAssetBundleTextureFrom)
		{
			AssetBundleTextureLoader.LoadFrom = LoadAssetBundleTextureFrom;
		}

		if(AssetBundleTextureLoader.EditorOnlyFolder != EditorOnlyFolder)
		{
			AssetBundleTextureLoader.EditorOnlyFolder = EditorOnlyFolder;
		}
	}
}
