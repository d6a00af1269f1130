/*
 * Unpacks a gzip byte array in memory into a new array holding all the unpacked data; data that is
 * not valid gzip makes GZipStream throw.
 */
using System.IO;
using System.IO.Compression;

namespace Pipes
{
	/// <summary>Unpacks the gzip-packed live asset archives.</summary>
	public static class Compression
	{
		public static byte[] A(byte[] packed)
		{
			using (GZipStream unzip = new GZipStream(new MemoryStream(packed), CompressionMode.Decompress))
			using (MemoryStream result = new MemoryStream())
			{
				unzip.CopyTo(result);
				return result.ToArray();
			}
		}
	}
}
