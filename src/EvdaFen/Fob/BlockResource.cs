/*
 * Provides the common base for resources read from block-structured binary data. It also has
 * helpers that decode Unity colors, vectors, quaternions, transforms, typed name/value parameter
 * lists and packed arrays from a BinaryReader. BlockHeader carries a block's id, type and size,
 * and BlockResource carries the id, version and name of a decoded resource. Deserialize records
 * the version before handing the reader to the DeserializeCore override, so subclass reading code
 * can branch on m_version. The array helpers read their whole byte span in one call and throw
 * NotEnoughDataException when the stream ends early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace EvdaFen.Fob
{
    public sealed class BlockHeader
    {
        public UInt16 m_blockID;
        public UInt16 m_blockType;
        public UInt32 m_blockSize;

        /// <summary>
        /// An id of 0xffff maps to -1; any other id, for example 12, is returned unchanged as 12.
        /// </summary>
        public int m_resourceID { get { return m_blockID == 0xffff ? -1 : m_blockID; } }
    }

    public abstract class BlockResource
    {
        public ushort m_blockID;
        /// <summary>
        /// Same mapping as BlockHeader.m_resourceID: 0xffff becomes -1 and every other id passes
        /// through.
        /// </summary>
        public int m_resourceID { get { return m_blockID == 0xffff ? -1 : m_blockID; } }

        /// <summary>
        /// Stays 1 until Deserialize overwrites it with the version the caller passes.
        /// </summary>
        public int m_version = 1;
        public string m_resourceName = string.Empty;

        public void Deserialize(BinaryReader reader, int version)
        {
            // Set before DeserializeCore runs so overrides see the version passed in; swapping the
            // two lines would make them read fields against the previous value.
            m_version = version;
            DeserializeCore(reader);
        }

        protected virtual void DeserializeCore(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing {0} Version={1}", (GetType()).Name, m_version);
        }

        /// <summary>
        /// Each concrete resource reports its own block type code here.
        /// </summary>
        public abstract ushort m_blockType { get; }

        /// <summary>
        /// Reads three floats (12 bytes) as red, green and blue; alpha is fixed at 1 whatever the
        /// data holds.
        /// </summary>
        protected static UnityEngine.Color ReadRgb(BinaryReader reader)
        {
            var floatArray = ReadSingleArray(reader, 3);
            return new UnityEngine.Color(floatArray[0], floatArray[1], floatArray[2], 1);
        }

        protected static UnityEngine.Color ReadRgba(BinaryReader reader)
        {
            var floatArray = ReadSingleArray(reader, 4);
            return new UnityEngine.Color(floatArray[0], floatArray[1], floatArray[2], floatArray[3]);
        }

        protected static Vector2 ReadVector2(BinaryReader reader)
        {
            var floatArray = ReadSingleArray(reader, 2);
            return new Vector2(floatArray[0], floatArray[1]);
        }

        protected static Vector3 ReadVector3(BinaryReader reader)
        {
            var floatArray = ReadSingleArray(reader, 3);
            return new Vector3(floatArray[0], floatArray[1], floatArray[2]);
        }

        /// <summary>
        /// Reads four floats in x, y, z, w order, the order the Quaternion constructor takes; no
        /// normalization is applied.
        /// </summary>
        protected static Quaternion ReadQuaternion(BinaryReader reader)
        {
            var floatArray = ReadSingleArray(reader, 4);
            return new Quaternion(floatArray[0], floatArray[1], floatArray[2], floatArray[3]);
        }

        /// <summary>
        /// A transform as stored in every version: position, rotation (x, y, z, w), scale.
        /// </summary>
        protected static void ReadTransform(BinaryReader reader, int version, out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            // Consumes ten floats, 40 bytes, in exactly this order; reordering the three reads
            // would scramble the components.
            position = ReadVector3(reader);
            rotation = ReadQuaternion(reader);
            scale = ReadVector3(reader);
        }

        /// <summary>
        /// Reads entries until FobLoader.RemainingLength reports zero, so the reader must sit at
        /// the first entry and its remaining length must cover only the parameter list. Each entry
        /// is a length-prefixed name, one type byte and a value whose width depends on that type;
        /// if nothing remains, an empty dictionary is returned.
        /// </summary>
        protected static Dictionary<string, object> ReadParameters(BinaryReader reader)
        {
            var parameters = new Dictionary<string, object>();
            while (FobLoader.RemainingLength(reader) > 0)
            {
                FobLoader.Trace("remaining length={0}", FobLoader.RemainingLength(reader));
                String name = reader.ReadString();
                object data = null;

                var paramNumber = reader.ReadByte();

                var paramType = (ParamDataType)paramNumber;
                {
                    switch (paramType)
                    {
                        case ParamDataType.TYPE_STRING:
                            data = reader.ReadString();
                            break;
                        case ParamDataType.TYPE_FLOAT:
                            data = reader.ReadSingle();
                            break;
                        // Booleans are stored as one byte and boxed as a byte, not a bool, the
                        // same as TYPE_U8.
                        case ParamDataType.TYPE_BOOL:
                        case ParamDataType.TYPE_U8:
                            data = reader.ReadByte();
                            break;
                        case ParamDataType.TYPE_U16:
                            data = reader.ReadUInt16();
                            break;
                        case ParamDataType.TYPE_U32:
                            data = reader.ReadUInt32();
                            break;
                        case ParamDataType.TYPE_S8:
                            data = reader.ReadSByte();
                            break;
                        case ParamDataType.TYPE_S16:
                            data = reader.ReadInt16();
                            break;
                        case ParamDataType.TYPE_S32:
                            data = reader.ReadInt32();
                            break;
                        // A vector is a 16-bit float count followed by that many floats; a count
                        // of 3 reads 12 more bytes and yields a float[3].
                        case ParamDataType.TYPE_VECTOR:
                            ushort len = reader.ReadUInt16();
                            data = ReadSingleArray(reader, len);
                            break;
                        default:
                            // For an unknown type code data stays null, so the entry is only
                            // logged and not added.
                            FobLoader.Warning("{0} Unknown parameter type: {1}", name, paramNumber);
                            break;
                    }
                }

                if (null != data)
                {
                    FobLoader.Trace("{0}={1}", name, data);
                    // Dictionary.Add throws ArgumentException if the same name appears twice in
                    // one list.
                    parameters.Add(name, data);
                }
            }
            return parameters;
        }

        /// <summary>
        /// Reads size*2 bytes in one call and reinterprets them as ushorts in the platform's byte
        /// order; a short read throws NotEnoughDataException, and size 0 returns an empty array.
        /// </summary>
        protected static ushort[] ReadUInt16Array(BinaryReader reader, int size)
        {
            // Read 'size' shorts
            const int ushortSize = sizeof(UInt16);
            int bytesToRead = size * ushortSize;
            byte[] data = reader.ReadBytes(bytesToRead);
            if (data.Length != bytesToRead)
            {
                throw new NotEnoughDataException();
            }
            ushort[] result = new ushort[size];
            Buffer.BlockCopy(data, 0, result, 0, data.Length);
            return result;
        }

        /// <summary>
        /// Same pattern as ReadUInt16Array with 4-byte floats: size 4 reads 16 bytes.
        /// </summary>
        protected static float[] ReadSingleArray(BinaryReader reader, int size)
        {
            const int singleSize = sizeof(float);
            int bytesToRead = size * singleSize;
            byte[] data = reader.ReadBytes(bytesToRead);
            if (data.Length != bytesToRead)
            {
                throw new NotEnoughDataException();
            }
            float[] result = new float[size];
            Buffer.BlockCopy(data, 0, result, 0, data.Length);
            return result;
        }

        /// <summary>
        /// Buffer.BlockCopy accepts only arrays of primitive types, so the Vector2 array is pinned
        /// and filled with Marshal.Copy instead; each element takes 8 bytes, x then y.
        /// </summary>
        protected static Vector2[] ReadVector2Array(BinaryReader reader, int size)
        {
            const int vector2Size = sizeof(float) * 2;
            int bytesToRead = size * vector2Size;
            byte[] data = reader.ReadBytes(bytesToRead);
            if (data.Length != bytesToRead)
            {
                throw new NotEnoughDataException();
            }
            Vector2[] result = new Vector2[size];
            var handle = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), data.Length);
            }
            finally
            {
                // Freed in finally so the pin is released even when the copy throws.
                handle.Free();
            }
            return result;
        }

        /// <summary>
        /// Same pinned copy as ReadVector2Array with 12-byte x, y, z elements; size 2 reads 24
        /// bytes.
        /// </summary>
        protected static Vector3[] ReadVector3Array(BinaryReader reader, int size)
        {
            const int vector3Size = sizeof(float) * 3;
            int bytesToRead = size * vector3Size;
            byte[] data = reader.ReadBytes(bytesToRead);
            if (data.Length != bytesToRead)
            {
                throw new NotEnoughDataException();
            }
            Vector3[] result = new Vector3[size];
            var handle = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), data.Length);
            }
            finally
            {
                handle.Free();
            }
            return result;
        }
    }
}
