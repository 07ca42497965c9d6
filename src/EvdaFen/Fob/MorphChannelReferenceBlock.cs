/*
 * Reads a named block of vertex positions: the name, a 16-bit count, then that many three-float
 * vectors.
 */
using System.IO;
using UnityEngine;

namespace EvdaFen.Fob
{
    internal class MorphChannelReferenceBlock : BlockResource
    {
        public Vector3[] vertexArray;

        public override ushort m_blockType
        {
            get { return (ushort)DataType.DATATYPE_MORPH_CHANNEL_REFERENCE; }
        }

        protected override void DeserializeCore(BinaryReader reader)
        {
            base.DeserializeCore(reader);

            m_resourceName = reader.ReadString();
            ushort vertexArrayLength = reader.ReadUInt16();
            vertexArray = ReadVector3Array(reader, vertexArrayLength);
        }
    }

}
