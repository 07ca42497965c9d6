/*
 * Reads a transform object block: its name, then a position, rotation and scale through
 * ReadTransform, whose layout depends on the block's version.
 */
using System.IO;
using UnityEngine;

namespace EvdaFen.Fob
{
    public class TransformObjectBlock : BlockResource
    {
        /// <summary>
        /// These defaults form an identity transform until DeserializeCore overwrites them.
        /// </summary>
        public Vector3 Pos = Vector3.zero;
        public Quaternion Rot = Quaternion.identity;
        public Vector3 Scale = Vector3.one;

        public override ushort m_blockType
        {
            get { return (ushort)DataType.DATATYPE_TRANSFORM_OBJ; }
        }

        protected override void DeserializeCore(BinaryReader reader)
        {
            base.DeserializeCore(reader);

            FobLoader.Trace("Deserializing transform object block!!!");
            m_resourceName = reader.ReadString();
            ReadTransform(reader, m_version, out Pos, out Rot, out Scale);
        }
    }

}
