/*
 * Swaps the texture on a transform's wall-material renderers through property blocks, loading the
 * texture from an asset bundle. WallpaperLoaders keeps one loader per transform so the previous
 * texture can be released. ChangeMaterial binds a new texture and then unloads the old loader.
 * UnloadMaterial clears the override and drops the transform's loader.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using EvdaFen.IO;

public class WallpaperMaterialChanger : MonoBehaviour
{
	/// <summary>
	/// Only renderers whose shared material name equals one of these entries receive the block;
	/// other renderers under the transform are left alone.
	/// </summary>
	public string[] MaterialName = new string[]{"Wall1_L01","Wall2_L01"};
    private readonly Dictionary<Transform, AssetBundleTextureLoader> WallpaperLoaders =
        new Dictionary<Transform, AssetBundleTextureLoader>();


    public void ChangeMaterial(Transform selection, string bundleName, string textureName)
    {
        if (!FileRequestManager.IsInstantiated)
        {
            FileRequestManager.Instantiate(StoragePath.Instantiate(), PlatformFileUtilities.Instantiate());
        }

        AssetBundleTextureLoader textureLoader = AssetBundleTextureLoader.GetOrCreate(bundleName, textureName);
        IEnumerator loader = textureLoader.Load(true);
        // Drives the load coroutine to completion within this call rather than across frames, so
        // the texture is ready, or absent, before the block is built.
        while (loader.MoveNext())
        {
        }

        var block = new MaterialPropertyBlock();
        // If loading produced no texture, the block stays empty and applying it clears any earlier
        // override, so matching renderers fall back to their material's own texture.
        if (textureLoader.Texture)
        {
            block.SetTexture("_MainTex", textureLoader.Texture);
        }

        var traverseList = selection.GetComponentsInChildren<Renderer>();

        for (int i = 0; i < traverseList.Length; i++)
        {
            for (int j = 0; j < MaterialName.Length; j++)
            {
                if (traverseList[i].sharedMaterial.name == MaterialName[j])
                {
                    traverseList[i].SetPropertyBlock(block);
                }
            }
        }


        //release old texture, references
        AssetBundleTextureLoader tex;
        // The old loader is unloaded only after the new texture is bound, and the new loader then
        // replaces it as this transform's entry.
        if (this.WallpaperLoaders.TryGetValue(selection, out tex))
        {
            if (tex != null)
            {
                tex.Unload();
            }
        }
        this.WallpaperLoaders[selection] = textureLoader;
    }
     
    public void UnloadMaterial(Transform selection)
    {
        var block = new MaterialPropertyBlock();
        var traverseList = selection.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < traverseList.Length; i++)
        {
            for (int j = 0; j < MaterialName.Length; j++)
            {
                if (traverseList[i].sharedMaterial.name == MaterialName[j])
                {
                    traverseList[i].SetPropertyBlock(block);
                }
            }
        }

        AssetBundleTextureLoader oldTexture;

        // A transform without an entry only has its override cleared.
        if (this.WallpaperLoaders.TryGetValue(selection, out oldTexture))
        {
            if (oldTexture != null)
            {
                oldTexture.Unload();
            }
            this.WallpaperLoaders.Remove(selection);
        }
    }
}
