using System.Collections;
using EvdaFen.IO;
using UnityEngine;

namespace EvdaFen.Loader
{
	/// <summary>
	/// Loads an asset bundle file by name (a downloaded copy before the shipped one), once for all
	/// users.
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
			AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(FileRequestManager.FilePath(Identifier));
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
