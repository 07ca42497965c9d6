using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using EvdaFen.IO.Compression.TinyInflater;
using Xunit;

public class NativeAndServicesTests
{
    static byte[] Inflate(byte[] compressed, bool raw, int bufferSize, out TinyInflaterStatus last)
    {
        var input = new MemoryStream(compressed);
        var output = new MemoryStream();
        FillInputBufferCallback fill = (IntPtr buffer, int toFill, IntPtr handle, out int available, out bool more) =>
        {
            var chunk = new byte[toFill];
            available = input.Read(chunk, 0, toFill);
            Marshal.Copy(chunk, 0, buffer, available);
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
        var original = Encoding.ASCII.GetBytes(string.Join(",", Enumerable.Range(0, 20000)));
        var packed = new MemoryStream();
        using (Stream z = raw ? new DeflateStream(packed, CompressionLevel.Optimal) : new ZLibStream(packed, CompressionLevel.Optimal))
            z.Write(original, 0, original.Length);

        var inflated = Inflate(packed.ToArray(), raw, 1024, out var status);

        Assert.Equal(TinyInflaterStatus.Done, status);
        Assert.Equal(original, inflated);
    }

    [Fact]
    public void TruncatedDeflateStreamFails()
    {
        var packed = new MemoryStream();
        using (var z = new DeflateStream(packed, CompressionLevel.Optimal))
            z.Write(new byte[50000], 0, 50000);
        var cut = packed.ToArray().Take(packed.ToArray().Length / 2).ToArray();

        Inflate(cut, true, 256, out var status);

        Assert.True(status < TinyInflaterStatus.Done);
    }
}
