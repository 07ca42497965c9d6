/*
 * Types for cosmetic body parts as bit flags, a heel anchoring mode, and a serializable morph
 * target of vertices.
 */
using UnityEngine;

namespace EvdaFen.Solvavo
{
    [System.Flags]
    public enum CosmeticPart
    {
        None = 0,
        body = 0x1,
        LowerLimbs = 0x2,
        UpperLimbs = 0x4,
        Head = 0x8,
        /// <summary>
        /// FullBody is 0x7, the body and both limb bits; All adds Head, giving 0xF.
        /// </summary>
        FullBody = body | LowerLimbs | UpperLimbs,
        All = body | LowerLimbs | UpperLimbs | Head
    }

    public enum HeelMode
    {
        Ground,
        Pelvis,
    }

    [System.Serializable]
    public struct MorphTarget
    {
        public Vector3[] Vertices;
    }
}
