/*
 * Defines the numeric codes that identify top-level blocks, and holds the static settings
 * FobLoader reads while loading, along with two helpers that rewrite a texture path in place. Each
 * block class returns one DataType value, cast to ushort, from its m_blockType. UseExternalTexture
 * selects the path rule. When it is false, both helpers prefix the path with the directory given
 * to AssetsDirectory, so that setter has to run first. When it is true, ModifyTexture swaps in a
 * path from SerializeHelper and CheckExtendTextureFromFile leaves the path alone.
 */
using System;
using UnityEngine;

namespace EvdaFen.Fob
{
    public enum DataType
    {
        DATATYPE_NULL = 0,
        DATATYPE_VERSION = 0x1000,
        DATATYPE_MESH = 1,
        DATATYPE_TEXTURE = 2,
        DATATYPE_MATERIAL = 3,
        DATATYPE_SKIN_INFO = 5,
        DATATYPE_VISUAL_OBJ = 7,
        DATATYPE_TRANSFORM_OBJ = 8,
        DATATYPE_MORPH_CHANNEL = 9,
        DATATYPE_MORPH_CHANNEL_CONTROLLER = 10,
        DATATYPE_MORPH_CHANNEL_REFERENCE = 11,
        DATATYPE_AXIS_CONTROLLER = 12,
        DATATYPE_SOFTBODY_CONTROLLER = 13
    }

    public partial class FobLoader
    {
        public enum ETextureType
        {
            Diffuse,
            NormalMap,
            Light,
            Specular,
            Reflect,
            Alpha,
            Bump,
            Skin
        };

        private static string _targetDir;
        private static string _assetsDir = null;
        private static ETextureType _tmpTextureType;
        private static string _materialName;
        public static bool SkipCheckUV = true;
        public static bool SkipLegacySkinningHandling = false;
        public static bool ClothCompat = false;
        public static bool TextureCorlor;
        public static bool UseExternalTexture;

        /// <summary>
        /// Runs once before FobLoader is first used. It sets SkipCheckUV again, and sets
        /// TextureCorlor to true and UseExternalTexture to false, replacing the field defaults.
        /// </summary>
        static FobLoader()
        {
            SkipCheckUV = true;
            TextureCorlor = true;
            UseExternalTexture = false;
        }

        #region .fob file

        /// <summary>
        /// Write-only. If it is never set, C# string concatenation treats the null as empty and the
        /// helpers produce paths such as "/Textures/Custom/a.png".
        /// </summary>
        public static string AssetsDirectory
        {
            set { _assetsDir = value; }
        }
        #endregion

        #region Version block

        #endregion

        #region Mesh block

        #endregion

        #region Texture setting block

        #endregion

        #region Node block and leaf blocks
        #endregion

        #region External Texture Operation

        /// <summary>
        /// It will return complete texture path to the caller, in order to satisfy visit texture from external for some window platform
        /// </summary>
        /// <param name="strPath"></param>
        public static void ModifyTexture(ref string strPath)
        {
            if (FobLoader.UseExternalTexture)
            {
                //relative to defaultTexDir
                FobTexture texture = SerializeHelper.textureCache.GetTexture(strPath);
                // The path stays unchanged when the cache has no texture for it or when no
                // alternative path is registered for its resource ID.
                if (texture != null && SerializeHelper.alternativeTexturePath.ContainsKey(texture.m_resourceID))
                {
                    strPath = SerializeHelper.alternativeTexturePath[texture.m_resourceID];
                }
            }
            else
            {
                // With AssetsDirectory "Assets" and strPath "wood.png", the result is
                // "Assets/Textures/Custom/wood.png".
                strPath = _assetsDir + "/Textures/Custom/" + strPath;
            }
        }

        /// <summary>
        /// If UseExternalTexture is false, means that we use resource in build. We will use bundle for it
        /// </summary>
        /// <param name="strPath"></param>
        public static void CheckExtendTextureFromFile(ref string strPath)
        {
            if (FobLoader.UseExternalTexture)
            {
                return;
            }

            // With AssetsDirectory "Assets" and strPath "pack/a", the result is
            // "Assets/Bundles/pack/a".
            strPath = _assetsDir + "/Bundles/" + strPath;
        }

        #endregion
    }
}
