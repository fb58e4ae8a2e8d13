/*
 * Compresses a slice of a byte array with Deflate, and expands such data back into a new array.
 */
using System.IO;
using System.IO.Compression;

namespace Support.IO
{
	public static class Compression
	{
		public enum CompressionType
		{
			Deflate
		}

		public static byte[] Compress(byte[] arrayData, int nOffset, int nLength, CompressionType eType)
		{
			using(MemoryStream zOutput = new MemoryStream())
			{
				using(DeflateStream zDeflate = new DeflateStream(zOutput, CompressionMode.Compress))
				{
					zDeflate.Write(arrayData, nOffset, nLength);
				}
				// ToArray is called only after the DeflateStream is disposed, because disposing
				// flushes the last compressed block into zOutput.
				return zOutput.ToArray();
			}
		}

		public static byte[] Decompress(byte[] arrayData, CompressionType eType)
		{
			using(MemoryStream zOutput = new MemoryStream())
			{
				using(DeflateStream zDeflate = new DeflateStream(new MemoryStream(arrayData), CompressionMode.Decompress))
				{
					zDeflate.CopyTo(zOutput);
				}
				return zOutput.ToArray();
			}
		}
	}
}
