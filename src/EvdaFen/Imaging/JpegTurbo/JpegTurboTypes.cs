/*
 * Declares cdecl delegates for a native JPEG decoder that report header dimensions and samples,
 * fill its input buffer and receive decoded scanlines. Each delegate carries an object handle.
 */
using System;
using System.Runtime.InteropServices;

namespace EvdaFen.Imaging.JpegTurbo
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void OnHeaderReadyCallback(
        int width,
        int height,
        int depth,
        int samples,
        IntPtr objectHandle
    );

    /// <summary>
    /// bytesAvailable is passed by ref, so the callee can both read it and set how many bytes are
    /// in the buffer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void FillBufferCallback(
        IntPtr internalBuffer,
        ref int bytesAvailable,
        out IntPtr dummy,
        IntPtr objectHandle
    );

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void WriteScanlineCallback(
        IntPtr internalBuffer,
        int bytesAvailable,
        IntPtr objectHandle
    );
}
