/*
 * Declares the entry points of the native etc1_codec library with the cdecl calling convention.
 * The IntPtr that GenTextureCompressor returns is the handle the other three calls take.
 */
using System.Runtime.InteropServices;
using System;

/* Static wrapper class to initialize and find the native ETC1 compressor. */
public static class ETC1EncoderWrapper
{
	const string DllName = "etc1_codec";

	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	static extern void InitLibrary_ETC1 ();

	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr GenTextureCompressor (int width, int height, int mipCount, IntPtr[] pixels);

	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern void CompressTexture (IntPtr compressor);

	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetCompressedDataSize (IntPtr compressor);

	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern void CopyCompressedData (IntPtr compressor, IntPtr data);

	/// <summary>
	/// This is the public way to reach the library's private initialisation call.
	/// </summary>
	public static void InitLibrary() {
		InitLibrary_ETC1();
	}
}
