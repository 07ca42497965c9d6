/*
 * Decodes a PNG stream into a texture's raw data in three ordered passes: Prepass walks the chunk
 * list once, reading the header, palette and transparency and recording where each IDAT payload
 * sits, then Decompress feeds those payloads to the native TinyInflater, which calls back for
 * input and hands inflated bytes to Defilter. Defilter rebuilds each scanline and passes it
 * through the _onDataReady delegate chosen in DecodeHeader, which writes RGBA32 rows bottom-up
 * into tempbuffer, either at full size or halved on the fly. CompressTexture then moves tempbuffer
 * into RawDataList, optionally encoded to ETC1 or PVRTC. Much of the decode state lives in fields,
 * so each Decode call must finish before the next begins.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

using AOT;
using TinyInflater = EvdaFen.IO.Compression.TinyInflater;

namespace EvdaFen.Imaging
{
	public class PngDecoder : TextureDecoder
	{
		public static int BufferSize = 32768;
		private static System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
		
		private struct Chunk
		{
			public int ChunkLength;
			public int ChunkType;
			public long ChunkStreamPosition;
		}
		
		/// <summary>
		/// Chunk types are compared as 32-bit integers, so these codes and the values read with
		/// ReadInt32 in Prepass must interpret the four ASCII bytes in the same byte order.
		/// </summary>
		static int IHDR = TxtToInt ("IHDR");
		static int IDAT = TxtToInt ("IDAT");
		static int IEND = TxtToInt ("IEND");
		
		static int sBIT = TxtToInt ("sBIT");
		static int sRGB = TxtToInt ("sRGB");
		static int tIME = TxtToInt ("tIME");
		static int PLTE = TxtToInt ("PLTE");
		static int tRNS = TxtToInt ("tRNS");
		
		enum ColorType : byte
		{
			Greyscale = 0,
			Truecolor = 2,
			IndexedColor = 3,
			GreyscaleWithAlpha = 4,
			TruecolorWithAlpha = 6
		}
		
		static int TxtToInt (string txt)
		{
			return BitConverter.ToInt32 (encoding.GetBytes (txt), 0);
		}
		
		static string IntToTxt (int txt)
		{
			return encoding.GetString (BitConverter.GetBytes (txt));
		}

		private System.IO.Stream inputStream;
		private OnDataReady _onDataReady;
		
		/// <summary>
		/// Prepass must run before Decompress, because Decompress needs the header fields and the
		/// IDAT positions it records, and CompressTexture consumes the tempbuffer that Decompress
		/// fills.
		/// </summary>
		override public void Decode (System.IO.Stream stream, OnHeaderReady onHeaderReady = null)
		{
			inputStream = stream;
			
			TextureFormat = TextureFormat.RGBA32;
			
			Stopwatch watch = Stopwatch.StartNew();
			Prepass(stream, onHeaderReady);
			watch.Stop();
			watch.Reset();
			watch.Start();
			Decompress();
			watch.Stop();
			
			inputStream = null;
			_onDataReady = null;
			CompressTexture();
		}

		void CompressTexture()
		{		
			// ETC1 takes priority over PVRTC when both are possible; with ETC1, colour and alpha
			// are encoded separately, so RawDataList holds two arrays.
			bool doETC1 = TextureFormat == TextureFormat.RGBA32 && CanConvertToEtc1(Width, Height);
			bool doPVRTC = TextureFormat == TextureFormat.RGBA32 && CanConvertToPvrtc(Width, Height);
			bool doHalfSize = false;
			
			if (doETC1)
			{
				byte[] working = ETC1Encoder.EncodeETC1(tempbuffer, Width, Height);
				byte[] alpha = ETC1Encoder.EncodeETC1Alpha(tempbuffer, Width, Height);
				tempbuffer = null;
				
				if (doHalfSize)
				{
					working = ETC1Encoder.HalfScaleETC1(working, Width, Height);
					alpha = ETC1Encoder.HalfScaleETC1(alpha, Width, Height);
					Width /= 2;
					Height /= 2;
				}
				
				RawDataList = new byte[][] { working, alpha };
				TextureFormat = TextureFormat.ETC_RGB4;
				MipMap = false;
			}
			else if (doPVRTC)
			{
				byte[] working = PVRTCEncoder.EncodeToPVRTC(tempbuffer, Width, Height);
				tempbuffer = null;		
				
				RawDataList = new byte[][] { working };
				TextureFormat = TextureFormat.PVRTC_RGB4;
			}
			else
			{
				// No encoding applies, so the decoded RGBA32 buffer is passed on as is.
				RawDataList = new byte[][] { tempbuffer };
				tempbuffer = null;		
			}
		}
		
		/// <summary>
		/// Each chunk is a 4-byte big-endian length, a 4-byte type, the data, and a 4-byte CRC.
		/// Unless a branch has already moved past the CRC, seekNext skips length + 4 bytes to reach
		/// the next chunk header.
		/// </summary>
		void Prepass (Stream fs, OnHeaderReady onHeaderReady)
		{	
			EndianBinaryReader reader = new EndianBinaryReader(fs);
					
			// Skips the 8-byte PNG signature without checking it.
			reader.BaseStream.Seek (8, SeekOrigin.Current);
						
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				int length = reader.ReadInt32BE ();
				int chunkType = reader.ReadInt32 ();
				
				bool seekNext = true;
				
				if (chunkType == IHDR)
				{
					// DecodeHeader reads the 13 header bytes and then four more into adler, which
					// are this chunk's CRC, so the stream already stands at the next chunk.
					DecodeHeader (reader, onHeaderReady);
					seekNext = false;
				}
				else if (chunkType == IDAT)
				{
					if (iDATChunkList == null)
						iDATChunkList = new List<Chunk>();
					
					// Only the position of the payload, just after the type field, is recorded;
					// the data itself is read later by FillBufferChunk.
					iDATChunkList.Add (new Chunk()
					{
						ChunkLength = length,
						ChunkType = chunkType,
						ChunkStreamPosition = reader.BaseStream.Position
					});
					
				}
				else if (chunkType == IEND)
				{
					break;
				}
				else if (chunkType == sBIT || chunkType == sRGB || chunkType == tIME)
				{
					// skip
				}
				else if (chunkType == PLTE)
				{
					// The palette is expanded to 256 RGBA entries of 4 bytes each, with alpha set
					// to 255. Entries beyond the chunk's length stay at zero RGB.
					byte[] pltData = new byte[256 * 3];
					reader.BaseStream.Read (pltData, 0, length);
					reader.BaseStream.Seek (4, SeekOrigin.Current);
					seekNext = false;
					
					CombinedPalette = new byte[1024];
					for (int palIndex = 0, chunkIndex = 0, combinationIndex = 0; palIndex < 256; palIndex++)
					{
						CombinedPalette[combinationIndex] = pltData[chunkIndex];
						CombinedPalette[combinationIndex + 1] = pltData[chunkIndex + 1];
						CombinedPalette[combinationIndex + 2] = pltData[chunkIndex + 2];
						CombinedPalette[combinationIndex + 3] = 255;
						
						chunkIndex += 3;
						combinationIndex += 4;
					}
				}
				else if (chunkType == tRNS)
				{
					// tRNS gives one alpha byte per palette index. Indices it does not cover stay
					// opaque at 255. It is applied only if a palette was read first.
					hasAlpha = true;
					byte[] trnsData = new byte[256];
					
					reader.BaseStream.Read (trnsData, 0, length);
					for (int i = length; i < 256; i++)
						trnsData[i] = 255;
					
					reader.BaseStream.Seek(4, SeekOrigin.Current);
					seekNext = false;
					
					if (CombinedPalette != null)
					{
						for (int chunkIndex = 0, alphaIndex = 3; chunkIndex < 256; chunkIndex++, alphaIndex += 4)
						{
							CombinedPalette[alphaIndex] = trnsData[chunkIndex];
						}
					}
				}
				
				if (seekNext)
					reader.BaseStream.Seek (length + 4, SeekOrigin.Current);
			}
		}
		
		/// <summary>
		/// sampleSize is the number of channels per pixel, set from the colour type in
		/// DecodeHeader.
		/// </summary>
		private int sampleSize = 4;
		private bool needScaling;
		private bool scanlineScaling;
		private byte[] tempbuffer;
		
		// PNG Header
		private byte bitDepth;		
		private ColorType colorModel;
		private byte compMeth;
		private byte filtMeth;
		private byte interlace;
		private int adler;
		private bool hasAlpha;
		private byte[] CombinedPalette;
		private List<Chunk> iDATChunkList;
		
		/// <summary>
		/// Besides reading the header, this sets the per-row delegate and the size of the output
		/// buffer. Any resizing decision must therefore be made here, before the first inflated row
		/// arrives.
		/// </summary>
		private void DecodeHeader (EndianBinaryReader reader, OnHeaderReady onHeaderReady)
		{
			SourceWidth = reader.ReadInt32BE ();
			SourceHeight = reader.ReadInt32BE ();
			bitDepth = reader.ReadByte ();
			colorModel = (ColorType)reader.ReadByte ();
			compMeth = (byte)reader.ReadByte ();
			filtMeth = (byte)reader.ReadByte ();
			interlace = (byte)reader.ReadByte ();
			adler = reader.ReadInt32BE ();
			
			switch (colorModel)
			{
			case ColorType.Greyscale:
			case ColorType.IndexedColor:
				sampleSize = 1;
				break;
			case ColorType.GreyscaleWithAlpha:
				sampleSize = 2;
				hasAlpha = true;
				break;
			case ColorType.Truecolor:
				sampleSize = 3;
				break;
			case ColorType.TruecolorWithAlpha:
				sampleSize = 4;
				hasAlpha = true;
				break;
			default:
				throw new NotSupportedException ("Not supported color model " + (byte)colorModel);
			}

			if (interlace > 0)
			{
				throw new NotSupportedException ("Not supported interlace");
			}	

			if (OutputPowerOfTwo)
			{
				// Each target dimension becomes NextPowerOfTwo of the source dimension, shifted
				// right by one.
				TargetWidth = NextPowerOfTwo (SourceWidth) >> 1;
				TargetHeight = NextPowerOfTwo (SourceHeight) >> 1;
			}
			
			if (onHeaderReady != null)
			{
				int[] bits = null;
				
				switch (colorModel)
				{
				case ColorType.Greyscale:
					bits = new int[]{bitDepth};
					break;
				case ColorType.GreyscaleWithAlpha:
					bits = new int[]{bitDepth, bitDepth};
					break;
				case ColorType.IndexedColor:
					// Palette images are expanded to 8-bit RGB or RGBA whatever their bit depth,
					// so the callback reports 8 bits per channel.
					if (hasAlpha)
						bits = new int[]{8, 8, 8, 8};
					else
						bits = new int[]{8, 8, 8};
					break;
				case ColorType.Truecolor:
					bits = new int[]{bitDepth, bitDepth, bitDepth};
					break;
				case ColorType.TruecolorWithAlpha:
					bits = new int[]{bitDepth, bitDepth, bitDepth, bitDepth};
					break;
				}
				
				onHeaderReady (TargetWidth, TargetHeight, 1, bits);
			}
			
			needScaling = TargetWidth != SourceWidth || TargetHeight != SourceHeight;
			// Scanline scaling applies only to an exact halving of even dimensions, for example
			// 512x256 to 256x128. Each pair of source rows then produces one target row, so no
			// full-size buffer is needed.
			scanlineScaling = ScanlineResizeIfPossible && needScaling &&
				(SourceWidth % 2) == 0 && TargetWidth == (SourceWidth >> 1) &&
				(SourceHeight % 2) == 0 && TargetHeight == (SourceHeight >> 1);

			if (scanlineScaling)
			{
				_onDataReady = BilinearScanline;
				
				// tempbuffer is half of the source size
				if (tempbuffer == null)
				{
					// Width, Height and RowStride are set only together with a newly allocated
					// buffer, since they describe that buffer's layout.
					tempbuffer = new byte [TargetWidth * TargetHeight * 4];
					Width = TargetWidth;
					Height = TargetHeight;
					RowStride = TargetWidth * 4;
				}
			}
			else 
			{
				// Any other scaling decodes at full source size, and Decompress resizes
				// afterwards. That path cannot write at a nonzero BufferStart offset.
				if (!needScaling || BufferStart == 0)
				{
					_onDataReady = WriteScanline;
					
					if (tempbuffer == null)
					{
						tempbuffer = new byte [SourceWidth * SourceHeight * 4];
						Width = SourceWidth;
						Height = SourceHeight;
						RowStride = SourceWidth * 4;
					}
				}
				else
				{
					throw new NotSupportedException ("Not supporting load into atlas if scaling is needed");
				}
			}
		}
		
		/// <summary>
		/// The native inflater calls these static methods. objectHandle is the GCHandle that
		/// Decompress allocates, and it is turned back into the decoder instance here.
		/// </summary>
		[MonoPInvokeCallback(typeof(TinyInflater.FillInputBufferCallback))]
		static bool FillInputBufferCallback (IntPtr internalBuffer, int bytesToFill, IntPtr objectHandle, out int bytesAvailable, out bool hasMoreInput)
		{
			GCHandle gch = GCHandle.FromIntPtr(objectHandle);
			PngDecoder me = ((PngDecoder)gch.Target);
			return me.FillBufferChunk (internalBuffer, bytesToFill, out bytesAvailable, out hasMoreInput);
		}
		
		[MonoPInvokeCallback(typeof(TinyInflater.OutputBufferReadyCallback))]
		static bool OutputBufferReadyCallback (IntPtr internalBuffer, int bytesAvailable, IntPtr objectHandle)
		{
			GCHandle gch = GCHandle.FromIntPtr(objectHandle);
			return ((PngDecoder)gch.Target).Defilter(internalBuffer, bytesAvailable);
		}
		
		int CurrentIDat;
		byte[] InputBuffer;
		
		int chunkRead = 0;
		
		
		/// <summary>
		/// Serves the IDAT payloads as one continuous compressed stream. chunkRead keeps the offset
		/// within the current chunk across calls. The stream is re-seeked on every read because the
		/// position is not assumed to be unchanged between calls. For example, with bytesToFill
		/// 32768 and chunks of 8192 bytes, a single call drains four chunks. It returns false only
		/// when every chunk was already consumed before the call.
		/// </summary>
		bool FillBufferChunk (IntPtr internalBuffer, int bytesToFill, out int bytesAvailable, out bool hasMoreInput)
		{
			if (CurrentIDat >= iDATChunkList.Count)
			{
				bytesAvailable = 0;
				hasMoreInput = false;
				return false;
			}
			
			int totalRead = 0;
			bytesAvailable = 0;
			hasMoreInput = true;			
			
			while (totalRead < bytesToFill)
			{	
				Chunk c = iDATChunkList[CurrentIDat];
				int bytesToRead = Math.Min (bytesToFill - totalRead, c.ChunkLength - chunkRead);
				
				inputStream.Seek (c.ChunkStreamPosition + chunkRead, SeekOrigin.Begin);
				bytesToRead = inputStream.Read (InputBuffer, totalRead, bytesToRead);
				
				// A short read inside a chunk ends the input, and whatever was gathered so far is
				// still copied out.
				if (bytesToRead == 0 && chunkRead < c.ChunkLength)
				{
					hasMoreInput = false;
					break;
				}
				
				bytesAvailable += bytesToRead;
				chunkRead += bytesToRead;
				totalRead += bytesToRead;
				
				if (chunkRead == c.ChunkLength)
				{
					CurrentIDat++;
					chunkRead = 0;
					
					// After the last chunk has been fully read, hasMoreInput is cleared so that
					// the inflater can finish.
					if (CurrentIDat >= iDATChunkList.Count)
					{			
						hasMoreInput = false;
						break;
					}
					
				}
				
			}
			
			Marshal.Copy (InputBuffer, 0, internalBuffer, bytesAvailable);
			
			return true;
		}
		
		private int bufferSize;
		
		/// <summary>
		/// The delegates are kept in static fields so that the callbacks handed to native code stay
		/// referenced.
		/// </summary>
		private static TinyInflater.FillInputBufferCallback bsh;
		private static TinyInflater.OutputBufferReadyCallback bsi;
		
		private void Decompress ()
		{			
			bufferSize = BufferSize;
			InputBuffer = new byte[bufferSize];
			
			Written = 0;
			currentRow = 0;
			// Each part of source row
			bytesPerPixel = Math.Max (1, bitDepth * sampleSize / 8);
			
			// Bytes per source row
			bytesPerRow = (bitDepth * sampleSize * SourceWidth + 7) >> 3;

			GCHandle gch = GCHandle.Alloc(this, GCHandleType.Normal);
			try
			{
			
				if (bsh == null)
					bsh = FillInputBufferCallback;
				if (bsi == null)
					bsi = OutputBufferReadyCallback;
				
				using (var outputStream = new TinyInflater.InflaterInputStreamState(
						bsh, bufferSize,
						bsi, bufferSize,
						GCHandle.ToIntPtr(gch), false,
						null))
				{
					int read;
					do
					{
						// Step is repeated until it reports no more output. Each step may call
						// back into FillBufferChunk and Defilter.
						read = (int)outputStream.Step();
					} while (read > 0);
				}
			
			}
			catch (Exception e)
			{
				// Decode errors are logged and not rethrown, so decoding continues with whatever
				// rows were written. The finally block still frees the handle that keeps this
				// instance reachable for the callbacks.
				EvdaFenDebugTrace.TaggedError (GetType().Name, e.ToString());
			}
			finally
			{
				gch.Free();	
			}
			
			InputBuffer = null;
			
			if (rowStream != null)
			{
				rowStream.Close();
				rowStream = null;
			}
			
			prev = null;
			cur = null;
			CombinedPalette = null;
			iDATChunkList = null;
			bilinearCache = null;
			
			if (needScaling && !scanlineScaling)
			{
				// The full-size buffer is resized to the target size only after every row has been
				// written.
				ResizeBilinear (ref tempbuffer);
			}
		}
		
		int Written;
		
		int bytesPerRow; // source
		int bytesPerPixel;
		int currentRow;
		MemoryStream rowStream;
		
		byte[] prev, cur;
		
		/// <summary>
		/// Inflated bytes arrive in arbitrary pieces. rowStream gathers them, and each complete
		/// row, one filter byte followed by bytesPerRow bytes, is defiltered. A partial row is kept
		/// for the next call. Returning true tells the inflater to continue.
		/// </summary>
		private bool Defilter (IntPtr internalBuffer, int bytesAvailable)
		{	
			Written += bytesAvailable;
			
			var MaxRowBuffer = bytesPerRow + bytesPerPixel;
			
			if (rowStream == null)
			{
				rowStream = new MemoryStream(bytesAvailable + MaxRowBuffer);
			}
			
			// Grows the stream past the leftover bytes kept from the previous call, and the new
			// bytes are appended after them. Rows are then parsed again from offset 0.
			rowStream.SetLength(rowStream.Position + bytesAvailable);
			
			byte[] streamBuffer = rowStream.GetBuffer();
																													
			Marshal.Copy (internalBuffer, streamBuffer, (int)rowStream.Position, bytesAvailable);
			
			rowStream.Position = 0;
			
			if (cur == null)
			{
				// Both rows carry bytesPerPixel leading zero bytes, so filters that read the left
				// neighbour get zero for the first pixel. Because prev starts as zeros, the first
				// row's upper neighbours are zero too.
				prev = new byte [bytesPerRow + bytesPerPixel];
				cur = new byte [bytesPerRow + bytesPerPixel];
			}
			
			while (currentRow < SourceHeight)
			{		
				int remaining = (int)(rowStream.Length - rowStream.Position);
				
				
				// no enough to read, fill the rowstream back
				if (remaining < bytesPerRow + 1)
				{
					// The unread tail is moved to the buffer start, so the next call appends
					// directly after it.
					System.Buffer.BlockCopy(streamBuffer, (int)rowStream.Position, streamBuffer, 0, remaining);
					
					// now make it "new" + remaining, because we allow new appends
					rowStream.Position = remaining;
					
					// we really need to make the stream (length - position) length
					// so we don't get leftover stuff that causes problem for ReadByte()
					rowStream.SetLength(remaining);
					
					break;
				}
				
				int filterByte = rowStream.ReadByte();
				
				if (filterByte == -1)
					return false;
				
				System.Buffer.BlockCopy(streamBuffer, (int)rowStream.Position, cur, bytesPerPixel, bytesPerRow);
				rowStream.Position += bytesPerRow;

				var gchCur = GCHandle.Alloc(cur, GCHandleType.Pinned);
				var gchPrev = GCHandle.Alloc(prev, GCHandleType.Pinned);	
				try
				{
					ImagingWrapper.PngDefilter (gchCur.AddrOfPinnedObject(), bytesPerRow + bytesPerPixel, gchPrev.AddrOfPinnedObject(), bytesPerPixel, filterByte);

				}
				finally
				{
					gchCur.Free();
					gchPrev.Free();
				}
				
				

				if (_onDataReady != null)
					_onDataReady (cur, bytesPerPixel, TextureFormat, 0, currentRow, 0, SourceWidth, SourceHeight, 1);
				
				// The buffers are swapped so that this defiltered row serves as prev for the next
				// one; the old prev is overwritten next.
				byte[] swap = cur;
				cur = prev;
				prev = swap;
				
				currentRow++;
			}
			
			return true;
		}
		
		void WriteScanline (byte [] buf, int offset, TextureFormat textureFormat, int x, int y, int z, int width, int height, int depth)
		{
			// Textures are stored bottom-up, so source row y lands at row Height - 1 - y. For
			// example, with Height 4, row 0 is written at row 3.
			int dest = RowStride * (Height - 1 - y) + BufferStart;

			WriteScanlineCore (buf, offset, tempbuffer, dest, width);
		}
		
		/// <summary>
		/// Converts one source row to RGBA32 at destOffset, choosing the conversion by colour type
		/// and bit depth. Palette rows are mapped through CombinedPalette.
		/// </summary>
		void WriteScanlineCore (byte [] buf, int offset, byte[] dest, int destOffset, int width)
		{
			var gch1 = GCHandle.Alloc(buf, GCHandleType.Pinned);
			var gch2 = GCHandle.Alloc(dest, GCHandleType.Pinned);
			try
			{
				switch (colorModel)
				{
				case ColorType.IndexedColor:
					{
						var gch3 = GCHandle.Alloc(CombinedPalette, GCHandleType.Pinned);
						try
						{
							switch (bitDepth)
							{
							// Palette indices of 1, 2 or 4 bits are packed several to a byte, so
							// the pixel width is passed to stop at the row's end.
							case 1:
                                ImagingWrapper.TransformColor8_1bpp_32(
								Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), gch3.AddrOfPinnedObject(), bytesPerRow, width);
								break;
							case 2:
                                ImagingWrapper.TransformColor8_2bpp_32(
								Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), gch3.AddrOfPinnedObject(), bytesPerRow, width);
								break;
							case 4:
                                ImagingWrapper.TransformColor8_4bpp_32(
								Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), gch3.AddrOfPinnedObject(), bytesPerRow, width);
								break;
							default:
                                ImagingWrapper.TransformColor8_32(
								Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), gch3.AddrOfPinnedObject(), bytesPerRow);
								break;

							}
						}
						finally
						{
							gch3.Free();
						}
					}
					break;
				case ColorType.Greyscale:
                    ImagingWrapper.TransformGrey8_32(Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), bytesPerRow);
					break;
				case ColorType.GreyscaleWithAlpha:
                    ImagingWrapper.TransformLA16_32(Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), bytesPerRow);
					break;
				case ColorType.Truecolor:
                    ImagingWrapper.TransformColor24_32(Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), bytesPerRow);
					break;
				default:
					// 8-bit RGBA already matches the output layout, so the row is copied directly.
					if (bitDepth == 8)
					{			
						Buffer.BlockCopy(buf, offset, dest, destOffset, bytesPerRow);
					}
					else if (bitDepth == 16)
					{
                        ImagingWrapper.TransformColor32_16bpp_32(Marshal.UnsafeAddrOfPinnedArrayElement(buf, offset), Marshal.UnsafeAddrOfPinnedArrayElement(dest, destOffset), bytesPerRow);
					}
					break;
				}
			}
			finally
			{
				gch2.Free();
				gch1.Free();
			}
		}

		// Currently scanline resizer is only half-size
		byte[] bilinearCache;
		int currentCacheLine;
		int targetLine;
		float xRatio, yRatio;
		
		/// <summary>
		/// Converts each source row into one of two cache lines, chosen by y % 2. After an odd row,
		/// the pair is reduced into one target row at targetLine, flipped bottom-up like
		/// WriteScanline.
		/// </summary>
		void BilinearScanline (byte [] buf, int offset, TextureFormat textureFormat, int x, int y, int z, int width, int height, int depth)
		{
			if (bilinearCache == null)
			{
				// Computed once per decode. For example, 512 source columns halved to 256 give
				// xRatio = 511 / 256, about 1.996.
				xRatio = (float)(SourceWidth - 1) / (float)TargetWidth;
				yRatio = (float)(SourceHeight - 1) / (float)TargetHeight;
				
				bilinearCache = new byte [SourceWidth * 4 * 2];
			}
			
			currentCacheLine = y % 2;
			int dest = SourceWidth * 4 * currentCacheLine;			
			
			WriteScanlineCore (buf, offset, bilinearCache, dest, SourceWidth);
			
			
			if (currentCacheLine == 1)
			{	
				int pos = RowStride * (Height - 1 - targetLine) + BufferStart;
				
				var gch1 = GCHandle.Alloc(bilinearCache, GCHandleType.Pinned);
				var gch2 = GCHandle.Alloc(tempbuffer, GCHandleType.Pinned);
				try
				{
                    ImagingWrapper.ResizeBilinearRGBA32CacheLine(gch1.AddrOfPinnedObject(), SourceWidth, 1, TargetWidth, xRatio, yRatio, gch2.AddrOfPinnedObject(), pos);
				}
				finally
				{
					gch1.Free();
					gch2.Free();
				}
				
				targetLine++;
			}
		}
	}
}
