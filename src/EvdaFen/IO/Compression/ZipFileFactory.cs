/*
 * Chooses the zip implementation for an inflate method: ZLib maps to the IonicAdapter ZipFile, and
 * TinyInflater maps to the native-inflater ZipFile. Both overloads use the same mapping, one with
 * a path alone and one with a path plus an already open stream.
 */
using System.IO;

namespace EvdaFen.IO.Compression
{
    public static class ZipFileFactory
    {
        public static IZipFile Read(InflateMethod inflateMethod, string fileName)
        {
            switch (inflateMethod)
            {
                case InflateMethod.ZLib:
                    return IonicAdapter.ZipFile.Read(fileName);
                case InflateMethod.TinyInflater:
                    return TinyInflater.ZipFile.Read(fileName);
                default:
                    // Any other enum value, including an undefined integer cast to the enum,
                    // throws ArgumentException naming its numeric value.
                    throw new System.ArgumentException("Not supported inflate method " + (int)inflateMethod, "inflateMethod");
            }
        }

        public static IZipFile Read(InflateMethod inflateMethod, string fileName, Stream stream)
        {
            switch (inflateMethod)
            {
                case InflateMethod.ZLib:
                    return IonicAdapter.ZipFile.Read(fileName, stream);
                case InflateMethod.TinyInflater:
                    return TinyInflater.ZipFile.Read(fileName, stream);
                default:
                    throw new System.ArgumentException("Not supported inflate method " + (int)inflateMethod, "inflateMethod");
            }
        }
    }
}
