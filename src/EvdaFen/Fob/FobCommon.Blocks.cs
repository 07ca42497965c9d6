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

    public enum DataSubType
    {
        SUBTYPE_VERTEX_ARRAY = 0,
        SUBTYPE_NORMAL_ARRAY = 1,
        SUBTYPE_UV_ARRAY = 2,
        SUBTYPE_FACE_INDICES = 3,

        SUBTYPE_VERTEX_WEIGHT_ARRAY = 4,
        SUBTYPE_INFLUENCE_MAP = 5,

        SUBTYPE_BIND_REFERENCE = 6,
        SUBTYPE_MATERIAL_REFERENCE = 7,

        #region Texture Param
        SUBTYPE_TEXTURE_PARAM_TEXTURE_REF = 8,
        SUBTYPE_TEXTURE_PARAM_TEXSLOT = 9,
        SUBTYPE_TEXTURE_PARAM_UV_OFFSET = 10,
        SUBTYPE_TEXTURE_PARAM_UV_SCALE = 11,
        SUBTYPE_TEXTURE_PARAM_WRAPMODE = 12,
        SUBTYPE_TEXTURE_PARAM_FILTER_MODE = 47,
        SUBTYPE_TEXTURE_PARAM_UV_TRANS = 59,
        #endregion

        SUBTYPE_MORPH_TARGET = 13,
        SUBTYPE_MORPH_TARGET_REFERENCE = 14,

        SUBTYPE_COLOR_ARRAY = 15,
        SUBTYPE_UNDO_INF_MAP = 16,

        SUBTYPE_PARENT_TRANSFORM = 22,
        SUBTYPE_TRANSFORM_KEYFRAME = 23,

        SUBTYPE_INSTANCE_MATERIALS = 24,

        SUBTYPE_READABLE = 25,
        SUBTYPE_UNIT = 26,

        SUBTYPE_UV2_ARRAY = 27,

        SUBTYPE_VERTEX_ARRAY_V2 = 40,
        SUBTYPE_NORMAL_ARRAY_V2 = 41,
        SUBTYPE_UV_ARRAY_V2 = 42,
        SUBTYPE_UV2_ARRAY_V2 = 43,
        SUBTYPE_COLOR_ARRAY_V2 = 46,

        SUBTYPE_VERTEX_WEIGHT_ARRAY_V3 = 50,
        SUBTYPE_INFLUENCE_MAP_V3 = 51,

        SUBTYPE_BIND_REFERENCE_V2 = 52,

        SUBTYPE_UV3_ARRAY = 53,
        SUBTYPE_UV4_ARRAY = 54,
        SUBTYPE_UV5_ARRAY = 55,
        SUBTYPE_UV6_ARRAY = 56,
        SUBTYPE_UV7_ARRAY = 57,
        SUBTYPE_UV8_ARRAY = 58,

        SUBTYPE_UV3_ARRAY_V2 = 75,
        SUBTYPE_UV4_ARRAY_V2 = 76,
        SUBTYPE_UV5_ARRAY_V2 = 77,
        SUBTYPE_UV6_ARRAY_V2 = 78,
        SUBTYPE_UV7_ARRAY_V2 = 79,
        SUBTYPE_UV8_ARRAY_V2 = 80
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
        public static bool SkipUnknownBlockType = false;
        public static bool SkipCheckUV = true;
        public static bool SkipLegacySkinningHandling = false;
        public static bool ClothCompat = false;

        static FobLoader()
        {
            SkipCheckUV = true;
            TextureCorlor = true;
            UseExternalTexture = false;
        }

        #region .fob file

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
                if (texture != null && SerializeHelper.alternativeTexturePath.ContainsKey(texture.m_resourceID))
                {
                    strPath = SerializeHelper.alternativeTexturePath[texture.m_resourceID];
                }
            }
            else
            {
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

            strPath = _assetsDir + "/Bundles/" + strPath;
        }

        #endregion
    }
}
