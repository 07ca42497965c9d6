/*
 * Binds the cdecl entry points of the native jpeg-turbo library. Decompress forwards the
 * callbacks, buffer size and object handle. Any exception from the call is logged through
 * Debug.LogException and not rethrown, so the caller continues with whatever the callbacks
 * produced.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace EvdaFen.Imaging.JpegTurbo
{

public class JpegTurboWrapper 
{
	const string DllName = "jpeg-turbo";
	
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	static extern void InitLibrary_JpegTurbo();
	
	[DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
	static extern void Decompress_JpegTurbo(
		FillBufferCallback fillBufferCallback, 
		int buffersize,
		WriteScanlineCallback writeScanlineCallback, 
		OnHeaderReadyCallback headerCallback, 
		IntPtr objectHandle);

	public static void InitLibrary ()
	{
		InitLibrary_JpegTurbo ();
	}

	public static void Decompress (
		FillBufferCallback fillBufferCallback, 
		int buffersize,
		WriteScanlineCallback writeScanlineCallback, 
		OnHeaderReadyCallback headerCallback, IntPtr objectHandle)
	{
		try {
			Decompress_JpegTurbo (fillBufferCallback, buffersize, writeScanlineCallback, headerCallback, objectHandle);
		} catch (Exception e) {
			Debug.LogException (e);
		}
	}
}

}
