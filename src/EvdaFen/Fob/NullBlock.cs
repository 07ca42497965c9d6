/*
 * Handles the null block type by skipping every byte its reader's stream reports, storing nothing
 * beyond what the base class reads.
 */
using System.IO;

namespace EvdaFen.Fob
{
    public class NullBlock : BlockResource
    {
        public override ushort m_blockType
        {
            get { return (ushort)DataType.DATATYPE_NULL; }
        }

        protected override void DeserializeCore(BinaryReader reader)
        {
            base.DeserializeCore(reader);

            FobLoader.Skip(reader, reader.BaseStream.Length);
        }
    }
}
