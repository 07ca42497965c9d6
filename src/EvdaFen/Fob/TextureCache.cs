/*
 * Keeps FOB textures by path, with one entry per path.
 */
using System;
using System.Collections.Generic;

namespace EvdaFen.Fob
{
    /// <summary>
    /// The textures met while reading FOB files, by path.
    /// </summary>
    public class TextureCache
    {
        /// <summary>
        /// Path lookups ignore case.
        /// </summary>
        private readonly Dictionary<string, FobTexture> textures = new Dictionary<string, FobTexture>(StringComparer.OrdinalIgnoreCase);

        public void AddTexture(FobTexture texture)
        {
            // A texture with a path already present replaces the earlier one.
            textures[texture.m_path] = texture;
        }

        public FobTexture GetTexture(string path)
        {
            FobTexture texture;
            // An unknown path gives null.
            return textures.TryGetValue(path, out texture) ? texture : null;
        }
    }
}
