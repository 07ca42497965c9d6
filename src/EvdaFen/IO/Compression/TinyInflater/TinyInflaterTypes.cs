/*
 * Defines status codes and native callback signatures for an inflater. The cdecl delegates supply
 * input, receive output and receive log text, and each is passed an object handle.
 */
using System;
using System.Runtime.InteropServices;

namespace EvdaFen.IO.Compression.TinyInflater
{
    /// <summary>
    /// Negative values are errors and 0 is done; positive values mean the operation can continue
    /// once more input is given or more output is taken.
    /// </summary>
    public enum TinyInflaterStatus
    {
        BadParam = -3,
        Adler32Mismatch = -2, //Checksum does not match after decompress
        Failed = -1, //The decompression operation failed.
        Done = 0, //The decompression operation completed.
        NeedsMoreInput = 1,
        HasMoreOutput = 2,
    }

    /// <summary>
    /// Marked cdecl so these delegates can be marshaled to native function pointers that use that
    /// calling convention.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool OutputBufferReadyCallback(
        IntPtr publicBuffer, int bytesAvailable, IntPtr objectHandle);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate bool FillInputBufferCallback(
        IntPtr publicBuffer,
        int bytesToFill,
        IntPtr objectHandle,
        out int bytesAvailable,
        out bool hasMoreInput);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void LogCallback(string message, IntPtr objectHandle);
}
