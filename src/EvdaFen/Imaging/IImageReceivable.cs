/*
 * Declares image callbacks: one gives width, height, depth and an int array named bits, and the
 * other hands over a data block with its offset, texture format and 3D position and size.
 */
using UnityEngine;

namespace EvdaFen.Imaging
{
    public delegate void OnDataReady(
        byte[] data,
        int offset,
        TextureFormat textureFormat,
        int x,
        int y,
        int z,
        int width,
        int height,
        int depth
        );

    public delegate void OnHeaderReady(
        int width,
        int height,
        int depth,
        int[] bits);
}
