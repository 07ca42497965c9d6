/*
 * Compresses RGBA bytes, Color32 arrays or textures into ETC1 blocks, and decodes ETC1 back to
 * RGBA so HalfScaleETC1 can work on the pixels. Every public entry goes through Encode. Encode
 * reads each 4x4 block and gives its left and right half a 4-bit base colour, the rounded average
 * of that half. It then tries all eight intensity tables and keeps the one with the least squared
 * RGB error. Blocks are always written in individual, unflipped mode, while Decode also reads
 * differential and flipped blocks.
 */
using System;
using UnityEngine;

/// <summary>
/// ETC1 block compression (4x4 pixel blocks of 8 bytes, row by row): each block in two halves
/// side by side, each half a 4-bit base colour and the intensity table that fits its pixels best.
/// </summary>
public static class ETC1Encoder
{
	/// <summary>
	/// Each row holds one table's small and large modifier, and the row number is the 3-bit table
	/// code stored in the block.
	/// </summary>
	static readonly int[,] Tables =
	{
		{ 2, 8 }, { 5, 17 }, { 9, 29 }, { 13, 42 }, { 18, 60 }, { 24, 80 }, { 33, 106 }, { 47, 183 }
	};

	// Pixel index values 0..3 give +small, +large, -small, -large.
	static int Modifier(int table, int index)
	{
		int m = Tables[table, index & 1];
		return index >= 2 ? -m : m;
	}

	static byte Clamp(int v)
	{
		return (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
	}

	public static byte[] EncodeETC1(byte[] rgba, int width, int height)
	{
		return Encode(rgba, width, height, false);
	}

	/// <summary> The alpha channel as a grey ETC1 image. </summary>
	public static byte[] EncodeETC1Alpha(byte[] rgba, int width, int height)
	{
		// The alpha byte is copied into all three channels, so each pixel's grey level is its
		// alpha.
		return Encode(rgba, width, height, true);
	}

	public static byte[] EncodeETC1(Color32[] colors, int width, int height)
	{
		var rgba = new byte[colors.Length * 4];
		for (int i = 0; i < colors.Length; i++)
		{
			rgba[i * 4] = colors[i].r;
			rgba[i * 4 + 1] = colors[i].g;
			rgba[i * 4 + 2] = colors[i].b;
			rgba[i * 4 + 3] = colors[i].a;
		}
		return EncodeETC1(rgba, width, height);
	}

	public static Texture2D EncodeETC1(Texture2D texture)
	{
		var result = new Texture2D(texture.width, texture.height, TextureFormat.ETC_RGB4, false);
		// The encoded data holds no mip levels, which matches a texture created without a mip
		// chain.
		result.LoadRawTextureData(EncodeETC1(texture.GetPixels32(), texture.width, texture.height));
		result.Apply(false);
		return result;
	}

	/// <summary> The ETC1 data of a width by height image scaled to half its size. </summary>
	public static byte[] HalfScaleETC1(byte[] etc1, int width, int height)
	{
		byte[] rgba = Decode(etc1, width, height);
		int w = width / 2, h = height / 2;
		var half = new byte[w * h * 4];
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				for (int c = 0; c < 4; c++)
				{
					int s = rgba[((2 * y) * width + 2 * x) * 4 + c] + rgba[((2 * y) * width + 2 * x + 1) * 4 + c]
						+ rgba[((2 * y + 1) * width + 2 * x) * 4 + c] + rgba[((2 * y + 1) * width + 2 * x + 1) * 4 + c];
					// This is a 2x2 box filter with rounding: 10, 11, 12 and 13 sum to 46, and (46
					// + 2) / 4 gives 12; decoded alpha is always 255, and EncodeETC1 ignores alpha
					// anyway.
					half[(y * w + x) * 4 + c] = (byte)((s + 2) / 4);
				}
		return EncodeETC1(half, w, h);
	}

	static byte[] Encode(byte[] rgba, int width, int height, bool alpha)
	{
		// A side shorter than 4 still gets one block, and the clamp below fills it by repeating
		// the last pixel column or row.
		int bw = Math.Max(1, width / 4), bh = Math.Max(1, height / 4);
		var result = new byte[bw * bh * 8];
		var pixels = new int[16, 3];

		for (int by = 0; by < bh; by++)
			for (int bx = 0; bx < bw; bx++)
			{
				// pixels[x * 4 + y]: the order ETC1 numbers a block's pixels in.
				for (int x = 0; x < 4; x++)
					for (int y = 0; y < 4; y++)
					{
						int px = Math.Min(bx * 4 + x, width - 1), py = Math.Min(by * 4 + y, height - 1);
						int o = (py * width + px) * 4;
						for (int c = 0; c < 3; c++)
							pixels[x * 4 + y, c] = alpha ? rgba[o + 3] : rgba[o + c];
					}

				ulong block = 0;
				for (int half = 0; half < 2; half++)
				{
					int[] base4 = new int[3];
					for (int c = 0; c < 3; c++)
					{
						int sum = 0;
						for (int p = half * 8; p < half * 8 + 8; p++)
							sum += pixels[p, c];
						// This is the rounded mean scaled to 0..15: eight pixels of 128 sum to
						// 1024, (15360 + 1020) / 2040 gives 8, and 8 expands to 136.
						base4[c] = (sum * 15 + 255 * 4) / (255 * 8);
					}

					int bestTable = 0, bestError = int.MaxValue;
					var bestIndices = new int[8];
					var indices = new int[8];
					for (int t = 0; t < 8; t++)
					{
						int error = 0;
						for (int p = 0; p < 8; p++)
						{
							int best = int.MaxValue;
							for (int i = 0; i < 4; i++)
							{
								int e = 0;
								for (int c = 0; c < 3; c++)
								{
									// The base is widened to 8 bits by multiplying by 17, the same
									// rule Decode uses for individual mode.
									int d = Clamp(base4[c] * 17 + Modifier(t, i)) - pixels[half * 8 + p, c];
									e += d * d;
								}
								if (e < best)
								{
									best = e;
									indices[p] = i;
								}
							}
							error += best;
						}
						// A strict comparison keeps the earlier table on a tie; indices is reused
						// for each table, so the winner's indices are copied out.
						if (error < bestError)
						{
							bestError = error;
							bestTable = t;
							Array.Copy(indices, bestIndices, 8);
						}
					}

					int shift = half == 0 ? 0 : 4;
					// In individual mode the first half's R, G and B nibbles sit at bits 60, 52
					// and 44 and the second half's at 56, 48 and 40. The diff and flip bits 33 and
					// 32 stay zero, so the halves are the left and right two columns.
					block |= (ulong)base4[0] << (60 - shift) | (ulong)base4[1] << (52 - shift) | (ulong)base4[2] << (44 - shift);
					block |= (ulong)bestTable << (half == 0 ? 37 : 34);
					for (int p = 0; p < 8; p++)
					{
						int bit = half * 8 + p;
						// Each pixel's 2-bit index is split, with its high bit in the upper 16
						// bits and its low bit in the lower 16.
						block |= (ulong)(bestIndices[p] >> 1) << (16 + bit) | (ulong)(bestIndices[p] & 1) << bit;
					}
				}

				int offset = (by * bw + bx) * 8;
				// Bytes are written most significant first, and Decode reads them back in that
				// order.
				for (int i = 0; i < 8; i++)
					result[offset + i] = (byte)(block >> (56 - 8 * i));
			}
		return result;
	}

	/// <summary> ETC1 data back to RGBA bytes (both the individual and the differential mode). </summary>
	static byte[] Decode(byte[] etc1, int width, int height)
	{
		int bw = Math.Max(1, width / 4), bh = Math.Max(1, height / 4);
		var rgba = new byte[width * height * 4];
		for (int by = 0; by < bh; by++)
			for (int bx = 0; bx < bw; bx++)
			{
				ulong block = 0;
				for (int i = 0; i < 8; i++)
					block = block << 8 | etc1[(by * bw + bx) * 8 + i];

				bool diff = (block >> 33 & 1) != 0, flip = (block >> 32 & 1) != 0;
				var colours = new int[2, 3];
				for (int c = 0; c < 3; c++)
				{
					int at = 59 - 8 * c;
					if (diff)
					{
						int b5 = (int)(block >> at & 31);
						int d = (int)(block >> (at - 3) & 7);
						// The delta is a 3-bit two's complement value, so 4 to 7 become -4 to -1.
						if (d >= 4) d -= 8;
						// Five bits are widened to eight by repeating the top bits, so 31 gives
						// 255.
						colours[0, c] = b5 << 3 | b5 >> 2;
						colours[1, c] = (b5 + d) << 3 | (b5 + d) >> 2;
					}
					else
					{
						colours[0, c] = (int)(block >> (at + 1) & 15) * 17;
						colours[1, c] = (int)(block >> (at - 3) & 15) * 17;
					}
				}
				int[] tables = { (int)(block >> 37 & 7), (int)(block >> 34 & 7) };

				for (int x = 0; x < 4; x++)
					for (int y = 0; y < 4; y++)
					{
						int bit = x * 4 + y;
						int index = (int)((block >> (16 + bit) & 1) << 1 | (block >> bit & 1));
						int half = flip ? (y < 2 ? 0 : 1) : (x < 2 ? 0 : 1);
						int px = bx * 4 + x, py = by * 4 + y;
						// Pixels past the image edge are skipped.
						if (px >= width || py >= height)
							continue;
						int o = (py * width + px) * 4;
						for (int c = 0; c < 3; c++)
							rgba[o + c] = Clamp(colours[half, c] + Modifier(tables[half], index));
						// ETC1 carries no alpha.
						rgba[o + 3] = 255;
					}
			}
		return rgba;
	}
}
