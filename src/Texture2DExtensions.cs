using UnityEngine;

/// <summary>
/// Pixel operations on textures.
/// </summary>
public static class Texture2DExtensions
{
    public enum Rotation
    {
        Left
    }

    /// <summary>
    /// Turns the texture a quarter turn; Left is counterclockwise, so width and height swap.
    /// </summary>
    public static void Rotate(this Texture2D texture, Rotation rotation)
    {
        int w = texture.width, h = texture.height;
        Color32[] source = texture.GetPixels32();
        var rotated = new Color32[source.Length];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
                rotated[x * h + (h - 1 - y)] = source[y * w + x];
        }
        texture.Resize(h, w);
        texture.SetPixels32(rotated);
        texture.Apply();
    }
}
