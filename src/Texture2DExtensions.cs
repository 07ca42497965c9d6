using UnityEngine;

/// <summary>
/// Turns a texture's pixels a quarter turn in place; the texture's width and height swap.
/// </summary>
public static class Texture2DExtensions
{
	public enum Rotation
	{
		Left,
		Right
	}

	public static void Rotate(this Texture2D texture, Rotation rotation)
	{
		int width = texture.width, height = texture.height;
		Color32[] source = texture.GetPixels32();
		Color32[] turned = new Color32[source.Length];
		for (int y = 0; y < height; y++)
			for (int x = 0; x < width; x++)
			{
				// The turned texture is height wide; Left is counter-clockwise with y up.
				if (rotation == Rotation.Left)
					turned[x * height + (height - 1 - y)] = source[y * width + x];
				else
					turned[(width - 1 - x) * height + y] = source[y * width + x];
			}
		texture.Resize(height, width);
		texture.SetPixels32(turned);
		texture.Apply();
	}
}
