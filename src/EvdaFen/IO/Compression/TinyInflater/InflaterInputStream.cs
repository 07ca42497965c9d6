/*
 * Presents compressed data from a base stream as a forward-only, read-only Stream by driving a
 * native inflater through callbacks. Read creates the native state on first use. It then calls
 * Step whenever its decoded buffer is empty. During a step the native side pulls compressed bytes
 * through FillBuffer_Callback and pushes decoded bytes through OutBufferReady_Callback. Both
 * callbacks are static and find this instance again through a GCHandle whose pointer was handed to
 * the native state. Read copies from the shared InflatedBuffer into the caller's array until the
 * request is met or the inflater reports it is done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using AOT;

namespace EvdaFen.IO.Compression.TinyInflater
{
    public class InflaterInputStream : Stream
    {
        public static Action<string, string, object[]> TraceFunction; // Decompression Debug Trace
        /// <summary>
        /// Warning and Error forward to these hooks, with the runtime type name, when a hook is
        /// assigned. They are static, so one assignment covers every instance.
        /// </summary>
        public static Action<string, string, object[]> WarningFunction;
        public static Action<string, string, object[]> ErrorFunction;

        private new void Trace(string message, params object[] args)
        {
        }

        private void Warning(string message, params object[] args)
        {
            if (WarningFunction != null)
                WarningFunction(GetType().Name, message, args);
        }

        private void Error(string message, params object[] args)
        {
            if (ErrorFunction != null)
                ErrorFunction(GetType().Name, message, args);
        }

        private Stream baseStream { get; set; }

        /// <summary>
        /// Counts compressed bytes taken from baseStream. FillInputChunk never asks for more than
        /// inputLength minus this value, so reading stops at the declared compressed size even when
        /// the base stream continues.
        /// </summary>
        private long inputPosition;
        /// <summary>
        /// Counts bytes handed out by Read so far, and is reported as Position.
        /// </summary>
        private long outputPosition;
        private long inputLength { get; set; }
        private long outputLength { get; set; }

        private bool rawStream { get; set; }

        private bool disposed;

        private const int InputBufferSize = 32 * 1024;
        private const int InflatedBufferSize = 32 * 1024;

        private byte[] InputBuffer;
        private byte[] InflatedBuffer;

        /// <summary>
        /// Read offset into InflatedBuffer and the count of decoded bytes not yet copied out.
        /// FillInflatedChunk resets both when the native side delivers a new block.
        /// </summary>
        private int inflatedPosition;
        private int inflatedBytesAvailable;

        /// <summary>
        /// Set once Step reports done or failure. After that, Read hands out only what is still
        /// buffered and then returns 0.
        /// </summary>
        private bool inflateEnded;
        private InflaterInputStreamState inflateState;
        /// <summary>
        /// Normal handle to this instance, whose pointer the native state passes back to the static
        /// callbacks. The handle roots the object, so the stream stays alive until Dispose frees
        /// the handle.
        /// </summary>
        private GCHandle objectHandle;

        public InflaterInputStream(Stream baseStream, long inputLength, long outputLength, bool rawStream, bool logging)
        {
            this.baseStream = baseStream;
            this.inputLength = inputLength;
            this.outputLength = outputLength;
            this.rawStream = rawStream;
            this.logging = logging;

            this.inputPosition = 0;
            this.outputPosition = 0;

        }

        private bool logging { get; set; }

        public override bool CanRead
        {
            get { return baseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
            baseStream.Flush();
        }

        public override long Length
        {
            // Reports the uncompressed size declared in the constructor, not a measured count.
            get { return outputLength; }
        }

        public override long Position
        {
            get { return outputPosition; }
            set { throw new NotImplementedException(); }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Example: count=100 with 30 decoded bytes buffered copies those 30, finds the buffer
        /// empty, steps the inflater until a new block arrives, then copies 70 more. The result is
        /// below count only when the inflater finishes first, and it is 0 once everything has been
        /// consumed.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            TraceRead("Read offset={0} count={1}", offset, count);

            int pos = 0;
            var round = 0;

            while (pos < count && (inflatedBytesAvailable > 0 || !inflateEnded))
            {
                // Step is only called while the buffer is drained, because a block delivered
                // during the step overwrites InflatedBuffer from offset 0 and would lose any
                // unread bytes.
                while (inflatedBytesAvailable == 0 && !inflateEnded)
                {
                    if (inflateState == null)
                    {
                        StartInflate(); // Lazy start
                    }

                    var status = inflateState.Step();
                    // Statuses below Done are failures. The stream is marked ended before throwing
                    // so that later reads do not step the failed state again.
                    if (status < TinyInflaterStatus.Done)
                    {
                        Error("EndInflate error: {0}", status.ToString());
                        inflateEnded = true;
                        throw new TinflUnsupportedException();
                    }
                    if (status == TinyInflaterStatus.Done)
                    {
                        Trace("EndInflate gracefully");
                        inflateEnded = true;
                    }
                }

                if (inflatedBytesAvailable > 0)
                {
                    // Copies as much of the current block as the caller still needs; any leftover
                    // stays buffered for the next call.
                    var toCopy = Math.Min(count - pos, inflatedBytesAvailable);
                    Buffer.BlockCopy(InflatedBuffer, inflatedPosition, buffer, offset + pos, toCopy);
                    inflatedPosition += toCopy;
                    inflatedBytesAvailable -= toCopy;
                    pos += toCopy;
                    outputPosition += toCopy;
                    round++;
                    TraceRead("Read offset={0} count={1,-5} proceed, round={2,-2} inflatedPosition={3,-5} toCopy={4,-5} filled={5,-5}"
                        , offset, count, round, inflatedPosition, toCopy, pos);
                }
            }

            return pos;
        }

        /// <summary>
        /// Runs once, on the first Read. The sizes passed to the native state are the sizes of the
        /// managed arrays that the callbacks copy through.
        /// </summary>
        private void StartInflate()
        {
            Trace("StartInflate");

            InputBuffer = new byte[InputBufferSize];
            InflatedBuffer = new byte[InflatedBufferSize];
            inflateEnded = false;

            objectHandle = GCHandle.Alloc(this, GCHandleType.Normal);
            // The trace callback is supplied only when logging was requested in the constructor.
            inflateState = new InflaterInputStreamState(FillBuffer_Callback, InputBufferSize, OutBufferReady_Callback, InflatedBufferSize, GCHandle.ToIntPtr(objectHandle),
                rawStream, logging ? TraceCallback : null);
        }

        private void TraceRead(string message, params object[] args)
        {
        }

        /// <summary>
        /// Static so it can be marshaled for Mono AOT. It recovers the owning stream from the
        /// handle pointer and forwards the native message to Trace.
        /// </summary>
        [MonoPInvokeCallback(typeof(LogCallback))]
        private static void TraceCallback(string message, IntPtr objectHandle)
        {
            var gch = GCHandle.FromIntPtr(objectHandle);
            var me = (InflaterInputStream)gch.Target;
            me.Trace(message);
        }

        /// <summary>
        /// Native request for more compressed input. The instance method does the copy and reports
        /// how many bytes arrived and whether more remain.
        /// </summary>
        [MonoPInvokeCallback(typeof(FillInputBufferCallback))]
        private static bool FillBuffer_Callback(IntPtr inputBuffer, int bytesToFill, IntPtr objectHandle, out int bytesAvailable, out bool hasMore)
        {
            var gch = GCHandle.FromIntPtr(objectHandle);
            var me = (InflaterInputStream)gch.Target;
            return me.FillInputChunk(inputBuffer, bytesToFill, out bytesAvailable, out hasMore);
        }

        /// <summary>
        /// Returns false only after disposal, which tells the native side to stop.
        /// </summary>
        private bool FillInputChunk(IntPtr internalBuffer, int bytesToFill, out int bytesAvailable, out bool hasMore)
        {
            bytesAvailable = 0;
            hasMore = false;

            if (disposed) return false;

            Trace("FillInputChunk");

            // Example: inputLength=50000 and bytesToFill=32768 read up to 32768 bytes first, then
            // at most 17232. The base stream may return fewer, and only the bytes actually read
            // are counted and copied into native memory.
            var toCopy = (int)Math.Min(inputLength - inputPosition, bytesToFill);
            bytesAvailable = baseStream.Read(InputBuffer, 0, toCopy);
            Trace("FillInputChunk toCopy={0} bytesAvailable={1}", toCopy, bytesAvailable);
            inputPosition += bytesAvailable;
            Marshal.Copy(InputBuffer, 0, internalBuffer, bytesAvailable);

            // hasMore compares the consumed bytes with inputLength, not with the end of the base
            // stream.
            hasMore = inputLength - inputPosition > 0;
            return true;
        }

        [MonoPInvokeCallback(typeof(OutputBufferReadyCallback))]
        private static bool OutBufferReady_Callback(IntPtr internalBuffer, int bytesAvailable, IntPtr objectHandle)
        {
            var gch = GCHandle.FromIntPtr(objectHandle);
            var me = (InflaterInputStream)gch.Target;
            return me.FillInflatedChunk(internalBuffer, bytesAvailable);
        }

        /// <summary>
        /// Receives a decoded block from native memory. A zero-length delivery leaves the current
        /// buffer state unchanged.
        /// </summary>
        private bool FillInflatedChunk(IntPtr internalBuffer, int bytesAvailable)
        {
            if (disposed) return false;

            Trace("FillInflatedChunk");

            if (disposed) return false;

            Trace("FillInflatedChunk proceed, bytesAvailable={0}", bytesAvailable);

            if (bytesAvailable > 0)
            {
                Marshal.Copy(internalBuffer, InflatedBuffer, 0, bytesAvailable);
                inflatedPosition = 0;
                inflatedBytesAvailable = bytesAvailable;
            }
            return true;
        }

        /// <summary>
        /// Marks the stream disposed first so any later callback returns false. The native state is
        /// destroyed before the managed buffers are dropped, and the handle is freed on both the
        /// disposing and the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;
            Trace("Dispose disposing={0}", disposing);
            if (disposing)
            {
                if (inflateState != null)
                {
                    inflateState.Dispose();
                    inflateState = null;
                }
                InputBuffer = null;
                InflatedBuffer = null;
            }
            if (objectHandle.IsAllocated)
                objectHandle.Free();
            base.Dispose(disposing);
        }
    }
}
