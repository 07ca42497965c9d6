/*
 * Provides stream and scanline helpers for PNG decoding. FillBuffer reads an exact byte count, and
 * the two Defilter methods undo the PNG row filters either in native code or in managed code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace EvdaFen.Imaging
{
	public static class PngDefilter
	{
		/**
     * 
     * Only fills from current position, no repositioning!!!!
     */
    public static void FillBuffer(byte[] buf, int off, int len, Stream stream)
    {
    	// Optimize for 1-byte read (often used in some image decompression algos)
    	if (len == 1)
    	{
    		int bRead = stream.ReadByte();
    		if (bRead == -1) throw new EndOfStreamException();
    		buf[off] = (byte)bRead;
    		return;
    	}

        int n = 0;
        do
        {
        	int desiredCount = len - n;
        	if (stream.CanSeek && (stream.Length - stream.Position) < desiredCount)
        	{
        		throw new EndOfStreamException();
        	} 
        	
			int count = stream.Read(buf, off + n, len - n);
			        	
			if (count == 0) throw new EndOfStreamException();
            n += count;
        } while (n < len);
    }
		
		public static void DefilterNative (byte[] cur, byte[] prev, int bpp, int filterType, int rowSize)
		{	
			var gch1 = GCHandle.Alloc(cur, GCHandleType.Pinned);
			var gch2 = GCHandle.Alloc(prev, GCHandleType.Pinned);		
			
			try
			{
                ImagingWrapper.PngDefilter (gch1.AddrOfPinnedObject(), rowSize, gch2.AddrOfPinnedObject(), bpp, filterType);
			}
			finally
			{
				gch1.Free();
				gch2.Free();
			}
		}
		
		/// <summary>
		/// Expects the same layout as PngDecoder: the first bpp bytes of cur and prev are zero
		/// padding and the row data follows, so rowSize includes that padding. j trails i by bpp to
		/// give the left neighbour.
		/// </summary>
		public static void Defilter (byte[] cur, byte[] prev, int bpp, int filterType, int rowSize)
		{	
			int i; int j;
			switch(filterType)
			{
			case 0: // None
				// do nothing
				break;
			case 1: // Sub
				for(i = bpp; i < rowSize; i++)
					cur[i] = (byte)(cur[i] + cur[i - bpp]);
				break;
			case 2: // Up
				for(i = bpp; i < rowSize; i++)
					cur[i] = (byte)(cur[i] + prev[i]);
				break;
			case 3: // Average
				for(i = bpp, j = 0; i < rowSize; i++, j++)
					cur[i] = (byte)(cur[i] + ((255 & cur[j]) + (255 & prev[i])) / 2);
				break;
			case 4: // Paeth
				for(i = bpp, j = 0; i < rowSize; i++, j++)
				{
					byte a = cur[j],
						 b = prev[i],
						 c = prev[j];
						 
					int pa = 255 & a;
					int pb = 255 & b;
					int pc = 255 & c;
					
					// Paeth predicts p = left + up - upper-left and picks whichever of the three
					// is closest to p, preferring left, then up. For example, 10, 20 and 15 give p
					// = 15, so upper-left wins with a distance of 0.
					int p = pa + pb - pc;
					int pa1 = p - pa;
					if (pa1 < 0)
						pa1 = -pa1;
					int pb1 = p - pb;
					if (pb1 < 0)
						pb1 = -pb1;	
					int pc1 = p - pc;
					if (pc1 < 0)
						pc1 = -pc1;
					
					int paeth;
						
					if (pa1 <= pb1 && pa1 <= pc1)
						paeth = pa;
					else if (pb1 <= pc1)
						paeth = pb;
					else paeth = pc;
					
					cur[i] = (byte)(cur[i] + paeth);
				}
				break;
			default:
				throw new Exception("Unrecognized filter type " + filterType);
			}
		}
	}
}
