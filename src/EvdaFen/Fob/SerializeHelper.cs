using System.Collections.Generic;

namespace EvdaFen.Fob
{
    /// <summary>
    /// Where FOB textures are taken from when they are read from outside the build: the texture
    /// cache, and another path for a texture resource id.
    /// </summary>
    public static class SerializeHelper
    {
        public static TextureCache textureCache = new TextureCache();
        public static Dictionary<int, string> alternativeTexturePath = new Dictionary<int, string>();
    }
}
