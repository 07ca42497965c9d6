/*
 * Reads a mesh block: a name string followed by a series of sub-blocks, each decoded from a reader
 * limited to its own size and stored in the public arrays. Vertex, normal, UV and face-index
 * sub-blocks work out their element count from that limited length, while the vertex weight
 * sub-block carries its own count. At most two UV sub-blocks are kept, in file order. After all
 * sub-blocks are read, tangents are computed from the collected vertices, indices, normals and
 * first UV set, so those arrays must be complete before that final step.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace EvdaFen.Fob
{
    public class MeshBlock : BlockResource
    {
        public Vector3[] vertexArray;
        public Vector3[] normalArray;
        public Vector2[] uvArray;
        public Vector2[] uv2Array;
        public int[] tris;
        public BoneWeight[] boneWeightArray;
        [NonSerialized]
        public bool bUVOverflow;
        [NonSerialized]
        public Vector4[] tangentArray;
        /// <summary>
        /// Unity's BoneWeight holds four influences, so vertices with more are cut down to the four
        /// largest by SortWeights.
        /// </summary>
        public const int MaxBone = 4;

        public ushort skinBindID = 0xFFFF; // Right now only for compatibility with morph, Mesh morph always have modifier pair with a skinBind

        public override ushort m_blockType
        {
            get { return (ushort)DataType.DATATYPE_MESH; }
        }

        protected override void DeserializeCore(BinaryReader reader)
        {
            base.DeserializeCore(reader);

            FobLoader.Trace("Deserializing Mesh block!!!");
            // The block starts with its name string; everything after it is sub-blocks.
            string no_use_var = reader.ReadString();
            m_resourceName = no_use_var;
            FobLoader.Trace("Mesh name:" + m_resourceName);

            // Unknown sub-block types are skipped by their declared size when SkipUnknownBlockType
            // is set; otherwise they stop loading with an exception.
            while (FobLoader.HasNextBlockResource(reader))
            {
                BlockHeader resourceHeader = FobLoader.DeserializeHeader(reader);

                switch ((DataSubType)resourceHeader.m_blockType)
                {
                    case DataSubType.SUBTYPE_VERTEX_ARRAY:
                        DeserializeVertexArray(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_NORMAL_ARRAY:
                        DeserializeNormalArray(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_UV_ARRAY:
                        DeserializeUVArray(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_FACE_INDICES:
                        DeserializeFaceIndices(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_VERTEX_WEIGHT_ARRAY:
                        DeserializeVertexWeightArray(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_INFLUENCE_MAP:
                        DeserializeInfluenceMap(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize));
                        break;
                    case DataSubType.SUBTYPE_BIND_REFERENCE:
                        DeserializeBindReference(FobLoader.GetLimitedReader(reader, resourceHeader.m_blockSize));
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

            // Runs after the loop, so it sees every array whatever order the sub-blocks came in.
            // vertexArray must be set by then, because its length sizes the result.
            tangentArray = CalculateMeshTangents(vertexArray, tris, normalArray, uvArray);
        }

        private void DeserializeVertexArray(BinaryReader reader)
        {
            // Each vertex is three floats, so a 36-byte sub-block gives 36 / 4 / 3 = 3 vertices.
            // Trailing bytes that do not fill a whole vertex are dropped by the integer division.
            vertexArray = ReadVector3Array(reader, (int)(reader.BaseStream.Length / sizeof(float) / 3));
        }

        private void DeserializeNormalArray(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing NormalArray");
            normalArray = ReadVector3Array(reader, (int)(reader.BaseStream.Length / sizeof(float) / 3));
        }

        private void DeserializeUVArray(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing UVArray");
            // The first UV sub-block becomes the primary set used for tangents and the second
            // fills uv2Array. Any further ones are consumed without being stored.
            if (uvArray == null)
            {
                uvArray = ReadVector2Array(reader, (int)(reader.BaseStream.Length / sizeof(float) / 2));
            }
            else if (uv2Array == null)
            {
                uv2Array = ReadVector2Array(reader, (int)(reader.BaseStream.Length / sizeof(float) / 2));
            }
            else
            {
                // just skip - up to 2 uv channels supported right now
                FobLoader.Skip(reader, reader.BaseStream.Length);
            }
        }

        private void VerifyUVBounds(Vector2[] uvarray)
        {
            float MaxX = 10.0f;
            float MinX = -10f;
            float MaxY = 10f;
            float MinY = -10f;

            for (int i = 0; i < uvArray.Length; i++)
            {
                MaxX = Math.Min(MaxX, uvArray[i].x);
                MinX = Math.Max(MinX, uvArray[i].x);
                MaxY = Math.Min(MaxY, uvArray[i].y);
                MinY = Math.Max(MinY, uvArray[i].y);
            }
            if (MaxX < 0 || MaxY < 0 || MinX > 1 || MinY > 1)
            {
                //If UV height is out of a noramlized bound, we should go back to legacy uv path.
                bUVOverflow = true;
            }
        }

        private void DeserializeFaceIndices(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing FaceIndices");
            // Indices are stored as 16-bit values and widened to int, so at most 65536 vertices
            // can be addressed. A 12-byte sub-block gives 6 indices, which is two triangles.
            tris = Array.ConvertAll(ReadUInt16Array(reader, (int)(reader.BaseStream.Length / sizeof(ushort))), x => (int)x);
        }

        private void DeserializeVertexWeightArray(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing VertexWeightArray");
            // The entry count also sizes boneWeightArray, so only vertex indices below the number
            // of entries can receive weights. Vertices that are not listed keep a zeroed
            // BoneWeight.
            int weightArrayLength = reader.ReadUInt16();
            boneWeightArray = new BoneWeight[weightArrayLength];

            for (int i = 0; i < weightArrayLength; i++)
            {
                var vertexIndex = reader.ReadUInt16();
                // Each entry is a vertex index, a byte count, then that many pairs of bone index
                // and weight.
                var vertexBoneWeightCount = (int)reader.ReadByte();
                var vertexBoneWeightList = new KeyValuePair<UInt16, float>[vertexBoneWeightCount];

                for (int j = 0; j < vertexBoneWeightCount; j++)
                {
                    vertexBoneWeightList[j] = new KeyValuePair<UInt16, float>(reader.ReadUInt16(), reader.ReadSingle());
                }

                // The pairs are read before this check, so the reader stays aligned on the next
                // entry even when this vertex is dropped.
                if (vertexIndex >= boneWeightArray.Length)
                {
                    continue;
                }

                // With four or fewer influences, the weights are kept in file order and are not
                // normalized; only larger sets are sorted and rescaled.
                if (vertexBoneWeightList.Length > MaxBone)
                {
                    // This will have some chance make the result of normalization quite different.
                    SortWeights(vertexBoneWeightList);
                }

                // Only the first four pairs are copied; after sorting, these are the heaviest.
                if (vertexBoneWeightList.Length > 0)
                {
                    boneWeightArray[vertexIndex].boneIndex0 = vertexBoneWeightList[0].Key;
                    boneWeightArray[vertexIndex].weight0 = vertexBoneWeightList[0].Value;
                }
                if (vertexBoneWeightList.Length > 1)
                {
                    boneWeightArray[vertexIndex].boneIndex1 = vertexBoneWeightList[1].Key;
                    boneWeightArray[vertexIndex].weight1 = vertexBoneWeightList[1].Value;
                }
                if (vertexBoneWeightList.Length > 2)
                {
                    boneWeightArray[vertexIndex].boneIndex2 = vertexBoneWeightList[2].Key;
                    boneWeightArray[vertexIndex].weight2 = vertexBoneWeightList[2].Value;
                }
                if (vertexBoneWeightList.Length > 3)
                {
                    boneWeightArray[vertexIndex].boneIndex3 = vertexBoneWeightList[3].Key;
                    boneWeightArray[vertexIndex].weight3 = vertexBoneWeightList[3].Value;
                }
            }
        }

        /// <summary>
        /// Sorts influences by descending weight, then scales every weight so that the top MaxBone
        /// sum to one. Example: 0.5, 0.2, 0.2, 0.05, 0.05 gives a top-four sum of 0.95 and a factor
        /// of about 1.0526, so the first weight becomes about 0.526. The fifth weight is scaled too
        /// but is never copied.
        /// </summary>
        private void SortWeights(KeyValuePair<ushort, float>[] boneWeightList)
        {
            Array.Sort(boneWeightList, (KeyValuePair<ushort, float> bw1, KeyValuePair<ushort, float> bw2) => Math.Sign(bw2.Value - bw1.Value));

            float weightSum = 0;
            int i;

            for (i = 0; i < boneWeightList.Length && i < MaxBone; i++)
            {
                weightSum += boneWeightList[i].Value;
            }

            float factor = 1 / weightSum;

            for (i = 0; i < boneWeightList.Length; i++)
            {
                boneWeightList[i] = new KeyValuePair<ushort, float>(boneWeightList[i].Key, boneWeightList[i].Value * factor);
            }

            return;
        }

        private void DeserializeInfluenceMap(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing InfluenceMap");
        }

        private void DeserializeBindReference(BinaryReader reader)
        {
            FobLoader.Trace("Deserializing BindReference");
            // Only the last bind reference sub-block read is kept; without one, the field stays
            // 0xFFFF.
            skinBindID = reader.ReadUInt16();
        }

        /// <summary>
        /// Builds one tangent per vertex. Each triangle adds its UV-derived s and t directions to
        /// its three vertices. Then each vertex's summed s direction is orthonormalized against its
        /// normal, and w records handedness as the sign of cross(normal, tangent) dotted with the
        /// summed t direction.
        /// </summary>
        private static Vector4[] CalculateMeshTangents(Vector3[] vertices, int[] triangles, Vector3[] normals, Vector2[] uv)
        {
            // From http://answers.unity3d.com/questions/7789/calculating-tangents-vector4.html

            int triangleCount = (triangles != null) ? triangles.Length : 0;
            // A null index array is treated as having no triangles, so no sums are accumulated.
            int vertexCount = vertices.Length;

            Vector4[] tangentArray = new Vector4[vertexCount];
            Vector3[] tan1 = new Vector3[vertexCount];
            Vector3[] tan2 = new Vector3[vertexCount];

            // A triangle is used only when all three indices have both a vertex and a UV. With 10
            // vertices and 8 UVs, any triangle touching vertex 8 or 9 is skipped; with no UV
            // array, none are used.
            int indexLimit = Math.Min(vertexCount, (uv != null) ? uv.Length : 0);

            // Stepping by three with a + 2 < triangleCount ignores one or two trailing indices
            // that do not make a full triangle.
            for (int a = 0; a + 2 < triangleCount; a += 3)
            {
                int i1 = triangles[a + 0];
                int i2 = triangles[a + 1];
                int i3 = triangles[a + 2];

                if (i1 < 0 || i2 < 0 || i3 < 0 || i1 >= indexLimit || i2 >= indexLimit || i3 >= indexLimit)
                {
                    continue;
                }

                Vector3 v1 = vertices[i1];
                Vector3 v2 = vertices[i2];
                Vector3 v3 = vertices[i3];

                Vector2 w1 = uv[i1];
                Vector2 w2 = uv[i2];
                Vector2 w3 = uv[i3];

                float x1 = v2.x - v1.x;
                float x2 = v3.x - v1.x;
                float y1 = v2.y - v1.y;
                float y2 = v3.y - v1.y;
                float z1 = v2.z - v1.z;
                float z2 = v3.z - v1.z;

                float s1 = w2.x - w1.x;
                float s2 = w3.x - w1.x;
                float t1 = w2.y - w1.y;
                float t2 = w3.y - w1.y;

                float r = 1.0f / (s1 * t2 - s2 * t1);

                Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                tan1[i1] += sdir;
                tan1[i2] += sdir;
                tan1[i3] += sdir;

                tan2[i1] += tdir;
                tan2[i2] += tdir;
                tan2[i3] += tdir;
            }

            for (int a = 0; a < vertexCount; ++a)
            {
                // A vertex with no matching normal is orthonormalized against the zero vector.
                Vector3 n = (normals != null && a < normals.Length) ? normals[a] : Vector3.zero;
                Vector3 t = tan1[a];

                Vector3.OrthoNormalize(ref n, ref t);
                tangentArray[a].x = t.x;
                tangentArray[a].y = t.y;
                tangentArray[a].z = t.z;

                // w is -1 when the summed t direction points against cross(normal, tangent) and +1
                // otherwise.
                tangentArray[a].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
            }

            return tangentArray;
        }

    }

}
