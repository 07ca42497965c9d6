using System.Collections;

namespace EvdaFen.Loader
{
	/// <summary>
	/// A loader whose result is one asset (a texture list, a prefab, a texture).
	/// </summary>
	public abstract class AssetLoader : AbstractLoader
	{
		protected object Asset { get; set; }

		protected abstract IEnumerator LoadAsset();

		protected abstract void UnloadAsset();

		protected override IEnumerator LoadCore()
		{
			return LoadAsset();
		}

		protected override void UnloadCore()
		{
			UnloadAsset();
		}
	}
}
