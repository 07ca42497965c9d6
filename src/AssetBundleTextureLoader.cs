/*
 * Loads one texture out of an asset bundle as a cached, shared AbstractLoader entry. GetOrCreate
 * keys the loader by bundle and texture name joined with '|', which OnIdentifierChanged splits
 * back apart. LoadAsset first drives an AssetBundleLoader for the bundle, then reads the texture
 * synchronously or asynchronously while reporting progress, and UnloadAsset releases the bundle
 * loader. The static LoadFrom and EditorOnlyFolder are copied onto a loader each time it is
 * fetched.
 */
using System;
using System.Collections;
using EvdaFen.Loader;

using UnityEngine;

/// <summary>
/// Sources a loader can be pointed at; the static LoadFrom is copied into each loader's From.
/// </summary>
public enum LoadAssetBundleTextureFrom { UnityResource = 1, Local = 2, HttpServer = 3, LocalUnity = 4 }
public sealed class AssetBundleTextureLoader : AssetLoader
{
	/// <summary>
	/// The asynchronous read is used only when this is set and HasProLicense is true; otherwise a
	/// warning is logged and Texture stays unset.
	/// </summary>
	public static bool LoadAsync = false;

	/// <summary>
	/// This setting allows us to switch our the implementation from using Unity Resources loader to our own loader for creating C# assets.
	/// </summary>
	public static LoadAssetBundleTextureFrom LoadFrom;

    public static AssetBundleTextureLoader GetOrCreate(string bundleName, string prefabName)
    {
        // Neither name may contain '|', since OnIdentifierChanged splits on it and takes the first
        // two parts; settings are reapplied even to an existing loader.
        AssetBundleTextureLoader loader = AbstractLoader.GetOrCreate<AssetBundleTextureLoader>(bundleName + '|' + prefabName);
        loader.From = LoadFrom;
        loader.Folder = EditorOnlyFolder;
        return loader;
    }

    private AssetBundleLoader _assetBundleLoader = null;

    public string BundleName { get; private set; }
    public string TextureName { get; private set; }
    public LoadAssetBundleTextureFrom From { get; set; }
    public string Folder { get; set; }
    public Texture Texture { get { return (Texture)Asset; } private set { Asset = value; } }
    protected override void OnIdentifierChanged()
    {
        string[] splits = Identifier.Split(new char[] { '|' });
        BundleName = splits[0];
        TextureName = splits[1];
    }
    protected override IEnumerator LoadAsset()
    {
        _assetBundleLoader = AssetBundleLoader.GetOrCreate(BundleName);

        {
            // Bundle progress maps into the first half of this loader's progress, and an unload
            // mid-way stops the iteration.
            IEnumerator iter = _assetBundleLoader.Load(true);
            while (iter.MoveNext())
            {
                if (Unloaded)
                {
                    yield break;
                }
                SetProgressForAssetBundleLoad(_assetBundleLoader.Progress);
                yield return iter.Current;
            }
        }

        if (LoadAsync)
        {
            if (Application.HasProLicense())
            {
                AssetBundleRequest request = _assetBundleLoader.AssetBundle.LoadAssetAsync<Texture>(TextureName);
                while (!request.isDone)
                {
                    if (Unloaded)
                    {
                        yield break;
                    }
                    SetProgressForPrefabLoad(request.progress);
                    yield return yieldInstruction;
                }
                Texture = (Texture)request.asset;
            }
            else
            {
                Debug.LogWarning("AssetBundle LoadAsync is not supported.");
            }
        }
        else
        {
            Texture = _assetBundleLoader.AssetBundle.LoadAsset<Texture>(TextureName);
        }

        // The asynchronous read reports at most 0.95, so progress reaches 1 only here, after
        // loading completes.
        Progress = 1f;
    }
    private void SetProgressForAssetBundleLoad(float progress)
    {
        // E.g. bundle progress 0.6 reports 0.3.
        Progress = progress * 0.5f;
    }
    private void SetProgressForPrefabLoad(float progress)
    {
        // E.g. request progress 0.5 reports 0.5 + 0.225 = 0.725.
        Progress = 0.5f + (progress * 0.45f);
    }

    protected override void UnloadAsset()
    {
        // Releases this loader's use of the bundle loader and drops the reference so a later load
        // fetches it again.
        if (_assetBundleLoader != null)
        {
            _assetBundleLoader.Unload();
            _assetBundleLoader = null;
        }
        Texture = null;
    }

	public static string EditorOnlyFolder = "Assets";
}
