/*
 * Declares the cdecl entry points of the native TinyInflater library. Decoding goes through
 * callbacks: the caller supplies an input-fill function, an output-ready function, their buffer
 * sizes, and an opaque handle that is passed back on each callback. The state functions split one
 * decode into a create call, repeated step calls and a destroy call, which lets a managed stream
 * pull output on demand.
 */
using System;
using System.Runtime.InteropServices;

namespace EvdaFen.IO.Compression.TinyInflater
{
    public static class TinyInflaterWrapper
    {
        private const string DllName = "TinyInflater";

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        static extern void InitLibrary_TinyInflater();

        /// <summary>
        /// Full callback based interface.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tinfl_decompress_callback_to_callback(FillInputBufferCallback fillBufferPointer, int in_size,
            OutputBufferReadyCallback outReadyPointer, int out_size, IntPtr object_handle, bool rawStream, LogCallback logCallback);

        /// <summary> Alloc State </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr tinfl_decompress_callback_to_callback_state_create(FillInputBufferCallback fillBufferPointer, int in_size,
            OutputBufferReadyCallback outReadyPointer, int out_size, IntPtr object_handle, bool rawStream, LogCallback logCallback);

        /// <summary>
        /// Proceed single step.
        /// </summary>
        /// <returns>TINFL_IN_PROCESS(1) to proceed, TINFL_DONE(0) when done, otherwise failed</returns>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern TinyInflaterStatus tinfl_decompress_callback_to_callback_state_step(IntPtr state);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void tinfl_decompress_callback_to_callback_state_destroy(IntPtr state);

        /// <summary>
        /// Public forwarder for the private native initialization entry point.
        /// </summary>
        public static void InitLibrary() { InitLibrary_TinyInflater(); }

    }

}
