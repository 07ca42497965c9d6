/*
 * Reads a morph channel block: its resource name, a channel name, a target count, then one
 * sub-block per target. A target either stores vertex positions inline or names another resource
 * by string. Both kinds fill the next slot of the three parallel arrays in file order, so each
 * slot has data in either targetArray or referenceArray and the other stays null.
 */
using System.IO;
using UnityEngine;

namespace EvdaFen.Fob
{
    public class MorphChannelBlock : BlockResource
    {
        public string channelName = string.Empty;
        public float[] targetPercentageArray;
        public Vector3[][] targetArray;
        public string[] referenceArray;
        [System.NonSerialized]
        public bool isReference = false;

        public override ushort m_blockType
        {
            get { return (ushort)DataType.DATATYPE_MORPH_CHANNEL; }
        }

        protected override void DeserializeCore(BinaryReader reader)
        {
            base.DeserializeCore(reader);

            FobLoader.Trace("Deserializing morph channel block!!!");
            m_resourceName = reader.ReadString();
            channelName = reader.ReadString();
            // The count is a single byte, so a channel holds at most 255 targets. More target
            // sub-blocks than this count would index past the arrays and throw
            // IndexOutOfRangeException.
            byte targetArrayLength = reader.ReadByte();
            targetPercentageArray = new float[targetArrayLength];
            targetArray = new Vector3[targetArrayLength][];
            referenceArray = new string[targetArrayLength];

            // Shared by both target kinds, so slot order follows sub-block order for any mix of
            // inline and referenced targets.
            int arrayIndex = 0;

            while (FobLoader.HasNextBlockResource(reader))
            {
                BlockHeader resourceHeader = FobLoader.DeserializeHeader(reader);

                switch ((DataSubType)resourceHeader.m_blockType)
                {
                    case DataSubType.SUBTYPE_MORPH_TARGET:
                        DeserializeMorphTarget(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize), arrayIndex);
                        arrayIndex++;
                        break;
                    case DataSubType.SUBTYPE_MORPH_TARGET_REFERENCE:
                        DeserializeMorphTargetReference(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize), arrayIndex);
                        arrayIndex++;
                        break;
                    default:
                        if (FobLoader.SkipUnknownBlockType)
                        {
                            FobLoader.Skip(reader, resourceHeader.m_blockSize);
                        }
                        else
                        {
                            throw new UnknownSubBlockTypeException(resourceHeader.m_blockID, resourceHeader.m_blockType);
                        }
                        break;
                }
            }
        }

        private void DeserializeMorphTarget(BinaryReader reader, int index)
        {
            targetPercentageArray[index] = reader.ReadSingle();
            // The vertex count is 16-bit and is read from the data, not from the sub-block size.
            ushort targetLength = reader.ReadUInt16();
            targetArray[index] = ReadVector3Array(reader, targetLength);
        }

        private void DeserializeMorphTargetReference(BinaryReader reader, int index)
        {
            // Set for the whole channel as soon as any one target is a reference.
            isReference = true;
            targetPercentageArray[index] = reader.ReadSingle();
            referenceArray[index] = reader.ReadString();
        }

    }

}
