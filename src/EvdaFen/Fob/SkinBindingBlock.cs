/*
 * Reads a skin binding: its name, the skinned object's initial transform, then a 16-bit bone
 * count, with each bone given a name and a transform turned into a pose matrix. Transforms are
 * read through ReadTransform using the block's version.
 */
using System.IO;
using UnityEngine;

namespace EvdaFen.Fob
{
    public class SkinBindingBlock : BlockResource
    {
        public Vector3 skinIniPos = Vector3.zero;
        public Quaternion skinIniRot = Quaternion.identity;
        public Vector3 skinIniScale = Vector3.one;
        [System.NonSerialized]
        public Matrix4x4 skinIniMatrix = Matrix4x4.identity;
        public string[] boneNames;
        public Matrix4x4[] bonePoses;

        public override ushort m_blockType
        {
            get { return (ushort)DataType.DATATYPE_SKIN_INFO; }
        }

        protected override void DeserializeCore(BinaryReader reader)
        {
            base.DeserializeCore(reader);

            FobLoader.Trace("Deserializing skin binding block!!!");
            m_resourceName = reader.ReadString();
            ReadTransform(reader, m_version, out skinIniPos, out skinIniRot, out skinIniScale);
            // The matrix is built with the inverse of the read rotation, while skinIniRot keeps
            // the rotation as read.
            skinIniMatrix.SetTRS(skinIniPos, Quaternion.Inverse(skinIniRot), skinIniScale);
            ushort boneArrayLength = reader.ReadUInt16();
            boneNames = new string[boneArrayLength];
            bonePoses = new Matrix4x4[boneArrayLength];
            Vector3 bonePos;
            Vector3 boneScale;
            Quaternion boneRot;
            for (int i = 0; i < boneArrayLength; i++)
            {
                boneNames[i] = reader.ReadString();
                ReadTransform(reader, m_version, out bonePos, out boneRot, out boneScale);
                // Only version 1 data has its bone rotations inverted before the pose matrix is
                // built; other versions use them as read.
                if (m_version == 1)
                {
                    boneRot = Quaternion.Inverse(boneRot);
                }
                bonePoses[i].SetTRS(bonePos, boneRot, boneScale);
            }
        }
    }

}
