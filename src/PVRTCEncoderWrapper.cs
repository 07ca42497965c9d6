/*
 * Exposes the cdecl entry points of pvrtc_codec. EncodeToBuffer writes into the output pointer it
 * is given, which EncodeToPVRTC_native pins first, and InitLibrary only forwards to the native
 * initializer.
 */
using System.Runtime.InteropServices;
using System;

/* Static wrapper class to initialize and find the native dll. */
public static class PVRTCEncoderWrapper
{
	const string DllName = "pvrtc_codec";

	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	static extern void InitLibrary_PVRTC ();
	
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr TestEncoding (IntPtr data, int width, int height);
	
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr EncodeToBuffer (IntPtr data, int width, int height, IntPtr pvrtc);

	public static void InitLibrary() {
		InitLibrary_PVRTC();
	}
}
