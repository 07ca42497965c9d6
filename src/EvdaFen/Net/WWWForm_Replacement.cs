/*
 * Collects form fields in four index-aligned lists (bytes, name, file name, MIME type) and renders
 * them on demand. The output is application/x-www-form-urlencoded text, or multipart/form-data
 * split by a random 40-character boundary once any binary data has been added. The data and
 * headers getters read the same flag and boundary, so a body and its Content-Type header must come
 * from the same instance. WWWTranscoder provides the byte escaping and unescaping and the
 * printable-ASCII test that the part headers use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvdaFen.Net;

namespace EvdaFen.Net
{
	public class WWWForm_Replacement
	{

		// List of data to upload
		private List<byte[]> formData;
		/// <summary>
		/// Holds null for text fields, so only entries from AddBinaryData get a filename attribute
		/// in multipart output.
		/// </summary>
		private List<string> fieldNames;
		private List<string> fileNames;
		private List<string> types;
		private byte[] boundary;
		/// <summary>
		/// Only AddBinaryData sets this, and nothing clears it, so one binary entry turns every
		/// field, text fields included, into a multipart part.
		/// </summary>
		private bool containsFiles = false;

		/// <summary>
		/// The body is rebuilt from the lists on every read.
		/// </summary>
		public byte[] data
		{
			get
			{
				if (containsFiles)
				{
					byte[] dD = DefaultEncoding.GetBytes("--");
					byte[] crlf = DefaultEncoding.GetBytes("\r\n");
					byte[] ct = DefaultEncoding.GetBytes("Content-Type: ");
					byte[] cd = DefaultEncoding.GetBytes("Content-disposition: form-data; name=\"");
					byte[] quote = DefaultEncoding.GetBytes("\"");
					byte[] fileName = DefaultEncoding.GetBytes("; filename=\"");

					using (MemoryStream ms = new MemoryStream(1024))
					{
						// Each part is written as CRLF, "--", the boundary, CRLF, a Content-Type
						// line, a Content-disposition line with the name and an optional filename,
						// a blank line, and then the raw bytes.
						for (int i = 0; i < formData.Count; i++)
						{
							// Write boundary
							ms.Write(crlf, 0, crlf.Length);
							ms.Write(dD, 0, dD.Length);
							ms.Write(boundary, 0, boundary.Length);
							ms.Write(crlf, 0, crlf.Length);

							// Write Content-Type
							ms.Write(ct, 0, ct.Length);
							byte[] mts = UTF8Encoding.UTF8.GetBytes(types[i]);
							ms.Write(mts, 0, mts.Length);
							ms.Write(crlf, 0, crlf.Length);

							// Write Content-disposition
							ms.Write(cd, 0, cd.Length);
							string getName = UTF8Encoding.UTF8.HeaderName;
							string tName = fieldNames[i];
							// A name that is not printable ASCII, or that already contains "=?",
							// is wrapped as =?utf-8?Q?...?= so its bytes stay printable inside the
							// quoted header value.
							if (!WWWTranscoder.SevenBitClean(tName, UTF8Encoding.UTF8) || tName.IndexOf("=?") > -1)
							{
								tName = "=?" + getName + "?Q?" + WWWTranscoder.QPEncode(tName, UTF8Encoding.UTF8) + "?=";
							}
							byte[] fNBytes = UTF8Encoding.UTF8.GetBytes(tName);
							ms.Write(fNBytes, 0, fNBytes.Length);
							ms.Write(quote, 0, quote.Length);

							if (fileNames[i] != null)
							{
								string fileName2 = fileNames[i];
								if (!WWWTranscoder.SevenBitClean(fileName2, UTF8Encoding.UTF8) || fileName2.IndexOf("=?") > -1)
								{
									fileName2 = "=?" + getName + "?Q?" + WWWTranscoder.QPEncode(fileName2, UTF8Encoding.UTF8) + "?=";
								}
								byte[] fNameBytes = UTF8Encoding.UTF8.GetBytes(fileName2);
								ms.Write(fileName, 0, fileName.Length);
								ms.Write(fNameBytes, 0, fNameBytes.Length);
								ms.Write(quote, 0, quote.Length);
							}

							ms.Write(crlf, 0, crlf.Length);
							ms.Write(crlf, 0, crlf.Length);

							byte[] gd = (byte[])formData[i];
							ms.Write(gd, 0, gd.Length);
						}

						// Write final boundary
						ms.Write(crlf, 0, crlf.Length);
						ms.Write(dD, 0, dD.Length);
						ms.Write(boundary, 0, boundary.Length);
						ms.Write(dD, 0, dD.Length);
						ms.Write(crlf, 0, crlf.Length);

						byte[] returnD = ms.ToArray();

						return returnD;
					}
				}
				else // Not multipart; use URL encoding
				{
					// equal holds "&" and amp holds "=". Pairs are separated by "&", and each name
					// is joined to its value by "=". For example, fields a="x y" and b="1&2" give
					// a=x+y&b=1%262.
					byte[] equal = DefaultEncoding.GetBytes("&");
					byte[] amp = DefaultEncoding.GetBytes("=");

					using (MemoryStream ms = new MemoryStream(1024))
					{
						for (int i = 0; i < formData.Count; i++)
						{
							byte[] encName = WWWTranscoder.URLEncode(UTF8Encoding.UTF8.GetBytes(fieldNames[i]));
							byte[] rawData = formData[i];
							byte[] encData = WWWTranscoder.URLEncode(rawData);
							if (i > 0) ms.Write(equal, 0, equal.Length);
							ms.Write(encName, 0, encName.Length);
							ms.Write(amp, 0, amp.Length);
							ms.Write(encData, 0, encData.Length);
						}
						byte[] returnD = ms.ToArray();
						return returnD;
					}
				}
			}
		}

		public Hashtable headers
		{
			get
			{
				Hashtable ht = new Hashtable();
				if (containsFiles)
				{
					// The boundary bytes are ASCII letters and digits, so decoding them as UTF-8
					// gives the same text that data writes into the body.
					ht["Content-Type"] = ("multipart/form-data; boundary=\"" + UTF8Encoding.UTF8.GetString(boundary) + "\"");
				}
				else
				{
					ht["Content-Type"] = "application/x-www-form-urlencoded";
				}

				return ht;
			}
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			string fileName = null;
			string mimeType = null;
			this.AddBinaryData(fieldName, contents, mimeType, fileName);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			string mimeType = null;
			this.AddBinaryData(fieldName, contents, fileName, mimeType);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			containsFiles = true;
			// Tests for the eight-byte PNG signature, which needs more than eight bytes. For
			// example, field "avatar" with PNG bytes and no names becomes "avatar.png" and
			// "image/png"; other content becomes "avatar.dat" and "application/octet-stream".
			bool isImage = (contents.Length > 8 &&
						   contents[0] == 0x89 &&
						   contents[1] == (byte)'P' &&
						   contents[2] == (byte)'N' &&
						   contents[3] == (byte)'G' &&
						   contents[4] == 0x0d &&
						   contents[5] == 0x0a &&
						   contents[6] == 0x1a &&
						   contents[7] == 0x0a);
			if (fileName == null) fileName = fieldName + (isImage ? ".png" : ".dat");
			if (mimeType == null)
				if (isImage)
					mimeType = "image/png";
				else
					mimeType = "application/octet-stream";
			// All four lists are appended together so that one index always refers to the same
			// field in each of them.
			fieldNames.Add(fieldName);
			fileNames.Add(fileName);
			formData.Add(contents);
			types.Add(mimeType);
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		/// <summary>
		/// A nested attribute that stores one value. It carries only metadata here and supplies no
		/// argument at run time.
		/// </summary>
		[Serializable]
		[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.GenericParameter)]
		public class DefaultValueAttribute : Attribute
		{
			private object DefaultValue;

			public DefaultValueAttribute(string value)
			{
				this.DefaultValue = value;
			}

			public object Value
			{
				get { return this.DefaultValue; }
			}

			/// <summary>
			/// Two instances are equal when their stored values are equal or both are null;
			/// GetHashCode follows the same rule.
			/// </summary>
			public override bool Equals(object obj)
			{
				DefaultValueAttribute other = obj as DefaultValueAttribute;
				if (null == other) return false;

				if (null == this.DefaultValue)
				{
					return other.Value == null;
				}

				return this.DefaultValue.Equals(other.Value);
			}

			public override int GetHashCode()
			{
				if (null == DefaultValue)
				{
					return base.GetHashCode();
				}

				return this.DefaultValue.GetHashCode();
			}
		}

		public void AddField(string fieldName, string value)
		{
			Encoding e = UTF8Encoding.UTF8;
			this.AddField(fieldName, value, e);
		}

		/// <summary>
		/// The encoding's WebName becomes the part type, for example text/plain; charset="utf-8".
		/// URL-encoded output ignores this type.
		/// </summary>
		public void AddField(string fieldName, string value, [DefaultValue("System.Text.Encoding.UTF8")] Encoding e)
		{
			fieldNames.Add(fieldName);
			fileNames.Add(null);
			formData.Add(e.GetBytes(value));
			types.Add("text/plain; charset=\"" + e.WebName + "\"");
		}

		public WWWForm_Replacement()
		{
			formData = new List<byte[]>();
			fieldNames = new List<string>();
			fileNames = new List<string>();
			types = new List<string>();

			// Next gives 48..109. Adding 7 above 57 and then 6 above 90 maps 48..57 to '0'..'9',
			// 58..83 to 'A'..'Z', and 84..109 to 'a'..'z', so the boundary holds only letters and
			// digits.
			boundary = new byte[40];
			System.Random rs = new Random((int)DateTime.Now.Ticks);
			for (int i = 0; i < 40; i++)
			{
				int next = rs.Next(0x30, 0x6e);
				if (next > 57) next += 7;
				if (next > 90) next += 6;
				boundary[i] = (byte)next;
			}
		}

		/// <summary>
		/// ASCII is used for the fixed framing bytes, the hex digit tables and the escaped text.
		/// </summary>
		internal static Encoding DefaultEncoding
		{
			get { return System.Text.Encoding.ASCII; }
		}

		internal sealed class WWWTranscoder
		{

			static private byte[] ucHexChars = WWWForm_Replacement.DefaultEncoding.GetBytes("0123456789ABCDEF");
			static private byte[] lcHexChars = WWWForm_Replacement.DefaultEncoding.GetBytes("0123456789abcdef");

			static private byte urlEscapeChar = (byte)'%';
			static private byte urlSpace = (byte)'+';
			/// <summary>
			/// Bytes in these lists are escaped even though they are printable. Space is handled
			/// separately, as '+' for URL encoding and '_' for QP.
			/// </summary>
			static private byte[] urlForbidden = WWWForm_Replacement.DefaultEncoding.GetBytes("@&;:<>=?\"'/\\!#%+$,{}|^[]`");

			static private byte qpEscapeChar = (byte)'=';
			static private byte qpSpace = (byte)'_';
			static private byte[] qpForbidden = WWWForm_Replacement.DefaultEncoding.GetBytes("&;=?\"'%+_");

			/// <summary>
			/// Builds the value from two digits, high digit first. For example, '4','1' gives
			/// 4*16+1 = 65, and a byte whose mapped value stays above 15 makes the whole result
			/// 0x3f.
			/// </summary>
			private static byte Hex2Byte(byte[] b, int offset)
			{
				byte ret = 0;
				for (int i = offset; i < offset + 2; i++)
				{
					ret *= 16;
					int digit = b[i];
					if (digit >= 0x30 && digit <= 0x39) digit -= 0x30;
					else if (digit >= 0x41 && digit <= 0x4b) digit -= 0x37;
					else if (digit >= 0x61 && digit <= 0x66) digit -= 0x57;
					if (digit > 0xf) return (byte)0x3f; // '?'
					ret += (byte)digit;
				}
				return ret;
			}

			/// <summary>
			/// Splits a byte into its high and low nibble, so 0x26 becomes '2','6'.
			/// </summary>
			private static byte[] Byte2Hex(byte b, byte[] hexChars)
			{
				return new byte[] { hexChars[b >> 4], hexChars[b & 0xf] };
			}

			#region URL
			public static string URLEncode(string toEncode)
			{
				Encoding e = UTF8Encoding.UTF8;
				return URLEncode(toEncode, e);
			}

			public static string URLEncode(string toEncode, [DefaultValue("Encoding.UTF8")] Encoding e)
			{
				byte[] buff = Encode(e.GetBytes(toEncode), urlEscapeChar, urlSpace, urlForbidden, false);
				return WWWForm_Replacement.DefaultEncoding.GetString(buff, 0, buff.Length);
			}

			public static byte[] URLEncode(byte[] toEncode)
			{
				return Encode(toEncode, urlEscapeChar, urlSpace, urlForbidden, false);
			}
			#endregion
			#region QP
			public static string QPEncode(string toEncode)
			{
				Encoding e = UTF8Encoding.UTF8;
				return QPEncode(toEncode, e);
			}

			public static string QPEncode(string toEncode, [DefaultValue("Encoding.UTF8")] Encoding e)
			{
				byte[] buff = Encode(e.GetBytes(toEncode), qpEscapeChar, qpSpace, qpForbidden, true);
				return WWWForm_Replacement.DefaultEncoding.GetString(buff, 0, buff.Length);
			}

			public static byte[] QPEncode(byte[] toEncode)
			{
				return Encode(toEncode, qpEscapeChar, qpSpace, qpForbidden, true);
			}
			#endregion
			/// <summary>
			/// Space becomes the space byte. A byte below 32, above 126 or in the forbidden list
			/// becomes the escape byte plus two hex digits, uppercase for QP and lowercase for URL.
			/// For example, URL-encoding "a b&amp;" gives "a+b%26".
			/// </summary>
			public static byte[] Encode(byte[] input, byte escapeChar, byte space, byte[] forbidden, bool uppercase)
			{
				byte[] bytes;
				using (MemoryStream ms = new MemoryStream(input.Length * 2))
				{
					for (int i = 0; i < input.Length; i++)
					{
						if (input[i] == 32)
						{
							ms.WriteByte(space);
						}
						else if (input[i] < 32 || input[i] > 126 || ByteArrayContains(forbidden, input[i]))
						{
							ms.WriteByte(escapeChar);
							ms.Write(Byte2Hex(input[i], uppercase ? ucHexChars : lcHexChars), 0, 2);
						}
						else
						{
							ms.WriteByte(input[i]);
						}
					}
					bytes = ms.ToArray();
				}
				return bytes;
			}
			/// <summary>
			/// Linear scan; the forbidden lists hold at most a few dozen bytes.
			/// </summary>
			private static bool ByteArrayContains(byte[] array, byte b)
			{
				int len = array.Length;
				for (int i = 0; i < len; i++)
				{
					if (array[i] == b)
						return true;
				}
				return false;
			}

			#region URL
			public static string URLDecode(string toEncode)
			{
				Encoding e = UTF8Encoding.UTF8;
				return URLDecode(toEncode, e);
			}

			public static string URLDecode(string toEncode, [DefaultValue("Encoding.UTF8")] Encoding e)
			{
				byte[] bytes = Decode(WWWForm_Replacement.DefaultEncoding.GetBytes(toEncode), urlEscapeChar, urlSpace);
				return e.GetString(bytes, 0, bytes.Length);
			}

			public static byte[] URLDecode(byte[] toEncode)
			{
				return Decode(toEncode, urlEscapeChar, urlSpace);
			}
			#endregion
			#region QP
			public static string QPDecode(string toEncode)
			{
				Encoding e = UTF8Encoding.UTF8;
				return QPDecode(toEncode, e);
			}

			public static string QPDecode(string toEncode, [DefaultValue("Encoding.UTF8")] Encoding e)
			{
				byte[] bytes = Decode(WWWForm_Replacement.DefaultEncoding.GetBytes(toEncode), qpEscapeChar, qpSpace);
				return e.GetString(bytes, 0, bytes.Length);
			}

			public static byte[] QPDecode(byte[] toEncode)
			{
				return Decode(toEncode, qpEscapeChar, qpSpace);
			}
			#endregion
			/// <summary>
			/// Reverses Encode: the space byte becomes ' ' and an escape followed by two digits
			/// becomes one byte. For example, "a+b%26" gives "a b&amp;".
			/// </summary>
			public static byte[] Decode(byte[] input, byte escapeChar, byte space)
			{
				byte[] bytes;
				using (MemoryStream ms = new MemoryStream(input.Length))
				{
					for (int i = 0; i < input.Length; i++)
					{
						if (input[i] == space)
						{
							ms.WriteByte((byte)' ');
						}
						else if (input[i] == escapeChar && i + 2 < input.Length)
						{
							// An escape is decoded only when at least two bytes follow it; a
							// trailing "%4" is copied unchanged. This step and the post-increment
							// below skip both digits, so the loop continues after them.
							i++;
							ms.WriteByte(Hex2Byte(input, i++));
						}
						else
						{
							ms.WriteByte(input[i]);
						}
					}
					bytes = ms.ToArray();
				}
				return bytes;
			}
			public static bool SevenBitClean(string s)
			{
				Encoding e = UTF8Encoding.UTF8;
				return SevenBitClean(s, e);
			}

			public static bool SevenBitClean(string s, [DefaultValue("Encoding.UTF8")] Encoding e)
			{
				return SevenBitClean(e.GetBytes(s));
			}

			/// <summary>
			/// True when every byte is in 32..126, and also for empty input.
			/// </summary>
			public static bool SevenBitClean(byte[] input)
			{
				for (int i = 0; i < input.Length; i++)
				{
					if (input[i] < 32 || input[i] > 126)
						return false;
				}
				return true;
			}

		}
	}
}
