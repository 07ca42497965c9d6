/*
 * Enums for the bundle version to use and for where prefabs and textures are loaded from.
 */
namespace EvdaFen.Loader
{
    public enum BundleVersion
    {
        Stable,
        Latest,
    }

    public enum LoadPrefabFrom
    {
        AssetBundles,
        Resources,
        EditorOnlyFolder,
        /// <summary>
        /// DefaultLocation shares value 0 with AssetBundles, so the two compare equal; in
        /// LoadTextureFrom it shares value 0 with StreamingAssets.
        /// </summary>
        DefaultLocation = AssetBundles,
    }

    public enum LoadTextureFrom
    {
        StreamingAssets,
        Resources,
        EditorOnlyFolder,
        Directly,
        DefaultLocation = StreamingAssets
    }
}
