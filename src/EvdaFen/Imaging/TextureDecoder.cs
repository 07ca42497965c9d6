using System;
using System.IO;
using UnityEngine;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// Base of the image decoders: picks one by the stream's signature and holds what a decode
	/// gives, the size, the texture format and the raw data of each texture (a second one is the
	/// alpha of an ETC1 pair).
	/// </summary>
	public abstract class TextureDecoder
	{
		private int targetWidth, targetHeight;

		public int Width { get; set; }
		public int Height { get; set; }
		public int SourceWidth { get; set; }
		public int SourceHeight { get; set; }

		/// <summary> The size to scale to; the source size unless set. </summary>
		public int TargetWidth
		{
			get { return targetWidth > 0 ? targetWidth : SourceWidth; }
			set { targetWidth = value; }
		}

		public int TargetHeight
		{
			get { return targetHeight > 0 ? targetHeight : SourceHeight; }
			set { targetHeight = value; }
		}

		public int RowStride { get; set; }
		public int BufferStart { get; set; }
		public TextureFormat TextureFormat { get; set; }
		public bool MipMap { get; set; }
		public bool OutputPowerOfTwo { get; set; }
		public bool ScanlineResizeIfPossible { get; set; }
		public bool ConvertToEtc1IfPossible { get; set; }
		public bool ConvertToPvrtcIfPossible { get; set; }
		public byte[][] RawDataList { get; set; }

		public int TextureCount
		{
			get { return RawDataList != null ? RawDataList.Length : 0; }
		}

		protected TextureDecoder()
		{
			MipMap = true;
			ScanlineResizeIfPossible = true;
		}

		public abstract void Decode(Stream stream, OnHeaderReady onHeaderReady = null);

		/// <summary>
		/// A PNG or JPEG decoder by the first bytes of the stream, which is put back where it was.
		/// </summary>
		public static TextureDecoder Create(Stream stream)
		{
			long start = stream.Position;
			var magic = new byte[4];
			int n = stream.Read(magic, 0, magic.Length);
			stream.Position = start;

			if (n >= 4 && magic[0] == 0x89 && magic[1] == 'P' && magic[2] == 'N' && magic[3] == 'G')
				return new PngDecoder();
			if (n >= 2 && magic[0] == 0xFF && magic[1] == 0xD8)
				return new JpegDecoder();
			throw new NotSupportedException("Not a PNG or JPEG stream");
		}

		public static bool IsPowerOfTwo(int value)
		{
			return value > 0 && (value & (value - 1)) == 0;
		}

		public static int NextPowerOfTwo(int value)
		{
			int p = 1;
			while (p < value)
				p <<= 1;
			return p;
		}

		protected bool CanConvertToEtc1(int width, int height)
		{
			return ConvertToEtc1IfPossible && IsPowerOfTwo(width) && IsPowerOfTwo(height) && width >= 4 && height >= 4;
		}

		protected bool CanConvertToPvrtc(int width, int height)
		{
			return ConvertToPvrtcIfPossible && width == height && IsPowerOfTwo(width) && width >= 8;
		}

		/// <summary>
		/// Scales the decoded buffer (Width by Height) to the target size, bilinear.
		/// </summary>
		protected void ResizeBilinear(ref byte[] buffer)
		{
			int bpp = RowStride / Width;
			int w = TargetWidth, h = TargetHeight;
			var result = new byte[w * h * bpp];
			float xRatio = (float)(Width - 1) / w, yRatio = (float)(Height - 1) / h;

			for (int y = 0; y < h; y++)
			{
				float sy = y * yRatio;
				int y0 = (int)sy, y1 = Math.Min(y0 + 1, Height - 1);
				float fy = sy - y0;
				for (int x = 0; x < w; x++)
				{
					float sx = x * xRatio;
					int x0 = (int)sx, x1 = Math.Min(x0 + 1, Width - 1);
					float fx = sx - x0;
					for (int c = 0; c < bpp; c++)
					{
						float top = buffer[y0 * RowStride + x0 * bpp + c] * (1 - fx) + buffer[y0 * RowStride + x1 * bpp + c] * fx;
						float bottom = buffer[y1 * RowStride + x0 * bpp + c] * (1 - fx) + buffer[y1 * RowStride + x1 * bpp + c] * fx;
						result[(y * w + x) * bpp + c] = (byte)(top * (1 - fy) + bottom * fy + 0.5f);
					}
				}
			}

			buffer = result;
			Width = w;
			Height = h;
			RowStride = w * bpp;
		}

		/// <summary> Drops the decoded data once textures are made from it. </summary>
		public void ClearTemporaries()
		{
			RawDataList = null;
		}
	}
}
