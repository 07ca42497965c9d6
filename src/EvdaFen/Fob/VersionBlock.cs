/*
 * Reads the version block's string and takes the integer after its first underscore as m_version.
 */
using System;
using System.IO;

namespace EvdaFen.Fob
{
    public class VersionBlock : BlockResource
    {
        public override ushort m_blockType
        {
            get { return (ushort)DataType.DATATYPE_VERSION; }
        }

        protected override void DeserializeCore(BinaryReader reader)
        {
            base.DeserializeCore(reader);

            m_resourceName = reader.ReadString();
            int version;
            // "fob_3" gives "3" and version 3. With no underscore, IndexOf returns -1 and the
            // whole string is parsed. If parsing fails, m_version keeps its previous value.
            if (int.TryParse(m_resourceName.Substring(m_resourceName.IndexOf('_') + 1), out version))
            {
                m_version = version;
            }
            FobLoader.Trace("Version string={0}, int={1}", m_resourceName, m_version);
        }
    }

}
