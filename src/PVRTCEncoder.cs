/*
 * Converts an RGBA32 buffer to 4-bit-per-pixel PVRTC data. EncodeToPVRTC uses the managed
 * PvrtcCompress. The native path pins input and output and calls InitLibrary before encoding.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public static class PVRTCEncoder
{	
	public static byte[] EncodeToPVRTC(byte[] rgba, int width, int height)
	{
		return EncodeToPVRTC_software(rgba, width, height);
	}
	
	public static byte[] EncodeToPVRTC_native(byte[] rgba, int width, int height)
	{	
		// The output holds half a byte per pixel; for example, 256x256 gives 32768 bytes.
		byte[] pvrtc = new byte[(width * height) / 2];// 4 bit per pixel;
		
		GCHandle handle1 = GCHandle.Alloc(rgba, GCHandleType.Pinned);
		var pData1 = handle1.AddrOfPinnedObject();
		
		PVRTCEncoderWrapper.InitLibrary();
		
		GCHandle handle2 = GCHandle.Alloc(pvrtc, GCHandleType.Pinned);
		var pData2 = handle2.AddrOfPinnedObject();
		PVRTCEncoderWrapper.EncodeToBuffer(pData1, width, height, pData2);
		
		handle1.Free ();
		handle2.Free ();
		
		return pvrtc;
	}
	
	public static byte[] EncodeToPVRTC_software(byte[] rgba, int width, int height)
	{
		var compressor = new PvrtcCompress ();
		byte[] pvrtc = compressor.EncodeRgba4Bpp(rgba, width, height);
		return pvrtc;
	}
}
