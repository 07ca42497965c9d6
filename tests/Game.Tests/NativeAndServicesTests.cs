/*
 * Tests three native-backed pieces and one service call: TinyInflater decompression driven through
 * callbacks, its stream wrapper, JPEG decoding through JpegTurboWrapper, and an in-app purchase
 * through IapService. The compressed input always comes from System.IO.Compression, so the
 * inflated bytes can be compared with the source. The Inflate helper connects managed
 * MemoryStreams to the native inflater state through two callbacks. It steps the state until its
 * status leaves the range above Done.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using EvdaFen.Imaging.JpegTurbo;
using EvdaFen.IO.Compression.TinyInflater;
using EvdaFen.Services.Iap;
using Xunit;

public class NativeAndServicesTests
{
    /// <summary>
    /// The fill callback copies up to toFill bytes from input into the native buffer and sets more
    /// to false once input is used up. The ready callback appends each produced block to output.
    /// The loop continues while the status is above Done. It stops at Done on success and below
    /// Done on failure, and that last status is returned through last.
    /// </summary>
    static byte[] Inflate(byte[] compressed, bool raw, int bufferSize, out TinyInflaterStatus last)
    {
        var input = new MemoryStream(compressed);
        var output = new MemoryStream();
        FillInputBufferCallback fill = (IntPtr buffer, int toFill, IntPtr handle, out int available, out bool more) =>
        {
            var chunk = new byte[toFill];
            available = input.Read(chunk, 0, toFill);
            Marshal.Copy(chunk, 0, buffer, available);
            // For a 2000-byte input with bufferSize 1024, the first call gives 1024 bytes with
            // more true, and the second gives 976 bytes with more false.
            more = input.Position < input.Length;
            return true;
        };
        OutputBufferReadyCallback ready = (buffer, available, handle) =>
        {
            var chunk = new byte[available];
            Marshal.Copy(buffer, chunk, 0, available);
            output.Write(chunk, 0, available);
            return true;
        };
        TinyInflaterWrapper.InitLibrary();
        using (var state = new InflaterInputStreamState(fill, bufferSize, ready, bufferSize, IntPtr.Zero, raw))
        {
            do { last = state.Step(); } while (last > TinyInflaterStatus.Done);
        }
        return output.ToArray();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DeflatedBufferInflatesThroughTinyInflater(bool raw)
    {
        // The text is "0,1,...,19999": 88890 digits plus 19999 commas, 108889 bytes in all. That
        // is many times the 1024-byte buffers, so both callbacks run over many rounds.
        var original = Encoding.ASCII.GetBytes(string.Join(",", Enumerable.Range(0, 20000)));
        var packed = new MemoryStream();
        // When raw is true this writes headerless deflate, otherwise zlib with its header and
        // checksum, and the raw flag passed to Inflate must match. Disposing z flushes the final
        // block, and packed.ToArray still works on the closed MemoryStream.
        using (Stream z = raw ? new DeflateStream(packed, CompressionLevel.Optimal) : new ZLibStream(packed, CompressionLevel.Optimal))
            z.Write(original, 0, original.Length);

        var inflated = Inflate(packed.ToArray(), raw, 1024, out var status);

        Assert.Equal(TinyInflaterStatus.Done, status);
        Assert.Equal(original, inflated);
    }

    [Fact]
    public void ZipEntryInflaterStreamReadsRawDeflate()
    {
        var original = Encoding.ASCII.GetBytes(string.Join(";", Enumerable.Range(0, 30000)));
        var packed = new MemoryStream();
        // leaveOpen is true so packed stays open to be rewound and read by InflaterInputStream.
        using (var z = new DeflateStream(packed, CompressionLevel.Fastest, true))
            z.Write(original, 0, original.Length);
        packed.Position = 0;

        var inflated = new MemoryStream();
        // The compressed length and the expected uncompressed length are passed alongside the
        // stream.
        using (var s = new InflaterInputStream(packed, packed.Length, original.Length, true, false))
            s.CopyTo(inflated);

        Assert.Equal(original, inflated.ToArray());
    }

    [Fact]
    public void TruncatedDeflateStreamFails()
    {
        var packed = new MemoryStream();
        using (var z = new DeflateStream(packed, CompressionLevel.Optimal))
            z.Write(new byte[50000], 0, 50000);
        // Keeps the first half of the compressed bytes, so the deflate data stops before its final
        // block.
        var cut = packed.ToArray().Take(packed.ToArray().Length / 2).ToArray();

        Inflate(cut, true, 256, out var status);

        // A status below Done is a failure, so the truncated input must not end as Done.
        Assert.True(status < TinyInflaterStatus.Done);
    }

    // 16x8 baseline JPEG made with libjpeg: left half RGB(220,30,40), right half RGB(20,40,200).
    const string TinyJpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAIBAQEBAQIBAQECAgICAgQDAgICAgUEBAMEBgUGBgYFBgYGBwkIBgcJBwYGCAsICQoKCgoKBggLDAsKDAkKCgr/2wBDAQICAgICAgUDAwUKBwYHCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgoKCgr/wAARCAAIABADASIAAhEBAxEB/8QAFQABAQAAAAAAAAAAAAAAAAAAAAj/xAAUEAEAAAAAAAAAAAAAAAAAAAAA/8QAFQEBAQAAAAAAAAAAAAAAAAAABwj/xAAYEQACAwAAAAAAAAAAAAAAAAAACEWExP/aAAwDAQACEQMRAD8Al9N4HBOJytoKOdSBtZz/2Q==";

    [Fact]
    public void JpegDecodesThroughJpegTurboWrapper()
    {
        var input = new MemoryStream(Convert.FromBase64String(TinyJpeg));
        var rows = new MemoryStream();
        int width = 0, height = 0, samples = 0;
        // available comes in as the buffer's capacity and goes back as the count actually read; it
        // is 0 at the end of input.
        FillBufferCallback fill = (IntPtr buffer, ref int available, out IntPtr dummy, IntPtr handle) =>
        {
            dummy = IntPtr.Zero;
            var chunk = new byte[available];
            available = input.Read(chunk, 0, available);
            Marshal.Copy(chunk, 0, buffer, available);
        };
        WriteScanlineCallback write = (buffer, available, handle) =>
        {
            var row = new byte[available];
            Marshal.Copy(buffer, row, 0, available);
            rows.Write(row, 0, available);
        };
        OnHeaderReadyCallback header = (w, h, depth, s, handle) => { width = w; height = h; samples = s; };

        JpegTurboWrapper.InitLibrary();
        // A 64-byte fill buffer makes the decoder ask for the data in several fills.
        JpegTurboWrapper.Decompress(fill, 64, write, header, IntPtr.Zero);

        Assert.Equal((16, 8, 3), (width, height, samples));
        var pixels = rows.ToArray();
        // 16 * 8 * 3 = 384 bytes, which means the scanlines are concatenated with no padding.
        Assert.Equal(16 * 8 * 3, pixels.Length);
        Assert.InRange(pixels[0], 200, 240);      // left: red
        // Index 15 * 3 + 2 = 47 is the blue sample of the last pixel in the first row, and index 0
        // is the red sample of the first. The ranges allow for lossy drift.
        Assert.InRange(pixels[15 * 3 + 2], 180, 220); // right: blue
    }

    [Fact]
    public void PurchaseThroughBillingStandInComesBackUnpaid()
    {
        var iap = IapService.Instantiate();
        iap.Init("key");
        iap.RegisterProducts(new[] { "omg_coins_1.99" });
        bool failed = false, paid = false;
        // Handlers are attached before Purchase, and the asserts run straight after the call, so
        // the outcome is expected during Purchase itself.
        iap.PurchaseFailed += (s, e) => failed = true;
        iap.PurchaseSucceeded += (s, e) => paid = true;

        iap.Purchase("omg_coins_1.99");

        Assert.True(iap.Available);
        Assert.True(failed);
        Assert.False(paid);
    }
}
