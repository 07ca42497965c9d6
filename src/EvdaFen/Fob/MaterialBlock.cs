/*
 * Parses a material block: a name, ambient, diffuse and specular RGBA colours, and shininess, then
 * headed sub-blocks read until fewer than 8 bytes remain. The sub-blocks fill texture file names,
 * per-texture parameters, material flags from a parameter block, and blend trees. The node list
 * must come before the shader list, because the blend node array it builds is kept only in a local
 * that the shader trees index into. Unknown sub-block types throw UnknownSubBlockTypeException
 * unless FobLoader.SkipUnknownBlockType is set, in which case their bytes are skipped.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;

namespace EvdaFen.Fob
{
    public class MaterialBlock : BlockResource
    {
        public static readonly string TextureNameDiffuse = "diffuse";
        public static readonly string TextureNameDiffuseOpacity = "diffuse_opacity";
        public static readonly string TextureNameSpecular = "specular_level";
        public static readonly string TextureNameBump = "bump";

        /// <summary>
        /// A slot outside the four named cases becomes unknown_slot_ followed by its numeric value,
        /// for example unknown_slot_9 for 9.
        /// </summary>
        public static string TextureSlotToTextureName(TextureSlot textureSlot)
        {
            switch (textureSlot)
            {
                case TextureSlot.Diffuse:
                    return TextureNameDiffuse;
                case TextureSlot.DiffuseOpacity:
                    return TextureNameDiffuseOpacity;
                case TextureSlot.Specular:
                    return TextureNameSpecular;
                case TextureSlot.Bump:
                    return TextureNameBump;
                default:
                    return "unknown_slot_" + (byte)textureSlot;
            }
        }

        public override ushort m_blockType { get { return (ushort)DataBlockType.TYPE_MATERIAL;} }

        public Color ambient = new Color(0f, 0f, 0f, 1f);

        public Color diffuse = new Color(0f, 0f, 0f, 1f);

        public Color specular = new Color(0f, 0f, 0f, 1f);

        public float shininess;

        /// <summary>
        /// Keyed by the raw slot byte from the texture list. The stored names have passed through
        /// GetPathWithoutImageExtension.
        /// </summary>
        public Dictionary<byte, string> textureFileNames = new Dictionary<byte, string>();

        public TextureParameter[] textureParams = new TextureParameter[0];

        public BlendNode[] blendTrees = new BlendNode[0];

        public bool isTwoSided;

        public bool isSelfIllumin;

        /// <summary>
        /// Alpha is never written by the parameter parsing below, so it stays 0.
        /// </summary>
        public Color selfIlluminColor = new Color(0f, 0f, 0f, 0f);

        protected override void DeserializeCore(BinaryReader reader)
        {

            base.DeserializeCore(reader);

            FobLoader.Trace("Deserializing material block!!!");

            m_resourceName = reader.ReadString();

            FobLoader.Trace("Material name:" + m_resourceName);

            ambient = BlockResource.ReadRgba(reader);

            diffuse = BlockResource.ReadRgba(reader);

            specular = BlockResource.ReadRgba(reader);

            shininess = reader.ReadSingle();


            // Because this array is a local rather than a field, only a shader list that follows a
            // node list in the same block can use it. Otherwise it is null and the shader list is
            // not built.
            BlendNode[] blendNodes = null;
            while (FobLoader.HasNextBlockResource(reader))
            {
                BlockHeader header = FobLoader.DeserializeHeader(reader);

                switch ((DataSubType)header.m_blockType)
                {
                    case DataSubType.SUBTYPE_MATERIAL_NODE_LIST:
                        DeserializeMaterialNodeList(FobLoader.GetLimitedReader(reader, header.m_blockSize), out blendNodes);
                        break;
                    case DataSubType.SUBTYPE_MATERIAL_SHADER_LIST:
                        DeserializeMaterialShaderList(FobLoader.GetLimitedReader(reader, header.m_blockSize), blendNodes);
                        break;
                    case DataSubType.SUBTYPE_PARAMETER_BLOCK:
                        DeserializeParameters(FobLoader.GetLimitedReader(reader, header.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_MATERIAL_BLENDRECT:
                        DeserializeMaterialBlendRect(FobLoader.GetLimitedReader(reader, header.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_TEXTURE_PARAMS:
                        DeserializeTextureParams(FobLoader.GetLimitedReader(reader, header.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_TEXTURE_LIST:
                        DeserializeTextureList(FobLoader.GetLimitedReader(reader, header.m_blockSize));
                        break;

                    default:
                        if (!FobLoader.SkipUnknownBlockType)
                            throw new UnknownSubBlockTypeException(header.m_blockID, header.m_blockType);
                        FobLoader.Skip(reader, header.m_blockSize);
                        break;
                }
            }
        }

        private void DeserializeParameters(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing Parameters");

            // The unboxing casts require each value to be exactly a boxed byte or a float[]. Any
            // other type throws InvalidCastException, which FobLoader.Parse wraps.
            Dictionary<string, object> param = BlockResource.ReadParameters(reader);

            object obj;
            if (param.TryGetValue("isTwoSided", out obj))
                isTwoSided = (byte)obj != 0;
            if (param.TryGetValue("selfIlluminationColorOn", out obj))
                isSelfIllumin = (byte)obj != 0;
            if (param.TryGetValue("selfIlluminationColor", out obj))
            {
                float[] floats = (float[])obj;
                if (floats.Length < 3)
                {
                    FobLoader.Error ("selfIlluminationColor ele less than 3");
                }
                else
                {
                    selfIlluminColor.r = floats[0];
                    selfIlluminColor.g = floats[1];
                    selfIlluminColor.b = floats[2];
                }
            }
            // The percentage is applied only when the explicit colour switch was not on, and it
            // then overrides any colour read above with a grey. A value of 50 gives 0.5 on each
            // channel and turns self-illumination on. A value of 0 gives black and leaves it off.
            if (param.TryGetValue("selfIllumination_pct", out obj) && !isSelfIllumin)
            {
                float illumin = (byte)obj * 0.01f;
                isSelfIllumin = (byte)obj != 0;
                selfIlluminColor.r = illumin;
                selfIlluminColor.g = illumin;
                selfIlluminColor.b = illumin;
            }
        }

        private void DeserializeTextureList(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing TextureList");

            // The count is a single byte, so there are at most 255 entries. A repeated slot makes
            // Dictionary.Add throw.
            int textureCount = reader.ReadByte();
            for (int i = 0; i < textureCount; ++i)
            {
                byte textureSlot = reader.ReadByte();
                string filename = reader.ReadString().GetPathWithoutImageExtension();
                textureFileNames.Add(textureSlot, filename);
            }
        }

        private void DeserializeTextureParams(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing TextureParams");

            // Replaces any earlier array. Each entry is a slot byte followed by exactly one headed
            // sub-block, and only a parameter block is understood.
            int textureCount = reader.ReadByte();
            textureParams = new TextureParameter[textureCount];
            for (int i = 0; i < textureCount; ++i)
            {
                TextureParameter textureParam = new TextureParameter();
                textureParam.texSlot = (TextureSlot) reader.ReadByte();
                textureParam.texName = TextureSlotToTextureName(textureParam.texSlot);

                BlockHeader header = FobLoader.DeserializeHeader(reader);
                switch ((DataSubType)header.m_blockType)
                {
                    case DataSubType.SUBTYPE_PARAMETER_BLOCK:
                        DeserializeParameters(FobLoader.GetLimitedReader(reader, header.m_blockSize), textureParam);
                        break;
                    default:
                        if (!FobLoader.SkipUnknownBlockType)
                            throw new UnknownSubBlockTypeException(header.m_blockID, header.m_blockType);
                        FobLoader.Skip(reader, header.m_blockSize);
                        break;
                }
                textureParams[i] = textureParam;
            }
        }
        private void DeserializeParameters(BinaryReader reader, TextureParameter textureParam)
        {
            FobLoader.Trace("Deserializing Parameters for TextureParameter");

            Dictionary<string, object> param = BlockResource.ReadParameters(reader);

            textureParam.SetParameters(param);
        }

        private void DeserializeMaterialBlendRect(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing MaterialBlendRect");

            // The four values are traced only and never stored.
            float[] floats = BlockResource.ReadSingleArray(reader, 4);
            FobLoader.Trace("  " + floats[0] + "," + floats[1] + "," + floats[2] + "," + floats[3]);
        }

        private void DeserializeMaterialNodeList(BinaryReader reader, out BlendNode[] blendNodes)
        {
            FobLoader.Trace("Deserializing MaterialNodeList");

            byte nodeCount = reader.ReadByte();
            // Each node sub-block's header id is its index in this array, so ids must be below
            // nodeCount or the store throws IndexOutOfRangeException. The header type selects the
            // node kind through CreateBlendNode, and indices with no sub-block stay null.
            blendNodes = new BlendNode[nodeCount];
            while (FobLoader.HasNextBlockResource(reader))
            {
                BlockHeader header = FobLoader.DeserializeHeader(reader);

                BlendNode blendNode = BlendNode.CreateBlendNode((BlendNodeType)header.m_blockType, String.Empty);
                blendNode.m_blockID = header.m_blockID;
                blendNode.MaterialName = m_resourceName;
                blendNode.Deserialize(FobLoader.GetLimitedReader(reader, header.m_blockSize), m_version);

                blendNodes[header.m_blockID] = blendNode;
                FobLoader.Trace("  blend node " + blendNode.Name);
            }
        }

        private void DeserializeMaterialShaderList(BinaryReader reader, BlendNode[] blendNodes)
        {
            FobLoader.Trace("Deserializing MaterialShaderList");

            if (blendNodes == null)
            {
                FobLoader.Error("Blend nodes not available");
                return;
            }

            // The first byte is read and not used.
            reader.ReadByte();
            int treeCount = reader.ReadByte();
            // Trees fill slots in the order of the shader sub-blocks. More shader sub-blocks than
            // treeCount make the store throw.
            blendTrees = new BlendNode[treeCount];

            int treeIndex = 0;
            while (FobLoader.HasNextBlockResource(reader))
            {
                BlockHeader header = FobLoader.DeserializeHeader(reader);

                switch ((DataSubType)header.m_blockType)
                {
                    case DataSubType.SUBTYPE_MATERIAL_SHADER:
                        DeserializeMaterialShader(FobLoader.GetLimitedReader(reader, header.m_blockSize), blendNodes, treeIndex);
                        treeIndex++;
                        break;

                    default:
                        if (!FobLoader.SkipUnknownBlockType)
                            throw new UnknownSubBlockTypeException(header.m_blockID, header.m_blockType);
                        FobLoader.Skip(reader, header.m_blockSize);
                        break;
                }
            }
        }

        /// <summary>
        /// The shader name is only traced. The root is taken from blendNodes by a ushort index, and
        /// its tree is read from the rest of the sub-block.
        /// </summary>
        private void DeserializeMaterialShader(BinaryReader reader, BlendNode[] blendNodes, int ti)
        {
            string shaderName = reader.ReadString();
            int rootIndex = reader.ReadUInt16();
            BlendNode rootBlendNode = blendNodes[rootIndex];

            FobLoader.Trace("  " + shaderName);

            BuildBlendTree(reader, rootBlendNode, blendNodes);

            blendTrees[ti] = rootBlendNode;
        }

        /// <summary>
        /// Reads a pre-order child list: the parent's child count, then, for each child, its
        /// blendNodes index and its own child count. A counter of 0 closes its node. For example,
        /// 2, (3,0), (5,1), (4,0) gives the parent children 3 and 5, and gives 5 one child, 4.
        /// </summary>
        private void BuildBlendTree(BinaryReader reader, BlendNode parentNode, BlendNode[] blendNodes)
        {
            Stack<BlendNode> openNodes = new Stack<BlendNode>();
            Stack<int> remainingChildren = new Stack<int>();
            openNodes.Push(parentNode);
            remainingChildren.Push(reader.ReadUInt16());
            while (openNodes.Count > 0)
            {
                int left = remainingChildren.Pop();
                if (left == 0)
                {
                    openNodes.Pop();
                    continue;
                }
                remainingChildren.Push(left - 1);

                int nodeIndex = reader.ReadUInt16();
                BlendNode childBlendNode = blendNodes[nodeIndex];

                openNodes.Peek().AddChild(childBlendNode);

                openNodes.Push(childBlendNode);
                remainingChildren.Push(reader.ReadUInt16());
            }
        }

    }
}
