using System.Collections;
using System.IO;
using EvdaFen.IO;
using UnityEngine;

namespace EvdaFen.Loader
{
	/// <summary>
	/// Loads an asset bundle file by name from the streaming assets folder, once for all users.
	/// </summary>
	public sealed class AssetBundleLoader : AbstractLoader
	{
		public static AssetBundleLoader GetOrCreate(string bundleName)
		{
			return GetOrCreate<AssetBundleLoader>(bundleName);
		}

		public AssetBundle AssetBundle { get; private set; }

		protected override IEnumerator LoadCore()
		{
			string path = Path.Combine(StoragePath.Instance != null ? StoragePath.Instance.StreamingAssetsPath : Application.streamingAssetsPath, Identifier);
			AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(path);
			while (!request.isDone)
			{
				Progress = request.progress;
				yield return yieldInstruction;
			}
			AssetBundle = request.assetBundle;
			if (AssetBundle == null)
				ThrowError(Identifier + " asset bundle not found");
			Progress = 1f;
		}

		protected override void UnloadCore()
		{
			if (AssetBundle != null)
				AssetBundle.Unload(false);
			AssetBundle = null;
		}
	}
}
