/*
 * Owns one native inflater state pointer. The constructor creates it with the caller's callbacks,
 * buffer sizes and handle, Step advances it, and Dispose or the finalizer destroys it once.
 */
using System;

namespace EvdaFen.IO.Compression.TinyInflater
{
    public sealed class InflaterInputStreamState : IDisposable
    {
        private IntPtr state;
        private bool disposed;

        /// <summary> Alloc State </summary>
        public InflaterInputStreamState(FillInputBufferCallback fillBufferPointer, int in_size, OutputBufferReadyCallback outReadyPointer, int out_size, IntPtr object_handle,
            bool rawStream = false, LogCallback logCallback = null)
        {
            state = TinyInflaterWrapper.tinfl_decompress_callback_to_callback_state_create(fillBufferPointer, in_size, outReadyPointer, out_size, object_handle, rawStream, logCallback);
        }

        /// <summary>
        /// Proceed single step.
        /// </summary>
        /// <returns>TINFL_IN_PROCESS(1) to proceed, TINFL_DONE(0) when done, otherwise failed</returns>
        public TinyInflaterStatus Step()
        {
            // A disposed object, or a zero pointer returned from create, yields Failed rather than
            // a native call with an invalid pointer.
            if (disposed || state == IntPtr.Zero)
                return TinyInflaterStatus.Failed;
            return TinyInflaterWrapper.tinfl_decompress_callback_to_callback_state_step(state);
        }

        ~InflaterInputStreamState()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// The disposed flag makes repeat calls no-ops. The pointer is cleared after destroy so it
        /// is never passed to native code again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;

            if (disposing)
            {
                // Free managed objects here.
            }
            // Free unmanaged objects here.
            if (state != IntPtr.Zero)
            {
                TinyInflaterWrapper.tinfl_decompress_callback_to_callback_state_destroy(state);
                state = IntPtr.Zero;
            }
        }
    }
}
