using UnityEngine;

/// <summary>
/// Managed PVRTC 4 bits a pixel encoder: each 4x4 block takes its mean colour (opaque colours A
/// and B alike, modulation zero), blocks stored in the twiddled order PVRTC reads them in.
/// </summary>
public class PvrtcCompress
{
	static int Twiddle(int x, int y, int blocksWide, int blocksHigh)
	{
		int min = Mathf.Min(blocksWide, blocksHigh), index = 0, bit = 0;
		for (int m = 1; m < min; m <<= 1, bit += 2)
		{
			if ((y & m) != 0) index |= 1 << bit;
			if ((x & m) != 0) index |= 1 << (bit + 1);
		}
		int rest = (blocksWide > blocksHigh ? x : y) / min;
		return index | rest << bit;
	}

	public byte[] EncodeRgba4Bpp(byte[] rgba, int width, int height)
	{
		int bw = width / 4, bh = height / 4;
		var result = new byte[width * height / 2];
		for (int by = 0; by < bh; by++)
			for (int bx = 0; bx < bw; bx++)
			{
				int r = 0, g = 0, b = 0;
				for (int j = 0; j < 4; j++)
					for (int i = 0; i < 4; i++)
					{
						int o = ((by * 4 + j) * width + bx * 4 + i) * 4;
						r += rgba[o];
						g += rgba[o + 1];
						b += rgba[o + 2];
					}
				r /= 16; g /= 16; b /= 16;
				// Colour A is RGB554, colour B RGB555, both with the opaque bit.
				uint a = 0x8000u | (uint)(r >> 3) << 10 | (uint)(g >> 3) << 5 | (uint)(b >> 4) << 1;
				uint c = 0x8000u | (uint)(r >> 3) << 10 | (uint)(g >> 3) << 5 | (uint)(b >> 3);
				uint colour = c << 16 | a;
				int offset = Twiddle(bx, by, bw, bh) * 8;
				for (int k = 0; k < 4; k++)
					result[offset + 4 + k] = (byte)(colour >> (8 * k));
			}
		return result;
	}

	public byte[] EncodeRgb4Bpp(Texture2D texture)
	{
		Color32[] pixels = texture.GetPixels32();
		var rgba = new byte[pixels.Length * 4];
		for (int i = 0; i < pixels.Length; i++)
		{
			rgba[i * 4] = pixels[i].r;
			rgba[i * 4 + 1] = pixels[i].g;
			rgba[i * 4 + 2] = pixels[i].b;
			rgba[i * 4 + 3] = 255;
		}
		return EncodeRgba4Bpp(rgba, texture.width, texture.height);
	}
}
