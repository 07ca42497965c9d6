using System;
using System.Runtime.InteropServices;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// The native imaging helpers: PNG row defiltering, conversion of decoded rows to 32 bits a
	/// pixel, and bilinear resizing.
	/// </summary>
	public static class ImagingWrapper
	{
		const string DllName = "Imaging";

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		static extern void InitLibrary_Imaging();

		public static void InitLibrary()
		{
			InitLibrary_Imaging();
		}

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void PngDefilter(IntPtr cur, int rowSize, IntPtr prev, int bpp, int filterType);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformColor8_1bpp_32(IntPtr src, IntPtr dest, IntPtr palette, int bytesPerRow, int width);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformColor8_2bpp_32(IntPtr src, IntPtr dest, IntPtr palette, int bytesPerRow, int width);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformColor8_4bpp_32(IntPtr src, IntPtr dest, IntPtr palette, int bytesPerRow, int width);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformColor8_32(IntPtr src, IntPtr dest, IntPtr palette, int bytesPerRow);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformGrey8_32(IntPtr src, IntPtr dest, int bytesPerRow);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformLA16_32(IntPtr src, IntPtr dest, int bytesPerRow);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformColor24_32(IntPtr src, IntPtr dest, int bytesPerRow);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void TransformColor32_16bpp_32(IntPtr src, IntPtr dest, int bytesPerRow);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void ResizeBilinearRGBA32CacheLine(IntPtr cache, int sourceWidth, int lines, int targetWidth, float xRatio, float yRatio, IntPtr dest, int destOffset);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void ResizeBilinearRGB24CacheLine(IntPtr cache, int sourceWidth, int lines, int targetWidth, float xRatio, float yRatio, IntPtr dest, int destOffset);

		[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void ResizeBilinearRGB24(IntPtr src, int sourceWidth, int sourceHeight, IntPtr dest, int destX, int destY, int targetWidth, int targetHeight, int destRowWidth);
	}
}
