using System.Security.Cryptography;
using System.Text;

namespace RuntimeFlags
{
	/// <summary>
	/// MD5 hashes of bytes and text.
	/// </summary>
	public static class ByteHasher
	{
		public static void Compute(out byte[] hash, byte[] data, int length)
		{
			using (MD5 md5 = MD5.Create())
			{
				hash = md5.ComputeHash(data, 0, length);
			}
		}

		/// <summary>
		/// The hex hash of the UTF-8 text.
		/// </summary>
		public static string A(string text)
		{
			byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
			byte[] hash;
			ByteHasher.Compute(out hash, data, data.Length);
			return TextEncoder.ToText(hash);
		}

		public static void a(out byte[] hash, byte[] data, int length)
		{
			ByteHasher.Compute(out hash, data, length);
		}
	}
}
