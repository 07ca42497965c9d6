/*
 * Decodes a JPEG stream through the native jpeg-turbo library into a bottom-up RGB24 or RGBA32
 * pixel buffer, optionally downscaled, then compresses it to ETC1 or PVRTC where allowed. Decode
 * calls Decompress, which passes a GCHandle to this instance along with three static callbacks.
 * The native side calls the header callback, FillBufferCallback to pull input, and
 * WriteScanlineCallback for each decoded row. The header step fixes the sizes, the pixel format
 * and the tempbuffer that the scanline steps write into. When decoding ends, CompressTexture moves
 * tempbuffer into RawDataList.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AOT;
using EvdaFen.Imaging.JpegTurbo;

namespace EvdaFen.Imaging
{
	public class JpegDecoder : TextureDecoder
	{	
		/// <summary>
		/// Chunk size passed to the native decoder and used to size the managed read buffer in
		/// FillBuffer.
		/// </summary>
		public static int BufferSize = 4096;
		
		private Stream inputStream;
		
		/// <summary>
		/// True when the target size differs from the source size.
		/// </summary>
		bool needScaling;	
		/// <summary>
		/// True only for an exact halving in both axes, where rows are downscaled pair by pair
		/// while decoding.
		/// </summary>
		bool scanlineScaling;
		
		/// <summary>
		/// Destination pixels, allocated in OnHeaderReady and handed to RawDataList by
		/// CompressTexture.
		/// </summary>
		byte[] tempbuffer;
		
		OnHeaderReady _onHeaderReady;
		
		/// <summary>
		/// Count of source scanlines received so far; it picks the destination row, or the cache
		/// slot when scaling per scanline.
		/// </summary>
		int y; 
		
		/// <summary>
		/// Components per source pixel from the header; WriteScanlineCore only handles 1 and 3.
		/// </summary>
		int _samples;
		
		/// <summary>
		/// Scratch buffers created lazily during decoding and dropped by Decompress afterwards.
		/// </summary>
		byte[] inputBuffer;
		byte[] colorTransformBuffer;
		byte[] bilinearCache;
		
		int currentCacheLine;
		/// <summary>
		/// Next destination row for BilinearScaleScanline; it advances once per two source rows.
		/// </summary>
		int targetLine;
		
		/// <summary>
		/// Source step per target pixel, computed once when bilinearCache is first created.
		/// </summary>
		float xRatio, yRatio;
		
		public JpegDecoder ()
		{
		}
		
		#region ITextureDecoder implementation
		
		public override void Decode (Stream stream, OnHeaderReady onHeaderReady = null)
		{
			// The stream is held only while decoding, because FillBuffer reads from it. The format
			// starts as RGB24 and may change to RGBA32 in the header step, then to a compressed
			// format.
			inputStream = stream;
			TextureFormat = UnityEngine.TextureFormat.RGB24;
			
			var stopwatch = Stopwatch.StartNew();
			
			Decompress(onHeaderReady);
			
			stopwatch.Stop();
			
			inputStream = null;
			
			CompressTexture();
		}
		
		
		#endregion
		
		void Decompress (OnHeaderReady onHeaderReady)
		{
			_onHeaderReady = onHeaderReady;
			y = 0;
			targetLine = 0;
			
			// A normal handle lets the static callbacks recover this instance from an IntPtr;
			// freeing it in finally releases it even if the native call throws.
			var handle = GCHandle.Alloc(this, GCHandleType.Normal);
			
			try {
				JpegTurboWrapper.Decompress(FillBufferCallback, BufferSize, WriteScanlineCallback, OnHeaderReadyCallback, GCHandle.ToIntPtr(handle));
			} finally {
				handle.Free();
			}
			
			// Scratch buffers are released, but tempbuffer is kept because it holds the pixels.
			_onHeaderReady = null;
			inputBuffer = null;
			colorTransformBuffer = null;
			bilinearCache = null;
			
			// When a resize is needed but was not done per scanline, the whole decoded buffer is
			// resized afterwards.
			if (needScaling && !scanlineScaling) {
				ResizeBilinear(ref tempbuffer);
			}
		}
		
		void CompressTexture ()
		{
			// In this class RGBA32 is chosen only when one of these checks passed in
			// OnHeaderReady, so RGB24 output always takes the raw branch. ETC1 wins when both
			// apply.
			var etc1 = TextureFormat == UnityEngine.TextureFormat.RGBA32 && CanConvertToEtc1(Width, Height);
			var pvrtc = TextureFormat == UnityEngine.TextureFormat.RGBA32 && CanConvertToPvrtc(Width, Height);
			
			var needHalfCompress = false;
			
			if (etc1) {
				var buffer = ETC1Encoder.EncodeETC1(tempbuffer, Width, Height);
				tempbuffer = null;
				
				if (needHalfCompress) {
					buffer = ETC1Encoder.HalfScaleETC1(buffer, Width, Height);
					Width = Width / 2;
					Height = Height / 2;
				}
				
				RawDataList = new byte[][] { buffer };
				
				TextureFormat = UnityEngine.TextureFormat.ETC_RGB4;
				MipMap = false;
			} else if (pvrtc) {
				var buffer = PVRTCEncoder.EncodeToPVRTC(tempbuffer, Width, Height);

				tempbuffer = null;
				
				RawDataList = new byte[][] { buffer };
				TextureFormat = UnityEngine.TextureFormat.PVRTC_RGBA4;
			} else {
				RawDataList = new byte[][] { tempbuffer };
				tempbuffer = null;
			}
		}
		
		/// <summary>
		/// Reverse P/Invoke targets must be static and marked MonoPInvokeCallback for AOT builds,
		/// so each turns the handle back into the decoder and forwards to an instance method.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnHeaderReadyCallback))]
		static void OnHeaderReadyCallback (int width, int height, int depth, int samples, IntPtr objectHandle)
		{
			var handle = GCHandle.FromIntPtr(objectHandle);
			var decoder = (JpegDecoder)handle.Target;
			
			decoder.OnHeaderReady(width, height, depth, samples);
		}
		
		void OnHeaderReady (int width, int height, int depth, int samples)
		{
			SourceWidth = width;
			SourceHeight = height;
			_samples = samples;
			
			// Each target side becomes half of what NextPowerOfTwo returns for the source side;
			// otherwise the target sizes keep their existing values.
			if (OutputPowerOfTwo) {
				TargetWidth = NextPowerOfTwo(SourceWidth) >> 1;
				TargetHeight = NextPowerOfTwo(SourceHeight) >> 1;
			}
			
			if (_onHeaderReady != null) {
				// The caller receives the target size and one 8-bit entry per channel: one for
				// grayscale, three otherwise.
				var bits = samples == 1 ? new int[] { 8 } : new int[] { 8, 8, 8};
				_onHeaderReady(TargetWidth, TargetHeight, depth, bits);
			}
			
			needScaling = TargetWidth != SourceWidth || TargetHeight != SourceHeight;
			
			// An exact halving, e.g. 1024x512 to 512x256, lets each target row be built from one
			// pair of source rows.
			scanlineScaling = ScanlineResizeIfPossible 
								&& needScaling 
								&& ((TargetWidth << 1) == SourceWidth) 
								&& ((TargetHeight << 1) == SourceHeight);
			
			// Sizes, format and buffer are set only when no buffer exists yet. An existing buffer
			// keeps its Width, Height and RowStride.
			if (tempbuffer == null) {
				if (scanlineScaling) {
					// we doing it scanline by scanline
					Width = TargetWidth;
					Height = TargetHeight;
				} else if (needScaling && BufferStart != 0) {
					// Not supporting load into big texture unless no resizing needed
					throw new NotSupportedException("Not supporting load into atlas if scaling is needed");
				} else {
					Width = SourceWidth;
					Height = SourceHeight;
				}
				
				// RGBA32 is used only when the result can be compressed later. Checked arithmetic
				// throws OverflowException instead of allocating a wrapped size.
				var useRGBA8888 = CanConvertToEtc1(Width, Height) || CanConvertToPvrtc(Width, Height);
				
				if (useRGBA8888) {
					TextureFormat = UnityEngine.TextureFormat.RGBA32;
					RowStride = checked(Width * 4);
					tempbuffer = new byte[checked(Width * Height * 4)];
				} else {
					RowStride = checked(Width * 3);
					tempbuffer = new byte[checked(Width * Height * 3)];
				}
			}
		}
		
		
		#region scanline callback static
		
		[MonoPInvokeCallback(typeof(FillBufferCallback))]
		static void FillBufferCallback (IntPtr internalBuffer, ref int bytesAvailable, out IntPtr dummy, IntPtr objectHandle)
		{
			dummy = IntPtr.Zero;
			
			var handle = GCHandle.FromIntPtr(objectHandle);
			var decoder = (JpegDecoder)handle.Target;
			
			decoder.FillBuffer(internalBuffer, ref bytesAvailable);
		}
		
		/// <summary>
		/// Reads at most bytesAvailable bytes, copies exactly the count read into the native buffer
		/// and reports that count back. A count of 0 means the stream has ended.
		/// </summary>
		public void FillBuffer (IntPtr internalBuffer, ref int bytesAvailable)
		{
			if (inputBuffer == null)
				inputBuffer = new byte[BufferSize];
			
			bytesAvailable = inputStream.Read(inputBuffer, 0, bytesAvailable);
			Marshal.Copy(inputBuffer, 0, internalBuffer, bytesAvailable);
		}
		
		[MonoPInvokeCallback(typeof(WriteScanlineCallback))]
		static void WriteScanlineCallback (IntPtr internalBuffer, int bytesAvailable, IntPtr objectHandle)
		{
			var handle = GCHandle.FromIntPtr(objectHandle);
			var decoder = (JpegDecoder)handle.Target;
			
			// Chooses the halving path or a direct copy, as decided in OnHeaderReady.
			if (decoder.scanlineScaling) {
				decoder.BilinearScaleScanline(internalBuffer, bytesAvailable);
			} else {
				decoder.WriteScanline(internalBuffer, bytesAvailable);
			}
		}
		#endregion
		
		void WriteScanline (IntPtr internalBuffer, int bytesAvailable)
		{
			// Rows are stored bottom-up. For example, with Height 4 and RowStride 12, source row 0
			// lands at byte 36 + BufferStart and row 3 lands at BufferStart.
			int offset = RowStride * (Height - 1 - y) + BufferStart;
			
			WriteScanlineCore(internalBuffer, tempbuffer, offset, bytesAvailable);
			
			y++;
		}
		
		/// <summary>
		/// The row is first copied into colorTransformBuffer so managed code can index it.
		/// Three-sample rows are copied as is for RGB24 or widened with alpha 255 for RGBA32.
		/// Single-sample rows repeat the grey value in all three colour channels. Other sample
		/// counts write nothing.
		/// </summary>
		void WriteScanlineCore (IntPtr internalBuffer, byte[] dest, int destOffset, int bytesAvailable) 
		{
			if (_samples == 3) {
				if (TextureFormat == UnityEngine.TextureFormat.RGBA32) {
					if (colorTransformBuffer == null)
						colorTransformBuffer = new byte[SourceWidth * 3];
					
					Marshal.Copy(internalBuffer, colorTransformBuffer, 0, bytesAvailable);
					
					for (int i = 0, d = destOffset; i < bytesAvailable; i += 3, d += 4) {
						dest[d + 0] = colorTransformBuffer[i + 0];
						dest[d + 1] = colorTransformBuffer[i + 1];
						dest[d + 2] = colorTransformBuffer[i + 2];
						dest[d + 3] = 255;
					}
				} else
					Marshal.Copy(internalBuffer, dest, destOffset, bytesAvailable);
			} else if (_samples == 1) {
				if (colorTransformBuffer == null)
					colorTransformBuffer = new byte[SourceWidth];
				
				Marshal.Copy(internalBuffer, colorTransformBuffer, 0, bytesAvailable);
				
				if (TextureFormat == UnityEngine.TextureFormat.RGBA32) {
					for (int i = 0, d = destOffset; i < bytesAvailable; i++, d += 4) {
						// For example, grey 0x80 becomes 80 80 80 FF.
						dest[d + 0] = colorTransformBuffer[i];
						dest[d + 1] = colorTransformBuffer[i];
						dest[d + 2] = colorTransformBuffer[i];
						dest[d + 3] = 255;
					}
				} else {
					for (int i = 0, d = destOffset; i < bytesAvailable; i++, d += 3) {
						dest[d + 0] = colorTransformBuffer[i];
						dest[d + 1] = colorTransformBuffer[i];
						dest[d + 2] = colorTransformBuffer[i];
					}
				}
			}
		}
		
		void BilinearScaleScanline (IntPtr internalBuffer, int bytesAvailable)
		{
			if (bilinearCache == null) {
				// For example, a 1024-wide source halved to 512 gives (1024-1)/512 ≈ 1.998.
				xRatio = ((float)SourceWidth - 1) / TargetWidth;
				yRatio = ((float)SourceHeight - 1) / TargetHeight;
				
				if (TextureFormat == UnityEngine.TextureFormat.RGBA32)
					bilinearCache = new byte[SourceWidth * 4 * 2];
				else
					bilinearCache = new byte[SourceWidth * 3 * 2];
			}
			
			// Even source rows fill cache slot 0 and odd rows fill slot 1; for example, source
			// rows 6 and 7 produce target row 3.
			currentCacheLine = y % 2;
			
			int offset;
			
			if (TextureFormat == UnityEngine.TextureFormat.RGBA32)
				offset = SourceWidth * 4 * currentCacheLine;
			else
				offset = SourceWidth * 3 * currentCacheLine;
			
			WriteScanlineCore(internalBuffer, bilinearCache, offset, bytesAvailable);
			
			if (currentCacheLine == 1) {
				// Uses the same bottom-up layout as WriteScanline, indexed by targetLine instead
				// of y.
				var destOffset = RowStride * (Height - 1 - targetLine) + BufferStart;
				
				long bytesPerPixel = TextureFormat == UnityEngine.TextureFormat.RGBA32 ? 4 : 3;
				// Long arithmetic bounds the write, because the native resize receives only a
				// pointer and an offset, with no buffer length.
				if (destOffset < 0 || (long)destOffset + (long)TargetWidth * bytesPerPixel > tempbuffer.Length)
					throw new InvalidOperationException("Scanline is outside the texture buffer");
				
				// Both arrays are pinned so the GC cannot move them while native code reads the
				// cache and writes the row.
				var cacheHandle = GCHandle.Alloc(bilinearCache, GCHandleType.Pinned);
				var tempHandle = GCHandle.Alloc(tempbuffer, GCHandleType.Pinned);
				
				try {
					if (TextureFormat == UnityEngine.TextureFormat.RGBA32) {
						ImagingWrapper.ResizeBilinearRGBA32CacheLine(
							cacheHandle.AddrOfPinnedObject(), SourceWidth, 1, TargetWidth, xRatio, yRatio, 
							tempHandle.AddrOfPinnedObject(), destOffset);
					} else {
						ImagingWrapper.ResizeBilinearRGB24CacheLine(
							cacheHandle.AddrOfPinnedObject(), SourceWidth, 1, TargetWidth, xRatio, yRatio, 
							tempHandle.AddrOfPinnedObject(), destOffset);
					}
				} finally {
					tempHandle.Free();
					cacheHandle.Free();
				}
				
				targetLine++;
			}
			
			y++;
		}
		
	}
}
