using System.IO;

namespace EvdaFen.Imaging
{
	/// <summary>
	/// A binary reader that also reads big-endian numbers, as PNG stores them.
	/// </summary>
	public class EndianBinaryReader : BinaryReader
	{
		public EndianBinaryReader(Stream stream) : base(stream)
		{
		}

		public int ReadInt32BE()
		{
			byte[] b = ReadBytes(4);
			if (b.Length < 4)
				throw new EndOfStreamException();
			return (b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3];
		}
	}
}
